using System;

namespace Valvabex.Portal
{
    /// <summary>
    /// A database call failed; the original exception is the inner one.
    /// </summary>
    public class RepositoryException : Exception
    {
        public RepositoryException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The Portal database's schema version does not match the major version this code expects.
    /// </summary>
    public class SchemaException : Exception
    {
        public SchemaException(string message) : base(message) { }

        public int ExpectedMajorVersion { get; set; }

        public Version CurrentVersion { get; set; }
    }

    /// <summary>
    /// An import or export template does not fit the data or cannot be compiled.
    /// </summary>
    public class TemplateException : Exception
    {
        public TemplateException(string message) : base(message) { }
    }
}

namespace Valvabex.Client
{
    using System;

    /// <summary>
    /// Export service capability exposed by the underlying instruments
    /// </summary>
    public class Exporter
    {
        /// <summary>
        /// Public name (uniquely identified when checking equality)
        /// </summary>
        public String Name { get { return Metadata.Name; } }

        /// <summary>
        /// The file extension required in the name the file to store
        /// </summary>
        public String FileExtension { get { return Metadata.FileExtension; } }

        /// <summary>
        /// Internal object metadata
        /// </summary>
        internal Results.ExporterMetadata Metadata { get; set; }

        /// <summary>
        /// Gets the string representation of this object
        /// </summary>
        /// <returns>The string representation of this object</returns>
        public override String ToString()
        {
            // Exporters have no other display text, so lists of them show the metadata name.
            return Name;
        }
    }
}

using System.Collections;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// IFieldsContainer interface represents instruction structure.
    /// </summary>
    public interface IFieldsContainer
    {
        /// <summary>
        /// Command fields container.
        /// </summary>
        IList FieldsCommand { get; }
        /// <summary>
        /// Query fields container.
        /// </summary>
        IList FieldsQuery { get; }
    }
}

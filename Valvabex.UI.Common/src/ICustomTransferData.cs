namespace Valvabex.UI.Common
{
    /// <summary>
    /// Reads and writes well content as text for content that does not implement ITransferData
    /// itself.
    /// </summary>
    public interface ICustomTransferData
    {
        /// <summary>
        /// Load from string
        /// </summary>
        void LoadFromString(object contextObject, string data);
        /// <summary>
        /// Export to string
        /// </summary>
        string ExportToString(object contextObject);
    }
}

namespace Valvabex.UI.Common
{
    /// <summary>
    /// Represents an object that provides load and export data methods
    /// </summary>
    public interface ITransferData
    {
        /// <summary>
        /// Import data from string
        /// </summary>
        void LoadFromString(string data);

        /// <summary>
        /// Create a string representing the current object
        /// </summary>
        string ExportToString();
    }
}

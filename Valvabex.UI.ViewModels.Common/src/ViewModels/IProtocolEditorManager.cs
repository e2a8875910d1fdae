namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Saves and runs the protocol being edited for <see cref="ProtocolEditorViewModel"/>.
    /// </summary>
    public interface IProtocolEditorManager
    {
        /// <summary>
        /// Saves the protocol.
        /// </summary>
        void Save(ProtocolViewModel protocol);

        /// <summary>
        /// Saves the protocol under a new name.
        /// </summary>
        void SaveAs(ProtocolViewModel protocol);

        /// <summary>
        /// Runs the protocol.
        /// </summary>
        void Run(ProtocolViewModel protocol);
    }
}

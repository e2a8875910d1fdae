namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// An operation of a protocol as the editor's lists handle it.
    /// </summary>
    public interface IProtocolOperation
    {
        /// <summary>
        /// Indicates that the operation holds child operations.
        /// </summary>
        bool IsContainer { get; }

        /// <summary>
        /// Indicates if <paramref name="operation"/> may be dropped into this operation.
        /// </summary>
        bool CanAccept(IProtocolOperation operation);
    }
}

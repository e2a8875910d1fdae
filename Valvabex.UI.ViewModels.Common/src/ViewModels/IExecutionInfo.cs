namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Marks a view model that shows the execution state of its step (see ProtocolOperationBase).
    /// </summary>
    public interface IExecutionInfo
    {
    }
}

/*
 * Contract for an object that drives one workflow node, bound to it by Initialize, with a pending
 * state to commit and a ready-wait timeout.
 */
namespace Valvabex.WorkflowManager.Interfaces
{
    using Generics;

    public interface IWorkflowController : IFlowControl, IValidate, IInitializable
    {
        void Initialize(IWorkflowNode ToControl);
        WorkflowNodeAttributes PendingState { get; }
        void CommitState(WorkflowNodeAttributes State);
        IWorkflowNode Controlled { get; set; }
        System.TimeSpan WaitOnReadyTimeout { get; set; }
    }
}

/*
 * Contract for an event hub with one delegate slot per WorkflowEventType, offering Raise, Register
 * and Unregister, a timed WaitOne for each type, and Clear.
 */
namespace Valvabex.WorkflowManager.Interfaces
{
    using System;
    using Generics;

    public interface IWorkflowEvents
    {
        void Raise(WorkflowEventType Type, IWorkflowNode Source, ITimeStamped Request, object Data = null);
        WorkflowEvent this[WorkflowEventType Type] { get; set; }
        void Register(WorkflowEventType Type, WorkflowEvent Delegate);
        void Unregister(WorkflowEventType Type, WorkflowEvent Delegate);
        bool WaitOne(WorkflowEventType Type, TimeSpan Timeout);
        void Clear();
    }
}

/*
 * Workflow node that wraps a read-only IProtocol and adds protocol attribute flags and its own
 * workflow parameters.
 */
using Valvabex.Generics;
using Valvabex.Protocols;

namespace Valvabex.WorkflowManager.Interfaces
{
   public interface IWorkflowProtocol : IWorkflowNode
    {
        IProtocol Protocol { get;  }

        WorkflowProtocolAttributes ProtocolAttributes { get; set; }

        IWorkflowProtocolParameters WorkflowParameters { get; set; }
    }
}

/*
 * Contract for a timed, initializable workflow element that carries attribute flags and reports
 * whether it is empty.
 */
using Valvabex.Generics;

namespace Valvabex.WorkflowManager.Interfaces
{
    using Generics;

   public interface IWorkflowNode : IWorkflowTime, IInitializable
    {
        WorkflowNodeAttributes Attributes { get; set; }

        bool IsEmpty { get; }
    }
}

/*
 * Node container exposing a settable, ordered list of workflow segments.
 */
using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager.Interfaces
{
    public interface IWorkflowRecipe : IWorkflowNodeContainer
    {
        IWorkflowSegments Segments { get; set; }
    }
}

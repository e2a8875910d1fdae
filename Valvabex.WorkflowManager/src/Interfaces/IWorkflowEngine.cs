/*
 * Contract for a runnable, controllable engine that exposes its recipe, its event hub and its
 * global parameters.
 */
namespace Valvabex.WorkflowManager.Interfaces
{
    using Generics;

    public interface IWorkflowEngine : IInitializable, IExecutable, IFlowControl
    {
        IWorkflowRecipe Workflow { get; }
        IWorkflowEvents Events { get;  }
        IParameters GlobalParameters { get; }
    }
}

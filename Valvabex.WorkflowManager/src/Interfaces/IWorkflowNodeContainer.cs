/*
 * Contract for an executable, controllable node that owns a controller, an environment and an
 * event hub. It carries execution conditions, a timeout and an asynchronous flag, and its TryFind
 * locates a node by identity within it.
 */
using Valvabex.Generics.Parameters;
using Valvabex.WorkflowManager.Interfaces;
using System;

namespace Valvabex.WorkflowManager.Interfaces
{
    using Generics;

    public interface IWorkflowNodeContainer : IWorkflowNode, IFlowControl, IValidate, IExecutable
    {
        IWorkflowController Controller { get; }

        IWorkflowEnvironment Environment { get; set; }

        IWorkflowEvents Events { get; set; }

        /// <summary>
        /// Workflow node execution conditions
        /// </summary>
        IParameterLogic ExecuteConditions { get; set; }

        TimeSpan ExecuteTimeout { get; set; }

        bool ExecuteAsynchronous { get; set; }

        IWorkflowNode TryFind(IIdentifiable ToFind);
    }

}

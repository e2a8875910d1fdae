/*
 * Provides helpers that workflow code uses around protocol execution: a timeout check that raises
 * the Timeout event, copying of the named shared runtime parameters between the environment and a
 * protocol, and picking the next segment to run.
 */
using System;

using Valvabex.Generics;
using Valvabex.StorageManager;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    static class WorkflowExtensionMethods
    {
        //
        // For conditional evaluation
        //
        public static void IsTimeOut(this Boolean Validated, IWorkflowEvents Events, IWorkflowNode Source, ITimeStamped Request, Object Data = null, Boolean AndThrowException = false)
        {
            // A true value means the wait succeeded. On false, the Timeout event is raised (which
            // also signals its trigger), and a TimeoutException is thrown only if
            // AndThrowException is set.
            if (Validated)
                return;
            //
            Events.Raise(WorkflowEventType.Timeout, Source, Request, Data);
            //
            if (AndThrowException)
                throw new TimeoutException(Request.ToString());
        }

        //
        //
        public static IWorkflowProtocol Import(this IWorkflowProtocol ToExtend, IWorkflowEnvironment Environment)
        {
            // Nothing to import to extend
            //
            if (Environment.SharedParameters == null)
                return ToExtend;
            // Nothing to import from extend
            //
            if (ToExtend.WorkflowParameters == null)
                return ToExtend;

            // Update the protocol parameters
            //
            foreach (String RuntimeParameter in ToExtend.WorkflowParameters.SharedRuntimeParameters)
            {
                // Only the parameter names in SharedRuntimeParameters are copied into the
                // protocol's required parameters. A name missing from the environment is skipped
                // and leaves any existing value in place.
                IParameter Found;
                //
                if (Environment.SharedParameters.TryGetValue(RuntimeParameter, out Found))
                    ToExtend.Protocol.MetaData.Execution.RequiredParameters.AddOrReplace(Found);
            }

            return ToExtend;
        }

        //
        //
        public static void Export(this IWorkflowProtocol ToExtend, IParameters ReturnedParameters, IWorkflowEnvironment Environment)
        {
            // Nothing to export to
            //
            if (Environment.SharedParameters == null)
                return;
            // Nothing to export from
            //
            if (ToExtend.WorkflowParameters == null)
                return;

            // Update the environment parameters
            //
            foreach (String RuntimeParameter in ToExtend.WorkflowParameters.SharedRuntimeParameters)
            {
                // This copies in the reverse direction: the named values the protocol returned
                // overwrite or add to the environment's entries.
                IParameter Found;
                //
                if (ReturnedParameters.TryGetValue(RuntimeParameter, out Found))
                    Environment.SharedParameters.AddOrReplace(Found);
            }
        }

        //
        //
        public static IWorkflowSegment GetPendingForExecution(this IWorkflowSegments Segments)
        {
            IWorkflowSegment Next = null;
            //
            // Returning the first pending node guarantees the protocol execution
            // order is maintained
            //
            for (Int32 Node = 0; Node < Segments.Count; Node++)
            {
                // Segments are scanned in index order, and the first one that is neither executing
                // nor complete is taken. For example, with states [IsComplete, IsExecuting,
                // IsPending], index 2 is chosen. The result is null when none qualify.
                if ((!Segments[Node].Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting))
                    && (!Segments[Node].Attributes.HasFlag(WorkflowNodeAttributes.IsComplete)))
                {
                    Next = Segments[Node];
                    // The attributes are replaced, not combined, so a later call skips this
                    // segment, and any other flags it carried are dropped.
                    Next.Attributes = WorkflowNodeAttributes.IsExecuting;
                    break;
                }
            }
            return Next;
        }
    }
}

/*
 * Records a new state on the controlled node while holding the controller's ready event.
 * PendingState returns to IsPending, and the controller's OnPaused fires only for IsPaused.
 */
using log4net;

using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    public partial class WorkflowController : IWorkflowController
    {
        public void CommitState(WorkflowNodeAttributes State)
        {
            //
            // Timeout value is added to protect against resetting the event
            // while the calling method thread is within execution flow
            //
            bool claimed = false;
            try
            {
                if (Controlled == null)
                    return;
                //
                m_Logger.DebugFormat("State '{0}' commit for '{1}' requested", State, Controlled.Name);

                // This claims the event by resetting it, so other claiming calls wait until the
                // finally block sets it again.
                AssertIsReady();
                claimed = true;

                PendingState = WorkflowNodeAttributes.IsPending;
                Controlled.Attributes = State;

                if (State != WorkflowNodeAttributes.IsPaused)
                    return;
                //
                if (OnPaused != null)
                    OnPaused(null);
            }
            finally
            {
                // The finally block still runs after the early return for non-paused states. It
                // releases only when the claim succeeded, so a timed-out wait does not signal an
                // event held by another caller.
                if (Controlled != null)
                    m_Logger.DebugFormat("State '{0}' commit for '{1}' serviced", State, Controlled.Name);
                //
                if (claimed)
                    NowReady();
            }
        }
    }
}

using System;
using System.Threading;

using log4net;

using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    public partial class WorkflowController : IWorkflowController
    {
        //
        // Stop current execution
        public void Abort()
        {
            //
            // Timeout value is added to protect against resetting the event
            // while the calling method thread is within execution flow
            //
            bool claimed = false;
            try
            {
                if (Controlled as IFlowControl == null)
                    return;
                //
                m_Logger.DebugFormat("Abort for '{0}' requested", Controlled.Name);

                // Claims the ready event; the finally block releases it even when the abort
                // throws.
                AssertIsReady();
                claimed = true;

                (Controlled as IFlowControl).Abort();
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;

            }
            finally
            {
                // Controlled is checked again because the early return path also runs this block.
                if (Controlled != null)
                    m_Logger.DebugFormat("Abort request for '{0}' serviced", Controlled.Name);
                //
                if (claimed)
                    NowReady();
            }
        }

        //
        // Resume currently paused
        public void Continue()
        {
            //
            // Timeout value is added to protect against resetting the event
            // while the calling method thread is within execution flow
            //
            try
            {
                if (Controlled as IFlowControl == null)
                    return;
                //
                m_Logger.DebugFormat("Resume for '{0}' requested", Controlled.Name);

                // Resume only waits for readiness and never resets the event, so nothing here
                // needs to release it.
                AssertIsReady(false);

                (Controlled as IFlowControl).Continue();
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;

            }
            finally
            {
                if (Controlled != null)
                    m_Logger.DebugFormat("Resume request for '{0}' serviced", Controlled.Name);
            }
        }

        //
        //
        public event FlowControlHandler OnPaused;

        //
        // Pause current execution
        public void Pause()
        {
            //
            // Timeout value is added to protect against resetting the event
            // while the calling method thread is within execution flow
            //
            try
            {
                if (Controlled as IFlowControl == null)
                    return;
                //
                m_Logger.DebugFormat("Pause for '{0}' requested", Controlled.Name);

                // Pause only waits for readiness and never resets the event, so nothing here
                // needs to release it.
                AssertIsReady(false);

                // Marks the pause as requested; CommitState later moves PendingState back to
                // IsPending once the node reports its state.
                PendingState = WorkflowNodeAttributes.IsPausing;
                (Controlled as IFlowControl).Pause();
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;

            }
            finally
            {
                if (Controlled != null)
                    m_Logger.DebugFormat("Pause request for '{0}' serviced", Controlled.Name);
            }
        }

        //
        // Pause current execution for MSec milliseconds
        public void Pause(int MSec)
        {
            try
            {
                if (Controlled as IFlowControl == null)
                    return;
                //
                m_Logger.DebugFormat("Pause ({0} ms) for '{1}' requested", MSec, Controlled.Name);

                AssertIsReady(false);

                PendingState = WorkflowNodeAttributes.IsPausing;
                (Controlled as IFlowControl).Pause(MSec);
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;

            }
            finally
            {
                if (Controlled != null)
                    m_Logger.DebugFormat("Pause request for '{0}' serviced", Controlled.Name);
            }
        }

        public void Validate()
        {
            Validations.NotNull(Controlled, "Invalid controlled node");
        }
    }
}

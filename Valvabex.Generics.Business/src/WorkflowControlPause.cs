using System;

/// <summary>
/// A companion class to the IWorkflowControl. This essentially is a wrapper around the 
/// EventWaitHandle (AutoResetEvent) pair. The trick is to be able to change the Pause
/// amount while a pause is in progress.
/// </summary>
namespace Valvabex.Generics.Business
{
    public class WorkflowControlPause : IFlowControl
    {
        /// <summary>
        /// The resolution of the Wait/Control loop below, where we continiously check for WorkflowStatus requests
        /// and Pause status
        /// </summary>
        protected virtual TimeSpan WaitControlResolution
        {
            get { return TimeSpan.FromMilliseconds(25); }
        }

        protected bool IsActive
        {
            // A pause is active only while Execute is in its wait loop; the rest of the time
            // m_PauseStart is MinValue.
            get { return m_PauseStart != DateTime.MinValue; }
        }

        /// <summary>
        /// Call to reset pause when something has unexpectedly failed and we want to start clean
        /// </summary>
        internal virtual void Reset()
        {
            m_PauseDuration = TimeSpan.FromSeconds(0);
            m_PauseStart = DateTime.MinValue;
            m_Requests.IsReady = false;
        }

        public void Abort()
        {
            m_Requests.Queue(WorkflowStatus.Abort);
        }

        /// <summary>
        /// Allows this sleep to keep extending for a given amount of time, but allows it to shorten as yet-to-come
        /// abort signal arrive.
        /// </summary>
        /// <param name="MSec"></param>
        public void Pause(int MSec)
        {
            // Before Execute starts, a new request replaces the duration. During a pause it only
            // extends the end time and never shortens it.
            TimeSpan pause = TimeSpan.FromMilliseconds(MSec);
            if (!IsActive)
            {
                // Not currently thread sleeping
                m_PauseDuration = pause;
                return;
            }
            else
            {
                DateTime now = DateTime.Now;
                TimeSpan elapsed = now - m_PauseStart;

                // We are currently thread sleeping; only extend if new pause start time + its length is 'further in the future'
                // than the existing pause start time + pause length
                if (now + pause > m_PauseStart + m_PauseDuration)
                {
                    // The new end is now + pause, expressed as a duration from the original start.
                    m_PauseDuration = elapsed + pause;
                }
            }
            // Wakes the loop so it checks the new end time. Because the loop waits with WaitOnAny,
            // this can also be read as a Pause request.
            m_Requests.Queue(WorkflowStatus.Pause);
        }

        public event FlowControlHandler OnPaused;

        public void Pause()
        {
            // A pause of one day stands in for an indefinite pause
            Pause((int)TimeSpan.FromDays(1).TotalMilliseconds);
        }

        public void Continue()
        {
            // Only try to trigger a resume when previously paused
            if (m_Requests.IsReady)
            {
                m_Requests.Queue(WorkflowStatus.Resume);
            }
        }

        /// <summary>
        /// Only responds to Abort requests. Pause and Resume requests are handled dynamically.
        /// Look at observer implementations in the WorkflowControl class above.
        /// </summary>
        public WorkflowStatus Execute()
        {
            lock (this)
            {
                try
                {
                    // Catch abort if previously set (but not executed)
                    if (m_Requests.WaitOne(WorkflowStatus.Abort, TimeSpan.FromSeconds(0)))
                    {
                        return WorkflowStatus.Abort;
                    }

                    // m_PauseDuration initial value is zero, so we check explicitly (for 'W')
                    if (TimeSpan.FromSeconds(0) == m_PauseDuration)
                    {
                        return WorkflowStatus.InProgress;
                    }

                    // Implements a 'W', 'M', or 'W-shaped' (partial 'M') wait; new request start times and augmented
                    // wait lengths are handled when they arrive
                    m_PauseStart = DateTime.Now;
                    WorkflowStatus status = WorkflowStatus.Pause;
                    bool ready_once = false;
                    // Loops every 25 ms until the end time passes or a Resume or Abort request
                    // arrives. A Pause request ends the wait step and loops again.
                    while ((DateTime.Now < (m_PauseStart + m_PauseDuration)) && (status == WorkflowStatus.Pause))
                    {
                        // Notify listeners while paused
                        if (OnPaused != null) OnPaused(null);

                        if (!ready_once) // Signal readiness only once
                        {
                            // Readiness is set only on the first pass, which lets Continue queue a
                            // Resume from then on.
                            ready_once = m_Requests.IsReady = true;
                        }
                        status = m_Requests.WaitOnAny(WaitControlResolution);
                    }

                    // Only interested in broadcasting abort (we know the resume status will happen effectivly
                    // after our command is ended!!!)
                    if (status == WorkflowStatus.Abort)
                    {
                        return status;
                    }
                    // Both a timeout and a resume count as Resume.
                    return WorkflowStatus.Resume;

                }
                finally
                {
                    // Reset clears the duration, start time and readiness, even when the wait
                    // ended early or threw.
                    Reset();
                }

            }
        }

        /*************************
         *  Private members
         *************************/
        private log4net.ILog m_Logger = Valvabex.Generics.Log.Initialize();
        private WorkflowControlRequests m_Requests = new WorkflowControlRequests();
        private TimeSpan m_PauseDuration = TimeSpan.FromSeconds(0);
        private DateTime m_PauseStart = DateTime.MinValue;
    }
}

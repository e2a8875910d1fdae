using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// Holds one wait handle per workflow request (Pause, Resume, Abort) and a readiness flag
/// </summary>
namespace Valvabex.Generics.Business
{
    public class WorkflowControlRequests
    {
        public WorkflowControlRequests()
        {
            // Added "default" wait handle capable of executing an nth number of requests
            m_Requests.Add(WorkflowStatus.Pause, new AutoResetEvent(false));
            m_Requests.Add(WorkflowStatus.Resume, new AutoResetEvent(false));
            m_Requests.Add(WorkflowStatus.Abort, new AutoResetEvent(false));
        }

        public WorkflowStatus WaitOnAny(TimeSpan Duration)
        {
            int waitindex;
            var handles = m_Requests.Values.ToArray();
            waitindex = WaitHandle.WaitAny(handles, Duration);
            if (waitindex != WaitHandle.WaitTimeout)
            {
                // WaitAny returns the lowest signalled index, and Dictionary order follows
                // insertion here, so Pause wins over Resume, and Resume over Abort.
                return m_Requests.Keys.ToArray()[waitindex];
            }
            // A timeout is reported as Pause, which keeps the caller's loop waiting.
            return WorkflowStatus.Pause;
        }

        public bool WaitOne(WorkflowStatus WaitFor, TimeSpan Duration)
        {
            if (!m_Requests.ContainsKey(WaitFor)) return false;
            return m_Requests[WaitFor].WaitOne(Duration);
        }

        public void Queue(WorkflowStatus Request)
        {
            lock (this)
            {
                if (!m_Requests.ContainsKey(Request)) return;
                m_Requests[Request].Set();
            }
        }

        // Use when resuming/setting up for a waiting
        private Dictionary<WorkflowStatus, AutoResetEvent> m_Requests = new Dictionary<WorkflowStatus, AutoResetEvent>();

        // Use when confirming all handles for a wait are queued
        public bool IsReady
        {
            get
            {
                // Reading waits up to 100 ms for the flag, so a caller can block for that long
                // when the flag is not set.
                return m_Ready.WaitOne(TimeSpan.FromMilliseconds(100));
            }
            set
            {
                if (value)
                {
                    m_Ready.Set();
                }
                else
                {
                    m_Ready.Reset();
                }
            }
        }
        private ManualResetEvent m_Ready = new ManualResetEvent(false);
    }
}

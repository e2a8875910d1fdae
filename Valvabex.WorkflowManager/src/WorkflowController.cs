using log4net;

using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.Serialization;

using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    [DataContract(Namespace = "")]
    public partial class WorkflowController : IWorkflowController
    {
        private IWorkflowNode m_Controlled;
        private ILog m_Logger = Valvabex.Generics.Log.Initialize();
        /// <summary>
        /// Starts signalled so the first flow control request or state commit can proceed without
        /// waiting.
        /// </summary>
        private ManualResetEvent m_Ready = new ManualResetEvent(true);

        // Internal flag for execute, pause and resume
        //
        public WorkflowNodeAttributes PendingState
        {
            get;
            protected set;
        }

        // Ensure thread safe
        //
        private void AssertIsReady(Boolean LockContext = true)
        {
            // The lock serialises the wait-and-reset pair, so two callers cannot both see the
            // event set and both claim it.
            lock (m_Ready)
            {
                // Throws if another request still holds the event after WaitOnReadyTimeout; a zero
                // timeout makes this fail at once when busy.
                Validations.IsTrue(m_Ready.WaitOne(WaitOnReadyTimeout), "System is currently waiting on pending tasks");
                // Pass false to only wait for readiness without claiming it; the caller then must
                // not rely on exclusive access.
                if (LockContext)
                    m_Ready.Reset();
            }
        }

        // Execution is possible now
        //
        private void NowReady()
        {
            m_Ready.Set();
        }

        // For pause and abort, give a certain amount of time
        // for flow control interupt to operate
        // for instance, we do not want to reset after an abort
        // when the worker still executing
        //
        [DataMember]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Maximum time to wait on flow control requests")]
        [Category("Runtime")]
        [DisplayName("WaitOnRequestTimeout")]
        public TimeSpan WaitOnReadyTimeout
        {
            get;
            set;
        }
    }
}

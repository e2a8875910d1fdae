/*
 * Base class for a single task that tracks an active flag, a completion flag mirrored into a
 * ManualResetEvent, the last context it ran with and the last error. Run records the context and
 * invokes the abstract Procedure; Continue either reruns with that context or waits for
 * completion.
 */
using System;
using System.Threading;
using Valvabex.Generics;
using Valvabex.Metadata;

namespace Valvabex.Generics.Threading
{
    public abstract class Task : ITask
    {
        private ManualResetEvent m_OnComplete;
        private bool m_IsComplete;
        private bool m_IsActive;
        public event FlowControlHandler OnPaused;

        private volatile Exception m_TaskException;
        protected volatile object TaskContext;

        abstract public void Procedure(object Context);

        abstract public System.Guid ID { get; }
        abstract public string Name { get; }

        abstract public void Pause(int MSec);
        abstract public void Pause();

        protected void TriggerOnPaused(object Context)
        {
            if (OnPaused != null)
                OnPaused(Context);
        }

        /// <summary>
        /// InitCompleted sets only the event's initial state; the IsComplete flag still starts
        /// false.
        /// </summary>
        protected Task(bool InitCompleted)
        {
            m_OnComplete = new ManualResetEvent(InitCompleted);

            m_IsActive = true;
        }

        protected Task()
            : this(false)
        {
        }

        /// <summary>
        /// An exception from Procedure is stored in Error and clears IsActive, but it does not
        /// signal OnComplete.
        /// </summary>
        public virtual void Run(object Context)
        {
            try
            {
                m_IsActive = true;

                TaskContext = Context;

                m_TaskException = null;

                Procedure(Context);

            }
            catch (Exception e)
            {
                m_TaskException = e;
                m_IsActive = false;
            }
        }

        /// <summary>
        /// An unfinished task that is inactive is rerun with the context from its last Run; an
        /// active one blocks on OnComplete with no timeout.
        /// </summary>
        public virtual void Continue()
        {
            if (!IsComplete)
            {
                if (!IsActive)
                {
                    Run(TaskContext);
                }
                else
                {
                    OnComplete.WaitOne();
                }
            }
        }

        public virtual void Abort()
        {
            IsActive = false;
        }

        public virtual bool IsComplete
        {
            get { return m_IsComplete; }
            set
            {
                m_IsComplete = value;

                // Keeps the event in step with the flag, so waiters are released when completion
                // is set and blocked again after a reset.
                if (value)
                    m_OnComplete.Set();
                else
                    m_OnComplete.Reset();
            }
        }

        public virtual bool IsActive
        {
            get { return m_IsActive; }
            set { m_IsActive = value; }
        }

        public ManualResetEvent OnComplete
        {
            get { return m_OnComplete; }
        }

        public virtual Exception Error
        {
            get { return m_TaskException; }
            set { m_TaskException = value; }
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Business
{
    /// <summary>
    /// This class is intended to facilitate the control of the Engine core workflow lifetime
    /// independently of the thread of that workflow. In addition to forgeting a host-level
    /// Abort/Pause mechanism, by also binding to an IMessageHub, it also provides a blocking
    /// "read wait" for a reply from a device command.
    /// 
    /// One (preferred) embodiment of this is lambdas that contain the references/color for methods
    /// that need to block without is being able to, e.g.
    ///     UIApp.WaitingForReady = () => Engine.Control.WaitForMessages( new List<String> { "CPU1>", "CPU2>" ).
    ///     
    /// The caller (e.g. a Flow) the object as
    /// 
    ///     IWorkflowControl IFlowControl
    /// </summary>
    public class WorkflowControl : EventSub, IWorkflowControl
    {
        private IProfiler m_Profiler;
        private IEventPubHub m_EventControl;
        private WorkflowControlWaitOn m_WaitingOn;
        private WorkflowControlPause m_PauseRequest = new WorkflowControlPause();
        private WorkflowStatus m_Status;
        private WorkflowParameters m_Parameters = new WorkflowParameters();
        private log4net.ILog m_Logger = Valvabex.Generics.Log.Initialize();
        private DateTime m_LastOnPauseRelay = DateTime.Now;
        private Exception m_AbortSource;

        public WorkflowControl(IEventPubHub EventControl, IProfiler Profiler)
        {
            // Setup Change From Blocking to Event Driven Waits
            m_PauseRequest.OnPaused += this.PauseEventRelay;

            m_WaitingOn = new WorkflowControlWaitOn(this);
            m_EventControl = EventControl.NotNull("EventControl");
            // Subscribes to both messages and RPC replies, so replies can be queued before anyone
            // waits for them.
            m_EventControl.Subscribe(EventType.Message | EventType.RPCReply, this);
            m_Profiler = Profiler.NotNull("Profiler");

            // the default abort exceptions is an OperationCanceledException
            m_AbortSource = new OperationCanceledException("Abort Requested");
            // The metadata marks the default abort as coming from the application.
            m_AbortSource.AttachData(new Exceptions.ExceptionMetaData() { Origin = Exceptions.ExceptionMetaDataOrigin.App });
        }

        ~WorkflowControl()
        {
            // Only the Message subscription is removed here; the RPCReply one is not.
            m_EventControl.Unsubscribe(EventType.Message, this);
        }

        protected virtual IParameters Parameters
        {
            get { return m_Parameters as IParameters; }
        }

        /// <summary>
        /// Relays the pause notifications upstream (e.g. to the GUI) while paused,
        /// at most once every 300 milliseconds.
        /// </summary>
        /// <param name="Context"></param>
        private void PauseEventRelay(Object Context = null)
        {
            // Relay this changed to the OnPaused event
            if ((OnPaused != null) && ((DateTime.Now - m_LastOnPauseRelay) > TimeSpan.FromMilliseconds(300)))
            {
                m_LastOnPauseRelay = DateTime.Now;
                OnPaused(Context);
            }
        }

        public event FlowControlHandler OnAbort;
        public event FlowControlHandler OnPaused;

        /// <summary>
        /// This is for the use of the Execute method of derived classes to throw an explicit
        /// exception to kill the Workflow thread... but allow for an outside abortion.
        /// </summary>
        public virtual void AssertAbort()
        {
        }

        public virtual void WaitForMessage(String Message)
        {
            // In exclusive mode, where a profiler only measures a run, no waits happen and no
            // message is awaited.
            if (m_Profiler.IsExclusive) return;
            var messages = new[] { Message };
            this.WaitForMessages(messages);
        }

        public virtual String WaitForMessages(IList<String> Messages)
        {
            if (m_Profiler.IsExclusive) return default(String);
            return this.m_WaitingOn.WaitFor(Messages);
        }

        /// <summary>
        /// Call this method to read an RPC reply to a previous question. It blocks until
        /// it gets a reply and thereon returns the object associated with that reply.
        /// </summary>
        /// <param name="Identifier">The RPC question you are waiting for an answer to; any reply matches when omitted</param>
        /// <returns>The reply</returns>
        public virtual Object WaitForRPCReply(Guid? Identifier = null)
        {
            if (m_Profiler.IsExclusive) return default(Object);
            return this.m_WaitingOn.WaitFor(Identifier);
        }


        /// <summary>
        /// The exception describing the abort. Defaults to an OperationCanceledException and
        /// may be replaced by derived or hosting classes.
        /// </summary>
        public virtual Exception AbortSource
        {
            set { m_AbortSource = value; }
            get { return m_AbortSource; }
        }

        public virtual void Abort()
        {
            // Exclusive profiling runs never abort, so neither the broadcast nor OnAbort is
            // raised.
            if (m_Profiler.IsExclusive) return;
            // Lots of things rely on proper IMessage event flow; try to make sure they get this
            // prior to receiving the actions associated with the OnAbort event
            try
            {
                // The abort status goes out before the pause is released, so listeners see it
                // before the workflow thread wakes.
                this.Broadcast(WorkflowStatus.Abort, this.AbortSource.Message);
                m_PauseRequest.Abort();
            }
            finally
            {
                // OnAbort is raised even when the broadcast or the abort request throws.
                if (OnAbort != null) OnAbort(null);
            }
        }

        public virtual void Pause(int MSec)
        {
            PauseRequest(MSec);
            this.Execute();
        }

        public virtual void Pause()
        {
            PauseRequest(int.MaxValue);
            this.Execute();
        }

        public virtual void PauseRequest(int MSec = int.MaxValue)
        {
            // The step is counted before the exclusive check, so profiling runs still add the
            // pause time. An indefinite pause counts as IndefinitePauseStepTime.
            m_Profiler.Increment(ProfilerOperationType.Write, 1, MSec != int.MaxValue ? TimeSpan.FromMilliseconds(MSec) : ProfiledMetrics.IndefinitePauseStepTime);
            if (m_Profiler.IsExclusive) return;
            if (MSec < int.MaxValue)
            {
                var accelerationFactor = 1;
                if (this.Parameters.ContainsKey("WorkflowAccelerationFactor"))
                {
                    accelerationFactor = this.Parameters["WorkflowAccelerationFactor"].AsInt;
                }
                // The pause is shortened by the acceleration factor, for example 1000 ms with
                // factor 4 gives 250 ms. A factor of zero throws DivideByZeroException.
                m_PauseRequest.Pause(MSec/accelerationFactor);

            }
            else
            {
                m_PauseRequest.Pause();
            }
            // For an indefinite pause the message shows it as indefinite and not as int.MaxValue
            // milliseconds.
            this.Broadcast(WorkflowStatus.Pause, String.Format("Pause requested ({0})", TimeSpan.FromMilliseconds(MSec).ToIndefiniteAwareString()));
        }

        public virtual void Continue()
        {
            if (m_Profiler.IsExclusive)
            {
                return;
            }
            this.Broadcast(WorkflowStatus.Pause, "Resume requested");
            // Only has an effect once Execute has signalled readiness; before that the resume is
            // dropped.
            m_PauseRequest.Continue();
        }

        public virtual void Execute()
        {
            try
            {
                // Setup a default state change , in the event we try to read status later
                m_Status = WorkflowStatus.Pause;

                // Dynamically change the state based upon another Pause request
                m_Status = m_PauseRequest.Execute();
            }
            finally
            {
                // Abort and Faulted go to AssertAbort, which derived classes override to throw;
                // Resume is reported and then becomes InProgress.
                switch (m_Status)
                {
                    case WorkflowStatus.Faulted:
                    case WorkflowStatus.Abort:
                        Broadcast(WorkflowStatus.InProgress, "Aborted");
                        this.AssertAbort();
                        break;

                    case WorkflowStatus.Resume:
                        Broadcast(WorkflowStatus.InProgress, "Resumed");
                        m_Status = WorkflowStatus.InProgress;
                        break;
                }
            }
        }

        public virtual void Reset()
        {
            m_PauseRequest.Reset();
        }

        public WorkflowStatus Status { get { return m_Status; } }
        public IProfiler Profiler
        {
            get { return m_Profiler; }
        }

        protected override void EventHandler(Object Sender, EventType Type, Event Payload)
        {
            // Hide WorkflowControl Status messages
            if (Sender == this) return;
            m_WaitingOn.EventHandler(Sender, Type, Payload);
        }

        protected virtual void Broadcast(WorkflowStatus Status, String Message)
        {
            ITimeStamped StatusMessage = new TimeStampedMessage(Message);
            // A pause sent while messages are awaited carries the awaited strings in place of the
            // text.
            if (Status == WorkflowStatus.Pause)
            {
                var ToMessage = m_WaitingOn.WaitingFor as IList<string>;
                if (ToMessage != null)
                {
                    StatusMessage = new TimeStampedParameters(ToMessage.ToArray());
                }
            }
            m_EventControl.Publish( /*From*/ m_EventControl, /*Event*/ new Event(EventType.Status, Status, StatusMessage) );
        }
    }
}

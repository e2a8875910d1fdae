using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Business
{
    /// <summary>
    /// Encapsulates all information required for the IWorkflowControl.WaitFor* methods to operate.
    /// Pairs with a IWorkflowControl object and provides a EventHandler method for use with that 
    /// object's event upstream.
    /// </summary>
    internal sealed class WorkflowControlWaitOn
    {
        private IWorkflowControl m_Control;
        private object m_WaitingFor;
        private object m_Matched;
        private log4net.ILog m_Logger = Valvabex.Generics.Log.Initialize();
        /// <summary>
        /// Holds RPC replies that arrive while nothing is awaited, keyed by reply ID, so a later
        /// WaitFor for that ID returns at once.
        /// </summary>
        private Dictionary<Guid, Object> m_Pending = new Dictionary<Guid, Object>();

        /// <summary>
        /// At construction, pair this WaitOn object with the IWorkflowControl object.
        /// Expose the Control's event handler for use with that class' upstream objects.
        /// </summary>
        /// <param name="Control"></param>
        public WorkflowControlWaitOn(IWorkflowControl Control)
        {
            // The control is held to pause and resume the waiting workflow thread from the event
            // handlers.
            m_Control = Validations.NotNull(Control, "Control");
            Reset();
        }

        /// <summary>
        /// Call to cleanup local objects for another round of waiting 
        /// </summary>
        public void Reset()
        {
            // Clearing here also drops replies queued during the wait that has just ended.
            m_Pending.Clear();
            m_WaitingFor = null;
        }

        /// <summary>
        /// When the Control is waiting for something, this property indicates the object for filtering incoming events.
        /// When the Control is not waiting for anything, this property will return null.
        /// </summary>
        public object WaitingFor
        {
            get { return m_WaitingFor; }
        }

        /// <summary>
        /// Called by IWorkflowControl as part of the IFlowControlMessages interface implementation.
        /// This method effectively pauses the Workflow engine until one of the input message strings
        /// is received on the local IWorkflowControl object's subscription to the IMessageHub event.
        /// </summary>
        /// <param name="Messages">Messages to wait for</param>
        /// <returns>The message received</returns>
        /// <remarks>
        ///     This implementation is detection of EventType.Message based
        /// </remarks>
        public string WaitFor(IList<string> Messages)
        {
            try
            {
                this.m_WaitingFor = Messages;
                this.m_Matched = null;

                this.m_Logger.DebugFormat("Waiting for messages: {0}", Messages);
                // Blocks until a matching message calls Continue, an abort, or the pause times
                // out.
                this.m_Control.Pause();

                // see if we timed out 
                var sreturn = this.m_Matched as string;
                // A null result means the pause ended with no match, through timeout or abort.
                if (!string.IsNullOrEmpty(sreturn))
                {
                    this.m_Logger.DebugFormat("'{0}' message received", sreturn);
                }
                return sreturn;
            }
            finally { this.Reset(); }
        }

        /// <summary>
        /// Called by WorkflowControl as part of the IFlowControlMessages interface implementation.
        /// This method effectively pauses the Workflow engine until a reply for an RPC question
        /// is recevied by WorkflowControl on the IRPCHub callback. This method implements a blocking
        /// implementation that does not return until a matching reply is received.
        /// </summary>
        /// <param name="RPCID">RPC identifier to wait for; any reply matches when omitted</param>
        /// <returns>The reply</returns>
        public object WaitFor(Guid? RPCID = null)
        {
            try
            {
                // Guid.Empty means any reply will match.
                this.m_WaitingFor = RPCID != null ? RPCID.Value : Guid.Empty;
                this.m_Matched = null;

                this.m_Logger.DebugFormat("Waiting for RPC '{0}' reply", this.m_WaitingFor);

                // A reply can come in before the wait starts; if it was queued, return it without
                // pausing.
                if (m_Pending.ContainsKey((Guid)this.m_WaitingFor))
                {
                    this.m_Matched = this.m_Pending[(Guid)this.m_WaitingFor];
                }
                else
                {
                    this.m_Matched = null;
                    this.m_Control.Pause();
                }

                // see if we timed out 
                return this.m_Matched;
            }
            finally { this.Reset(); }
        }


        private void EventHandleForMessageEvents(Object Sender, Event Payload)
        {
            var message = Payload.Content as TimeStampedMessage;
            var messages = this.m_WaitingFor as IList<string>;
            // Only a TimeStampedMessage whose text is exactly one of the awaited strings matches;
            // anything else is ignored.
            if ((messages != null) && (message != null) && messages.Contains(message.Message))
            {
                m_Matched = message.Message;
                // Clearing WaitingFor stops a second message from matching again before the waiter
                // resumes.
                m_WaitingFor = null;

                m_Logger.DebugFormat("Event message '{0}' matched!", message.Message);
                m_Control.Continue();
            }
        }

        private void EventHandleForRPCReplyEvents(Object Sender, Event Payload)
        {
            var reply = Payload.Content as TimeStampedRPCReply;
            if (m_WaitingFor is Guid)
            {
                // Only an RPC wait holds a Guid; during a message wait the reply is queued.
                var id = (Guid)this.m_WaitingFor;
                // A reply matches when any reply is accepted or when its ID equals the awaited ID.
                switch (id == Guid.Empty || id == reply.ID)
                {
                    case true:
                        m_Logger.DebugFormat("Event RPC reply matched!");
                        m_Matched = reply.Reply;
                        // Queued replies are dropped once one reply matches.
                        m_Pending.Clear();
                        m_Control.Continue();
                        break;
                }
            }
            else
            {
                // Queued up RPC replies that might have arrived even before we asked the devcie 
                m_Pending.Add(reply.ID, reply.Reply);
            }
            return;
        }

        public void EventHandler(Object Sender, EventType Type, Event Payload)
        {
            this.m_Logger.DebugFormat("Control received '{0}' event", Type);
            // Dispatch uses the payload's own type; the Type argument is used only for logging.
            switch (Payload.Type)
            {
                case EventType.Message:
                    this.EventHandleForMessageEvents(Sender, Payload);
                    break;

                case EventType.RPCReply:
                    this.EventHandleForRPCReplyEvents(Sender, Payload);
                    break;
            }
        }
    }
}

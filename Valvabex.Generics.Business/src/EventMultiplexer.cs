/*
 * Extends the publish hub to forward events. After its own subscribers, each linked multiplexer
 * not yet on the event's publish trail receives the event. Then the wait handle of every flag
 * contained in the event's Type is signalled, along with the handle for its Status. Links go one
 * way unless FullDuplex asks the other side to link back. Handler lets it subscribe to another hub
 * and republish what it receives.
 */
using Valvabex.Generics.Collections;
using Valvabex.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Business
{
    public class EventMultiplexer : EventPubHub, IEventMultiplexer
    {
        private readonly List<IEventMultiplexer> m_Multiplexers = new List<IEventMultiplexer>();

        public virtual void Multiplex(IEventMultiplexer Multiplexer, EventMultiplexerFlow Flow = EventMultiplexerFlow.HalfDuplex)
        {
            // The link-back happens only on a fresh link. When the partner calls back, it finds
            // this link already present and stops, so the calls do not recurse. The call runs
            // outside the lock.
            bool linkBack = false;
            lock (m_Multiplexers)
            {
                if (!(m_Multiplexers.Contains(Multiplexer)))
                {
                    m_Multiplexers.Add(Multiplexer);
                    linkBack = (EventMultiplexerFlow.FullDuplex == Flow);
                }
            }
            if (linkBack)
            {
                Multiplexer.Multiplex(this, Flow);
            }
        }

        /// <summary>
        /// Removes only this side's link; a full-duplex partner keeps its link back.
        /// </summary>
        public virtual void Unmultiplex(IEventMultiplexer Multiplexer)
        {
            lock (m_Multiplexers)
            {
                if ((m_Multiplexers.Contains(Multiplexer)))
                {
                    m_Multiplexers.Remove(Multiplexer);
                }
            }
        }

        public override void Publish(object Sender, Event Payload)
        {
            // The trail check returns at once if this multiplexer already handled the event, which
            // ends cycles between linked multiplexers.
            if (HasAlreadyPublished(Payload)) { return; }

            PublishToSubscribers(Sender, Payload);

            // Targets are copied under the lock and called outside it, so a target that links or
            // unlinks during its Publish does not change the list being enumerated.
            List<IEventMultiplexer> mux = new List<IEventMultiplexer>();
            lock (m_Multiplexers)
            {
                foreach (var m in m_Multiplexers)
                {
                    if (!(Payload.HasBeenPublishedBy(m)))
                    {
                        mux.Add(m);
                    }
                }
            }

            foreach (var m in mux)
            {
                m.Publish(Sender, Payload);
            }

            // As in delivery, every enum value contained in Type is signalled, so a combined flag
            // value wakes the waiters on each of its flags; Status is indexed by its exact value.
            foreach (var t in m_EventTypeNotifications.Keys.Where(k => (k & Payload.Type) == k)) { m_EventTypeNotifications[t].Set(); }
            m_WorkflowNotifications[Payload.Status].Set();
        }

        public int MultiplexerCount
        {
            get { lock (m_Multiplexers) { return m_Multiplexers.Count; } }
        }

        protected virtual void EventHandler(object Sender, EventType Type, Event Payload)
        {
            // The copy has a fresh ID and an empty trail, so the cycle check here does not reject
            // it. Its Source names this class.
            Publish(Sender, new Event(Type, Payload.Status, Payload.Content));
        }

        public EventHandler Handler
        {
            get { return EventHandler; }
        }

        public ExecutionType HandlerExecution
        {
            get { return ExecutionType.SyncHandler; }
        }

        private readonly EventNotifications<WorkflowStatus> m_WorkflowNotifications = new EventNotifications<WorkflowStatus>();
        private readonly EventNotifications<EventType> m_EventTypeNotifications = new EventNotifications<EventType>();

        public EventNotifications<WorkflowStatus> WorkflowNotifications
        {
            get { return m_WorkflowNotifications; }
        }

        public EventNotifications<EventType> EventTypeNotifications
        {
            get { return m_EventTypeNotifications; }
        }
    }
}

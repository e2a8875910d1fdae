/*
 * Keeps a bounded, ordered history of events in a thread-safe list. When an event with an existing
 * ID arrives, its old entry is replaced; when the count goes over the limit, the oldest entry is
 * dropped. A Guid-to-position dictionary finds existing entries and is rebuilt whenever positions
 * shift. Added events that are not System events are forwarded through an owned EventMultiplexer,
 * and the subscription and linking members delegate to it. Publish filters incoming events and, on
 * a Finish status, prunes the log first.
 */
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Generics.Collections;
using Valvabex.Metadata;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
    /// <summary>
    /// Optional boolean setting, read once by the static constructor; when it is absent,
    /// LogDebugEvents stays false.
    /// </summary>
    [Contains(Key = "EventLog.LogsDebugEvents", Type = typeof(bool), Optional = true)]
    class EventLogConfig : ParameterList
    { }

    [CollectionDataContract(Namespace = "")]
    public class EventLog : ThreadSafeList<Event>, IEventMultiplexer, IOptimizeable
    {
        /// <summary>
        /// Shared by all instances and set once per process.
        /// </summary>
        protected static bool LogDebugEvents;

        static EventLog()
        {
            EventLogConfig ps = new EventLogConfig();
            Configuration.Retrieve(ps);
            if (ps.ContainsKey("EventLog.LogsDebugEvents"))
            {
                LogDebugEvents = (bool)ps["EventLog.LogsDebugEvents"].Value;
            }
        }

        public EventLog()
            : this(2048)
        {
        }

        private readonly EventMultiplexer m_EventMultiplexer = new EventMultiplexer();
        private readonly ILog m_Logger = Log.Initialize();

        private readonly Dictionary<Guid, int> m_EventIndexer = new Dictionary<Guid, int>();

        /// <summary>
        /// MaxCount must be positive; zero or a negative value fails the IsTrue check.
        /// </summary>
        public EventLog(int MaxCount)
        {
            EventLogMaxCount = MaxCount;
            Validations.IsTrue(EventLogMaxCount > 0, "MaxDepth");
        }

        [DataMember]
        private int EventLogMaxCount { get; set; }

        /// <summary>
        /// RemoveAt shifts later positions, so the indexer is rebuilt after a trim or a
        /// replacement.
        /// </summary>
        public void Add(Event ToLog)
        {
            // A known ID removes the old entry, so the new event goes to the end. A new ID records
            // its future position, which is Count before the append. Example: with limit 3 and A,
            // B, C at positions 0 to 2, adding D puts it at 3 and trims A. The rebuild then maps
            // B, C and D to 0, 1 and 2.
            int index = 0;
            bool removed = false;
            if (m_EventIndexer.TryGetValue(ToLog.ID, out index))
            {
                RemoveAt(index);
                removed = true;
            }
            else
            {
                m_EventIndexer.Add(ToLog.ID, Count);
            }

            base.Add(ToLog);

            if (Count > EventLogMaxCount)
            {
                RemoveAt(0);
                removed = true;
            }
            if (removed)
            {
                RebuildIndex();
            }
            // System events are stored but not forwarded to subscribers or linked multiplexers.
            if (!(ToLog.Type.HasFlag(EventType.System)))
            {
                m_EventMultiplexer.Publish(this, ToLog);
            }
        }

        /// <summary>
        /// Maps each ID to its current list position; if an ID appears twice, the later position
        /// wins.
        /// </summary>
        private void RebuildIndex()
        {
            m_EventIndexer.Clear();
            int position = 0;
            foreach (Event e in this)
            {
                m_EventIndexer[e.ID] = position++;
            }
        }

        public virtual void Subscribe(EventType SubscribeTo, IEventSub Subscriber)
        {
            m_EventMultiplexer.Subscribe(SubscribeTo, Subscriber);
        }

        public virtual void Unsubscribe(EventType UnsubscribeFrom, IEventSub Subscriber)
        {
            m_EventMultiplexer.Unsubscribe(UnsubscribeFrom, Subscriber);
        }

        public int SubscriptionCount
        {
            get
            {
                return m_EventMultiplexer.SubscriptionCount;
            }
        }

        public void Multiplex(IEventMultiplexer Multiplexer, EventMultiplexerFlow Flow = EventMultiplexerFlow.HalfDuplex)
        {
            m_EventMultiplexer.Multiplex(Multiplexer, Flow);
        }

        public void Unmultiplex(IEventMultiplexer Multiplexer)
        {
            m_EventMultiplexer.Unmultiplex(Multiplexer);
        }

        public int MultiplexerCount
        {
            get { return m_EventMultiplexer.MultiplexerCount; }
        }

        public EventHandler Handler
        {
            get { return m_EventMultiplexer.Handler; }
        }

        public ExecutionType HandlerExecution
        {
            get { return m_EventMultiplexer.HandlerExecution; }
        }

        public void Publish(object Sender, Event Payload)
        {
            // Debug events pass only when the configuration enables them; any event carrying
            // System or Progress is never logged through Publish.
            if (!LogDebugEvents && ((Payload.Type & EventType.Debug) == EventType.Debug)) { return; }
            if ((Payload.Type & EventType.System) == EventType.System ||
                (Payload.Type & EventType.Progress) == EventType.Progress) { return; }
            // Pruning happens before the Finish event is added, so that event itself survives the
            // pass.
            if (Payload.Status == WorkflowStatus.Finish) { Optimize(); }
            Add(Payload);
        }

        public Guid ID
        {
            get { return m_EventMultiplexer.ID; }
        }

        public EventNotifications<WorkflowStatus> WorkflowNotifications
        {
            get { return m_EventMultiplexer.WorkflowNotifications; }
        }

        public EventNotifications<EventType> EventTypeNotifications
        {
            get { return m_EventMultiplexer.EventTypeNotifications; }
        }

        /// <summary>
        /// Drops events whose Type is exactly Data; events that combine Data with other flags are
        /// kept. The result is re-added without publishing and the index is regenerated.
        /// </summary>
        public void Optimize()
        {
            if (Count == 0) { return; }
            // Kept events are first gathered in a scratch log, so this list can be cleared
            // afterwards. Refilling through base.Add skips the replace and trim steps of Add.
            EventLog optimized = new EventLog();
            foreach (Event e in this)
            {
                if (e.Type != EventType.Data)
                {
                    optimized.Add(e);
                }
            }
            m_EventIndexer.Clear();
            Clear();
            foreach (Event e in optimized)
            {
                base.Add(e);
            }
            RebuildIndex();
        }

        /// <summary>
        /// Clears the list and the index together, so a later Add with an old ID is treated as new.
        /// </summary>
        public void Flush()
        {
            if (Count == 0) { return; }
            m_EventIndexer.Clear();
            Clear();
        }
    }
}

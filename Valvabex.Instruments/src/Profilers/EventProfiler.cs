/*
 * Counts events: once subscribed to an event source, every delivered event runs EventHandler.
 * EventHandler adds one exclusive operation to this profiler's own counters, whatever the sender,
 * type or payload.
 */
using System;
using Valvabex.Metadata;
using Valvabex.Generics.Business;
using Valvabex.Generics;

namespace Valvabex.Instruments.Profilers
{
    /// <summary>
    /// Profile 
    /// </summary>
    public class EventProfiler : ComponentProfiler, IEventSub
    {
        public EventProfiler(IInstrument HostProxy)
            : base(HostProxy)
        {
        }

        protected void EventHandler(Object Sender, EventType Type, Event Payload)
        {
            // The step is always 1, so the count equals the number of events received.
            Increment(ProfilerOperationType.Exclusive, 1);
        }

        #region IEventSub Members

        public Generics.Business.EventHandler Handler
        {
            get { return EventHandler; }
        }

        public ExecutionType HandlerExecution
        {
            get { return ExecutionType.Synchronious; }
        }
        #endregion IEventSub Memebers
    }
}

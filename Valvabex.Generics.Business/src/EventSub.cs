/*
 * Base class for subscribers. A hub stores the Handler delegate, which is bound to the subclass's
 * EventHandler, and HandlerExecution chooses whether that handler runs on a task or inline.
 */
using System;
using Valvabex.Metadata;

namespace Valvabex.Generics.Business
{
    public abstract class EventSub : IEventSub
    {
        protected EventSub()
        { }

        protected abstract void EventHandler(object Sender, EventType Type, Event Payload);

        public EventHandler Handler
        {
            get { return EventHandler; }
        }

        public virtual ExecutionType HandlerExecution { get; set; }
    }
}

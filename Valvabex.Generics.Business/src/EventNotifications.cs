/*
 * Maps each value of an enum to an auto-reset wait handle, unset by default, so threads can block
 * until a publisher signals that value. Each successful wait consumes one signal.
 */
using Valvabex.Metadata;
using System;
using System.Collections.Generic;

namespace Valvabex.Generics.Business
{
    public class EventNotifications<TEnum> : Dictionary<TEnum, System.Threading.AutoResetEvent> where TEnum : struct
    {
        public EventNotifications() : this(false)
        {
        }

        public EventNotifications(bool InitValue)
        {
            Clear();
            foreach (var k in Enum.GetValues(typeof(TEnum)))
            {
                // Enum members that share a value share one event.
                if (!ContainsKey((TEnum)k)) Add((TEnum)k, new System.Threading.AutoResetEvent(InitValue));
            }
        }

        public virtual bool WaitOne(TEnum WaitFor, TimeSpan Timeout)
        {
            // Returns false if the timeout elapses with no signal.
            return this[WaitFor].WaitOne(Timeout);
        }

        public bool WaitOne(TEnum WaitFor)
        {
            return this[WaitFor].WaitOne();
        }
    }
}

/*
 * Extends the producer-consumer collection contract with clearing, single and bulk adds and
 * dequeueing. It signals each enqueue in two ways: through an event, and through an AutoResetEvent
 * that consumers can wait on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Valvabex.Generics.Collections
{
    public interface IThreadSafeQueue<TValue>: IProducerConsumerCollection<TValue>
    {
        void Clear();
        void Add(TValue ToAdd);
        void Add(IEnumerable<TValue> ToAdd);
        bool TryDequeue(out TValue Dequeued);
        
        event EventHandler OnEnqueue;
        AutoResetEvent OnEnqueueEvent { get; }
    }
}

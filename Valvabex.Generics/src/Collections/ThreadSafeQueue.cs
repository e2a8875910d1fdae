/*
 * Concurrent queue that rejects null items. After each Enqueue made through this class it raises
 * OnEnqueue and sets OnEnqueueEvent, so waiting consumers can wake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
namespace Valvabex.Generics.Collections
{
    public class ThreadSafeQueue<TValue> : ConcurrentQueue<TValue>, IThreadSafeQueue<TValue>
    {
        public event EventHandler OnEnqueue;
        /// <summary>
        /// Because this is an AutoResetEvent, each Set releases one waiting thread and then resets,
        /// so several enqueues before a wait leave only a single signal.
        /// </summary>
        public AutoResetEvent OnEnqueueEvent {
            get;
            private set;
        }
        public ThreadSafeQueue()
        {
            OnEnqueueEvent = new AutoResetEvent(false);
        }
        public virtual void Clear()
        {
            // The loop condition itself does the dequeuing, repeating until TryDequeue finds the
            // queue empty.
            TValue _Dequeued;
            do {
            } while (TryDequeue(out _Dequeued));
        }
        public virtual void Add(TValue ToAdd)
        {
            Validations.NotNull(ToAdd, "ToAdd");
            Enqueue(ToAdd);
        }
        public virtual void Add(IEnumerable<TValue> ToAdd)
        {
            Validations.NotNull(ToAdd, "ToAdd");
            foreach (TValue _Value in ToAdd)
                Add(_Value);
        }
        public TValue this[int Index] { get { return this.ToArray()[Index]; } }
        /// <summary>
        /// This hides rather than overrides ConcurrentQueue.Enqueue, so a call made through a
        /// ConcurrentQueue reference skips the null check and both notifications.
        /// </summary>
        public void Enqueue(TValue ToAdd)
        {
            Validations.NotNull(ToAdd, "ToAdd");
            base.Enqueue(ToAdd);
            if (OnEnqueue != null)
                OnEnqueue(this, new EventArgs());
            OnEnqueueEvent.Set();
        }
        #region IThreadSafeQueue<TValue> Members
        bool IThreadSafeQueue<TValue>.TryDequeue(out TValue Dequeued)
        {
            return TryDequeue(out Dequeued);
        }
        #endregion
    }
}

/*
 * Wraps a Dictionary so that each member touching it takes a lock on the wrapper instance, which
 * makes callers read and change it one at a time. Because the lock object is the public instance,
 * outside code locking the same object joins that serialisation. Keys, Values and enumeration
 * return list copies made inside the lock. Callers therefore iterate a snapshot that later writes
 * leave unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Collections
{
    /// <summary>
    /// Dictionary guarded by a lock on the instance itself; enumerating walks a copy taken under
    /// the lock.
    /// </summary>
    public class ThreadSafeDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> m_Dictionary = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            // Throws KeyNotFoundException for an absent key; TryGetValue is the non-throwing read.
            get { lock (this) return m_Dictionary[key]; }
            set { lock (this) m_Dictionary[key] = value; }
        }

        public ICollection<TKey> Keys { get { lock (this) return m_Dictionary.Keys.ToList(); } }

        public ICollection<TValue> Values { get { lock (this) return m_Dictionary.Values.ToList(); } }

        public int Count { get { lock (this) return m_Dictionary.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value) { lock (this) m_Dictionary.Add(key, value); }

        /// <summary>
        /// Delegates to the locking Add, so a duplicate key throws ArgumentException as it does
        /// there.
        /// </summary>
        public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }

        public void Clear() { lock (this) m_Dictionary.Clear(); }

        public bool Contains(KeyValuePair<TKey, TValue> item) { lock (this) return ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).Contains(item); }

        public bool ContainsKey(TKey key) { lock (this) return m_Dictionary.ContainsKey(key); }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { lock (this) ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).CopyTo(array, arrayIndex); }

        public bool Remove(TKey key) { lock (this) return m_Dictionary.Remove(key); }

        public bool Remove(KeyValuePair<TKey, TValue> item) { lock (this) return ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).Remove(item); }

        public bool TryGetValue(TKey key, out TValue value) { lock (this) return m_Dictionary.TryGetValue(key, out value); }

        /// <summary>
        /// ToList runs inside the lock, so the returned enumerator walks that copy after the lock
        /// is released.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { lock (this) return m_Dictionary.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

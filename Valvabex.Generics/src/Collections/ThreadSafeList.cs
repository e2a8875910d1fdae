/*
 * List wrapper that guards a private List with lock(this) in every member. Writes and single
 * lookups act on the live list under the lock. The indexer getter, CopyTo and both enumerators
 * instead work on an Export, which is the result of CloneFactory.Clone on the list, taken under
 * the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Valvabex.Generics.Collections
{
    public class ThreadSafeList<TValue> : IList<TValue>
        where TValue : ICloneable
    {
        private List<TValue> m_List = new List<TValue>();
        public IList<TValue> Export()
        {
            lock (this) {
                return CloneFactory.Clone<TValue>(m_List);
            }
        }
        #region IList<TValue> Members
        public int IndexOf(TValue item)
        {
            lock (this) {
                return m_List.IndexOf(item);
            }
        }
        public void Insert(int index, TValue item)
        {
            lock (this) {
                m_List.Insert(index, item);
            }
        }
        public void RemoveAt(int index)
        {
            lock (this) {
                m_List.RemoveAt(index);
            }
        }
        /// <summary>
        /// Each read builds a whole Export and then indexes it, so a loop of n indexed reads makes
        /// n Exports.
        /// </summary>
        public TValue this[int index] {
            get { return Export()[index]; }
            set { lock (this) m_List[index] = value; }
        }
        #endregion
        #region ICollection<TValue> Members
        public void Add(TValue item)
        {
            lock (this) {
                m_List.Add(item);
            }
        }
        public void Clear()
        {
            lock (this) {
                m_List.Clear();
            }
        }
        public bool Contains(TValue item)
        {
            lock (this) {
                return m_List.Contains(item);
            }
        }
        public void CopyTo(TValue[] array, int arrayIndex)
        {
            Export().CopyTo(array, arrayIndex);
        }
        public int Count {
            get { lock (this) return m_List.Count; }
        }
        public bool IsReadOnly {
            get { return false; }
        }
        public bool Remove(TValue item)
        {
            lock (this) {
                return m_List.Remove(item);
            }
        }
        #endregion
        #region IEnumerable<TValue> Members
        /// <summary>
        /// Walks the Export taken under the lock, not the live list, so the lock is not held while
        /// the caller enumerates.
        /// </summary>
        public IEnumerator<TValue> GetEnumerator()
        {
            return Export().GetEnumerator();
        }
        #endregion
        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Export().GetEnumerator();
        }
        #endregion

    }
}

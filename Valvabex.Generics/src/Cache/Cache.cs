/*
 * Keeps values in a lock-guarded dictionary in front of a provider and stamps each stored value
 * with an expiration time. Reading through the indexer returns a fresh cached value, or else calls
 * Provider.Read and stores the result. Writing skips the provider when the fresh cached value
 * already equals the new one; otherwise it calls Provider.Write and stores the value. Hits and
 * Misses count these outcomes, and Flush drops entries.
 */
using System;
using System.Collections.Generic;
using System.Web;
namespace Valvabex.Generics.Cache
{
    public abstract class Cache<TKey, TValue> : ICache<TKey, TValue>, ICacheMetrics
        where TKey : CachedKey
        where TValue : ICached
    {
        private Dictionary<TKey, TValue> m_Storage = new Dictionary<TKey, TValue>();
        private Boolean m_Active;
        public Cache()
        {
            // This calls the derived class's override setter before the derived constructor body
            // runs, and a derived constructor may set the value again.
            this.CacheStaleThreshold = TimeSpan.FromSeconds(30.0);
            this.Active = true;
        }
        public abstract System.TimeSpan CacheStaleThreshold { get; protected set; }
        public abstract ICacheProvider<TKey, TValue> Provider { get; protected set; }
        /// <summary>
        /// A null Keys clears every entry and resets both counters. A key list removes only the
        /// keys present and leaves the counters untouched.
        /// </summary>
        public virtual void Flush(IEnumerable<TKey> Keys = null)
        {
            lock (m_Storage) {
                if (Keys == null) {
                    m_Storage.Clear();
                    Hits = 0;
                    Misses = 0;
                    return;
                }
                foreach (TKey _Key in Keys)
                    if (m_Storage.ContainsKey(_Key))
                        m_Storage.Remove(_Key);
            }
        }
        /// <summary>
        /// Returns a copy of the keys taken under the lock, so enumerating it is safe from
        /// concurrent changes.
        /// </summary>
        public virtual IEnumerable<TKey> Keys {
            get {
                lock (m_Storage)
                    return new List<TKey>(m_Storage.Keys);
            }
        }
        /// <summary>
        /// Tests every stored value against Criteria without checking expiration, so expired
        /// entries can match.
        /// </summary>
        public virtual IEnumerable<TKey> Query(ICacheQuery Criteria)
        {
            lock (m_Storage) {
                List<TKey> _Result = new List<TKey>();
                foreach (TKey _Key in m_Storage.Keys) {
                    TValue _Value;
                    if (m_Storage.TryGetValue(_Key, out _Value) && Criteria.Matches(_Value))
                        _Result.Add(_Key);
                }
                return _Result;
            }
        }
        /// <summary>
        /// Goes through the indexer for each key, so each stale or absent key triggers a provider
        /// read and counts as a hit or a miss.
        /// </summary>
        public virtual IEnumerable<TValue> Query(IEnumerable<TKey> Keys)
        {
            List<TValue> _Result = new List<TValue>();
            foreach (TKey _Key in Keys)
                _Result.Add(this[_Key]);
            return _Result;
        }
        protected virtual void Store(TKey Key, TValue Value)
        {
            Validations.NotNull(Value, "Value");
            // The value itself is stamped. With the thirty-second threshold, a value stored at
            // time T counts as fresh through T+30s inclusive, because Retrieve compares with >=.
            Value.ExpirationTime = DateTime.Now + CacheStaleThreshold;
            lock (m_Storage) {
                if (m_Storage.ContainsKey(Key))
                    m_Storage[Key] = Value;
                else
                    m_Storage.Add(Key, Value);
            }
        }
        protected virtual Boolean Retrieve(TKey Key, out TValue Value)
        {
            Value = default(TValue);
            if (!Active)
                return false;
            // Locks on m_Storage, so this read excludes Store and
            // Flush.
            lock (m_Storage) {
                // An expired entry stays in the dictionary but reports false, so the indexer
                // rereads it from the provider and overwrites it.
                if (m_Storage.TryGetValue(Key, out Value))
                    return Value.ExpirationTime >= DateTime.Now;
            }
            return false;
        }
        public virtual TValue this[TKey Key] {
            get {
                TValue _Value;
                if (Active && Retrieve(Key, out _Value)) {
                    Hits++;
                    return _Value;
                } else
                    Misses++;
                Validations.NotNull(Provider, "CacheProvider");
                _Value = Provider.Read(Key);
                Store(Key, _Value);
                return _Value;
            }
            set {
                TValue _Value;
                // An equal fresh value counts as a hit and returns without calling Provider.Write
                // or renewing the expiration time.
                if (Active && Retrieve(Key, out _Value) && value.Equals(_Value)) {
                    Hits++;
                    return;
                } else
                    Misses++;
                Validations.NotNull(Provider, "CacheProvider");
                Provider.Write(Key, value);
                Store(Key, value);
            }
        }
        public virtual Boolean Active {
            get { return m_Active; }
            set { lock (this) m_Active = value; }
        }
        public virtual Int32 Hits { get; protected set; }
        public virtual Int32 Misses { get; protected set; }
    }
}

/*
 * Declares a cache that maps CachedKey keys to ICached values. It offers indexer access, key
 * enumeration, queries by criteria or by keys, flushing, an active switch, and hit and miss counts
 * inherited from ICacheMetrics.
 */
using System;
using System.Collections.Generic;

namespace Valvabex.Generics.Cache
{
    public interface ICache<TKey, TValue>: ICacheMetrics
        where TKey: CachedKey
        where TValue: ICached
    {
        TValue this[TKey Key] { get; set; }
        IEnumerable<TKey> Keys { get; }
        IEnumerable<TKey> Query(ICacheQuery Criteria);
        IEnumerable<TValue> Query(IEnumerable<TKey> Keys);
        void Flush(IEnumerable<TKey> Keys = null);
        TimeSpan CacheStaleThreshold { get; }
        ICacheProvider<TKey, TValue> Provider { get; }
        bool Active { get; set; }
    }
}

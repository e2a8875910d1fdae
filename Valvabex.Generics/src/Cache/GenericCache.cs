/*
 * Fixes the cache to CachedKey keys and Cached values, sets a thirty-second staleness window and
 * requires a non-null provider at construction.
 */
using System;
namespace Valvabex.Generics.Cache
{
    public abstract class GenericCache : Cache<CachedKey, Cached>
    {
        protected GenericCache(ICacheProvider<CachedKey, Cached> CacheProvider)
        {
            CacheStaleThreshold = TimeSpan.FromSeconds(30.0);
            Provider = Validations.NotNull(CacheProvider, "CacheProvider");
        }
        public override TimeSpan CacheStaleThreshold { get; protected set; }
        public override ICacheProvider<CachedKey, Cached> Provider { get; protected set; }
    }
}

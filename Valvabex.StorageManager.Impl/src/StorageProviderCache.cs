using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;
namespace Valvabex.StorageManager.Impl
{
    using System.Linq;

    /// <summary>
    /// Custom cache operations on Storage Provider Items and IDLists
    /// </summary>
    internal static class StorageProviderCacheExtensions
    {
        #region Cacheable
        /// <summary>
        /// Whether given item can be cached
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        public static bool IsCacheable(this IStoredItem Item)
        {
            // Every item is currently cacheable; AddToCache still checks, so a rule added here
            // applies to all store paths.
            return true;
        }
        #endregion Cacheable
    }

    /// <summary>
    /// Adds caching to Storage Providers
    /// </summary>
    /// <typeparam name="TStorageProvider"></typeparam>
    internal class StorageProviderCache<TStorageProvider> : IStorageProvider where TStorageProvider : IStorageProvider
    {
        /// <summary>
        /// Static association of Query Caches to Storage Providers
        /// </summary>
        private static Dictionary<string, QueryCache> m_CachedEnumerationByProviderName = new Dictionary<string, QueryCache>();

        /// <summary>
        /// Cached counterpart Provider
        /// </summary>
        private IStorageProvider m_CachedProvider;

        /// <summary>
        /// Public ctor
        /// </summary>
        /// <param name="Cached"></param>
        public StorageProviderCache(IStorageProvider Cached, bool IsPersisted)
        {
            // The provider is set before the cache lookup because the cache name is built from its
            // volume and name.
            m_CachedProvider = Validations.NotNull(Cached, nameof(Cached));
            IsCachePersisted = IsPersisted;

            // Setup runs before the cache is looked up and before Initialize so the provider has
            // its parameters when the cache reads them.
            Setup();

            // Get by name
            QueryCache Cache = GetByStorageProvider();

            // Recover if allowed
            if (Cache.TryRecover())
                ProviderParameters.AddAsParameter("DisableIndexing", true);

            // Share with extension
            ProviderParameters.AddAsParameter("QueryCache", Cache);

            // Initialize runs last, after the provider has received its QueryCache and
            // DisableIndexing parameters.
            Initialize();
        }

        #region Internal
        /// <summary>
        /// Get name of Storage Provider
        /// </summary>
        /// <returns></returns>
        private string GetStorageProviderName()
        {
            // A missing provider maps to the empty name, though GetByStorageProvider rejects a
            // null provider before this is reached.
            if (m_CachedProvider == null)
                return string.Empty;

            // Make name
            string ProviderName = m_CachedProvider.Name;
            // Example: volume "A" with name "B" gives "A.B"; without a volume the name alone is
            // used.
            if (!string.IsNullOrEmpty(m_CachedProvider.VolumeName))
                ProviderName = m_CachedProvider.VolumeName + "." + ProviderName;
            return ProviderName;
        }

        /// <summary>
        /// Get query cache of counterpart (shared by all caches of the same provider name)
        /// </summary>
        /// <returns></returns>
        private QueryCache GetByStorageProvider()
        {
            // The static map is shared by every wrapper of the same generic type, so wrappers with
            // the same volume and name share one QueryCache.
            Validations.NotNull(m_CachedProvider, "Invalid Storage Provider");

            QueryCache Cache;
            // Get name
            var ProviderName = GetStorageProviderName();

            // Lookup volume and name
            if (!m_CachedEnumerationByProviderName.TryGetValue(ProviderName, out Cache))
            {
                // IsPersisted is taken from the first wrapper that creates the cache; later
                // wrappers with another setting do not change it.
                Cache = new QueryCache(m_CachedProvider, ProviderName)
                {
                    IsPersisted = IsCachePersisted
                };
                // The static dictionary is read and written with no lock, so it relies on wrappers
                // not being created concurrently.
                m_CachedEnumerationByProviderName.Add(ProviderName, Cache);
            }

            return Cache;
        }
        #endregion Internal

        #region IStorageProvider
        /// <summary>
        /// Setup cached provider
        /// </summary>
        /// <param name="Configuration"></param>
        public virtual void Setup(IParameters Configuration = null)
        {
            m_CachedProvider.Setup(Configuration);
        }

        /// <summary>
        /// Initialize cached provider
        /// </summary>
        public void Initialize()
        {
            m_CachedProvider.Initialize();
        }

        /// <summary>
        /// Check whether an item exists and is iof given type
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Manifest"></param>
        /// <returns></returns>
        public bool CheckOn(Guid ID, out StoredItemManifest Manifest)
        {
            return m_CachedProvider.CheckOn(ID, out Manifest);
        }

        /// <summary>
        /// Check whether an item matches criterias, allocation free
        /// </summary>
        /// <param name="Item">Item to check</param>
        /// <param name="Criteria">Criteria to meet</param>
        /// <returns>True if item matches criteria</returns>
        public bool Filter(StoredItem Item, EnumerationCriteria Criteria)
        {
            return m_CachedProvider.Filter(Item, Criteria);
        }

        /// <summary>
        /// Store a batch of items
        /// </summary>
        /// <param name="ToStoreList"></param>
        public void StoreBatch(StoredItemList ToStoreList)
        {
            // The provider is written before the cache, so a failed provider call throws before
            // the cache sees the change.
            m_CachedProvider.StoreBatch(ToStoreList);
            GetByStorageProvider().StoreBatch(ToStoreList);
        }

        /// <summary>
        /// Import a package
        /// </summary>
        /// <param name="ToImport"></param>
        /// <param name="IDList">Lists of IDs to import, if not empty only items whose ID are members are imported</param>
        /// <returns>List of imported IDs</returns>
        public IdentifiableList ImportPackage(Package ToImport, IdentifiableList IDList = null)
        {
            IdentifiableList Result = m_CachedProvider.ImportPackage(ToImport, IDList);
            // The cache is fed the IDs the provider reports as imported, not the requested list.
            GetByStorageProvider().ImportPackage(ToImport, Result);
            return Result;
        }

        /// <summary>
        /// Retrieve a set of items
        /// </summary>
        /// <param name="IDList"></param>
        /// <param name="RetrievedList"></param>
        public void RetrieveBatch(StoredIDList IDList, out StoredItemList RetrievedList)
        {
            m_CachedProvider.RetrieveBatch(IDList, out RetrievedList);
        }

        /// <summary>
        /// Remove a genealogy
        /// </summary>
        /// <param name="IDList"></param>
        public void RemoveBatch(StoredIDList IDList)
        {
            m_CachedProvider.RemoveBatch(IDList);
            GetByStorageProvider().RemoveBatch(IDList);
        }

        /// <summary>
        /// Get general info
        /// </summary>
        /// <param name="Info"></param>
        public void GetInfo(out StorageInfo Info)
        {
            // Info is built only from the cached type directory; the provider's own GetInfo is
            // never called.
            Info = new StorageInfo(GetByStorageProvider().TypeDirectory);
        }
        #endregion

        /// <summary>
        /// Store a single item
        /// </summary>
        /// <param name="ToStore"></param>
        public void Store(StoredItem ToStore)
        {
            m_CachedProvider.Store(ToStore);
            GetByStorageProvider().Store(ToStore);
        }

        /// <summary>
        /// Retrieve a single item
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Retrieved"></param>
        public void Retrieve(Guid ID, out StoredItem Retrieved)
        {
            // Invalidate cached item on failure
            try
            {
                m_CachedProvider.Retrieve(ID, out Retrieved);
            }
            catch
            {
                // A failed read removes the item from every cached view before the original
                // exception is rethrown.
                GetByStorageProvider().Remove(ID);
                throw;
            }
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="ID"></param>
        public void Remove(Guid ID)
        {
            m_CachedProvider.Remove(ID);
            GetByStorageProvider().Remove(ID);
        }

        /// <summary>
        /// Enumerate items
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="IDList"></param>
        public void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList)
        {
            // Try get from cache, if not try fetch and cache
            if (!GetByStorageProvider().Enumerate(Criteria, out IDList))
            {
                // On a miss the provider result is cached and persisted at once, without
                // throttling.
                m_CachedProvider.Enumerate(Criteria, out IDList);
                GetByStorageProvider().Cache(Criteria, IDList);
                PersistState(true);
            }
        }

        #region INameable
        /// <summary>
        /// Leverage counterpart name
        /// </summary>
        public string Name { get { return m_CachedProvider.Name; } }
        #endregion INameable

        #region Forwarded to counterpart
        /// <summary>
        /// Forward to cached provider
        /// </summary>
        public StorageProviderName Class => m_CachedProvider.Class;

        /// <summary>
        /// Forward to cached provider
        /// </summary>
        public StorageProviderParameters ProviderParameters => m_CachedProvider.ProviderParameters;

        /// <summary>
        /// Whether to persist state of cache
        /// </summary>
        public bool IsCachePersisted { get; private set; }
        #endregion Forwarded to parent

        #region VolumeAware
        /// <summary>
        /// Volume
        /// </summary>
        public string VolumeName { get { return m_CachedProvider.VolumeName; } set { m_CachedProvider.VolumeName = value; } }
        #endregion VolumeAware

        #region LimitedStorage
        /// <summary>
        /// Force cached to persist state
        /// </summary>
        public void PersistState(bool ForceNow = false)
        {
            // With ForceNow the throttle is zero; otherwise at most one persist per second.
            var Cache = GetByStorageProvider();
            if (Cache != null)
                Cache.TryPersist(ForceNow ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Force cached to recover
        /// </summary>
        public bool RecoverState()
        {
            var Cache = GetByStorageProvider();
            return (Cache != null) && Cache.TryRecover();
        }
        #endregion LimitedStorage
    }
}

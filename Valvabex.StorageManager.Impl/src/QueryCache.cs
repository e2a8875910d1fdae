using Valvabex.Generics;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;
using System;

namespace Valvabex.StorageManager.Impl
{
    using System.Collections.Generic;

    // Cache of enumerations and items
    // Cache will be invalidated after certain amount of time (or never persisted)
    // Cache is persisted after certain operations (or never)
    //
    // Enumeration Query:
    // --EnumerationCriterias ( EnumerationCriteria, Results )
    // --StoredViews          ( Results, StoredId, StoredName )
    //
    // Store
    // --StoredItems          ( StoredItem, Results, Criterias )
    //
    // GetInfo
    // --StorageInfo          ( TypeMode )
    //
    internal class QueryCache : INameable
    {
        /// <summary>
        /// Track criterias
        /// </summary>
        private CachedCriterias m_Criterias;

        /// <summary>
        /// Views cache
        /// </summary>
        private CachedViews m_Cache;

        /// <summary>
        /// Age of views
        /// </summary>
        private CachedViewsTime m_CacheAge;

        /// <summary>
        /// Directory of types
        /// </summary>
        private CachedTypeDirectory m_CacheTypes;

        /// <summary>
        /// Counterpart
        /// </summary>
        private IStorageProvider m_Provider;
        #region Init
        
        /// <summary>
        /// Logger
        /// </summary>
        private log4net.ILog m_Logger = Log.Initialize();

        /// <summary>
        /// Lat persiost instant
        /// </summary>
        private DateTime m_LastPersisted = DateTime.MinValue;

        /// <summary>
        /// Public ctor
        /// </summary>
        /// <param name="Provider"></param>
        public QueryCache(IStorageProvider Provider, string ProviderName)
        {
            // The name doubles as the persistence key: TryRecover passes it to
            // CachePersisted.Recover, so two caches with the same name share one stored state.
            Name = Validations.NotNull(ProviderName, nameof(Name));
            m_Provider = Validations.NotNull(Provider, nameof(Provider));
            // Every cached part gets the same Provider and ProviderID so each can be persisted on
            // its own and matched to this backend later.
            m_Cache = new CachedViews() { Provider = Provider, ProviderID = ProviderName };
            m_Criterias = new CachedCriterias() { Provider = Provider, ProviderID = ProviderName };
            m_CacheAge = new CachedViewsTime() { Provider = Provider, ProviderID = ProviderName };
            m_CacheTypes = new CachedTypeDirectory() { Provider = Provider, ProviderID = ProviderName };
        }

        /// <summary>
        /// Try persisting current state
        /// Will be throttled according to last persist and Throttle
        /// Will be ignored if not persisted at all
        /// </summary>
        /// <param name="Throttle">Avoid persisting more than once per Throttle</param>
        /// <returns>True if persisted, false otherwise</returns>
        internal bool TryPersist(TimeSpan Throttle)
        {
            // Do nothing if not persisted
            if (!IsPersisted)
                return false;

            // Throttle
            if (DateTime.Now - m_LastPersisted < Throttle)
                return false;

            // Persist
            lock (this)
            {
                // Any failure while persisting is logged and reported as false; m_LastPersisted
                // then stays unchanged, so the next call is not throttled.
                try
                {
                    m_Logger.DebugFormat("Persisting '{0}' Cache", Name);
                    // Persist local cache
                    CachePersisted.Persist(m_Criterias);

                    // Persist upper cache
                    CachePersisted.Persist(m_Cache);
                    // Each part is persisted separately, so a failure part way through can leave
                    // parts on disk from different moments.
                    CachePersisted.Persist(m_CacheAge);
                    CachePersisted.Persist(m_CacheTypes);

                    // Set only after all four parts succeed; the throttle is measured from the
                    // last full persist. With a one second throttle, a call 0.4 s after a persist
                    // returns false.
                    m_LastPersisted = DateTime.Now;
                    m_Logger.DebugFormat("'{0}' Cache persisted", Name);

                    return true;
                }
                catch (Exception Ex)
                {
                    m_Logger.Warn(Ex.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Try recovering state
        /// </summary>
        /// <returns>True if recovery was successful</returns>
        internal bool TryRecover()
        {
            // Do nothing if not persisted
            if (!IsPersisted)
                return true;

            // Persist
            lock (this)
            {
                try
                {
                    m_Logger.DebugFormat("Recovering '{0}' Cache", Name);
                    // All four parts are recovered first and assigned only if every one came back,
                    // so live state is never a mix of recovered and fresh parts.
                    CachedCriterias LocalCache = CachePersisted.Recover<CachedCriterias>(Name, m_Provider);

                    CachedViews Cache = CachePersisted.Recover<CachedViews>(Name, m_Provider);
                    CachedViewsTime CacheAge = CachePersisted.Recover<CachedViewsTime>(Name, m_Provider);
                    CachedTypeDirectory CacheTypes = CachePersisted.Recover<CachedTypeDirectory>(Name, m_Provider);

                    // A single missing part rejects the whole recovery and the fresh empty state
                    // is kept.
                    bool IsRecovered = LocalCache != null && Cache != null && CacheAge != null && CacheTypes != null;
                    if (IsRecovered)
                    {
                        m_Criterias = LocalCache;
                        m_Cache = Cache;
                        m_CacheAge = CacheAge;
                        m_CacheTypes = CacheTypes;

                        m_Logger.DebugFormat("'{0}' Cache recovered", Name);
                    }
                    else
                        m_LastPersisted = DateTime.MinValue;

                    // Returns true without recovering anything when the cache is not persisted;
                    // only a persisted cache can return false here.
                    return IsRecovered;
                }
                catch (Exception Ex)
                {
                    m_Logger.Warn(Ex.Message);
                }

                return false;
            }
        }
        #endregion Init

        #region Internal
        /// <summary>
        /// Update Age of cache for a given ID
        /// </summary>
        /// <param name="ID"></param>
        protected void UpdateCacheAge(Guid ID)
        {
            // Refreshing the age keeps an entry away from CompactCache; a view untouched for
            // longer than MaxCacheAge is dropped.
            if (m_CacheAge.Cache.ContainsKey(ID))
                m_CacheAge.Cache[ID] = DateTime.Now;
            else
                m_CacheAge.Cache.Add(ID, DateTime.Now);
        }

        /// <summary>
        /// Add one item to cache
        /// </summary>
        /// <param name="Item"></param>
        protected void AddToCache(IStoredItem Item)
        {
            // Only StoredItem instances are accepted, because Matches is called with Item as
            // StoredItem below.
            Validations.IsTrue(Item is StoredItem, nameof(Item));

            // Filter non cacheable items
            if (!Item.IsCacheable())
                return;

            // Ensure type lookup
            m_CacheTypes.AddType(Item);

            // Save affected criterias ID
            IdentifiableList AffectedCriteriaList = new IdentifiableList();

            // Create "Any" and "UnTyped" criterias
            m_Criterias.TryAppend(new EnumerationCriteria(Item.ParentID));
            // The untyped, by type name and by type ID criteria are registered for the parent, so
            // later views for them are updated. TryAppend skips criteria whose ID is Empty or
            // already present.
            m_Criterias.TryAppend(new EnumerationCriteria(Item.ParentID, Item.TypeName));
            m_Criterias.TryAppend(new EnumerationCriteria(Item.ParentID, Item.TypeID));

            // Iterate each known criteria
            foreach (EnumerationCriteria Each in m_Criterias.Cache.Values)
            {
                // Check if it is applicable
                if (!Each.Matches(Item as StoredItem))
                    continue;

                // Get matching StoredIDList
                StoredIDList Matching;
                // A criteria with no cached view has nothing to update; the item will show up when
                // that view is next fetched from the provider.
                if (!m_Cache.Cache.TryGetValue(Each.ID, out Matching))
                    continue;

                // Either add or update
                IStoredID Stored;
                // An item already in the view keeps its entry and only gets its name and tags
                // refreshed, so repeated stores never duplicate it.
                if (!Matching.TryGetValue(Item.ID, out Stored))
                {
                        Stored = new StoredID(Item.Name)
                    {
                        Tags = Item.Tags,
                        ID = Item.ID
                    };
                    Matching.Add(Stored);
                }
                else
                {
                    (Stored as StoredID).Name = Item.Name;
                    Stored.Tags.Copy(Item.Tags);
                }

                // Add affected criteria (may be multiple criterias sharing same view)
                if (!AffectedCriteriaList.Contains(Each.ID))
                    AffectedCriteriaList.Add(Each.ID);
            }

            // Update age of modified items
            foreach (Guid Each in AffectedCriteriaList)
                UpdateCacheAge(Each);
        }

        /// <summary>
        /// Remove from cache
        /// </summary>
        /// <param name="ID"></param>
        protected void RemoveFromCache(Guid ID)
        {
            // Save affected criterias ID
            IdentifiableList AffectedCriteriaList = new IdentifiableList();

            // Iterate each cached item
            foreach (KeyValuePair<Guid, StoredIDList> EachCached in m_Cache.Cache)
            {
                // If cached item is in the view, remove it
                if (EachCached.Value.ContainsKey(ID))
                {
                    // Removing while enumerating m_Cache.Cache is allowed here because only the
                    // inner list changes, not the dictionary being iterated.
                    EachCached.Value.Remove(ID);

                    // Remember Affected Criteria
                    if (!AffectedCriteriaList.Contains(EachCached.Key))
                        AffectedCriteriaList.Add(EachCached.Key);
                }
            }

            // Update age of modified items
            foreach (Guid Each in AffectedCriteriaList)
                UpdateCacheAge(Each);
        }

        /// <summary>
        /// Remove old entries
        /// </summary>
        protected void CompactCache()
        {
            // Compilation of IDs
            IdentifiableList ToRemove = new IdentifiableList();
            // Expired IDs are collected first and removed in a second loop, because a Dictionary
            // cannot be changed while it is enumerated.
            foreach (KeyValuePair<Guid, DateTime> Each in m_CacheAge.Cache)
            {
                // Keep lastest
                if (DateTime.Now - Each.Value > MaxCacheAge)
                    ToRemove.Add(Each.Key);
            }

            // Clear old entries
            foreach (Guid Each in ToRemove)
            {
                // Remove criteria
                if (m_Criterias.Cache.ContainsKey(Each))
                    m_Criterias.Cache.Remove(Each);

                // Remove cache
                if (m_Cache.Cache.ContainsKey(Each))
                    m_Cache.Cache.Remove(Each);

                // Remove age
                if (m_CacheAge.Cache.ContainsKey(Each))
                    m_CacheAge.Cache.Remove(Each);
            }
        }
        #endregion Internal

        #region Public Interface
        /// <summary>
        /// Get cached type directory
        /// </summary>
        public StoredIDList TypeDirectory
        {
            // The setter replaces the contents of the existing list in place, then persists at
            // once with no throttle.
            get { return m_CacheTypes.Cache; }
            set
            {
                m_CacheTypes.Cache.Clear();
                m_CacheTypes.Cache.Merge(value);
                TryPersist(TimeSpan.FromSeconds(0));
            }
        }

        /// <summary>
        /// Clear cache
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                // All three view maps are cleared together so no criteria, view or age is left
                // without its partners. The type directory is kept.
                m_Criterias.Cache.Clear();
                m_Cache.Cache.Clear();
                m_CacheAge.Cache.Clear();
                CompactCache();
            }
        }

        /// <summary>
        /// Cache that an item was stored
        /// </summary>
        /// <param name="ToStore"></param>
        public void Store(StoredItem ToStore)
        {
            lock (this)
            {
                // Adding runs before compaction, so views touched by this item have a fresh age
                // and survive the pass.
                AddToCache(ToStore);
                CompactCache();
            }
        }

        /// <summary>
        /// Cache that items were batch stored
        /// </summary>
        /// <param name="ToStoreList"></param>
        public void StoreBatch(StoredItemList ToStoreList)
        {
            lock (this)
            {
                foreach (IStoredItem Each in ToStoreList.Values)
                    AddToCache(Each);

                CompactCache();
            }
        }

        /// <summary>
        /// Import package
        /// </summary>
        /// <param name="ToImport"></param>
        /// <param name="IDList">Actual imported IDs</param>
        public void ImportPackage(Package ToImport, IdentifiableList IDList = null)
        {
            lock (this)
            {
                // IDList is the list of IDs actually imported; a null list imports every item of
                // the package. IDs not in the package are skipped.
                if (IDList == null)
                {
                    foreach (IStoredItem Each in ToImport.Items.Values)
                        AddToCache(Each);
                }
                else
                foreach (Guid Each in IDList)
                {
                    IStoredItem ItemFound;
                    if (ToImport.Items.TryGetValue(Each, out ItemFound))
                        AddToCache(ItemFound);
                }

                CompactCache();
            }
        }

        /// <summary>
        /// Remove an item from cache
        /// </summary>
        /// <param name="ID"></param>
        public void Remove(Guid ID)
        {
            lock (this)
            {
                RemoveFromCache(ID);
                CompactCache();
            }
        }

        /// <summary>
        /// Remove items from cache
        /// </summary>
        /// <param name="IDList"></param>
        public void RemoveBatch(StoredIDList IDList)
        {
            lock (this)
            {
                foreach (Guid Each in IDList.Keys)
                    RemoveFromCache(Each);

                CompactCache();
            }
        }

        /// <summary>
        /// Enumerate cached items
        /// </summary>
        /// <param name="Criteria">Enumeration criteria</param>
        /// <param name="IDList">Retrieved IDList</param>
        /// <returns>True if cache was hit, false otherwise</returns>
        public bool Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList)
        {
            lock (this)
            {
                // Replaced by TryGetValue below, which sets IDList to null on a miss.
                IDList = new StoredIDList();

                // Update cache age
                UpdateCacheAge(Criteria.ID);

                // The age is refreshed even on a miss; the entry is created by Cache once the
                // provider result arrives.
                return m_Cache.Cache.TryGetValue(Criteria.ID, out IDList);
            }
        }

        /// <summary>
        /// Cache enumerated IDList
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="Cached"></param>
        public void Cache(EnumerationCriteria Criteria, StoredIDList Cached)
        {
            // Criteria, view and age are written together under the lock so the three maps always
            // share the same keys.
            lock (this)
            {
                // Update criterias
                if (m_Criterias.Cache.ContainsKey(Criteria.ID))
                    m_Criterias.Cache[Criteria.ID] = Criteria;
                else
                    m_Criterias.Cache.Add(Criteria.ID, Criteria);

                // Update cache
                if (m_Cache.Cache.ContainsKey(Criteria.ID))
                    m_Cache.Cache[Criteria.ID] = Cached;
                else
                    m_Cache.Cache.Add(Criteria.ID, Cached);

                // Update age of cache
                if (m_CacheAge.Cache.ContainsKey(Criteria.ID))
                    m_CacheAge.Cache[Criteria.ID] = DateTime.Now;
                else
                    m_CacheAge.Cache.Add(Criteria.ID, DateTime.Now);
            }
        }

        /// <summary>
        /// Maximum cache age of enumerations before they are discarted
        /// </summary>
        public virtual TimeSpan MaxCacheAge
        {
            // One year; a view read or updated within a year is kept by CompactCache.
            get { return TimeSpan.FromDays(365); }
        }
        #endregion Public Interface

        #region INameable
        /// <summary>
        /// Friendly name (actually assigned name of counterpart)
        /// </summary>
        public string Name { get; private set; }
        #endregion

        #region Persisted State
        /// <summary>
        /// Tell cache to persist
        /// </summary>
        public bool IsPersisted { get; set; }
        #endregion
    }
}

using log4net;
using Valvabex.Generics;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;
using Valvabex.StorageManager.Impl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    /// Used as a wrapper to cache result from existing provider
    /// </summary>
    /// <typeparam name="TStorageProvider"></typeparam>
    public class StorageProviderManifestCache<TStorageProvider> : IStorageProvider
        where TStorageProvider : IStorageProvider
    {
        /// <summary>
        /// A log4net logger
        /// </summary>
        private ILog m_Logger = Valvabex.Generics.Log.Initialize();
        /// <summary>
        /// Every call except CheckOn, Enumerate, GetInfo and the manifest bookkeeping is forwarded
        /// to this provider.
        /// </summary>
        private IStorageProvider m_CachedProvider;
        /// <summary>
        /// Static, so every wrapper instance shares one set of manifests keyed by volume name; the
        /// first instance to run RecoverState sets it for all of them.
        /// </summary>
        private static ManifestCacheByName /*key volume*/ m_ManifestCacheAllVolumes;
        protected ManifestCache Cache
        {
            get
            {
                // Looked up on each access, so changing VolumeName switches the manifest in use;
                // an empty volume name maps to "Default".
                return m_ManifestCacheAllVolumes[VolumeName];
            }
        }
        /// <summary>
        /// Constructor
        /// Caches the stored item manifest in a ManifestCache
        /// </summary>
        /// <param name="Cached">The existing StorageProvider</param>
        public StorageProviderManifestCache(IStorageProvider Cached, bool IsPersisted)
        {
            // Order matters: Setup and RecoverState read ProviderParameters and VolumeName, which
            // both come from the wrapped provider, so it must be assigned first.
            m_CachedProvider = Validations.NotNull(Cached, nameof(Cached)); 
            IsCachePersisted = IsPersisted;
            Setup();
            RecoverState();
            Initialize();
        }

        public bool IsCachePersisted
        {
            get;
            private set;
        }

        #region ACID one-offs

        public string VolumeName
        {
            get
            {
                // A null or empty name on the wrapped provider is reported as "Default", so the
                // manifest key is never empty.
                var v = m_CachedProvider.VolumeName;
                return string.IsNullOrEmpty(v) ? "Default" : v;
            }

            set { m_CachedProvider.VolumeName = value;}
        }
        /// <summary>
        /// Stores a <see cref="StoredItem"/> in the storage
        /// </summary>
        /// <param name="ToStore">Item to store</param>
        public void Store(StoredItem ToStore)
        {
            Validations.NotNull(Cache, nameof(Cache));
             m_CachedProvider.Store(ToStore);
            // The manifest is added only after the wrapped store returns, so a failed store leaves
            // the cache untouched.
            Cache.Add(new StoredItemManifest(ToStore));
        }
        /// <summary>
        /// Retrieves a <see cref="StoredItem"/> from the storage
        /// </summary>
        /// <param name="ID">ID of the item to retrieve</param>
        /// <param name="Retrieved">The retrieved item</param>
        public void Retrieve(Guid ID, out StoredItem Retrieved)
        {
            try 
            {
                m_CachedProvider.Retrieve(ID, out Retrieved);
            }
            catch
            {
                // Any failure to fetch drops the ID from the cache so a stale manifest stops
                // answering CheckOn and Enumerate; the exception is still rethrown.
                Cache.Remove(ID);
                throw;
            }
        }
        /// <summary>
        /// Removes a <see cref="StoredItem"/> from the storage
        /// </summary>
        /// <param name="ID">ID of the item to remove</param>
        public void Remove(Guid ID)
        {
            try
            {
                m_CachedProvider.Remove(ID);
            }
            finally
            {
                // Runs even when the wrapped remove throws, so the cache forgets the ID whether or
                // not the item was deleted.
                Cache.Remove(ID);
            }
        }

        public void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList)
        {

            // Answered from the cache alone, without opening the database, so results only reflect
            // items this process has added or recovered.
            IDList = Cache.Query(Criteria);
        }
        #endregion

        #region ACID Batch
        /// <summary>
        /// Stores a batch of <see cref="StoredItem"/> in the Storage Manager
        /// </summary>
        /// <param name="ToStoreList">List of items to store</param>
        public void StoreBatch(StoredItemList ToStoreList)
        {
            m_CachedProvider.StoreBatch(ToStoreList);
            // As in Store, the manifests are added only after the wrapped batch store returns, so a
            // batch that fails part way adds none for items never stored.
            foreach (var sitem in ToStoreList.Values)
            {
                Cache.Add(new StoredItemManifest(sitem));
            }
        }

        public IdentifiableList ImportPackage(Package ToImport, IdentifiableList IDList = null)
        {
            var result = m_CachedProvider.ImportPackage(ToImport, IDList);
            foreach (var sitem in ToImport.Items.Values)
            {
                // Only items whose IDs appear in the returned list are cached; items the import
                // skipped stay out of the manifest.
                if(result.Contains(sitem.ID))
                {
                    Cache.Add(new StoredItemManifest(sitem));
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves a batch of <see cref="StoredItem"/> from the Storage Manager
        /// </summary>
        /// <param name="IDList">IDs of the items to be retrieved</param>
        /// <param name="RetrievedList">List of items retrieved</param>
        public void RetrieveBatch(StoredIDList IDList, out StoredItemList RetrievedList)
        {
            m_CachedProvider.RetrieveBatch(IDList, out RetrievedList);
        }
        /// <summary>
        /// Removes a batch of <see cref="StoredItem"/> from the Storage Manager
        /// </summary>
        /// <param name="IDList">IDs of the items to be removed</param>
        public void RemoveBatch(StoredIDList IDList)
        {
            try
            {
                m_CachedProvider.RemoveBatch(IDList);
            }
            finally
            {
                foreach (var id in IDList.Keys)
                {
                    Cache.Remove(id);
                }
            }
        }
        #endregion


        public void GetInfo(out StorageInfo Info)
        {
            // Built from the cached type directory rather than from the wrapped provider's own
            // GetInfo.
            Info = new StorageInfo(Cache.TypeDirectory());
        }

        #region INameable
        public string Name
        {
            get
            {
                return m_CachedProvider.Name;
            }
        }
        #endregion
        #region IStorageProvider
        public StorageProviderParameters ProviderParameters
        {
            get
            {
                return m_CachedProvider.ProviderParameters;
            }
        }
        public virtual void Setup(IParameters Configuration = null)
        {
            m_CachedProvider.Setup(Configuration);
        }
        public void Initialize()
        {
            m_CachedProvider.Initialize();
        }
        public bool CheckOn(Guid ID, out StoredItemManifest Manifest)
        {
            Manifest = null;
            // Returns true only when the cache holds a manifest for the ID; the store itself is
            // never consulted here.
            if ((Manifest = Cache[ID]) != null)
            {
                return true;
            }
            return false;
        }
        public bool Filter(StoredItem Item, EnumerationCriteria Criteria)
        {
            return m_CachedProvider.Filter(Item, Criteria);
        }
        #endregion

        #region IStorageProvider transaction
        /// <summary>
        /// Stores the manifest cache as an artifact at a location
        /// </summary>
        /// <param name="ForceNow"></param>
        public void PersistState(bool ForceNow)
        {
            string l = ProviderParameters.Location;
            // Nothing is written when the current volume has no pending updates, even if ForceNow
            // is set.
            if (Cache.AllPendingUpdates.Count()==0)
            {
                return;
            }
            // Persists the manifests of all volumes at once, under the wrapped provider's
            // location.
            if(!m_ManifestCacheAllVolumes.TryPersist (l))
            {
                m_Logger.Warn("Failed to persist cache");
            }
        }
        /// <summary>
        /// Recovers the manifest cache from its storage location
        /// </summary>
        public bool RecoverState()
        {
            ManifestCacheByName recovered;
            if (!ManifestCacheExtensions.TryRecover(ProviderParameters.Location, out recovered))
            {
                m_Logger.Warn("Failed to recover cache");
            }
            // Assigned only when no wrapper has set the shared cache yet, so a later wrapper keeps
            // the manifests the others hold; it is assigned even when recovery fails, so the shared
            // cache then holds whatever TryRecover put in its out value; the method always returns true.
            if (null == m_ManifestCacheAllVolumes)
                m_ManifestCacheAllVolumes = recovered;
            return true;
        }
        #endregion

        public StorageProviderName Class => m_CachedProvider.Class;
    }
}

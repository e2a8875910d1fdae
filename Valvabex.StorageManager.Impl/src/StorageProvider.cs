using log4net;
using Valvabex.Generics;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;
using System;
using System.Linq;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    /// Parameters for any provider
    /// </summary>
    public abstract class StorageProviderParameters : ParameterList
    {
        /// <summary>
        /// Location of provider storage
        /// </summary>
        public abstract string Location { get; }
    }

    /// <summary>
    /// Base class for any Storage Manager Provider
    /// </summary>
    /// <typeparam name="TParameters">Parameter type of a Storage Manager Provider</typeparam>
    internal abstract class StorageProvider<TParameters> : IStorageProvider where TParameters : StorageProviderParameters, new()
    {
        /// <summary>
        /// Parameters accessor, must be public but is not intended for use.
        /// One should set property documentted in TParameters instead.
        /// </summary>
        public StorageProviderParameters ProviderParameters { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageProvider{TParameters}"/> class.
        /// </summary>
        protected StorageProvider()
        {
            // Parameters are created first and filled from settings and command line; Setup later
            // merges explicit configuration over them.
            ProviderParameters = new TParameters();

            // Setup from settings / command line
            Configuration.Retrieve(ProviderParameters as TParameters, null);

            // The logger is set last, so RetrieveBatch and RemoveBatch check it for null before
            // logging.
            m_Logger = Log.Initialize();
        }

        /// <summary>
        /// Specific initialization (for example DB creation)
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Setup with given parameters
        /// </summary>
        /// <param name="Configuration"></param>
        public virtual void Setup(IParameters Configuration = null)
        {
            // Merge to overwrite default or CLI parameters
            ProviderParameters.Merge(Configuration);
        }

        /// <summary>
        /// Provider class
        /// </summary>
        public abstract StorageProviderName Class { get; }

        /// <summary>
        /// Holds per instance logger
        /// </summary>
        private ILog m_Logger;

        /// <summary>
        /// Default volume (does not indicate a volume feature absence from counterparty)
        /// </summary>
        public virtual string VolumeName
        {
            get;
            set;
        }

        #region API
        /// <summary>
        /// Batch store item
        /// Default implementation of not transactional providers
        /// </summary>
        /// <param name="ToStoreList"></param>
        public virtual void StoreBatch(StoredItemList ToStoreList)
        {
            // Store all one by one
            foreach (StoredItem Each in ToStoreList.Values)
                Store(Each);
        }

        /// <summary>
        /// Import package optimized for Batch Operations
        /// NOT an atomic operation
        /// </summary>
        /// <param name="ToImport"></param>
        /// <param name="IDList">List of IDS to import, if not empty only items whose ID are members are imported</param>
        public virtual IdentifiableList ImportPackage(Package ToImport, IdentifiableList IDList = null)
        {
            // Store
            IdentifiableList Result = new IdentifiableList();
            // Importing is not atomic: items are stored one by one and an exception leaves earlier
            // ones stored.
            foreach (StoredItem Each in ToImport.Items.Values)
            {
                // Ignore if wrong ID
                if (IDList != null && IDList.Count > 0 && !IDList.Contains(Each.ID))
                    continue;

                // Setup parent
                if (Each.ParentID == Guid.Empty)
                {
                    // An item without a parent takes the parent already recorded for the same ID,
                    // if one exists.
                    StoredItemManifest Manifest = new StoredItemManifest();
                    if (CheckOn(Each.ID, out Manifest))
                        Each.ParentID = Manifest.ParentID;
                }

                // Store
                Store(Each);
                // Only stored items are listed, so the result may be shorter than the package.
                Result.Add(Each.ID);
            }

            return Result;
        }

        /// <summary>
        /// Retrieve a set of data, identified by an ID
        /// Default implementation of not transactional providers
        /// </summary>
        /// <param name="IDList"></param>
        /// <param name="BatchData"></param>
        public virtual void RetrieveBatch(StoredIDList IDList, out StoredItemList BatchData)
        {
            BatchData = new StoredItemList();

            // Checked after BatchData is assigned, so the out value is set even when this throws.
            Validations.NotNull(IDList, nameof(IDList));

            // Enumerate
            foreach (Guid Each in IDList.Keys)
            {
                try
                {
                    // A failing item is logged and skipped; the result then holds fewer items than
                    // asked for.
                    StoredItem Stored;
                    Retrieve(Each, out Stored);
                    BatchData.Add(Stored);
                }
                catch (Exception Ex)
                {
                    if (m_Logger != null)
                        m_Logger.Warn(Ex.Message);
                }
            }
        }

        /// <summary>
        /// Remove a group of items given as IDList
        /// </summary>
        /// <param name="IDList"></param>
        public virtual void RemoveBatch(StoredIDList IDList)
        {
            Validations.NotNull(IDList, nameof(IDList));

            // Remove All
            foreach (Guid Each in IDList.Keys)
            {
                // Each failure is logged and the loop moves on, so one bad ID does not stop the
                // batch.
                try
                {
                    Remove(Each);
                }
                catch (Exception Ex)
                {
                    if (m_Logger != null)
                        m_Logger.Warn(Ex.Message);
                }
            }
        }

        /// <summary>
        /// Store a given item
        /// </summary>
        /// <param name="ToStore"></param>
        public abstract void Store(StoredItem ToStore);

        /// <summary>
        /// Retrieve a given item by its ID
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Data"></param>
        public abstract void Retrieve(Guid ID, out StoredItem Data);

        /// <summary>
        /// Enumerate a list of items
        /// </summary>
        /// <param name="Criteria">Enumration criteria</param>
        /// <param name="IDList">IDList</param>
        public abstract void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList);

        #region INameable
        /// <summary>
        /// Name of Service
        /// </summary>
        public virtual string Name { get { return Class.ToString(); } }
        #endregion
        #endregion

        /// <summary>
        /// Find a given item by its ID
        /// </summary>
        /// <param name="ID">ID to find</param>
        /// <param name="Manifest">Item manifest</param>
        /// <returns>True if found, false otherwise</returns>
        public abstract bool CheckOn(Guid ID, out StoredItemManifest Manifest);

        /// <summary>
        /// Default implementation
        /// </summary>
        /// <param name="Item">Accepted item</param>
        /// <param name="Criteria">Filtering criteria</param>
        /// <returns>True if item matches criteria, false otherwise</returns>
        public virtual bool Filter(StoredItem Item, EnumerationCriteria Criteria)
        {
            // Returns true when the item should be filtered out, the opposite of Matches; a null
            // criteria filters nothing.
            Validations.NotNull(Item, nameof(Item));

            // Null criteria does not filter
            if (Criteria == null)
                return false;

            // Filtering is inverted
            return !Criteria.Matches(Item);
        }

        /// <summary>
        /// Remove a given item
        /// </summary>
        /// <param name="ID"></param>
        public abstract void Remove(Guid ID);

        /// <summary>
        /// Get general info
        /// </summary>
        /// <param name="Info"></param>
        public abstract void GetInfo(out StorageInfo Info);

        #region Persisted State
        /// <summary>
        /// Do nothing
        /// Will be called when caching..
        /// </summary>
        /// <param name="ForceNow"></param>
        public virtual void PersistState(bool ForceNow)
        {
        }

        /// <summary>
        /// Do nothing
        /// Will be called when caching..
        /// </summary>
        /// <returns>False</returns>
        public virtual bool RecoverState()
        {
            // The base keeps no state, so there is never anything to recover.
            return false;
        }
        #endregion Persisted State
    }
}

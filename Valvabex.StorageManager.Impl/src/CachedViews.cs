using Valvabex.Generics;
using Valvabex.StorageManager.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    /// Canned result of enumeration
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(StoredIDList))]
    [KnownType(typeof(StoredID))]
    public class CachedViews : ICachePersisted
    {
        /// <summary>
        /// Public ctor
        /// </summary>
        public CachedViews()
        {
            // Keyed by criteria ID, the same keys as CachedCriterias and CachedViewsTime.
            Cache = new Dictionary<Guid, StoredIDList>();
        }

        /// <summary>
        /// Holder
        /// </summary>
        public string ProviderID { get; set; }

        /// <summary>
        /// Holder
        /// </summary>
        public IStorageProvider Provider { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Version { get; set; }

        /// <summary>
        /// Cached Results of Storage Provider
        /// </summary>
        [DataMember]
        public Dictionary<Guid, StoredIDList> Cache { get; set; }
    }

    /// <summary>
    /// Time of Canned results
    /// </summary>
    [DataContract(Namespace = "")]
    public class CachedViewsTime : ICachePersisted
    {
        /// <summary>
        /// Public ctor
        /// </summary>
        public CachedViewsTime()
        {
            // Holds the last time each view was used or changed; CompactCache drops views older
            // than MaxCacheAge.
            Cache = new Dictionary<Guid, DateTime>();
        }

        /// <summary>
        /// Holder
        /// </summary>
        public string ProviderID { get; set; }

        /// <summary>
        /// Holder
        /// </summary>
        public IStorageProvider Provider { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Version { get; set; }

        /// <summary>
        /// Cached Times of Cached Results
        /// </summary>
        [DataMember]
        public Dictionary<Guid, DateTime> Cache { get; set; }
    }

    /// <summary>
    /// Directory of types, used to format responses
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(StoredID))]
    public class CachedTypeDirectory : ICachePersisted
    {
        /// <summary>
        /// Public ctor
        /// </summary>
        public CachedTypeDirectory()
        {
            // Type entries are keyed by type ID, so each type appears once however many items use
            // it.
            Cache = new StoredIDList();
        }

        /// <summary>
        /// Add a type
        /// </summary>
        /// <param name="Stored"></param>
        public void AddType(IStoredItem Stored)
        {
            lock (this)
            {
                // Called for every cached item; the new entry carries the item's type name and
                // type ID.
                Cache.Add(new StoredID(Stored.TypeName) { ID = Stored.TypeID });
            }
        }

        /// <summary>
        /// Holder
        /// </summary>
        public string ProviderID { get; set; }

        /// <summary>
        /// Holder
        /// </summary>
        public IStorageProvider Provider { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Version { get; set; }

        /// <summary>
        /// Stored
        /// </summary>
        [DataMember]
        public StoredIDList Cache { get; set; }
    }

    /// <summary>
    /// Criteria of canned results
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(EnumerationCriteria))]
    [KnownType(typeof(StoredIDList))]
    [KnownType(typeof(StoredID))]
    public class CachedCriterias : ICachePersisted
    {
        /// <summary>
        /// Public ctor
        /// </summary>
        public CachedCriterias()
        {
            // Keyed by criteria ID; the same ID keys the view and its age.
            Cache = new Dictionary<Guid, EnumerationCriteria>();
        }

        /// <summary>
        /// Holder
        /// </summary>
        public string ProviderID { get; set; }

        /// <summary>
        /// Holder
        /// </summary>
        public IStorageProvider Provider { get; set; }

        /// <summary>
        /// Maintain list of cached criteriae
        /// </summary>
        /// <param name="ToAppend"></param>
        internal void TryAppend(EnumerationCriteria ToAppend)
        {
            // Criteria with the Empty ID are never stored, and an existing entry is never
            // replaced; Cache in QueryCache is what overwrites criteria.
            Guid ID = ToAppend.ID;

            // May not cache empty
            if (ID == EnumerationCriteria.Empty)
                return;

            // Do not cache what is already in
            if (Cache.ContainsKey(ID))
                return;

            Cache.Add(ID, ToAppend);
        }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Version { get; set; }

        /// <summary>
        /// Cached Criterias of Storage Provider enumerations
        /// </summary>
        [DataMember]
        public Dictionary<Guid, EnumerationCriteria> Cache { get; set; }
    }
}

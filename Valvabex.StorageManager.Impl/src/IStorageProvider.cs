using System;
using Valvabex.Generics;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.StorageManager.Impl
{
    /// <summary>
    /// Kinds of storage provider; the configured "StorageProvider" names one of them
    /// </summary>
    public enum StorageProviderName
    {
        Memory,
        FileIO,
        LiteDB,
        /// <summary>
        /// Resolved at configuration time to LiteDB when the database migration log exists, else FileIO
        /// </summary>
        Hybrid
    }

    /// <summary>
    /// A storage backend the Storage Manager delegates to, one instance per provider and volume
    /// </summary>
    public interface IStorageProvider : INameable
    {
        StorageProviderName Class { get; }
        StorageProviderParameters ProviderParameters { get; }
        string VolumeName { get; set; }

        void Setup(IParameters Configuration = null);
        void Initialize();

        bool CheckOn(Guid ID, out StoredItemManifest Manifest);
        bool Filter(StoredItem Item, EnumerationCriteria Criteria);

        void Store(StoredItem ToStore);
        void StoreBatch(StoredItemList ToStoreList);
        IdentifiableList ImportPackage(Package ToImport, IdentifiableList IDList = null);
        void Retrieve(Guid ID, out StoredItem Retrieved);
        void RetrieveBatch(StoredIDList IDList, out StoredItemList RetrievedList);
        void Remove(Guid ID);
        void RemoveBatch(StoredIDList IDList);
        void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList);
        void GetInfo(out StorageInfo Info);

        void PersistState(bool ForceNow = false);
        bool RecoverState();
    }

    /// <summary>
    /// A cache part persisted to a file named after its provider (see CachePersisted)
    /// </summary>
    public interface ICachePersisted
    {
        string ProviderID { get; set; }
        IStorageProvider Provider { get; set; }
        string Version { get; set; }
    }

    internal interface ISetup
    {
        void Setup(IStorageProvider Provider, IParameters Configuration);
    }

    /// <summary>
    /// Sets a provider up from the application settings, overridden by the service configuration
    /// </summary>
    internal class SetupFactory : ISetup
    {
        public void Setup(IStorageProvider Provider, IParameters Configuration)
        {
            var parameters = new ParameterList();
            Generics.Configuration.Retrieve(parameters);
            parameters.Merge(Configuration);
            Provider.Setup(parameters);
        }
    }
}

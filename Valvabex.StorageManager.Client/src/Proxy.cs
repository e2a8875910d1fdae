/*
 * Two WCF client proxies forward each storage-manager and volume-manager contract call unchanged
 * to the channel that ClientBase supplies. Proxy covers item storage, retrieval, enumeration,
 * removal, package import and database shrinking. ProxyVolume lists, registers and unregisters
 * volumes. Neither adds logic, so faults and out values come straight from the channel.
 */
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;
using System;
using System.ServiceModel;

namespace Valvabex.StorageManager
{
    /// <summary>
    /// Every member delegates to Channel; the VolumeName setter writes the value to the channel
    /// rather than to a local field.
    /// </summary>
    internal class Proxy : ClientBase<IStorageManager>, IStorageManager
    {
        public string VolumeName
        {
            get { return Channel.VolumeName; }
            set { Channel.VolumeName = value; }
        }
        public void Store(StoredItem ToStore) { Channel.Store(ToStore); }
        public void StoreBatch(StoredItemList ToStoreList) { Channel.StoreBatch(ToStoreList); }
        /// <summary>
        /// IDList defaults to null and is forwarded as it is; the returned list is whatever the
        /// channel call yields.
        /// </summary>
        public IdentifiableList ImportPackage(Package ToImport,
                                              IdentifiableList IDList = null)
        {
            return Channel.ImportPackage(ToImport, IDList);
        }
        public void Retrieve(Guid ID, out StoredItem Retrieved) { Channel.Retrieve(ID, out Retrieved); }
        public void RetrieveBatch(StoredIDList IDList, out StoredItemList RetrievedList)
        {
            Channel.RetrieveBatch(IDList, out RetrievedList);
        }
        public void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList)
        {
            Channel.Enumerate(Criteria, out IDList);
        }
        public void Remove(Guid ID) { Channel.Remove(ID); }
        public void RemoveBatch(StoredIDList IDList) { Channel.RemoveBatch(IDList); }
        public void GetInfo(out StorageInfo Info) { Channel.GetInfo(out Info); }
        public void ShrinkDatabase() { Channel.ShrinkDatabase(); }
    }

    internal class ProxyVolume : ClientBase<IStorageVolumeManager>, IStorageVolumeManager
    {
        /// <summary>
        /// Volumes is read from the channel on each access rather than cached.
        /// </summary>
        public string[] Volumes { get { return Channel.Volumes; } }
        public void RegisterVolume(StorageVolumeParameters VolumeParameters)
        {
            Channel.RegisterVolume(VolumeParameters);
        }
        public void UnregisterVolume(StorageVolumeParameters VolumeParameters)
        {
            Channel.UnregisterVolume(VolumeParameters);
        }
    }
}

/*
 * Extends the single-item contract with batch store, retrieve and remove, plus package import,
 * volume information and database shrinking. Every operation reports errors as a Fault.
 */
using Valvabex.Generics.Exceptions;
using Valvabex.Metadata;
using System.ServiceModel;

namespace Valvabex.StorageManager.Contracts
{
    [ServiceContractAttribute]
    public interface IStorageManagerPublic : IStorageManagerAtomic
    {
        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void StoreBatch(StoredItemList ToStoreList);

        /// <summary>
        /// IDList defaults to null, so callers may leave it out. The import result is returned as
        /// an IdentifiableList.
        /// </summary>
        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        IdentifiableList ImportPackage(Package ToImport, IdentifiableList IDList = null);

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void RetrieveBatch(StoredIDList IDList, out StoredItemList RetrievedList);

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void RemoveBatch(StoredIDList IDList);

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void GetInfo(out StorageInfo Info);

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void ShrinkDatabase();
    }
}

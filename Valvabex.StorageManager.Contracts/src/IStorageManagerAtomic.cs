/*
 * WCF service contract for single-item storage against one named volume: store an item, retrieve
 * or remove it by ID, and enumerate IDs that match criteria. Both VolumeName accessors and every
 * method are separate operations, and each declares Fault as its fault contract, so failures reach
 * clients as typed faults.
 */
using Valvabex.Generics.Exceptions;
using System;
using System.ServiceModel;

namespace Valvabex.StorageManager.Contracts
{
    [ServiceContractAttribute]
    public interface IStorageManagerAtomic
    {
        string VolumeName
        {
            [OperationContractAttribute]
            [FaultContractAttribute(typeof(Fault))]
            get;
            [OperationContractAttribute]
            [FaultContractAttribute(typeof(Fault))]
            set;
        }

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void Store(StoredItem ToStore);

        /// <summary>
        /// The retrieved item comes back through an out parameter rather than a return value, as
        /// Enumerate's ID list does.
        /// </summary>
        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void Retrieve(Guid ID, out StoredItem Retrieved);

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void Remove(Guid ID);

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList);
    }
}

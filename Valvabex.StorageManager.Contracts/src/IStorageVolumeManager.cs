/*
 * WCF contract for the set of storage volumes. Clients read the registered volume names and
 * register or unregister a volume described by StorageVolumeParameters.
 */
using Valvabex.Generics.Exceptions;
using System;
using System.ServiceModel;

namespace Valvabex.StorageManager.Contracts
{
    [ServiceContractAttribute]
    public interface IStorageVolumeManager
    {
        /// <summary>
        /// Only a getter is exposed as an operation, so volumes change only through RegisterVolume
        /// and UnregisterVolume.
        /// </summary>
        String[] Volumes
        {
            [OperationContractAttribute]
            [FaultContractAttribute(typeof(Fault))]
            get;
        }

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void RegisterVolume(StorageVolumeParameters VolumeParameters);

        [OperationContractAttribute]
        [FaultContractAttribute(typeof(Fault))]
        void UnregisterVolume(StorageVolumeParameters VolumeParameters);
    }
}

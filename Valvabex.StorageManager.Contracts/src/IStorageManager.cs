using System.ServiceModel;

namespace Valvabex.StorageManager.Contracts
{
    /// <summary>
    /// The public service contract of the Storage Manager: single-item, batch, import and
    /// maintenance operations on the volume selected by VolumeName.
    /// </summary>
    [ServiceContractAttribute]
    public interface IStorageManager : IStorageManagerPublic
    {
    }
}

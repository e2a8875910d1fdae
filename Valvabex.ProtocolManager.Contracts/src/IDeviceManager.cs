using System.ServiceModel;

namespace Valvabex.ProtocolManager.Contracts
{
    /// <summary>
    /// Device side of the protocol manager endpoint; the device operations themselves are those
    /// of IDeviceManagerPublic.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IEventCallback))]
    public interface IDeviceManager
    {
    }//interface
}

using System.ServiceModel;

namespace Valvabex.ProtocolManager.Contracts
{
    /// <summary>
    /// The full protocol manager endpoint: public operations, the session lifecycle and event
    /// subscription, with events pushed back through IEventCallback.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IEventCallback))]
    public interface IProtocolManager :
        IProtocolManagerPublic,
        ISessionManager,
        IEventSubscription
    {
    }//interface
}

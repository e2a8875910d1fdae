using System.ServiceModel;
using Valvabex.Generics.Business;
using Valvabex.ProtocolManager.Contracts;

namespace Valvabex.ProtocolManager
{
    /// <summary>
    /// Receives the session's events from the service and hands them to the client. Calls are not
    /// tied to a UI thread and may overlap.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class EventCallback : IEventCallback
    {
        private readonly Client m_Client;

        public EventCallback(Client Owner)
        {
            m_Client = Owner;
        }

        public void OnEvent(string SenderName, Event Payload)
        {
            m_Client.OnEvent(SenderName, Payload);
        }
    }
}

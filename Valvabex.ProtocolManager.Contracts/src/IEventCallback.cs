/*
 * Callback through which a named sender pushes an Event to a client; being one-way, the call
 * expects no reply.
 */
using System;
using System.ServiceModel;
using Valvabex.Sessions;
using Valvabex.Generics.Business;

namespace Valvabex.ProtocolManager.Contracts
{
    public interface IEventCallback 
    {
        [OperationContract(IsOneWay=true)]
        void OnEvent(String SenderName, Event Payload);

    }//interface
}

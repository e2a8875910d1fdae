/*
 * Subscribes or unsubscribes a session, given by its ID, to events; Unsubscribe's flag asks that
 * failures be ignored, and neither operation declares a Fault.
 */
using System;
using System.ServiceModel;
using Valvabex.Sessions;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics;

namespace Valvabex.ProtocolManager.Contracts
{
    [ServiceContract()]
    public interface IEventSubscription
    {
        [OperationContract()]
        void Subscribe(Guid SessionID);

        [OperationContract()]
        void Unsubscribe(Guid SessionID, bool IgnoreFailures);

    }//interface
}

/*
 * Adds the session lifecycle to the public session operations: InitiateSession creates a session
 * from properties and returns its ID and status, and OpenSession and TerminateSession then take
 * that ID.
 */
using System;
using System.ServiceModel;
using Valvabex.Sessions;
using Valvabex.Generics.Exceptions;

namespace Valvabex.ProtocolManager.Contracts
{
    [ServiceContract()]
    public interface ISessionManager : ISessionManagerPublic
    {
        /// <summary>
        /// Status is a flags value; for example, Active with PreventativeMaintenanceIsDue is 1 +
        /// 4096 = 4097.
        /// </summary>
        [OperationContract()]
        [FaultContract(typeof(Fault))]
        void InitiateSession(SessionProperties Properties, out System.Guid SessionID, out SessionStatus Status);

        [OperationContract()]
        [FaultContract(typeof(Fault))]
        void OpenSession(System.Guid SessionID);

        [OperationContract()]
        [FaultContract(typeof(Fault))]
        void TerminateSession(System.Guid SessionID); 

    }//interface
}

/*
 * Session operations open to any client: change one parameter, with no session ID passed, and list
 * session contexts through an out parameter.
 */
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Sessions;
using Valvabex.Generics.Exceptions;

namespace Valvabex.ProtocolManager.Contracts
{
    [ServiceContract()]
    public interface ISessionManagerPublic
    {
        [OperationContract()]
        [FaultContract(typeof(Fault))]
        void ModifySessionParameter(Parameter Modified);

        [OperationContract()]
        [FaultContract(typeof(Fault))]
        void EnumerateSessions(out SessionContexts Enumerated); 

    }//interface
}

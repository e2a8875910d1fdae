/*
 * Public protocol manager contract joining device and session operations with task control.
 * Execute starts a Protocol and returns its task ID, which Retrieve, Pause, Continue, Abort,
 * Message and Remove then address; EnumerateTasks lists tasks. Results come back as out parameters
 * in the reply.
 */
using System;
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Protocols;
using Valvabex.Results;

namespace Valvabex.ProtocolManager.Contracts
{
    [ServiceContract]
    public interface IProtocolManagerPublic :
        IDeviceManager,
        IDeviceManagerPublic,
        ISessionManagerPublic
    {
        [OperationContract]
        [FaultContract(typeof(Fault))]
        void EnumerateTasks(out TaskList Tasks);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Execute(Protocol ToExecute, out System.Guid TaskID);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Retrieve(System.Guid TaskID, out Result TaskResult);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Pause(System.Guid TaskID, TimeSpan Duration);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Continue(System.Guid TaskID);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Abort(System.Guid TaskID);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Message(System.Guid TaskID, String Message);

        /// <summary>
        /// RPC answers a call by its own ID, not a task ID; Reply is typed object, so its runtime
        /// type must be known to the serializer.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        void RPC(Guid RPCID, object Reply);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Remove(Guid TaskID);


    }//interface

}//namespace

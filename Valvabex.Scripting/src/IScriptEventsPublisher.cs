/*
 * Publishing side of script events. Each method takes a sender and raises one kind of event:
 * status, message, debug, exception, info, data or progress. RPC requests return an identifier,
 * and RPC replies carry a request identifier.
 */
using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Scripting
{
    public interface IScriptEventsPublisher
    { 
        void Status(object Sender, WorkflowStatus Status);

        void Message(object Sender, string Message);

        void Debug(object Sender, string Message);

        void Throw(object Sender, Exception Exc);

        void Info(object Sender, ParameterList Params);

        void Data(object Sender, DataEventArgs Params);

        void Progress(object Sender, int Completed);

        Guid RPC(object Sender, Guid ID, string AssemblyName, string ClassName, string MethodName, params object[] MethodArgs);

        void RPC(object Sender, Guid ID, object Payload);
    }
}

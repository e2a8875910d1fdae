using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Scripting
{
    /// <summary>
    /// Events as the script sees them through Runtime.Events; the sender is the events object itself.
    /// </summary>
    public interface IScriptEventsRuntime
    {
        void Status(WorkflowStatus Status);

        void Message(string Message);

        void Debug(string Message);

        void Throw(Exception Exc);

        void Throw(string message);

        void Info(ParameterList Params);

        void Data(DataEventArgs Args);

        void Progress(int PercentageComplete);

        Guid RPC(string AssemblyName, string ClassName, string MethodName, params object[] MethodArgs);

        void RPC(object Payload);
    }
}

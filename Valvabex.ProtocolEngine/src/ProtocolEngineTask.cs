using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Threading;
using Valvabex.Scripting;

namespace Valvabex.Protocols
{
    /// <summary>
    /// Abstract class representing a protocol engine task
    /// </summary>
    abstract class ProtocolEngineTask : Task
    {
        /// <summary>
        /// The engine the task is being hosted by.
        /// </summary>
        protected volatile IProtocolEngine HostEngine;

        /// <summary>
        /// The thread ID of the executing task.
        /// </summary>
        public abstract int ThreadID
        {
            get;
        }

        /// <summary>
        /// Initializes this task.
        /// </summary>
        /// <param name="Host"></param>
        protected ProtocolEngineTask(IProtocolEngine Host) : base(false)
        {
            // A host is required, and null throws here.
            HostEngine = Host.NotNull("Host");
        }

        /// <summary>
        /// Log an exception in the host.
        /// </summary>
        /// <param name="Err"></param>
        protected virtual void LogException(System.Exception Err)
        {
            if (HostEngine == null || HostEngine.Exceptions == null)
                return;

            // Stores the innermost exception with a timestamp. Execute reads it as a
            // TimeStampedException for the audit details.
            HostEngine.Result.Metadata.Execution.ThrownException = new TimeStampedException(Err.GetInnerMostException());
        }

        /// <summary>
        /// Log the scripts variables.
        /// </summary>
        /// <param name="Script"></param>
        protected virtual void LogScriptVariables(IScript Script)
        {
            if (HostEngine == null || Script == null)
                return;

            TimeStampedParameters Params = new TimeStampedParameters(Script.Context.Variables);
            // The TaskID entry holds the result's ID, not the task's own ID.
            Params.Parameters.AddAsParameter("TaskID", HostEngine.Result.ID);
            HostEngine.Events.Publish(HostEngine, new Event(EventType.Script, WorkflowStatus.Completed, Params));
            
            // The variables are published first and then copied into the result's returned
            // parameters.
            HostEngine.Result.Metadata.Execution.ReturnedParameters.Copy(Script.Context.Variables);
        }
    }
}

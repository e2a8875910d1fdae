/*
 * Event hub for a script. Each method turns a call into a time-stamped Event, publishes it through
 * the inherited multiplexer and writes a log line. It remembers the highest workflow status raised
 * so far and stamps that status on message, debug, info, data, progress and RPC events. When the
 * profiler reports exclusive mode, message, exception, info, data, progress and RPC events are
 * dropped, while status and debug events still flow. Overloads without a sender pass this object
 * as the sender.
 */
using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Generics.Extensions;

namespace Valvabex.Scripting
{
    public class ScriptEvents : EventMultiplexer, IScriptEvents, IScriptEventsRuntime, IScriptEventsPublisher
    {
        /// <summary>
        /// Last working status of the workflow.
        /// </summary>
        private WorkflowStatus m_LastStatus;

        private log4net.ILog m_Log = Valvabex.Generics.Log.Initialize();
        /// <summary>
        /// Read by most publishing calls, so it must be non-null for them.
        /// </summary>
        private IProfiler m_Profiler;

        /// <summary>
        /// Hook for I/O throughput control over standard event traffic.
        /// </summary>
        public ScriptEvents(IProfiler Profiler)
        {
            m_Profiler = Profiler;
        }

        /// <summary>
        /// Raises the current workflow status, never lowering it.
        /// </summary>
        private void IncrementStatusTo(WorkflowStatus Status)
        {
            // Compares the enums' numeric values; raising a lower status after a higher one still
            // publishes that event but leaves the stored status unchanged.
            if ((int)Status > (int)m_LastStatus)
                m_LastStatus = Status;
        }

        public void Status(object Sender, WorkflowStatus Status)
        {
            m_Log.DebugFormat("Status Event: {0}", Status.ToString());
            this.IncrementStatusTo(Status);
            this.Publish(Sender, new Event(EventType.Status, Status, new TimeStamped()));
        }

        public void Status(WorkflowStatus Status)
        {
            this.Status(this, Status);
        }

        public virtual void Message(object Sender, string Message)
        {
            if (m_Profiler.IsExclusive)
                return;

            m_Log.InfoFormat("Message Event: {0}", Message);
            this.Publish(Sender, new Event(EventType.Message, m_LastStatus, new TimeStampedMessage(Message)));
        }

        public void Message(string Message)
        {
            this.Message(this, Message);
        }

        public void Debug(object Sender, string Message)
        {
            m_Log.DebugFormat("Debug Event: {0}", Message);
            this.Publish(Sender, new Event(EventType.Debug, m_LastStatus, new TimeStampedMessage(Message)));
        }

        public void Debug(string Message)
        {
            Debug(this, Message);
        }

        public void Throw(object Sender, Exception Exc)
        {
            if (m_Profiler.IsExclusive)
                return;

            m_Log.DebugFormat("Exception Event: {0}", Exc.Message);
            // Publishes the innermost exception with Failure status, then rethrows the original
            // exception when a profiler is set, which stops the caller's flow.
            this.Publish(Sender, new Event(EventType.ExceptionThrown, WorkflowStatus.Failure, new TimeStampedException(Exc.GetInnerMostException())));

            if (m_Profiler != null)
                throw Exc;
        }

        public void Throw(Exception Exc)
        {
            this.Throw(this, Exc);
        }

        public void Throw(string message)
        {
            // Wraps the text in an InvalidOperationException so it takes the same
            // publish-and-rethrow path.
            Throw(this, new InvalidOperationException(message));
        }

        public void Info(object Sender, ParameterList Params)
        {
            if (m_Profiler.IsExclusive)
                return;

            m_Log.DebugFormat("Data Event: {0}", Params);
            this.Publish(Sender, new Event(EventType.DataAcquisitionInfo, m_LastStatus, new TimeStampedParameters(Params)));
        }

        public void Info(ParameterList Params)
        {
            this.Info(this, Params);
        }

        public void Data(object Sender, DataEventArgs Args)
        {
            if (m_Profiler.IsExclusive)
                return;

            m_Log.DebugFormat("Data Event: {0}", Args);
            this.Publish(this, new Event(EventType.DataAcquisitionInfo, m_LastStatus, Args));
        }

        public void Data(DataEventArgs Args)
        {
            this.Data(this, Args);
        }

        public void Progress(object Sender, int Completed)
        {
            if (m_Profiler.IsExclusive)
                return;

            // Accepts 0 to 100 inclusive: 100 passes, while 101 or -1 fails validation before
            // anything is logged or published.
            Validations.IsTrue(Completed <= 100, "Invalid progress value");
            Validations.IsTrue(Completed >= 0, "Invalid progress value");

            m_Log.DebugFormat("Progress Event: {0}", Completed);
            this.Publish(this, new Event(EventType.Progress, m_LastStatus, new TimeStampedProgress(int.MaxValue) { PercentageComplete = Completed }));
        }

        public void Progress(int PercentageComplete)
        {
            this.Progress(this, PercentageComplete);
        }

        /// <summary>
        /// Called by any object seeking an RPC evaluation, request-response scheme.
        /// </summary>
        /// <returns>An object reference that can be used by the client to retrieve the results of an RPC</returns>
        public Guid RPC(object Sender, Guid ID, string AssemblyName, string ClassName, string MethodName, params object[] MethodArgs)
        {
            // In exclusive mode nothing is published and Guid.Empty is returned.
            if (m_Profiler.IsExclusive)
                return Guid.Empty;

            // The caller's ID travels inside the request payload; the value returned is the new
            // event's own ID.
            Event RPCEvent = new Event(EventType.RPC, m_LastStatus, new TimeStampedRPC(AssemblyName, ClassName, MethodName, ID) { MethodArgs = MethodArgs });

            m_Log.DebugFormat("RPC '{0}' Event: {1}.{2}.{3}()", RPCEvent.ID, AssemblyName, ClassName, MethodName);
            this.Publish(Sender, RPCEvent);

            return RPCEvent.ID;
        }

        public Guid RPC(Guid ID, string AssemblyName, string ClassName, string MethodName, params object[] MethodArgs)
        {
            return RPC(this, ID, AssemblyName, ClassName, MethodName, MethodArgs);
        }

        public Guid RPC(string AssemblyName, string ClassName, string MethodName, params object[] MethodArgs)
        {
            // Passes Guid.Empty as the request ID.
            return this.RPC(this, Guid.Empty, AssemblyName, ClassName, MethodName, MethodArgs);
        }

        public void RPC(object Sender, Guid ID, object Payload)
        {
            if (m_Profiler.IsExclusive)
                return;

            // Payload must be non-null because it is formatted into the log line before
            // publishing.
            m_Log.DebugFormat("RPC '{0}' Reply Event: '{1}'", ID, Payload.ToString());
            this.Publish(Sender, new Event(EventType.RPCReply, m_LastStatus, new TimeStampedRPCReply(ID) { Reply = Payload }));
        }

        public void RPC(Guid ID, object Payload)
        {
            this.RPC(this, ID, Payload);
        }

        public void RPC(object Payload)
        {
            // Replies with Guid.Empty as the request ID.
            this.RPC(this, Guid.Empty, Payload);
        }
    }
}

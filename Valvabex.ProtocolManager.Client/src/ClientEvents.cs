using System;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.ProtocolManager.Contracts;

namespace Valvabex.ProtocolManager
{
    /// <summary>
    /// The events a client receives from its session: every event is published into EventLog for
    /// its subscribers, and the session-level ones raise the matching handler.
    /// </summary>
    public class ClientEvents
    {
        private readonly EventLog m_EventLog = new EventLog();

        public EventLog EventLog
        {
            get { return m_EventLog; }
        }

        /// <summary>
        /// The session's device was removed or stopped answering.
        /// </summary>
        public event ClientEventHandler OnDeviceDisconnected;

        /// <summary>
        /// The product's idle protocol ran; Request holds the run's metrics.
        /// </summary>
        public event ClientEventHandler OnIdleTaskComplete;

        /// <summary>
        /// The session is being terminated.
        /// </summary>
        public event ClientEventHandler OnSessionTermination;

        /// <summary>
        /// An object was created for a script's RPC request; Data is the object.
        /// </summary>
        public event ClientEventHandler OnRPCInstance;

        internal void Publish(IProtocolManagerPublic Client, string SenderName, Event Payload)
        {
            m_EventLog.Publish(SenderName, Payload);

            if (Payload.Type.HasFlag(EventType.Disconnected) ||
                (Payload.Type.HasFlag(EventType.APPLICATION) && Payload.Status == WorkflowStatus.HALTED))
                Raise(OnDeviceDisconnected, Client, Payload.Content);
            else if (Payload.Type.HasFlag(EventType.APPLICATION) && Payload.Status == WorkflowStatus.RELEASED)
                Raise(OnSessionTermination, Client, Payload.Content);
            else if (Payload.Type.HasFlag(EventType.ProfileTaskDelta))
                Raise(OnIdleTaskComplete, Client, Payload.Content);
        }

        internal void RaiseRPCInstance(IProtocolManagerPublic Client, ITimeStamped Request, object Instance)
        {
            Raise(OnRPCInstance, Client, Request, Instance);
        }

        private static void Raise(ClientEventHandler Handler, IProtocolManagerPublic Client, ITimeStamped Request, object Data = null)
        {
            if (Handler != null)
                Handler(Client, Request, Data);
        }
    }
}

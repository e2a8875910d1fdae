/*
 * Forwards each protocol manager operation unchanged to the duplex channel of its base class; the
 * service's events come back through the callback context passed at creation. Connection creates
 * and opens a new one on each (re)connect, and Client runs calls on it through Invoke, which turns
 * service faults into exceptions. A fault or timeout reaches the caller as the channel raised it.
 */
using System;
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Protocols;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Results;
using Valvabex.Sessions;

namespace Valvabex.ProtocolManager
{
    /// <summary>
    /// Thin pass-through to the duplex service channel; events come back through the callback
    /// instance it is created with.
    /// </summary>
    internal class Proxy : DuplexClientBase<IProtocolManager>, IProtocolManager
    {
        /// <summary>
        /// Connection passes the same context to every new proxy, so events keep reaching the same
        /// Client after a reconnect.
        /// </summary>
        public Proxy(InstanceContext Callback) : base(Callback) { }

        public void RefreshDiscovery() { Channel.RefreshDiscovery(); }
        public DeviceList EnumerateDevices() { return Channel.EnumerateDevices(); }
        public ParameterList GetDiscoveryReport() { return Channel.GetDiscoveryReport(); }
        public void ModifySessionParameter(Parameter Modified) { Channel.ModifySessionParameter(Modified); }
        public void EnumerateSessions(out SessionContexts Enumerated) { Channel.EnumerateSessions(out Enumerated); }
        public void EnumerateTasks(out TaskList Tasks) { Channel.EnumerateTasks(out Tasks); }
        /// <summary>
        /// Client.Execute sends derived protocols as a plain Protocol.
        /// </summary>
        public void Execute(Protocol ToExecute, out Guid TaskID) { Channel.Execute(ToExecute, out TaskID); }
        public void Retrieve(Guid TaskID, out Result TaskResult) { Channel.Retrieve(TaskID, out TaskResult); }
        /// <summary>
        /// Client's one-argument Pause passes int.MaxValue milliseconds, meaning until Continue.
        /// </summary>
        public void Pause(Guid TaskID, TimeSpan Duration) { Channel.Pause(TaskID, Duration); }
        public void Continue(Guid TaskID) { Channel.Continue(TaskID); }
        public void Abort(Guid TaskID) { Channel.Abort(TaskID); }
        public void Message(Guid TaskID, string Message) { Channel.Message(TaskID, Message); }
        public void RPC(Guid RPCID, object Reply) { Channel.RPC(RPCID, Reply); }
        public void Remove(Guid TaskID) { Channel.Remove(TaskID); }
        public void InitiateSession(SessionProperties Properties, out Guid SessionID, out SessionStatus Status)
        {
            Channel.InitiateSession(Properties, out SessionID, out Status);
        }
        public void OpenSession(Guid SessionID) { Channel.OpenSession(SessionID); }
        public void TerminateSession(Guid SessionID) { Channel.TerminateSession(SessionID); }
        public void Subscribe(Guid SessionID) { Channel.Subscribe(SessionID); }
        /// <summary>
        /// Client.Disconnect calls this outside Invoke, with IgnoreFailures true and its own catch.
        /// </summary>
        public void Unsubscribe(Guid SessionID, bool IgnoreFailures) { Channel.Unsubscribe(SessionID, IgnoreFailures); }
    }
}

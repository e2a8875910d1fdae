using log4net;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Exceptions;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Results;
using Valvabex.Sessions;

namespace Valvabex.ProtocolManager
{
    /// <summary>
    /// Client of the protocol manager: one connection bound to at most one session, whose events
    /// arrive in Events. The connection opens in the constructor, so a client that cannot reach the
    /// service throws on creation. Service faults are logged and rethrown as exceptions.
    /// </summary>
    public sealed class Client : IProtocolManagerPublic
    {
        private Connection m_Connection;
        private readonly ClientEvents m_Events = new ClientEvents();
        private readonly ILog m_Logger = Generics.Log.Initialize();

        #region Constructors

        public Client() : this(ClientAttributes.None)
        {
        }

        public Client(ClientAttributes Attributes)
        {
            this.Attributes = Attributes;
            OpenConnection();
        }

        /// <summary>
        /// Only aborts: a finalizer must not wait on a duplex close.
        /// </summary>
        ~Client()
        {
            try
            {
                if (m_Connection != null && m_Connection.ActiveProxy != null)
                    m_Connection.ActiveProxy.Abort();
            }
            catch { }
        }

        #endregion

        #region Properties

        public ClientAttributes Attributes { get; private set; }

        /// <summary>
        /// The session this client initiated or opened; empty before Connect and after Terminate.
        /// </summary>
        public Guid SessionID { get; private set; }

        /// <summary>
        /// The product the session manages.
        /// </summary>
        public IProduct SessionProduct { get; private set; }

        public ClientEvents Events
        {
            get { return m_Events; }
        }

        #endregion

        #region (Re)Connection management

        internal void CloseConnection()
        {
            try
            {
                if (m_Connection != null)
                    m_Connection.Close();
            }
            catch (Exception tEx)
            {
                m_Logger.Error(tEx);
            }
        }

        internal void OpenConnection()
        {
            try
            {
                CloseConnection();
                m_Connection = new Connection(new EventCallback(this));
                m_Connection.Connect();
            }
            catch (Exception tEx)
            {
                m_Logger.Error("Connection Failure", tEx);
                throw;
            }
        }

        /// <summary>
        /// Runs Call on a live proxy; a service fault is logged and rethrown as the exception it
        /// describes, any failure is logged under Failure and passed on.
        /// </summary>
        private void Invoke(string Failure, Action<Proxy> Call)
        {
            try
            {
                try
                {
                    m_Connection.Assert();
                    Call(m_Connection.ActiveProxy);
                }
                catch (FaultException<Fault> fEx) { FaultExceptions.LogAndThrowAsException(m_Logger, fEx.Detail); }
                // A call that fails to serialize leaves the channel's session out of step with the
                // service, which answers no later call on it: the channel is closed, the next call
                // opens a new one
                catch (SerializationException) { CloseConnection(); throw; }
            }
            catch (Exception tEx)
            {
                m_Logger.Error(Failure, tEx);
                throw;
            }
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Opens an existing session and subscribes to its events.
        /// </summary>
        public void Connect(Guid SessionID)
        {
            Invoke("Failed to connect", p => p.OpenSession(SessionID));
            this.SessionID = SessionID;

            SessionContexts sessions;
            EnumerateSessions(out sessions);
            this.SessionProduct = sessions.ContainsKey(SessionID) ? sessions[SessionID].Properties.ManagedProduct : null;
        }

        /// <summary>
        /// Initiates a new session on the product in Properties and subscribes to its events.
        /// </summary>
        public void Connect(SessionProperties Properties, out Guid SessionID, out SessionStatus Status)
        {
            Validations.NotNull(Properties, "Properties");
            Guid id = Guid.Empty;
            SessionStatus status = SessionStatus.Unknown;
            Invoke("Failed to initiate session", p => p.InitiateSession(Properties, out id, out status));
            SessionID = this.SessionID = id;
            Status = status;
            this.SessionProduct = Properties.ManagedProduct;
        }

        /// <summary>
        /// Stops the session's events and closes the connection; the session itself stays.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (SessionID != Guid.Empty && m_Connection.IsConnected)
                    m_Connection.ActiveProxy.Unsubscribe(SessionID, true);
            }
            catch (Exception tEx)
            {
                m_Logger.Warn("Failed to unsubscribe", tEx);
            }
            CloseConnection();
        }

        public void Terminate()
        {
            Terminate(SessionID);
        }

        public void Terminate(Guid SessionID)
        {
            Validations.NotEmptyGuid(SessionID, "SessionID");
            Invoke("Failed to terminate session", p => p.TerminateSession(SessionID));
            if (this.SessionID == SessionID)
                this.SessionID = Guid.Empty;
        }

        public void EnumerateSessions(out SessionContexts Enumerated)
        {
            SessionContexts sessions = null;
            Invoke("Failed to enumerate sessions", p => p.EnumerateSessions(out sessions));
            Enumerated = sessions;
        }

        public void ModifySessionParameter(Parameter Modified)
        {
            Invoke("Failed to modify session parameter", p => p.ModifySessionParameter(Modified));
        }

        #endregion

        #region Devices

        public void RefreshDiscovery()
        {
            Invoke("Failed to refresh discovery", p => p.RefreshDiscovery());
        }

        public DeviceList EnumerateDevices()
        {
            DeviceList devices = null;
            Invoke("Failed to enumerate devices", p => devices = p.EnumerateDevices());
            return devices;
        }

        public ParameterList GetDiscoveryReport()
        {
            ParameterList report = null;
            Invoke("Failed to get discovery report", p => report = p.GetDiscoveryReport());
            return report;
        }

        #endregion

        #region Tasks

        public void EnumerateTasks(out TaskList Tasks)
        {
            TaskList tasks = null;
            Invoke("Failed to enumerate tasks", p => p.EnumerateTasks(out tasks));
            Tasks = tasks;
        }

        public void Execute(Protocol ToExecute, out Guid TaskID)
        {
            Validations.NotNull(ToExecute, "Protocol");
            // The contract carries a Protocol, and Mono's WCF ignores ServiceKnownType on it: a derived
            // one (the sequencer's StyledProtocol) goes as the Protocol it builds on, with its code
            Protocol sent = ToExecute.GetType() == typeof(Protocol) ? ToExecute : new Protocol(ToExecute);
            Guid id = Guid.Empty;
            Invoke("Failed to execute", p => p.Execute(sent, out id));
            TaskID = id;
        }

        public void Retrieve(Guid TaskID, out Result TaskResult)
        {
            Result result = null;
            Invoke("Failed to retrieve", p => p.Retrieve(TaskID, out result));
            TaskResult = result;
        }

        /// <summary>
        /// Pauses until Continue.
        /// </summary>
        public void Pause(Guid TaskID)
        {
            Pause(TaskID, TimeSpan.FromMilliseconds(int.MaxValue));
        }

        public void Pause(Guid TaskID, TimeSpan Duration)
        {
            Invoke("Failed to pause", p => p.Pause(TaskID, Duration));
        }

        public void Continue(Guid TaskID)
        {
            Invoke("Failed to continue", p => p.Continue(TaskID));
        }

        public void Abort(Guid TaskID)
        {
            Invoke("Failed to abort", p => p.Abort(TaskID));
        }

        public void Message(Guid TaskID, string Message)
        {
            Invoke("Failed to message", p => p.Message(TaskID, Message));
        }

        public void RPC(Guid RPCID, object Reply)
        {
            Invoke("Failed to reply to RPC", p => p.RPC(RPCID, Reply));
        }

        public void Remove(Guid TaskID)
        {
            Invoke("Failed to remove", p => p.Remove(TaskID));
        }

        #endregion

        #region Events

        /// <summary>
        /// Called by the callback for every event of the session.
        /// </summary>
        internal void OnEvent(string SenderName, Event Payload)
        {
            try
            {
                m_Events.Publish(this, SenderName, Payload);

                var request = Payload.Content as TimeStampedRPC;
                if (Payload.Type.HasFlag(EventType.RPC) && request != null && !Attributes.HasFlag(ClientAttributes.DisableAutoRPC))
                    ThreadPool.QueueUserWorkItem(o => AutoRPC(request, Payload.ID));
            }
            catch (Exception tEx)
            {
                m_Logger.Error("Event handling failure", tEx);
            }
        }

        /// <summary>
        /// Creates the object an RPC request names, calls the method on it and replies with what
        /// it returns (the exception's message on failure). Runs off the callback thread, since the
        /// reply is a call to the service.
        /// </summary>
        private void AutoRPC(TimeStampedRPC Request, Guid EventID)
        {
            object reply = null;
            try
            {
                Type type = Type.GetType(Request.ClassName + ", " + Request.AssemblyName, true);
                object instance = Activator.CreateInstance(type);
                m_Events.RaiseRPCInstance(this, Request, instance);

                object[] args = Request.MethodArgs ?? new object[0];
                var method = type.GetMethods().First(m => m.Name == Request.MethodName && m.GetParameters().Length == args.Length);
                reply = method.Invoke(instance, args);
            }
            catch (Exception tEx)
            {
                m_Logger.Error(string.Format("RPC {0} failed", Request), tEx);
                reply = (tEx.InnerException ?? tEx).Message;
            }

            try
            {
                RPC(Request.ID != Guid.Empty ? Request.ID : EventID, reply);
            }
            catch (Exception tEx)
            {
                m_Logger.Error("RPC reply failed", tEx);
            }
        }

        #endregion
    }
}

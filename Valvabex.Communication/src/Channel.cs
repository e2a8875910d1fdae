/*
 * Drives a request/response conversation with a device over one port. Connect seeds a transaction
 * counter, subscribes to port packets and opens a firmware session when session control is
 * configured. It then clears any pending firmware exception and checks that the link works;
 * Disconnect reverses these steps. Send stamps each request with the next transaction ID, writes
 * it, waits for the port to signal a packet and takes the newest queued response, turning aborted,
 * rejected and session-timeout replies into exceptions. SendAndWaitForCompletion adds a monitor
 * wait for replies that are not complete at once, and an optional background thread pings the
 * device after a second of silence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;

using Valvabex.Communication.Structures;
using System.Threading;
using log4net;

namespace Valvabex.Communication
{
    /// <summary>
    /// Channel status is compared by order throughout: below Connecting means not ready, at or
    /// above Finalized means disposed, and at or below Connected keeps the idle monitor running.
    /// The enum's ordering is therefore part of the logic, and Connect, Disconnect and Send all
    /// serialize on a lock taken on the instance.
    /// </summary>
    public sealed class Channel : IChannel, IChannelLifetime, IDisposable
    {
        /// <summary>
        /// Invoked by Send just before a session-timeout reply is turned into a TimeoutException;
        /// it may be left null.
        /// </summary>
        public Action SessionTimeoutHandler { get; set; }

        /// <summary>
        /// Builds a fresh monitor for each wait and stores it in m_Monitor so Abort, Pause and
        /// Continue act on the wait in progress; the monitor is disposed once WaitOne returns and
        /// its Matched value is returned as is.
        /// </summary>
        private Response WaitOnPacket(bool isWaitingForException, TimeSpan Timeout)
        {
            Response toReturn = null;

            using (IChannelMonitor monitor = m_Monitor = new TheChannelMonitorEx(this, isWaitingForException))
            {
                monitor.WaitOne(Timeout);
                toReturn = monitor.Matched;
            }

            return toReturn;
        }

 
        #region Monitoring and Events
        /// <summary>
        /// Port event handler: each received packet becomes a Response appended to the queue that
        /// Send reads its reply from, and restarts the stopwatch the idle monitor uses to measure
        /// silence. Exceptions are logged as warnings and not rethrown.
        /// </summary>
        private void OnPacketReceived(IPort sender, Packet data)
        {
            try
            {
                Response toAdd = new Response(this, data.Buffer);             
                m_ResponseQueue.Add(toAdd);

                m_lastMessageStopwatch.Restart();
            }
            catch (Exception ex)
            {
                m_Log.Warn(ex);
            }
        }
        #endregion Monitoring and Events

        #region Monitoring
        /// <summary>
        /// Runs on the background thread started by TryInitSession, polling every 50 ms while
        /// status is at or below Connected. It pings only when a response has been seen, no result
        /// read is pending, over one second has passed since the last packet and the channel is
        /// connected. For example, a packet 1.2 s ago with nothing pending triggers one ping, and
        /// the ping's reply restarts the stopwatch.
        /// </summary>
        private void TryIdleMonitor()
        {
            try
            {
                while (Status <= ChannelStatus.Connected)
                {
                    if (Responses.Last() != null && !ResultQueue.ReadPending && m_lastMessageStopwatch.Elapsed > TimeSpan.FromSeconds(1) && Status.HasFlag(ChannelStatus.Connected))
                    {
                        SendPing();
                    }

                    Thread.Sleep(TimeSpan.FromMilliseconds(50));
                }
            }
            catch (Exception ex)
            {
                m_Log.Error("Idle monitor faulted", ex);
            }
            finally
            {
                m_Log.Info("Idle monitor stopped");
                // Clearing the field lets a later TryInitSession start a new monitor thread,
                // because it only starts one while this field is null.
                m_IdleThread = null;
            }
        }
        #endregion Monitoring

        #region IO
        /// <summary>
        /// Returns at once when the port already has an owner, so an existing session on the port
        /// is left alone and the idle-monitor step below is skipped too.
        /// </summary>
        private void TryInitSession(ConnectionAttributes Attributes = ConnectionAttributes.Default)
        {
            if (Port.OwnerID != Guid.Empty)
                return;

            bool validTransactionID = false;

            // The session handshake runs only when ChannelSessionControl is present and true;
            // otherwise only the idle-monitor step below applies.
            if (Parameters.ContainsKey("ChannelSessionControl") && Parameters["ChannelSessionControl"].AsBoolean)
            {
                // With auto-termination, a session already active on the device is ended first and
                // the channel waits ChannelTerminateSessionTimeout; failures here are only logged,
                // so the init loop still runs.
                if (Attributes.HasFlag(ConnectionAttributes.EnableSessionAutoTermination))
                {
                    try
                    {
                        Request toSend = RequestFactory.Create(new SessionStatus());
                        ResponseSession activity = new ResponseSession(Send(ref toSend));

                        if (activity.IsSessionActive)
                        {
                            m_Log.DebugFormat("Attempting to terminate active session");

                            toSend = RequestFactory.Create(new SessionTerm());
                            Send(ref toSend);

                            Thread.Sleep(Parameters["ChannelTerminateSessionTimeout"].AsValueTypeOf<TimeSpan>());
                        }
                    }
                    catch (Exception ex)
                    {
                        m_Log.Warn(ex.Message);
                    }
                }

                int illegalCycles = 0;
                Request toSendInitSession;
                Response responseSessionInit;

                do
                {
                    // A debug session is requested when DisableSessionTimeout is set or
                    // ChannelSessionControlDebug is true, otherwise a normal init; the loop
                    // repeats until the reply carries the request's transaction ID.
                    toSendInitSession = Attributes.HasFlag(ConnectionAttributes.DisableSessionTimeout) ||
                        (Parameters.ContainsKey("ChannelSessionControlDebug") && Parameters["ChannelSessionControlDebug"].AsBoolean) ?
                        RequestFactory.Create(new SessionDebug()) : RequestFactory.Create(new SessionInit());

                    responseSessionInit = Send(ref toSendInitSession);

                    // An aborted reply fails at once; otherwise 256 mismatched rounds are allowed,
                    // and the 257th round throws after its send.
                    if (responseSessionInit.Status == ResponseStatus.Aborted || ++illegalCycles > 256)
                        throw new InvalidOperationException("Session failed to initiate");

                    // On a mismatch the counter is stepped back so the ++ in Send produces the
                    // same transaction ID on the retry; e.g. counter 40 sends 41, mismatches,
                    // drops back to 40, and the retry sends 41 again.
                    if ((validTransactionID = toSendInitSession.TransactionID == responseSessionInit.TransactionID)==false)
                        m_CurrentTransactionID--;

             
                } while (toSendInitSession.TransactionID != responseSessionInit.TransactionID);

                // Adopts the ID the device acknowledged as the counter base, then claims the port
                // so TryTermSession later recognises this channel as the owner.
                m_CurrentTransactionID = responseSessionInit.TransactionID;

                (Port as Port).OwnerID = ID;
            }

            // Starts at most one idle monitor, only when ChannelIdleMonitoring is true, no thread
            // exists and DisableSessionIdleMonitoring is not set; this runs whether or not session
            // control is enabled. The thread is a background thread, so it does not keep the
            // process alive.
            if (m_Parameters["ChannelIdleMonitoring"].AsBoolean && m_IdleThread == null && !Attributes.HasFlag(ConnectionAttributes.DisableSessionIdleMonitoring))
            {
                m_IdleThread = new Thread(delegate(object o) { TryIdleMonitor(); });
                m_IdleThread.Name = "ChannelIdleMonitor " + m_IdleThread.ManagedThreadId;
                m_IdleThread.IsBackground = true;
                m_IdleThread.Start();
            }
      
        }

        private void TryTermSession()
        {
            // Only the channel that claimed the port in TryInitSession ends the session; any other
            // caller returns without sending.
            if (Port.OwnerID != ID)
                return;

            if (Parameters.ContainsKey("ChannelSessionControl") && Parameters["ChannelSessionControl"].AsValueTypeOf<bool>())
            {
                try
                {

                    Request toSend = RequestFactory.Create(new SessionTerm());
                    Send(ref toSend);


                }
                catch (Exception ex)
                {
                    m_Log.ErrorFormat("Session termination failed: {0}", ex);
                }
                finally
                {
                    (Port as Port).OwnerID = Guid.Empty;
                    // Ownership is released and the termination delay observed even when
                    // SessionTerm fails, so a later TryInitSession on this port is not turned away
                    // by a leftover owner.
                    Thread.Sleep(Parameters["ChannelTerminateSessionTimeout"].AsValueTypeOf<TimeSpan>());
                }
            }
        }

        /// <summary>
        /// Performs a GetNonVolatileStorage round trip up to Retries times, stopping at the first
        /// success; each failure is logged with its attempt number, e.g. "attempt 2/3". Only when
        /// the last attempt failed does it set status Unknown and throw OperationCanceledException
        /// with that failure's message. With Retries at 0 nothing is sent and nothing is thrown.
        /// </summary>
        private void ValidateChannelIO(ConnectionAttributes Attributes, int Retries = 3)
        {
            if (Attributes.HasFlag(ConnectionAttributes.DisableChannelIOValidation))
                return;

            Exception validationException = null;

            for (int cycles = 0; cycles < Retries; cycles++)
            {
                try
                {
                    GetNonVolatileStorage storage = new GetNonVolatileStorage();
                    SendAndWaitForCompletion(storage);

                    validationException = null;
                }
                catch (Exception ex)
                {
                    validationException = ex;
                    m_Log.ErrorFormat("Device not ready: {0}, attempt {1}/{2}", ex.Message, cycles + 1, Retries);
                    continue;
                }

                break;
            }

            if (validationException != null)
            {
                Status = ChannelStatus.Unknown;
                throw new OperationCanceledException(validationException.Message);
            }
        }

        /// <summary>
        /// Called from Send when a reply is Aborted. It disables the result queue while it fetches
        /// the device's last exception, then clears it on the device, and always reactivates the
        /// queue in finally; failures are logged and rethrown.
        /// </summary>
        private System.Exception RetrieveLastException()
        {
            try
            {
                ResultQueue.Active = false;
                Request toSend = new RequestIOException();
                // The exception query gets a 1.5 s monitor wait, and a null reply is handed to
                // NotNull with the power-cycle message below.
                Response response = SendAndWaitForCompletion(ref toSend, TimeSpan.FromMilliseconds(1500));

                ResponseIOException rspExcp = (response == null ? null : new ResponseIOException(response));
                rspExcp.NotNull("Instrument has encountered a critical exception!" + Environment.NewLine + "Please recycle power and resume operation when applicable.", true);

                // An IOException command with code 0 and empty text is what clears the stored
                // exception on the device; it is sent even though its reply is not used further.
                Valvabex.Communication.Structures.IOException cmd = new Valvabex.Communication.Structures.IOException()
                {
                    code = 0,
                    s = ""
                };
                Request toSendCMD = new RequestCommand<Valvabex.Communication.Structures.IOException>(new MessageCommand<Valvabex.Communication.Structures.IOException>(cmd));
                ResponseIOException rspCmd = new ResponseIOException(Send(ref toSendCMD));

                // The device reply becomes an exception using the configured CustomFWMessages, and
                // the firmware code is copied into its Data dictionary for callers to inspect.
                Exception toReturn = rspExcp.AsCustomException(m_Parameters.CustomFWMessages);
                new ExceptionMetaData { FirmwareExceptionCode = (int)rspExcp.ExceptionCode }.ExportIntoDictionary(toReturn.Data);

                return toReturn;
            }
            catch (Exception ex)
            {
                m_Log.ErrorFormat("Failed to clear exception: {0}", ex);
                throw;
            }
            finally
            {
                ResultQueue.Active = true;               
            }
        }


        #endregion IO

        #region Private Data
        internal IPort Port
        {
            get
            {
                return m_Port;
            }
        }

        public ResponseQueue Responses
        {
            get
            {
                return m_ResponseQueue;
            }
        }

        /// <summary>
        /// Exposes the raw counter, which Send increments before reducing it modulo
        /// ChannelTransactionIDStandardRange, so this value can be larger than any ID sent on the
        /// wire.
        /// </summary>
        public uint TransactionID
        {
            get
            {
                return m_CurrentTransactionID;
            }
            set
            {
                m_CurrentTransactionID = value;
            }
        }
        #endregion Private Data

        #region Ctor
        /// <summary>
        /// Only records the port and parameters and sets Initialized; the port is not touched until
        /// Connect.
        /// </summary>
        internal Channel(IPort Port, ChannelParameters Parameters)
        {
            m_Port = Port.NotNull("Port");
            m_Parameters = Parameters.NotNull("Parameters");

            Status = ChannelStatus.Initialized;
        }

        internal Channel(IPort Port) : this(Port, new ChannelParameters()) { }

        /// <summary>
        /// The finalizer passes false, which leaves the port alone; only an explicit Dispose
        /// releases it.
        /// </summary>
        ~Channel() { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool Explicit)
        {
            // Repeated calls return here once the channel has reached Finalized.
            if (Status >= ChannelStatus.Finalized)
                return;

            if (Explicit)
            {
                try
                {
                    // Status moves through Finalizing to Finalized, and Finalized is set even if
                    // the port's Dispose throws.
                    Status = ChannelStatus.Finalizing;
                    m_Port.Dispose();
                }
                finally
                {
                    Status = ChannelStatus.Finalized;
                }
            }
        }
        #endregion Ctor

        #region IChannel
        public Guid ID
        {
            get
            {
                return m_ID;
            }
        }
        #endregion IChannel

        #region IChannelLifetime

        #region IChannelFlow
        //Abort Factory Request
        public void Abort()
        {
            // Raises Aborting directly on the event without storing it in Status, and disables the
            // result queue. The firmware Abort command is sent only while the channel is
            // Connected, and errors are logged as warnings. The finally block always tells the
            // current monitor to abort and reactivates the queue.
            m_Log.DebugFormat("Abort requested");

            try
            {
                if (OnStatusUpdate != null)
                    OnStatusUpdate(this, ChannelStatus.Aborting);
                ResultQueue.Active = false;

                if (Status == ChannelStatus.Connected)
                {
                    Request toSend = new RequestCommand<Valvabex.Communication.Structures.Abort>(new MessageCommand<Valvabex.Communication.Structures.Abort>(new Valvabex.Communication.Structures.Abort()));
                    Send(ref toSend);
                }
            }
            catch (Exception ex)
            {
                m_Log.Warn(ex.Message);
            }
            finally
            {
                if (m_Monitor != null)
                    m_Monitor.Abort();

                ResultQueue.Active = true;
            }
        }

        /// <summary>
        /// Forwards a timed pause to the current monitor, if any; unlike the parameterless overload
        /// it does not raise OnPaused.
        /// </summary>
        public void Pause(int MSec)
        {
            m_Log.DebugFormat(string.Format("Pause requested for {0} msec", MSec));

            if (m_Status == ChannelStatus.Finalized)
                throw new InvalidOperationException(string.Format("Channel '{0}' has been disposed", ID));

            if (m_Monitor != null)
                m_Monitor.Pause(MSec);
        }

        public event FlowControlHandler OnPaused;

        /// <summary>
        /// Pauses the current monitor, if any, and then raises OnPaused with the channel ID even
        /// when no monitor exists.
        /// </summary>
        public void Pause()
        {
            m_Log.DebugFormat("Pause requested");

            if (m_Status == ChannelStatus.Finalized)
                throw new InvalidOperationException(string.Format("Channel '{0}' has been disposed", ID));

            if (m_Monitor != null)
                m_Monitor.Pause();

            if (OnPaused != null)
                OnPaused(ID);
        }

        /// <summary>
        /// Resumes the current monitor, if any; a disposed channel throws instead.
        /// </summary>
        public void Continue()
        {
            m_Log.DebugFormat("Resume requested");

            if (m_Status == ChannelStatus.Finalized)
                throw new InvalidOperationException(string.Format("Channel '{0}' has been disposed", ID));

            if (m_Monitor != null)
                m_Monitor.Continue();
        }
        #endregion IChannelFlow

        //Connect Factory Request
        public event OnChannelStatusHandler OnStatusUpdate;

        /// <summary>
        /// Connect rejects a finalized channel. Inside the lock it resets per-connection state and
        /// opens the session, then clears any pending firmware exception, enables protocol
        /// termination and validates I/O.
        /// </summary>
        public void Connect(ConnectionAttributes Attributes = ConnectionAttributes.Default)
        {
            if (m_Status == ChannelStatus.Finalized)
                throw new InvalidOperationException(string.Format("Connect requested, but channel '{0}' has been disposed", ID));

            lock (this)
            {
                try
                {
                    m_Log.InfoFormat("Channel '{0}' connecting to port '{1}', Base transaction ID is '{2}'", ID, Port.Name, TransactionID);
                    m_Log.DebugFormat("Channel '{0}' parameters are '{1}'", ID, Parameters);
                    m_Log.DebugFormat("Channel '{0}' port parameters are '{1}'", ID, Port.Parameters.ToString());
                    m_Log.DebugFormat("Channel '{0}' connection attributes set to '{1}'", ID, Attributes);

                    // A new result queue is created on every connection.
                    m_ResultsQueue = new ChannelResultQueue(this);
                    // Seeds the counter from the clock: at second 12, millisecond 345, with a
                    // range of 1000, 12*345 = 4140 and 4140 % 1000 = 140, so the first Send uses
                    // ID 141.
                    m_CurrentTransactionID = (uint)(DateTime.Now.Second * DateTime.Now.Millisecond % m_Parameters["ChannelTransactionIDStandardRange"].AsInt);

                    // The port is reset before this channel subscribes to its packets.
                    m_Port.Reset(false);
                    m_Port.OnPacketReceived += OnPacketReceived;

                    // Connecting must be set before TryInitSession because Send refuses to run
                    // below Connecting.
                    Status = ChannelStatus.Connecting;
                    TryInitSession(Attributes);
                    Status = ChannelStatus.Connected;
                }
                catch (Exception ex)
                {
                    m_Log.ErrorFormat("Failed to connect: {0}", ex);

                    // On failure the session is optionally terminated, which only sends anything
                    // if this channel owns the port; status becomes Unknown and the exception is
                    // rethrown.
                    if (Parameters["ChannelTermSessionOnException"].AsBoolean)
                        TryTermSession();

                    Status = ChannelStatus.Unknown;
                    throw;
                }

                // These steps run after Connected has been set and still inside the lock; an
                // exception from the first two leaves status at Connected, while ValidateChannelIO
                // sets Unknown itself before throwing.
                QueryAndClearFirmwareException();
                EnablerProtocolTermination();
                // Guarantee that communication will not be performed
                // unless device is ready.
                //
                ValidateChannelIO(Attributes);
            }
        }

        private void QueryAndClearFirmwareException()
        {
            Request exceptionQuery = new RequestIOException();
            // The exception query allows 15 s for the monitor to match, and a null result fails
            // the connection.
            var exceptionResponse = SendAndWaitForCompletion(ref exceptionQuery, TimeSpan.FromMilliseconds(15000));
            if (exceptionResponse == null)
            {
                throw new InvalidOperationException("Failed to query for exception; no firmware response.");
            }
            // Code 0 with empty text clears the device's stored exception, mirroring
            // RetrieveLastException.
            var exceptionCommand = new Valvabex.Communication.Structures.IOException { code = 0, s = "" };
            Request exceptionRequest = new RequestCommand<Valvabex.Communication.Structures.IOException>(new MessageCommand<Valvabex.Communication.Structures.IOException>(exceptionCommand));

            var command = Send(ref exceptionRequest);
            if (command == null)
            {
                throw new InvalidOperationException("Failed to clear exception.");
            }
        }

        private void EnablerProtocolTermination()
        {
             // Sent as an Operation whose sq0 is the command's ToString text, via SendCommand.
             var command = new ControlNotificationCommand { Notification = ControlNotification.EnableProtocolTermination };
             SendCommand(command);
        }
        //Disconnect Factory Request
        public void Disconnect()
        {
            // Attempting to disconnect, but already disconnected
            //
            if (Status != ChannelStatus.Connected)
            {
                // No lock is taken for this early return, and any status other than Connected,
                // including Unknown, is ignored.
                m_Log.DebugFormat("Disconnect requested, but channel '{0}' is {1}, ignoring.", ID, Status);
                return;
            }

            lock (this)
            {
                // Setting Disconnecting first means the Abort below sees a non-Connected status,
                // so it skips the firmware Abort command and only aborts the monitor and toggles
                // the result queue.
                Status = ChannelStatus.Disconnecting;

                try
                {
                    // Waits ChannelDisconnectTimeout before unhooking the packet handler.
                    Thread.Sleep(Parameters["ChannelDisconnectTimeout"].AsValueTypeOf<TimeSpan>());

                    m_Log.InfoFormat("Channel '{0}' disconnecting from port '{1}', Base transaction ID is '{2}'", ID, Port.Name, TransactionID);

                    if (Port != null)
                        Port.OnPacketReceived -= OnPacketReceived;

                    Abort();
                }
                catch (Exception ex)
                {
                    m_Log.ErrorFormat("Abort failed: {0}", ex.Message);
                }

                try
                {
                    // Disconnected is set even if session termination throws; that exception still
                    // propagates after the finally, and Port.Close below is then skipped.
                    TryTermSession();
                }
                finally
                {
                    Status = ChannelStatus.Disconnected;

                    m_Log.InfoFormat("Channel '{0}' disconnected from port '{1}'.", ID, Port.Name);
                }

                try
                {
                    // Close failures are only logged, so Disconnect completes once termination has
                    // succeeded.
                    Port.Close();
                }
                catch (Exception ex)
                {
                    m_Log.ErrorFormat("Port '{0}' failed to close: '{1}'", Port.Name, ex.Message);
                }
            }
        }
        //Status Updates
        public ChannelStatus Status
        {
            get
            {
                // A port at or beyond Closed overrides the stored status to Disconnected on every
                // read, whatever the channel last set.
                if (m_Port.Status >= PortStatus.Closed)
                    m_Status = ChannelStatus.Disconnected;

                return m_Status;
            }
            private set
            {
                // Assigning here raises OnStatusUpdate with the new value; Abort and Send raise
                // Aborting and CommandFailed directly without storing them.
                m_Status = value;

                if (OnStatusUpdate != null)
                {
                    m_Log.DebugFormat("Channel '{0}' status update to '{1}' with {2} registered listeners", ID, m_Status, OnStatusUpdate.GetInvocationList().Length);
                    OnStatusUpdate(this, m_Status);
                }
            }
        }

        public bool IsActive
        {
            get
            {
                // Reads through the Status getter, so a closed port makes the channel inactive.
                return Status == ChannelStatus.Connected;
            }
        }
        #endregion IChannelLifetime

        #region IChannelFactory
        //IIdentifiable
        private Guid m_ID = Guid.NewGuid();

        //INameable
        public string Name
        {
            get
            {
                return m_Port.Name;
            }
        }

        //IParameters
        public IParameters Parameters
        {
            get
            {
                return m_Parameters;
            }
        }

        private volatile ChannelParameters m_Parameters;
        private volatile IPort m_Port;
        /// <summary>
        /// Increases by one on every Send and is not reduced itself; only the value stamped on a
        /// request is taken modulo the range.
        /// </summary>
        private uint m_CurrentTransactionID;
        private ChannelStatus m_Status;
        /// <summary>
        /// Replaced on every Connect; ResultQueue returns null before the first one.
        /// </summary>
        private ChannelResultQueue m_ResultsQueue;
        private volatile ResponseQueue m_ResponseQueue = new ResponseQueue();
        /// <summary>
        /// Set by WaitOnPacket; Abort, Pause and Continue use it when non-null.
        /// </summary>
        private IChannelMonitor m_Monitor;
        /// <summary>
        /// Non-null while the idle monitor thread is running; cleared by that thread when it exits.
        /// </summary>
        private Thread m_IdleThread;

        //Monitoring
        private readonly Stopwatch m_lastMessageStopwatch = new Stopwatch();
        #endregion IChannelFactory

        #region IChannel
        //Results
        public ChannelResultQueue ResultQueue
        {
            get
            {
                return m_ResultsQueue;
            }
        }

        //Send-And-Wait

        #region IChannelC++ CommandSend
        /// <summary>
        ////   Generic send protocol implementation
        ////   The ToSend parameter will have the TransactionID member flushed with the
        ////   correct transaction ID value based on the channel information.
        /// </param>
        /// <returns>
        ////   Expectation response. 
        ////   This response should be validated before application.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        ////   Thrown when the ToSend parameter has a null value.
        /// </exception>
        public Response Send(ref Request ToSend)
        {
            ToSend.NotNull("ToSend");

            // These checks read Status through its getter, so a closed port reads as Disconnected
            // and passes the Connecting check.
            if (Status < ChannelStatus.Connecting)
                throw new InvalidOperationException(string.Format("Channel '{0}' is not yet ready", ID));

            if (Status == ChannelStatus.Finalized)
                throw new InvalidOperationException(string.Format("Channel '{0}' has been disposed", ID));

            lock (this)
            {
                try
                {
                    // Example: counter 999 with range 1000 becomes 1000, and the request is
                    // stamped with ID 0.
                    ToSend.TransactionID = ++m_CurrentTransactionID % (uint)m_Parameters["ChannelTransactionIDStandardRange"].AsInt;
                    ToSend.Owner = this;
                    Port.Write(ToSend.Format());
                                        
                    // Response should be anything at this point; if there's none
                    // then there's something wrong.
                     bool reciaved=Port.WaitOnPacketReceived(m_Parameters["ChannelRequestToResponseTimeout"].AsValueTypeOf<TimeSpan>());
                    // A false result means the port signalled no packet within
                    // ChannelRequestToResponseTimeout.
                    if (!reciaved)
                    {
                        throw new TimeoutException(string.Format("{0} is not responding; is the device turned off or disconnected?", Port.ClassName));
                    }
                    
                    // The newest queued response is taken as the reply to this request.
                    Response response = m_ResponseQueue.Last();


                    // Session management exceptions
                    if (response.IsSessionTimeout)
                    {
                        // The handler runs before the TimeoutException is thrown.
                        SessionTimeoutHandler?.Invoke();
                        throw new TimeoutException("Firmware session timeout");
                    }

                    // Command execution exceptions
                    switch (response.Status)
                    {
                        // The device's stored exception is fetched and thrown; if none is
                        // returned, the aborted response is returned to the caller.
                        case ResponseStatus.Aborted:
                            // Last exception is the exception we're experiencing
                            //
                            Exception firmwareException = RetrieveLastException();

                            if (firmwareException != null)
                                throw firmwareException;

                            break;

                        case ResponseStatus.Rejected:
                            // A rejected reply means the device refused the request as busy.
                            throw new InvalidOperationException("Device is busy with another operation");
                    }

                    if (ToSend is RequestCommand<Valvabex.Communication.Structures.Abort>)
                    {
                        m_Log.Debug("Abort in progress");
                        // Abort requests pause 100 ms before returning the response.
                        Thread.Sleep(100);
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    // Every failure, including those thrown above, is logged, reported as
                    // CommandFailed to listeners and rethrown unchanged.
                    m_Log.Info(string.Format("Mapped Exception: {0} {1}", ex.GetType(), ex.Message));

                    if (OnStatusUpdate != null)
                        OnStatusUpdate(this, ChannelStatus.CommandFailed);

                    throw;
                }
            }
        }

        internal Response SendAndWaitForCompletion(ref Request ToSend, TimeSpan? TimeOut)
        {
            // Cleared first so only an error recorded during this call is raised below.
            EventErrorOccured=null;

            Response response = Send(ref ToSend);
             // A reply already marked Complete is returned without any monitor wait.
             if (response.Status == ResponseStatus.Complete)return response;

            if (Status < ChannelStatus.Connecting)
                throw new InvalidOperationException(string.Format("Channel '{0}' is not yet ready", ID));


            // The monitor runs in exception mode only for RequestIOException requests; the wait
            // uses TimeOut when given, else ChannelRequestToMonitorMatchTimeout.
            Response finalResponse = WaitOnPacket((ToSend is RequestIOException), TimeOut.HasValue ? TimeOut.Value : m_Parameters["ChannelRequestToMonitorMatchTimeout"].AsValueTypeOf<TimeSpan>()); ;
           
            // An error stored in EventErrorOccured during the wait is thrown in place of the
            // result.
            if (EventErrorOccured != null)
                throw EventErrorOccured;
                        
            return finalResponse;
        }

        public Response SendAndWaitForCompletion(ref Request ToSend, ref Request ToTrigger)
        {
            // Always waits with the configured ChannelRequestToMonitorMatchTimeout.
            return SendAndWaitForCompletion(ref ToSend, null);
        }

        internal Response SendAndWaitForCompletion<TCommandStructure>(TCommandStructure CommandStructure, TimeSpan? TimeOut)
            where TCommandStructure : ICommandStructure
        {
            CommandStructure.NotNull("CommandStructure");

            // Wraps the structure in a message and request so it follows the same send-and-wait
            // path as any request.
            Request toSendCommand = new RequestCommand<TCommandStructure>(new MessageCommand<TCommandStructure>(CommandStructure));

            return SendAndWaitForCompletion(ref toSendCommand, TimeOut);
        }
        public Response SendAndWaitForCompletion<TCommandStructure>(TCommandStructure CommandStructure)
            where TCommandStructure : ICommandStructure
        {
            return SendAndWaitForCompletion(CommandStructure, null);
        }

        public void SendPing()
        {
            if (m_Parameters.ContainsKey("ChannelSessionControl") && m_Parameters["ChannelSessionControl"].AsBoolean)
            {
                // Only sent when session control is enabled; otherwise the idle monitor's calls
                // send nothing.
                Request toSend = RequestFactory.Create(new SessionPing());
                Send(ref toSend);
            }
        }

        #endregion IChannelC++ CommandSend
        #region OperationSend
        public void SendCommand(ICommand ToSend)
        {
            ToSend.NotNull("Command");

            // go = 1 with the command's ToString text in sq0; the completion response is
            // discarded.
            var operation = new Operation();
            operation.go = 1;
            operation.sq0 = ToSend.ToString();

            SendAndWaitForCompletion(operation);
        }
  

        public List<string> SendCommand(string command)
        {
            // Clearing Responses first limits the results to replies received for this operation.
            Responses.Clear();
            var operation = new Operation();
            operation.go = 1;
            operation.sq0 = command;


            SendAndWaitForCompletion(operation);

            
            var resultStrings = new List<string>();

            // Each non-null reply's ResultString is split on ';' and appended in order; e.g.
            // replies "a;b" and "c" give ["a","b","c"], and "a;" gives "a" and an empty entry.
            foreach (var r in Responses.AsList)
            {
                if (r != null)
                {
                    var rr = new ResponseResult(r);

                    if (string.IsNullOrEmpty(rr.ResultString) == false)
                    {
                        var results = rr.ResultString.Split(';');
                        resultStrings.AddRange(results);
                    }
                }
            }

            return resultStrings;
        }

        #endregion OperationSend

        /// <summary>
        /// Cleared at the start of each internal SendAndWaitForCompletion, and thrown by it if set
        /// while the monitor waits.
        /// </summary>
        public System.Exception EventErrorOccured { get; set; }
        #endregion IChannel

        #region Private Data
        /// <summary>
        /// One logger shared by every channel instance.
        /// </summary>
        private static ILog m_Log = Generics.Log.Initialize();
        #endregion Private Data
    }
}

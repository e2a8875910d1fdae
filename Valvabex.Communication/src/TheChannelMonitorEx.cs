/*
 * Waits until a channel's response reaches a finished state, by polling and listening to the port
 * at once. The constructor subscribes to the port's received packets. WaitOne keeps asking for
 * results, or in exception mode sends an EXCP request, and sleeps on events that OnPacketReceived
 * signals. A match is a finished response whose result contains |D0, or in exception mode any
 * Error response. Abort, Pause and Continue set flags that both sides read. Dispose unsubscribes
 * and restores the caller's thread priority.
 */
using System;
using System.Threading;

using Valvabex.Generics;

using log4net;

namespace Valvabex.Communication
{
    public class TheChannelMonitorEx : IChannelMonitor
    {
        #region Members

        bool m_Disposed = false;

        ILog m_Logger = Log.Initialize();

        bool m_isWaitingForException;
        /// <summary>
        /// How long Abort waits for WaitOne to acknowledge the abort.
        /// </summary>
        TimeSpan m_MonitorAbortTimeout = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// This event is never reset, so once a match arrives it stays signaled for the rest of the
        /// wait.
        /// </summary>
        ManualResetEvent m_OnMatch = new ManualResetEvent(false);
        ManualResetEvent m_OnAborted = new ManualResetEvent(false);

        /// <summary>
        /// Auto reset, so each handled packet releases exactly one wait in WaitOne.
        /// </summary>
        AutoResetEvent m_OnMonitoredPacket = new AutoResetEvent(false);

        Thread m_RaisedThread;
        ThreadPriority m_PreviousPriority;

        #endregion

        #region Construction

        internal TheChannelMonitorEx(Channel MonitoredChannel, bool isWaitingForException)
        {
            Monitored = Validations.NotNull(MonitoredChannel, "MonitoredChannel");
            Monitored.Port.OnPacketReceived += new PacketReceiver(OnPacketReceived);
            
            // Poll interval taken from the channel parameters. It bounds each event wait and is
            // subtracted from the timeout on every pass.
            MonitorResolution = Monitored.Parameters["ChannelRequestToMonitorMatchPolling"].AsValueTypeOf<TimeSpan>();
            m_isWaitingForException = isWaitingForException;
            // Raises the priority of the calling thread, not a monitor thread; Dispose restores
            // the previous priority.
            m_RaisedThread = System.Threading.Thread.CurrentThread;
            m_PreviousPriority = m_RaisedThread.Priority;
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Highest;
            Status |= ChannelMonitorStatus.IsActive;
        }
        #endregion

        #region Members

        public void OnPacketReceived(IPort Sender, Packet Data)
        {
            // Packets that arrive while paused or aborted, or after a match, are dropped without
            // signaling m_OnMonitoredPacket.
            if (Status.HasFlag(ChannelMonitorStatus.IsPaused) || Status.HasFlag(ChannelMonitorStatus.IsAborted))
                return;

            // Ignore further done packets
            if (Matched != null)
                return;

            // The lock serializes packet handling, so Matched and the match flag are set by one
            // packet only.
            lock (m_Logger)
                try
                {
                    Response Matching = new Response(Monitored, Data.Buffer);
                    // Session replies are skipped, but the finally block still signals that a
                    // packet arrived.
                    if (Matching.IsSession)
                        return;

                    if (!m_isWaitingForException)
                    {
                        ResponseResult isDone = new ResponseResult(Matching);

                        // Unknown and InProgress responses never count as final, and the result
                        // string must also contain |D0.
                        if (ResponseStatus.Unknown != Matching.Status && ResponseStatus.InProgress != Matching.Status &&
                            !string.IsNullOrEmpty(isDone.ResultString) && isDone.ResultString.Contains("|D0"))
                            Status |= ChannelMonitorStatus.IsMatched;
                    }
                    else
                    {
                        if (Matching.Status == ResponseStatus.Error)
                            Status |= ChannelMonitorStatus.IsMatched;
                    }

                    if (Status.HasFlag(ChannelMonitorStatus.IsMatched))
                    {
                        Matched = Matching;
                        m_OnMatch.Set();
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error(ex);
                }
                finally
                {
                    // Runs for every handled packet, including ones that fail to parse, so WaitOne
                    // need not sit out the full resolution.
                    m_OnMonitoredPacket.Set();
                }
        }
        #endregion

        #region IChannelMonitor Members
        public Response Matched { get; protected set; }

        public bool WaitOne(TimeSpan Timeout)
        {
            lock (this)
            {
                // With a 1 s timeout and a 100 ms resolution, at most ten passes run. Each pass
                // can wait on both events, so more than one second can elapse.
                while (!Status.HasFlag(ChannelMonitorStatus.IsAborted) &&
                       !Status.HasFlag(ChannelMonitorStatus.IsMatched) &&
                       Timeout > TimeSpan.FromMilliseconds(0)
                      )
                {

                    // Clearing the event before polling means the wait below reacts to a reply
                    // from this pass, not an earlier one.
                    m_OnMonitoredPacket.Reset();

                    if (!m_isWaitingForException)
                    {
                        Monitored.ResultQueue.QueueRead(MonitorResolution);
                    }
                    else
                    {
                        Request requestEXCP = new RequestIOException();
                        Monitored.Send(ref requestEXCP);
                    }

                    m_OnMonitoredPacket.WaitOne(MonitorResolution);

                    // A disconnected channel ends the wait unmatched.
                    if (Status.HasFlag(ChannelMonitorStatus.IsMatched) || Status.HasFlag(ChannelMonitorStatus.IsAborted) ||
                        Monitored.Status == ChannelStatus.Disconnected)
                        break;

                    m_OnMatch.WaitOne(MonitorResolution);

                    Timeout -= MonitorResolution;
                }

                // IMPORTANT: clear only the active status
                Status &= ~ChannelMonitorStatus.IsActive;

                // Releases a caller blocked in Abort as soon as the loop has seen the flag.
                if (Status.HasFlag(ChannelMonitorStatus.IsAborted))
                    m_OnAborted.Set();

                return (Status.HasFlag(ChannelMonitorStatus.IsMatched));
            }
        }

        public Channel Monitored
        {
            get;
            internal set;
        }

        public TimeSpan MonitorResolution
        {
            get;
            internal set;
        }

        public ChannelMonitorStatus Status
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns at once if the monitor is not active. Otherwise it sets IsAborted and waits up
        /// to 300 ms for WaitOne to finish.
        /// </summary>
        public virtual void Abort()
        {
            if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
                return;

            Status |= ChannelMonitorStatus.IsAborted;
            m_OnAborted.WaitOne(m_MonitorAbortTimeout);
        }

        public void Pause(int MSec)
        {
            if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
                return;
            Status |= ChannelMonitorStatus.IsPaused;
        }

        public event FlowControlHandler OnPaused;

        /// <summary>
        /// Besides setting IsPaused, this raises OnPaused with the channel ID when there is a
        /// subscriber.
        /// </summary>
        public void Pause()
        {
            if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
                return;

            Status |= ChannelMonitorStatus.IsPaused;

            if (OnPaused != null)
                OnPaused(Monitored.ID);
        }

        public void Continue()
        {
            if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
                return;

            // Clears only IsPaused, so incoming packets are handled again.
            Status &= ~ChannelMonitorStatus.IsPaused;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            // Let the GC know we've done this already
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_Disposed makes repeat calls do nothing. The handler is detached by removing a new
        /// delegate for the same method, and the saved priority is restored only if that thread is
        /// still alive.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            if (m_Disposed)
                return;

            if (Disposing)
            {
                // Release managed 
                Monitored.Port.OnPacketReceived -= new PacketReceiver(OnPacketReceived);
                Monitored = null;

                if (m_RaisedThread != null && m_RaisedThread.IsAlive)
                    m_RaisedThread.Priority = m_PreviousPriority;
                m_RaisedThread = null;
            }

            m_Disposed = true;
        }
        #endregion
    }
}

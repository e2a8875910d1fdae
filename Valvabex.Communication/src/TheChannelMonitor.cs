using System;
using System.Threading;

using Valvabex.Generics;

namespace Valvabex.Communication
{
  /// <summary>
  /// Default instance of IChannelMonitor
  /// </summary>
  public class TheChannelMonitor
    : IChannelMonitor, IFlowControl, IDisposable
  {
    #region Members

    private Request m_PollingRequest = null;

    private bool m_Disposed = false;

    /// <summary>
    /// Private logger instance.
    /// </summary>
    private log4net.ILog m_Logger = Log.Initialize();

    /// <summary>
    /// Timeout when Abort() is called to wait for the monitor to "gracefully" end.
    /// <para/>If timeout is exceeded _no_ exception is thrown, the function just returns.
    /// </summary>
    private TimeSpan m_MonitorAbortTimeout = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Signals a callback has been completed and a waiting thread
    /// can proceed.
    /// </summary>
    private ManualResetEvent m_OnMatch = new ManualResetEvent(false);

    /// <summary>
    /// Signals a callback has been completed and a waiting thread
    /// can proceed.
    /// </summary>
    private ManualResetEvent m_OnAborted = new ManualResetEvent(false);

    /// <summary>
    /// Signals the channels packet receipt has occurred.
    /// </summary>
    private AutoResetEvent m_OnMonitoredPacket = new AutoResetEvent(false);

    private TimeSpan m_StaleThreshold = TimeSpan.FromMilliseconds(75);

    /// <summary>
    /// The thread whose priority the constructor raised, and its priority before; Dispose restores it.
    /// </summary>
    private Thread m_RaisedThread;
    private ThreadPriority m_PreviousPriority;

    #endregion

    #region Construction

    internal TheChannelMonitor(Channel MonitoredChannel, Request PollingRequest = null)
    {
      this.m_PollingRequest = PollingRequest;

      //Different port types (namely Virtual) need differing 
      m_StaleThreshold = MonitoredChannel.Port.Attributes.HasFlag(PortAttributes.Virtual) ?
                TimeSpan.FromMilliseconds(15) : TimeSpan.FromMilliseconds(75);

      //Register events and local member data
      Monitored = Validations.NotNull(MonitoredChannel, "MonitoredChannel");

      //Pipe suboptimial
      this.Monitored.Port.OnPacketReceived += new PacketReceiver(OnPacketReceived);

      //Define resolution from Channel's monitor resolution global default (in case it changes over time)
      MonitorResolution = MonitoredChannel.Parameters["ChannelRequestToMonitorMatchPolling"].AsValueTypeOf<TimeSpan>();

      // Raises the priority of the calling thread, not of a monitor-owned thread; Dispose restores it.
      m_RaisedThread = Thread.CurrentThread;
      m_PreviousPriority = m_RaisedThread.Priority;
      Thread.CurrentThread.Priority = ThreadPriority.Highest;
      Status |= ChannelMonitorStatus.IsActive;
    }

    #endregion

    #region Implementation

    public void OnPacketReceived(IPort Sender, Packet Data)
    {
      //Paused or Aborted are the wrong statuses for this to be called, so ignore the data.
      if (Status.HasFlag(ChannelMonitorStatus.IsPaused) || Status.HasFlag(ChannelMonitorStatus.IsAborted))
        return;

      //ReadInProgress means there is an active, read performed by the monitored Channel, so back it off some.
      if (this.Monitored.ResultQueue.ReadPending)
        return;

      // The ReadPending check is repeated inside the lock because a read may have started after
      // the first, unlocked check.
      lock(m_Logger)
      {
          //Disables the timing in case the read was accepted, but process the packet.
          if (Monitored.ResultQueue.ReadPending)
              return;

          try
          {
              Response response = new Response(Monitored, Data.Buffer);

              //Ignore session related messages
              if (response.IsSession)
                  return;

              //Dealing with operation polling, so assume operations structure
              ResponseOperation op = new ResponseOperation(response);

              //If status is unknown assume it _is_ unparse-able
              //because of a reason other than the operation actually being completed.
              //Meaning: Someone is polling for x, y or z, not an operation command.
              if ((ResponseStatus.Unknown != op.Status) ? op.IsComplete : true)
                  this.Status |= ChannelMonitorStatus.IsMatched;

              if(Status.HasFlag(ChannelMonitorStatus.IsMatched))
              {
                  this.Matched = response;
                  this.m_OnMatch.Set();
              }
          }
          catch (Exception e)
          {
              m_Logger.Error(e);
          }
          finally
          {
              // Signalled even on failure or ignored session replies, so WaitOne's per-poll wait
              // always wakes early once a packet arrives.
              this.m_OnMonitoredPacket.Set();
          }
      }
    }

    /// <summary>
    /// The response that matched the monitored operation.
    /// </summary>
    public Response Matched
    {
      get; protected set;
    }

    /// <summary>
    /// Waits for an instance of retrieved results matching the status type that is concurrent of the status of the operation that
    /// triggered this channel monitor. The required status for the messages is either complete (unprocessed) or busy (processing). This
    /// method is thread-safe and blocking but provides monitoring operations.
    /// </summary>
    /// <param name="Timeout">Max time to wait until a particular operation status is reached.</param>
    /// <returns><c>true</c> if a state, where ProcessingActivity is equal to ScanningActivity or highter, can be read. <c>false</c> otherwise.</returns>
    public bool WaitOne(TimeSpan Timeout)
    {
      // Concurrent WaitOne callers are serialized. Abort only sets a flag, so it is not blocked by
      // this lock.
      lock (this)
      {
        //Continue while the status is not aborted and
        //the operation status doesn't match the expected.
        while (!this.Status.HasFlag(ChannelMonitorStatus.IsAborted) && 
               !this.Status.HasFlag(ChannelMonitorStatus.IsMatched) &&
               Timeout > TimeSpan.FromMilliseconds(0))
        {
          //NOTE: With the monitor how it is currently instantiated, if a result is present from an earlier
          //      response (maybe an earlier partial move) the monitor skips all monitoring and returns imediately
          //      with that incomplete result. So this block of code sends this polling message in addition to trying
          //      to read the results from the queue.
          if (m_PollingRequest != null)
          {
              //Update for each iteration
              m_PollingRequest.TransactionID = 0;
              // The event is reset before sending so only a packet that answers this poll wakes
              // the wait.
              this.m_OnMonitoredPacket.Reset();
              this.Monitored.Send(ref m_PollingRequest);
              this.m_OnMonitoredPacket.WaitOne(this.MonitorResolution);
          }

          //Determine status from the parsed results, in case what the poller retrieved
          //is alreay what Matched is looking for its a pre-determination
          if (Status.HasFlag(ChannelMonitorStatus.IsMatched) || 
              Status.HasFlag(ChannelMonitorStatus.IsAborted) ||
              Monitored.Status == ChannelStatus.Disconnected)
              break;

          //Match filling
          this.m_OnMatch.WaitOne(this.MonitorResolution);

          //Just a blocking version of a whlie(true) with the DateTime logic
          Timeout -= this.MonitorResolution;

          //Some monitors seed monitored Channel si different that what the monitor is fulfilling
          //So only query in those cases
          //Loop to refresh the parser until the response parser
          if (m_PollingRequest != null && m_PollingRequest is RequestIOException == false)
            Monitored.ResultQueue.QueueRead(m_StaleThreshold);
        }

        //(aka Stop monitoring, but keep associated with Channel until this monitor is removed via UnMonitor.)
        this.Status &= ~ChannelMonitorStatus.IsActive;

        //This should make the complement to Control.Abort more symmetric
        if (this.Status.HasFlag(ChannelMonitorStatus.IsAborted))
          m_OnAborted.Set();

        //Status is now matched and/or aborted
        return this.Status.HasFlag(ChannelMonitorStatus.IsMatched);
      }
    }

    /// <summary>
    /// The Communication Channel instance being monitored by this instance.
    /// </summary>
    public Channel Monitored { get; internal set; }

    /// <summary>
    /// The resolution at which the channel is monitored (blocking)
    /// </summary>
    public TimeSpan MonitorResolution { get; internal set; }

    #endregion

    #region IChannelMonitor Members

    public ChannelMonitorStatus Status { get; protected set; }

    /// <summary>
    /// Aborts the monitor, waiting in a blocking fashion for its cleaning up process (releasing Waiting calls)
    /// </summary>
    public virtual void Abort()
    {
      //Only abort active monitors
      if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
        return;

      this.Status |= ChannelMonitorStatus.IsAborted;
      // Returns after at most 300 ms even if no WaitOne loop signals the abort.
      m_OnAborted.WaitOne(m_MonitorAbortTimeout);
    }

    /// <summary>
    /// MSec is ignored, and unlike Pause() this overload does not raise OnPaused.
    /// </summary>
    public void Pause(int MSec)
    {
      //Only paused active monitors
      if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
        return;

      this.Status |= ChannelMonitorStatus.IsPaused;
    }

    public event FlowControlHandler OnPaused;

    public void Pause()
    {
      //Only paused active monitors
      if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
        return;

      this.Status |= ChannelMonitorStatus.IsPaused;
      if (OnPaused != null)
        OnPaused(this.Monitored.ID);
    }

    public void Continue()
    {
      //Only continue active monitors
      if (!Status.HasFlag(ChannelMonitorStatus.IsActive))
        return;

        //Only continue paused monitors
        this.Status &= ~ChannelMonitorStatus.IsPaused;
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Disposes of this instance potentially releasing a Port it owns.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    #region IDisposable Members


    /// <summary>
    /// Dispose pattern to handle cleaning up owned resources. This includes IPort.
    /// </summary>
    /// <param name="Disposing">if set to <c>true</c> [disposing].</param>
    protected virtual void Dispose(bool Disposing)
    {
      if (!m_Disposed)
      {
        /// Stop listening so nothing will be using the
        /// parent object.
        if (Disposing)
        {
          // Detaching is safe with a new delegate instance because delegate removal compares
          // target and method.
          this.Monitored.Port.OnPacketReceived -= new PacketReceiver(OnPacketReceived);
          
          //Help with  GC
          this.Monitored = null;

          if (m_RaisedThread != null && m_RaisedThread.IsAlive)
            m_RaisedThread.Priority = m_PreviousPriority;
          m_RaisedThread = null;
        }

        m_Disposed = true;
      }
    }    

    #endregion
  }
}

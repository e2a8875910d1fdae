using System;
using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
  /// <summary>
  /// Callback when result queue was updated
  /// </summary>
  /// <param name="Queue">Queue object that was updated</param>
  public delegate void ChannelResultUpdated(ChannelResultQueue Queue);

  /// <summary>
  /// Queue from a communication.
  /// </summary>
  public class ChannelResultQueue
    : ResultBuffer, IValidate
  {
    /// <summary>
    /// The channel on which this instance was created.
    /// </summary>
    private Channel m_Channel;

    /// <summary>
    /// Event producer
    /// </summary>
    public event ChannelResultUpdated OnUpdated;                

    /// <summary>
    /// A queue starts active with no read pending and always needs a host channel.
    /// </summary>
    public ChannelResultQueue(Channel Host)
      : base()
    {
      Active = true;
      ReadPending = false;
      m_Channel = Validations.NotNull(Host, "Host");
    }

    /// <summary>
    /// Private logger instance.
    /// </summary>
    private log4net.ILog m_Logger = Log.Initialize();

    /// <summary>
    /// Time of the last queued read.
    /// </summary>
    private DateTime m_LastReadTimeStamp = DateTime.MinValue;

    /// <summary>
    /// Downstream users should use this as a signal for pending writes/updates against the queue.
    /// </summary>    
    private void BroadcastUpdated()
    {
      if (OnUpdated != null)
      {
        try
        {
          OnUpdated(this);
        }
        catch (Exception e)
        {
          m_Logger.Error("OnUpdate failure", e);
          // The exception is logged and rethrown, so a failing subscriber aborts the parse step
          // that raised the update.
          throw;
        }
      }
    }

    /// <summary>
    /// Fetches a read request if there is no pending read or current read and the result timestamp exceeds the stale threshold.
    /// </summary>
    /// <param name="StaleThreshold">The stale threshold.</param>
    /// <returns></returns>
    internal bool QueueRead(TimeSpan StaleThreshold)
    {
      // Returns true only when a read was actually attempted.
      if (!this.Active)
        return false;

      //Don't go any further of a read is in progress or pending
      if (ReadPending || ReadInProgress)
        return false;

      //Time to query again?
      bool read = (DateTime.Now - m_LastReadTimeStamp).Duration() > StaleThreshold;

      if (read)
      {
        try
        {
          //We're pending
          this.ReadPending = true;
          // ReadPending stays true for the whole Read call, and the monitor's OnPacketReceived
          // ignores packets while it is set. The finally block clears it even if Read throws.
          Read();

          //Update last read
          m_LastReadTimeStamp = DateTime.Now;
        }
        finally
        {
          //No longer pending
          ReadPending = false;
        }
      }

      // The timestamp changes only after a successful Read, so a failed read is retried on the
      // next call without waiting a full StaleThreshold.
      return read;
    }

    #region IChannelResultQueue Members

    /// <summary>
    /// Reads the results from the instance that owns it (speficied at construction)
    /// </summary>
    internal bool ReadInProgress { get; private set; }

    /// <summary>
    /// Read request pending
    /// </summary>
    internal bool ReadPending { get; private set; }

    /// <summary>
    /// Indicates if LCD is "active" in processing results asynchronously.
    /// </summary>
    public bool Active { get; internal set; }

    /// <summary>
    /// Reads any and all result(s) on the queue for the Owning Channel instance.
    /// </summary>
    /// <remarks>No need to pre-check if there are results, this returns immediately if the queue is consumed.</remarks>
    public void Read()
    {
      //No non-sense, this command does not pass GO.
      if (!Active)
        return;

      //Already fetchin'
      if (ReadInProgress)
        return;

      //If we're disconnected, we shouldn't even try to do a read.
      // This prevents a deadlock from happening during shutdown
      if (m_Channel.Status >= ChannelStatus.NearlyDisconnected)
        return;

      // The lock serializes readers. The earlier checks run unlocked, so they only avoid needless
      // waiting.
      lock (this)
      {
        try
        {
          // Each loop pass sends one result query; the loop ends when a response is not Complete
          // or when TryParse reports no more data.
          ReadInProgress = true;

          //Process until Result==Complete
          //On SerialPortLink exception is probably that the port is closed.

          while (ReadInProgress && Active && ChannelStatus.Disconnected != m_Channel.Status)
          {
            Request request = new RequestResult();
            ResponseResult response = new ResponseResult(m_Channel.Send(ref request));
            if (response.Status != ResponseStatus.Complete)
              break;

            //Send the bytes read to Buffer for parsing
            ReadInProgress = TryParse(response.ResultString);
          }
        }
        finally
        {
          ReadInProgress  = false;
        }
      }
    }

    #endregion

    /// <summary>
    /// Subscribers are notified once for each parsed parameter, not once for each read.
    /// </summary>
    protected override void AddParsedParameter(ResultBufferParser parser, string resultString)
    {
        base.AddParsedParameter(parser, resultString);
        BroadcastUpdated();
    }

    public void Validate()
    {
    }
  }
}

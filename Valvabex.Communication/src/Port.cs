using System;
using System.Linq;
using System.Text;

using System.Threading;

#region Class Contracts

using Valvabex.Generics;

#endregion

namespace Valvabex.Communication
{
    public class PortParameters : ParameterList
    {
        #region Constructors

        public PortParameters()
        {
        }

        #endregion
    }

    /// <summary>
    /// Base for transports. It frames outgoing text, gates writes on StatusIO and checks incoming
    /// checksums. Any failure moves it to Faulted, which closes the port.
    /// </summary>
    public abstract class Port : IPort, IAggregated
    {
        #region Public Implementations

        public abstract string Name {get; protected set; }
        public abstract string ClassName { get; }
        public abstract PortParameters Parameters { get; }

        #region IInitializable
        public abstract void Initialize();
        #endregion

        #region IConfigurable
        public abstract void Configure();
        #endregion

        #region IOpenable
        public abstract void Open();
        #endregion

        #region IClosable
        public abstract void Close();
        #endregion

        #region IFlushable
        public abstract void Flush();
        #endregion

        #region Internal Implementation
        internal abstract void Write(Packet ToWrite);
        #endregion

        #region Private Members

        DateTime m_LastSentPacket = DateTime.MinValue;

        PortStatusIO m_StatusIO;

        PortStatus m_Status;

        PortAttributes m_Attributes;

        #region Packet Write Methods

        /// <summary>
        /// Starts signalled so the first Write does not wait.
        /// </summary>
        private ManualResetEvent m_ReadyToWrite = new ManualResetEvent(true);

        #endregion

        #endregion

        #region Protected Members
        protected Checksum Checksum = new Checksum(Encoding.ASCII);
        protected log4net.ILog Logger = Log.Initialize();

        protected log4net.ILog LoggerTraffic;

        protected PortParameters InitParameters;

        protected Packet LastReceived;
        #endregion

        #endregion

        #region Constructors

        protected Port(PortParameters Parameters)
        {
            InitParameters = Validations.NotNull(Parameters, nameof(Parameters));
            InitParameters.Validate();

            LoggerTraffic = Log.Initialize("Communications");
        }

        /// <summary>
        /// Only marks the port Disposed; Close runs only on explicit disposal.
        /// </summary>
        ~Port() { Dispose(false); }

        #endregion

        #region Public Members

        #region Interface Implementations

        #region IDisposable
        public void Dispose() { Dispose(true); }

        /// <summary>
        /// Close runs once, and only on explicit disposal. Adding Disposed goes through the Status
        /// setter, which clears OwnerID and, if Faulted is already set, closes the port again.
        /// </summary>
        protected virtual void Dispose(bool Explicit)
        {
            if (Explicit)
                if (!Status.HasFlag(PortStatus.Disposed))
                    Close();
            Status |= PortStatus.Disposed;
        }
        #endregion

        #region IIdentifiable

        public virtual Guid ID
        {
            get
            {
                try
                {
                    // Any exception yields Guid.Empty, so every port whose Name fails to convert
                    // shares that one ID.
                    return GuidFactory.FromString(typeof(Port), Name);
                }
                catch
                {
                    return Guid.Empty;
                }
            }
        }

        #endregion

        #endregion

        #region Persistent Fields

        public Guid OwnerID { get; internal set; }

        #region StatusIO
        public virtual PortStatusIO StatusIO
        {
            get { return m_StatusIO; }
            protected set
            {
                // Any state other than Idle blocks Write, which waits at most 50 ms before
                // failing.
                m_StatusIO = value;

                // Unblock any queued packets from transmitting after the device has stopped offering syntax
                if (value == PortStatusIO.Idle) m_ReadyToWrite.Set();
                else m_ReadyToWrite.Reset();
            }
        }

        #endregion

        #region Status
        public virtual PortStatus Status
        {
            get { return m_Status; }
            protected set
            {
                // Every assignment clears OwnerID, even one that only adds a flag.
                OwnerID = Guid.Empty;
                m_Status = value;

                // Any faults will lead to closing the port and innate communication channels
                if (value.HasFlag(PortStatus.Faulted))
                {
                    // Closes first, then goes Idle so writers blocked on m_ReadyToWrite are
                    // released.
                    Close();
                    StatusIO = PortStatusIO.Idle;
                }
            }
        }
        #endregion

        #region Attributes
        public virtual PortAttributes Attributes
        {
            get { return m_Attributes; }
            protected set { m_Attributes = value; }
        }
        #endregion

        #region ProtocolFormat
        /// <summary>
        /// A frame is ':' + payload + checksum + CR LF. With error detection on and a 4-digit
        /// checksum, Write("AB") sends ":AB", four hex digits, then CR LF. Each access returns a
        /// new array.
        /// </summary>
        public virtual char[] FrameBegin { get { return new char[] { ':' }; } }
        public virtual char[] FrameEnd { get { return new char[] { '\r', '\n' }; } }
        #endregion

        #endregion

        #region Serial Methods

        /// <summary>
        /// Auto-reset: each Set releases one waiter. If nobody is waiting it stays set, so the next
        /// WaitOnPacketReceived returns at once for a packet received earlier.
        /// </summary>
        public AutoResetEvent m_OnPacketReceivedNotification = new AutoResetEvent(false);

        /// <summary>
        /// A busy port also ends up here: the 50 ms timeout throws, is caught below and sets
        /// Faulted, which closes the port.
        /// </summary>
        public virtual void Write(String ToWrite)
        {
            try
            {
                // Report the exception immediately when the port is mis-used (i.e. Writing while the Port is in the middle of another operation)
                if (!m_ReadyToWrite.WaitOne(50))
                    throw new InvalidOperationException(String.Format("{0} communication failure, device reports '{1}' status!", ClassName, StatusIO));

                var Frame = new Packet();
                Frame.Builder.Append(FrameBegin);
                Frame.Builder.Append(ToWrite);
                if (SoftwareErrorDetection)
                {
                    // The checksum covers the payload only, not the frame characters.
                    var Buffer = this.Checksum.Encoding.GetBytes(ToWrite);
                    var Checksum = this.Checksum.Calculate(Buffer, 0, Buffer.Length);

                    Frame.Builder.Append(Checksum);
                }
                Frame.Builder.Append(FrameEnd);
                // Logs milliseconds since the previous send, 0 for the first, with the frame end
                // characters trimmed.
                LoggerTraffic.Info($">{ClassName:4} {(m_LastSentPacket == DateTime.MinValue ? 0 : (long)(DateTime.Now - m_LastSentPacket).TotalMilliseconds)}|{Frame.Buffer.TrimEnd(FrameEnd)}");
                // Stamped before the transport write, so a failed write still counts as the last
                // send.
                m_LastSentPacket = DateTime.Now;
                Write(Frame);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Move the port into a faulted state to explicitly indicate that communication has been lost
                Status |= PortStatus.Faulted;

                // Even though we have explicitly logged this event, we still want callers to respond accordingly - so we rethrow this exception without losing the original context
                throw new InvalidOperationException(String.Format("{0} communication failure, device turned off or disconnected?", ClassName), ex);
            }
        }

        /// <summary>
        /// Going through the Status setter also clears OwnerID. Handlers are removed on every call,
        /// forced or not.
        /// </summary>
        public void Reset(bool ForceInitialization = false)
        {
            // Reset the port status after an exception so it can be reopened
            if (ForceInitialization == true) Status = PortStatus.Unset;

            // Clear any previously registered event handlers
            OnPacketReceived = null;
        }

        public event PacketReceiver OnPacketReceived;

        public bool WaitOnPacketReceived(TimeSpan Timeout) => (m_OnPacketReceivedNotification == null) ? false : m_OnPacketReceivedNotification.WaitOne(Timeout);

        protected virtual void PacketReceived(Packet ToSend)
        {
            // Stored before handlers run. The notification is set in finally, so waiters wake even
            // if a handler throws; that exception then reaches OnFrameReceived and faults the
            // port.
            LastReceived = ToSend;
            try
            {
                if (OnPacketReceived != null)
                    OnPacketReceived(this, ToSend);
            }
            finally
            {
                m_OnPacketReceivedNotification.Set();
            }
        }

        #endregion

        #endregion

        #region Protected Members

        /// <summary>
        /// Applies to both directions, so it must match what the device sends and expects.
        /// </summary>
        public bool SoftwareErrorDetection { get; set; }

        /// <summary>
        /// Provided a properly framed response, will be passed downward to be handled by the Registered Subscriber.
        /// Implements Subscriber Pattern
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        protected virtual void OnFrameReceived(byte[] buffer, int offset, int count)
        {
            try
            {
                // We may not have enough bytes to complete a valid Checksum, which means any received data are to be discarded 
                // We will wait for a VALID Checksum that completes the packet
                var ChecksumLength = (SoftwareErrorDetection == false) ? 0 : this.Checksum.Length;
                // Frames shorter than the checksum are dropped without faulting.
                if (count >= ChecksumLength)
                {
                    // With count 10 and a 4-digit checksum, the first 6 bytes from offset are the
                    // payload and the last 4 the received checksum. With detection off, the whole frame is payload.
                    var PacketLength = count - ChecksumLength;
                    var PacketChecksum = this.Checksum.Calculate(buffer, offset, PacketLength);
                    var PacketChecksumReceived = this.Checksum.Encoding.GetString(buffer, offset + PacketLength, ChecksumLength);

                    // Hex is compared case-insensitively. A frame with a mismatched checksum is
                    // dropped silently.
                    if (SoftwareErrorDetection == false || string.Compare(PacketChecksum, PacketChecksumReceived, true) == 0)
                    {
                        var Packet = this.Checksum.Encoding.GetString(buffer, offset, PacketLength);
                        LoggerTraffic.Info($"<{ClassName:4} {(m_LastSentPacket == DateTime.MinValue ? 0 : (long)(DateTime.Now - m_LastSentPacket).TotalMilliseconds)}|{Packet}");

                        PacketReceived(new Packet(Packet));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any exception here, including one from packet handlers, faults and closes the
                // port.
                Status |= PortStatus.Faulted;
                throw;
            }
        }

        #endregion
    }
}

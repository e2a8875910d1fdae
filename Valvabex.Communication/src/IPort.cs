using System;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    /// <summary>
    /// Single IO communication port
    /// </summary>
    /// <remarks>
    /// <para> This class represents the IO physical port that the channel communicates across; note that 
    /// this may represent an actual physical device port (RS-232, IP, SocketCAN, etc) or a virtual device (either an emulator or for testing).
    /// </para>
    /// </remarks>
    public interface IPort : IPortID, IDisposable, IAggregated
    {
        #region members

        void Initialize();
        #endregion

        /// <summary>
        /// Initialization and configuration on startup for this IO component
        /// </summary>
        PortParameters Parameters { get; }

        /// <summary>
        /// Gets if the port is actively performing read/write operations
        /// </summary>
        PortStatusIO StatusIO { get; }

        /// <summary>
        /// Gets if the port is in active use (note: this is consumer set and is not
        /// itself a state machine element for this interface)
        /// </summary>
        PortStatus Status { get; }

        /// <summary>
        /// Gets the operational attributes of this IO port
        /// </summary>
        PortAttributes Attributes { get; }

        /// <summary>
        /// Gets or sets if the port is doing software errored detection (i.e. host requires validating the 
        /// response is correct against its request) and retries
        /// </summary>
        bool SoftwareErrorDetection { get; set; }

        #region methods

        /// <summary>
        /// Resets and initializes the port closing the port if its open and configuring it
        /// </summary>
        void Reset(bool ForceInitialization = false);

        /// <summary>
        /// Configures the port
        /// </summary>
        void Configure();

        /// <summary>
        /// Opens the port for access
        /// </summary>
        void Open();

        /// <summary>
        /// Closes the port and releases underlying resources as necessary
        /// </summary>
        void Close();

        /// <summary>
        /// Writes the data referenced by ToWrite across the port
        /// to the connected device awaiting an acknowledgement
        /// </summary>
        /// <param name="ToWrite"></param>
        void Write(string ToWrite);
        #endregion

        #region events

        /// <summary>
        /// Provides an event call back when a port frame is
        /// received
        /// </summary>
        event PacketReceiver OnPacketReceived;

        /// <summary>
        /// Wait on received packet
        /// </summary>
        /// <param name="Timeout"></param>
        /// <returns></returns>
        bool WaitOnPacketReceived(TimeSpan Timeout);

        /// <summary>
        /// Effectively flushes the port of any residual buffered data
        /// </summary>
        void Flush();
        #endregion
    }

    public delegate void PacketReceiver(IPort sender, Packet data);
}

using System;

namespace Valvabex.Communication
{
    /// <summary>
    /// Port Status enumeration
    /// </summary>
    [Flags]
    public enum PortStatus
    {
        /// <summary>
        /// Base line
        /// </summary>
        Unset = 0x0000,

        /// <summary>
        /// The port has been initialized
        /// </summary>
        Initialized = 0x0001,

        /// <summary>
        /// The port has been configured
        /// </summary>
        Configured = 0x0002,

        /// <summary>
        /// The port has been opened
        /// </summary>
        Opened = 0x0004,

        /// <summary>
        /// Port is in active use
        /// </summary>
        Active = 0x0008,

        /// <summary>
        /// Port has become faulted
        /// </summary>
        Faulted = 0x0010,

        /// <summary>
        /// Port has been disposed off, ignore all invocations
        /// </summary>
        Disposed = 0x0020,

        /// <summary>
        /// A port at or past this value (faulted or disposed) has been closed.
        /// </summary>
        Closed = Faulted,
    }

    /// <summary>
    /// Port I/O status enumerations
    /// </summary>
    public enum PortStatusIO
    {
        /// <summary>
        /// No I/O operations have been or are now being perform in this port
        /// </summary>
        Unset = 0x0000,

        /// <summary>
        /// Port is idle; no read/write operations are being performed
        /// </summary>
        Idle = 0x0001,

        /// <summary>
        /// Is being acknowledged by the host
        /// </summary>
        Sending = 0x0002,

        /// <summary>
        /// Waiting to acknowledge the consumer/host
        /// </summary>
        Receiving = 0x0003,
    }
}

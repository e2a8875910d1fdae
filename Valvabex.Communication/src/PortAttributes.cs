using System;

namespace Valvabex.Communication
{
    /// <summary>
    /// Creation and configuration flags for the IO ports
    /// </summary>
    [Flags]
    public enum PortAttributes
    {
        /// <summary>
        /// The default configuration for all channels
        /// </summary>
        Default = 0x00,

        /// <summary>
        /// The specified channel will be configured as exclusive so that the port allows
        /// either of the input or output channels to prevent or override access when opened
        /// </summary>
        Exclusive = 0x01,

        /// <summary>
        /// This port has been configured as virtual and will not allow access to real device
        /// resources
        /// </summary>
        Virtual = 0x02,
    }
}

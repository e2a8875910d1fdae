using System;

namespace Valvabex.Communication
{
    [Flags]
    public enum ConnectionAttributes
    {
        Default = 0,

        DisableSessionIdleMonitoring = 0x0001,

        DisableSessionTimeout = 0x0002,

        DisableChannelIOValidation = 0x0004,

        /// <summary>
        /// When specified, the channel will clear the session
        /// status when connecting. This is sometimes required
        /// in both Development and Production software to properly
        /// determine channel status. This is not recommended
        /// for use with real-time resume session capabilities.
        /// </summary>
        EnableSessionAutoTermination = 0x0100,

        /// <summary>
        /// Combines only the disable flags; session auto-termination is not included.
        /// </summary>
        DisableAll = DisableSessionIdleMonitoring | DisableSessionTimeout | DisableChannelIOValidation,
    }
}

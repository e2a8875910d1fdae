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
        /// Markers of how a caller uses the channel: direct internal use, bypassing the protocol
        /// manager, reading every result synchronously.
        /// </summary>
        InternalUseDirect = 0x0200,
        BypassProtocolManager = 0x0400,
        SyncAllResults = 0x0800,

        /// <summary>
        /// Combines only the disable flags; session auto-termination is not included.
        /// </summary>
        DisableAll = DisableSessionIdleMonitoring | DisableSessionTimeout | DisableChannelIOValidation,
    }
}

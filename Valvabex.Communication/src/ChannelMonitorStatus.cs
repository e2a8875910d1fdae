/*
 * Bit flags for a channel monitor's state; Unknown means no flag is set.
 */
using System;

namespace Valvabex.Communication
{
    [Flags]
    public enum ChannelMonitorStatus
    {
        Unknown = 0,
        IsActive = 0x0001,
        IsPaused = 0x0002,
        IsAborted = 0x0004,
        IsMatched = 0x0008,
    }
}

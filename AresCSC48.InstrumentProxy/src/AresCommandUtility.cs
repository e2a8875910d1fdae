namespace Valvabex.Communication.Utilities
{
    /// <summary>
    /// Bits of the instrument's output ports as the proxy sets them.
    /// </summary>
    public static class OPCommandUtility
    {
        /// <summary>
        /// Port 1 state bits (the port the power LED is wired to).
        /// </summary>
        public enum Port1StateMask
        {
            /// <summary>Power LED, bit 2 (AresInstrumentProxyConstants.PowerLedMask)</summary>
            PowerLed = Valvabex.Instruments.Ares.AresInstrumentProxyConstants.PowerLedMask
        }
    }
}

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Sync divider byte of a motion setup/segment command.
    /// </summary>
    public enum CommandSyncDivider : byte
    {
        /// <summary>Single axis motion, no divider</summary>
        None = 0,
        /// <summary>Axes moved together, speed divided per axis</summary>
        MultiMotion_WithDivider = 1
    }

    /// <summary>
    /// Control bits of a motion segment (the axis control values 272/273 in AresInstrumentProxyConstants are built of them).
    /// </summary>
    [System.Flags]
    public enum MotionSegmentControlFlags
    {
        None = 0,
        /// <summary>The home position is calibrated at the end of the move</summary>
        CalibrateHome = 0x01,
        /// <summary>The move stops at the axis opto interrupter</summary>
        EnableOptoInterrupt = 0x10
    }
}

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Enumeration of indicator light modes, namely OFF, RED Flashing, GREEN Flashing, GREEN.
    /// </summary>
    public enum IndicatorLightMode
    {
        /// <summary>
        /// Indicates that the LED indicator modee is RED Flashing.
        /// </summary>
        FlashRed = 1,

        /// <summary>
        /// Indicates that the LED indicator modee is GREEN Flashing.
        /// </summary>
        FlashGreen = 3,

        /// <summary>
        /// Indicates that the LED indicator modee is GREEN (continuous).
        /// </summary>
        Green = 4,

        /// <summary>
        /// Indicates that the LED indicator modee is OFF.
        /// </summary>
        Off  = 0
    }
}

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Types of data acquisition channels
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Implicit values: AdcDC is 0 and PmtCountCurrent is 1.
        /// </summary>
        AdcDC,
        PmtCountCurrent
    }
}

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Specifies the section of the SID chip to access
    /// </summary>
    public enum SIDChipSection
    {
        /// <summary>
        /// Indicates the LOCK section of the chip should be accessed
        /// </summary>
        ROM,

        /// <summary>
        /// Indicates the USER section of the chip should be accessed
        /// </summary>
        Payload,

        /// <summary>
        /// Indicates the SIDCount of the chip should be accessed
        /// </summary>
        SIDCount
    }
}

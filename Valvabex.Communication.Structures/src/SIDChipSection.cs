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
        SIDCount,

        /// <summary>
        /// The family code stored in the ROM section (operation 0).
        /// </summary>
        CountSids = ROM,
        SIDFamily = ROM,

        /// <summary>
        /// The descriptor stored in the payload (operation 2).
        /// </summary>
        SIDDescriptor = Payload
    }
}

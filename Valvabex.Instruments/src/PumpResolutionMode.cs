namespace Valvabex.Instruments
{
    /// <summary>
    /// Controls and represents the state in which the instrument has configured the bottom syringe pump as to it's resolution. High mode will afford finer aliquot volumes
    /// but will raise the total liquid movement time significantly
    /// </summary>
    public enum PumpResolutionMode
    {
        /// <summary>
        /// Indicates that the bottom syringe pump is operating at regular resolution. Aliquots should be between 30 and 300µl
        /// </summary>
        Standard,

        /// <summary>
        /// Indicates that the bottom syringe pump is operating at high resolution. Aliquots should be between 2.5 and 25µl
        /// </summary>
        High
    }
}

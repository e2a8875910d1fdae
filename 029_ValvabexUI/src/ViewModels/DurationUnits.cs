namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// This enum recommends different displayed value formats for instrument duration parameters expressed in milliseconds
    /// </summary>
    public enum DurationUnits
    {
        /// <summary>
        /// Displayed in minutes:seconds.milliseconds format
        /// </summary>
        Default,

        /// <summary>
        /// Displayed in hours:minutes:seconds.milliseconds format
        /// </summary>
        HHMMSSS,

        /// <summary>
        /// Displayed in hours:minutes:seconds format
        /// </summary>
        HHMMSS,

        /// <summary>
        /// Displayed in hours format
        /// </summary>
        HH,

        /// <summary>
        /// Displayed in hours:minutes format
        /// </summary>
        HHMM,

        /// <summary>
        /// Displayed in minutes format
        /// </summary>
        MM,

        /// <summary>
        /// Displayed in minutes:seconds.milliseconds format
        /// </summary>
        MMSSS,

        /// <summary>
        /// Displayed in minutes:seconds format
        /// </summary>
        MMSS,

        /// <summary>
        /// Displayed in seconds.milliseconds format
        /// </summary>
        SSS,

        /// <summary>
        /// Displayed in seconds format
        /// </summary>
        SS
    }
}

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
        SS,

        /// <summary>
        /// Display formats of the time validation editor: TimeSpan's own text (days folded into
        /// hours), mm:ss, mm:ss.fff and ss.fff
        /// </summary>
        DefaultTimeSpan,
        MMColonSS,
        MMColonSSdotFFF,
        SSdotFFF
    }
}

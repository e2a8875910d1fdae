namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// A list of available machine vision inspection result status.
    /// </summary>
    public enum MachineVisionInspectionResult
    {
        /// <summary>
        /// Tray inspection passed.
        /// </summary>
        OK = 0,

        /// <summary>
        /// Vision system inspection failed.
        /// </summary>
        VisionSystemInspectionFailed = 1,

        /// <summary>
        /// Vision system error trays detection.
        /// </summary>
        VisionSystemErrorTraysNotDetected,

        /// <summary>
        /// Vision system error incorrect deck reference position.
        /// </summary>
        VisionSystemErrorIncorrectDeckRefPos
    }
}

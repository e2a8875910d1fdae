namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// Provides cleanup conditions of the machine.
    /// </summary>
    public enum CleanUpConditions
    {
        /// <summary>
        /// Cleanup conditions are OK.
        /// </summary>
        OK,

        /// <summary>
        /// No cartridge are found.
        /// </summary>
        NoCartridges,

        /// <summary>
        /// Plungers are found.
        /// </summary>
        PlungersFound,

        /// <summary>
        /// Vision system inspection failed.
        /// </summary>
        VisionSystemInspectionFailed
    }
}

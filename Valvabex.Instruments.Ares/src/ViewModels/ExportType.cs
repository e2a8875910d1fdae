namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// The destination of the export operation.
    /// </summary>
    public enum ExportType
    {
        /// <summary>
        /// Logs are to be exported.
        /// </summary>
        Logs,

        /// <summary>
        /// Reports are to be exported.
        /// </summary>
        Reports,

        /// <summary>
        /// Auto Export Reports to be exported
        /// </summary>
        AutoExportReports
    }
}

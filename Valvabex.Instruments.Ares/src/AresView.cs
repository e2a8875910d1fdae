namespace Valvabex.Instruments.Ares
{
    ///<summary>
    /// Denotes different views made available on the Ares user interface.
    ///</summary>
    public enum AresView
    {
        ///<summary>
        /// Denotes the view for sample entry.
        ///</summary>
        SampleEntryPage	= 0,

        ///<summary>
        /// Denotes the view for reports.
        ///</summary>
        ReportsPage = 1,

        ///<summary>
        /// Denotes the view for a system health report.
        ///</summary>
        ReportPage = 2,

        ///<summary>
        /// Denotes the view for a service report.
        ///</summary>
        ServiceReportPage = 3,

        ///<summary>
        /// Denotes the view for an extraction report.
        ///</summary>
        ExtractionReportPage = 4,

        ///<summary>
        /// Denotes the view for instrument settings.
        ///</summary>
        SettingsPage = 5,

        ///<summary>
        /// Denotes the view for administrator.
        ///</summary>
        AdminsitratorPage = 6,

        ///<summary>
        /// Denotes the view for methods.
        ///</summary>
        MethodsPage = 7,

        ///<summary>
        /// Denotes the view for service.
        ///</summary>
        ServicePage = 8,

        ///<summary>
        /// Denotes the view for protocol listing.
        ///</summary>
        ProtocolListPage = 9,

        ///<summary>
        /// Denotes the view for quantus meaured data.
        ///</summary>
        QuantusMeasurementPage = 10,

        ///<summary>
        /// Denotes the view for extraction running execution.
        ///</summary>
        ExtractionRunningPage = 11,

        ///<summary>
        /// Denotes th eview for auidt records.
        ///</summary>
        AuditRecordsPage = 12,
        
        ///<summary>
        /// Denotes the view for instrument related options.
        ///</summary>
        OptionsPage = 13,

        ///<summary>
        /// Denotes the view for instrument pre-processing.
        ///</summary>
        PreProcessing = 14,

        ///<summary>
        /// Denotes the view for Portal.
        ///</summary>
        PortalPage = 15
    };
}

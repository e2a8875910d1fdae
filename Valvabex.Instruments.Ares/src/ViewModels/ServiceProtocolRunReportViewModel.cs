namespace Valvabex.Instruments.Ares.ViewModels
{
    using Valvabex.ClientCore;
    using Valvabex.Generics.Business;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// Provides the logic required to support the ServiceProtocolRunReportView.
    /// </summary>
    public class ServiceProtocolRunReportViewModel : ProtocolRunReportViewModel
    {
        private ServiceRunReport _serviceRunReport;

        /// <summary>
        /// Initializes a new instance of the ServiceProtocolRunReportViewModel class.
        /// </summary>
        /// <param name="protocolRunInfo"></param>
        /// <param name="navigationController"></param>
        /// <param name="dialogService"></param>
        /// <param name="managers"></param>
        public ServiceProtocolRunReportViewModel(
            ProtocolRunInfo protocolRunInfo,
            IViewModelsNavigation navigationController,
            IDialogService dialogService,
            ManagersHelper managers)
            : base(protocolRunInfo, navigationController, dialogService, managers)
        {
            // TypeID identifies the stored item kind as ServiceRunReport so the base report logic
            // loads and saves this type rather than the base protocol run report.
            this.TypeID = StoredItem.GetTypeID(typeof(ServiceRunReport));
        }

        /// <summary>
        /// Gets/sets the ServiceRunReport that this view model will use to generate the Report.
        /// </summary>
        public ServiceRunReport ServiceRunReport
        {
            get
            {
                return _serviceRunReport;
            }

            set
            {
                // Only a different instance triggers the update, so reassigning the same report
                // neither raises change notification nor regenerates the report.
                if (_serviceRunReport != value)
                {
                    _serviceRunReport = value;

                    // The value is dereferenced here, so assigning null throws; a report must
                    // always be supplied.
                    this.ID = value.ID;

                    this.OnPropertyChanged("ServiceRunReport");

                    // Also set the RunInfo for this instance
                    this.ProtocolRunInfo = value.RunInfo;

                    // When the page is not yet active, generation is deferred to OnActivated,
                    // which checks the same field; this branch covers the already-active case so
                    // the report is not built twice.
                    if (this.IsActive)
                    {
                        // This instance is already active (HandleActivation has already been called),
                        // generate the report using the ServiceRunReport.
                        // NOTE: This scenario occurs when navigating without reopening this instance, for 
                        //       example clicking the back hardware button.
                        GenerateReport(_serviceRunReport);
                    }
                }
            }
        }

        /// <summary>
        /// Overrides the default OnActivated so that we can perform additional initialization.
        /// </summary>
        protected override void OnActivated()
        {
            // Always call the base implementation first
            base.OnActivated();

            // If the ServiceRunReport has already been set, generate the report using the ServiceRunReport.
            // NOTE: This scenario occurs when creating a new instance of this page, normally from navigating
            //       away from and back to this page, for example switching to the System Service tab and then
            //       going back to the Service page.
            if (_serviceRunReport != null)
            {
                // Runs after base.OnActivated so the base activation has finished before the
                // report is generated from a report assigned earlier.
                GenerateReport(_serviceRunReport);
            }
        }
    }


}

/*
 * Routes navigation requests for the instrument application to concrete view models and adds rules
 * to the base NavigationController. CanNavigateTo refuses Home while the hardware is busy and the
 * Portal page while sample tracking is off. NavigateTo first handles Portal pages identified by
 * string keys. It then handles the instrument's own child pages by AresView key, and passes
 * everything else to the base class. The pre-processing page is a chain of dialogs and ApolloDB
 * calls rather than a plain page change. The overrides also edit the back stack, so sample-entry
 * and extraction-running pages are dropped as back targets, and view-model changes are marshalled
 * onto the WPF dispatcher thread.
 */
using Valvabex.UI.ViewModels;

namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Linq;
    using Valvabex.Generics.Exports;
    using Services;
    using UI.ViewModels.Dialogs;
    using ViewModels;

    public class AresNavigationController : NavigationController
    {
        public AresNavigationController(MainViewModel main, IDialogService dialogService, HelpViewModel helpViewModel, ManagersHelper managers) : base(main)
        {
            DialogService = dialogService;
            HelpViewModel = helpViewModel;

            Managers = managers;

            // A mode that is already on stays on; otherwise it is turned on only when the process
            // was started with the "-debug" argument.
            IsInternalTuningMode = IsInternalTuningMode ? true : Environment.GetCommandLineArgs().Contains("-debug");
        }

        public override bool CanNavigateTo(NavigationCommandParameter parameter)
        {
            // The cast is null for any view model that is not an AresViewModelBase, and such pages
            // never block Home.
            var instrumentViewModelBase = MainViewModel.CurrentViewModel as AresViewModelBase;

            if (parameter.NavigationType == NavigationType.Home 
                && instrumentViewModelBase != null
                && instrumentViewModelBase.HardwareIsBusy)
            {
                return false;
            }

            if (parameter.NavigationType == NavigationType.Child)
            {
                var aresNavigationParameter = parameter as AresNavigationParameter;

                // Only the Portal page is gated. Other child keys and non-Ares parameters fall
                // through to the base rule.
                if (aresNavigationParameter != null
                    && aresNavigationParameter.NavigationKey == AresView.PortalPage
                    && !Managers.SettingsHelper.InterconnectSoftwareSettings.IsEnabledSampleTracking)
                {
                    return false;
                }
            }

            return base.CanNavigateTo(parameter);
        }

        public override void NavigateTo(NavigationCommandParameter parameter)
        {
            // The Portal screens' own pages open in the Portal page, with the template they show
            // or edit; no template on the edit page means a new one.
            var portalParameter = parameter as Valvabex.Portal.UI.PortalNavigationParameterBase;
            // A parameter that is not a Portal parameter gives a null key, which matches no case,
            // so control continues to the instrument's own pages.
            switch (portalParameter?.NavigationKey)
            {
                case "PortalEditSampleReportPage":
                    NavigateTo(new AresPortalViewModel(this, DialogService, Managers, new Valvabex.Portal.UI.ViewModels.PortalEditSampleReportViewModel(this, DialogService) { SelectedSampleReportTemplate = portalParameter.SampleReportTemplate ?? new Valvabex.Portal.UI.ViewModels.SampleReportTemplateViewModel() }));
                    return;
                case "PortalReportPage":
                    // Unlike the edit page, the report page is given the template as passed, even
                    // when it is null.
                    NavigateTo(new AresPortalViewModel(this, DialogService, Managers, new Valvabex.Portal.UI.ViewModels.PortalReportViewModel(this, DialogService) { SelectedSampleReportTemplate = portalParameter.SampleReportTemplate }));
                    return;
                case "PortalSampleReportsPage":
                    NavigateTo(new AresPortalViewModel(this, DialogService, Managers, new Valvabex.Portal.UI.ViewModels.PortalSampleReportTemplatesViewModel(this, DialogService)));
                    return;
            }

            var aresNavigationParameter = parameter as AresNavigationParameter;

            // This runs before any page is handled, so a Back request drops a sample-entry page
            // sitting on top of the stack before the base class pops to the previous page.
            SkipSampleEntryPageOnBack(parameter);

            // Parameters that are not AresNavigationParameter, or are not Child navigations, skip
            // this switch and go to the base class. So do child keys without a case.
            if (aresNavigationParameter != null && aresNavigationParameter.NavigationType == NavigationType.Child)
            {
                switch (aresNavigationParameter.NavigationKey)
                {
                    case AresView.SampleEntryPage:
                        // The sample-entry page takes its protocol, locked positions, Portal data
                        // and both tray barcodes straight from the parameter.
                        var vmSampleEntry = new SampleEntryViewModel(this, DialogService, Managers)
                        {
                            IsSampleEditingEnabled = aresNavigationParameter.IsSampleEditingEnabled,
                            Model = aresNavigationParameter.ExtractionProtocolModel,
                            LockedPositions = aresNavigationParameter.LockedPositions,
                            PortalData = aresNavigationParameter.PortalData,
                            FrontTrayBarcode = aresNavigationParameter.FrontTrayBarcode,
                            BackTrayBarcode = aresNavigationParameter.BackTrayBarcode
                        };
                        NavigateTo(vmSampleEntry);
                        return;
                    case AresView.ExtractionRunningPage:
                        NavigateTo(aresNavigationParameter.ViewModel);
                        return;
                    case AresView.QuantusMeasurementPage:
                        // The measurement page reuses the sample-entry view model in its
                        // report-measuring state.
                        var measurementViewModel = new SampleEntryViewModel(this, DialogService, Managers)
                        {
                            Report = aresNavigationParameter.ExtractionRunReport,
                            State = SampleEntryViewState.MeasuringReport
                        };
                        NavigateTo(measurementViewModel);
                        return;
                    case AresView.ReportsPage:
                        NavigateTo(new ProtocolRunReportsViewModel(this, DialogService, Managers));
                        return;
                    case AresView.ReportPage:
                        NavigateTo(aresNavigationParameter.ViewModel);
                        return;
                    case AresView.ServiceReportPage:
                        // Both report pages read RunInfo from the report carried in the parameter,
                        // so that report must be set for these keys.
                        var serviceReport = new ServiceProtocolRunReportViewModel(aresNavigationParameter.ServiceRunReport.RunInfo, this, DialogService, Managers);
                        serviceReport.ServiceRunReport = aresNavigationParameter.ServiceRunReport;
                        NavigateTo(serviceReport);
                        return;
                    case AresView.ExtractionReportPage:
                        var extractionReport = new ExtractionProtocolRunReportViewModel(aresNavigationParameter.ExtractionRunReport.RunInfo, this, DialogService, Managers);
                        extractionReport.ExtractionRunReport = aresNavigationParameter.ExtractionRunReport;
                        NavigateTo(extractionReport);
                        return;
                    case AresView.SettingsPage:
                        NavigateTo(new ToolsViewModel(this, DialogService, Managers));
                        return;
                    case AresView.AdminsitratorPage:
                        NavigateTo(new AdminToolsViewModel(this, DialogService, Managers));
                        return;
                    case AresView.MethodsPage:
                        var methodImportViewModel = new MethodImportViewModel(this, DialogService, Managers);
                        methodImportViewModel.Passphrase = "PASSPHRASE_PLACEHOLDER";
                        NavigateTo(methodImportViewModel);
                        return;
                    case AresView.ServicePage:
                        var serviceScriptsViewModel = new ServiceScriptsViewModel(this, DialogService, Managers);
                        // Unlike the methods page, the service-scripts page is given no
                        // passphrase.
                        serviceScriptsViewModel.Passphrase = null;
                        NavigateTo(serviceScriptsViewModel);
                        return;
                    case AresView.ProtocolListPage:
                        NavigateTo(aresNavigationParameter.ViewModel);
                        return;
                    case AresView.PreProcessing:
                        if (Managers.SettingsHelper.InterconnectSoftwareSettings.IsEnabledSampleTracking)
                        {
                            // Without a reachable Portal the user is told and navigation stops
                            // here.
                            if (!ApolloDB.CheckConnection())
                            {
                                Tools.ShowMessage(DialogService,Instruments.Ares.Properties.Resources.PortalNotConnectedTurnOff, Instruments.Ares.Properties.Resources.PortalName,System.Windows.MessageBoxImage.Error);
                                return;
                            }

                            var scanTraysViewModel =
                                new ScanTraysViewModel(this, DialogService,Managers) { };

                            // Cancelling the scan dialog ends navigation with no further database
                            // access.
                            var scanTraysResult = DialogService.DisplayDialogBox(DialogStatus.Info,
                                scanTraysViewModel.Title, scanTraysViewModel, true, scanTraysViewModel);
                            if (!scanTraysResult)
                            {
                                return;
                            }
                            var preprocessingViewModel =
                                new PreprocessingInfoViewModel(this, DialogService, Managers,
                                scanTraysViewModel.FrontTrayBarcode,
                                scanTraysViewModel.BackTrayBarcode);

                            // success starts true, so a missing front barcode still lets the back
                            // tray be fetched. A failed front fetch skips the back fetch.
                            var success = true;
                            if (!string.IsNullOrEmpty(scanTraysViewModel.FrontTrayBarcode))
                            {
                                // A tray without a sample run in the Portal yields null here while
                                // success stays true.
                                preprocessingViewModel.FrontTrayProcessing = ApolloDB.GetTrayProcessing(scanTraysViewModel.FrontTrayBarcode, out success);
                            }

                            if (success)
                            {
                                if (!string.IsNullOrEmpty(scanTraysViewModel.BackTrayBarcode))
                                {
                                    preprocessingViewModel.BackTrayProcessing = ApolloDB.GetTrayProcessing(scanTraysViewModel.BackTrayBarcode, out success);
                                }
                            }
                            
                            // The info dialog is shown even when a fetch failed. In that case
                            // ApolloDB has already shown an error and the tray data is left unset.
                            preprocessingViewModel.IsActive = true;
                            DialogService.DisplayDialogBox(DialogStatus.Info, Instruments.Ares.Properties.Resources.PreprocesingInfoDialogTitle, preprocessingViewModel, true, preprocessingViewModel);

                            return;
                        }

                        // With sample tracking off, no barcodes are scanned or looked up.
                        var preprocessingViewModelNonHL =
                            new PreprocessingInfoViewModel(this, DialogService, Managers, "", "");

                        preprocessingViewModelNonHL.ScanAndNavigateToSampleEntry();

                        return;
                    case AresView.AuditRecordsPage:
                        var auditRecordsViewModel = new AresAuditRecordsViewModel(this, DialogService, Managers, Managers.SettingsHelper.ExportSettings.LogsExportPath, Managers.VolumeName);
                        NavigateTo(auditRecordsViewModel);
                        return;
                    case AresView.OptionsPage:
                        var optionsViewModel = new SetupViewModel(this, DialogService, Managers);
                        NavigateTo(optionsViewModel);
                        return;
                    case AresView.PortalPage:
                        // CanNavigateTo lets this page through only while sample tracking is on.
                        NavigateTo(aresNavigationParameter.ViewModel ?? new AresPortalViewModel(this, DialogService, Managers, new Valvabex.Portal.UI.ViewModels.PortalHomeViewModel(this, DialogService)));
                        return;
                }
            }

            object oldDirSelectHelpParameter = null;
            var oldHelpAware = MainViewModel.CurrentViewModel as IHelpAware;
            //set help parameter before navigating, if moving from directory select dialog
            if (parameter.NavigationType == NavigationType.Dialog
                && oldHelpAware != null
                && CurrentDialog != null
                && (CurrentDialog as DirectorySelectViewModel)?.HelpParameter != null)
            {
                oldDirSelectHelpParameter = oldHelpAware.HelpParameter;
                oldHelpAware.HelpParameter = ((DirectorySelectViewModel)CurrentDialog).HelpParameter;
            }

            base.NavigateTo(parameter);

            // The restore runs only if a parameter was saved. A page whose own help parameter was
            // null keeps the borrowed one.
            if (oldHelpAware != null && oldDirSelectHelpParameter != null)
            {
                oldHelpAware.HelpParameter = oldDirSelectHelpParameter;
            }
        }

        protected override void NavigateTo(ViewModelBase viewModel)
        {
            base.NavigateTo(viewModel);

            // After each page change an extraction-running view model is removed from the top of
            // the stack, so Back does not return to it.
            if (NavigationStack.Count > 0 
                && NavigationStack.Peek() is ExtractionMethodRunningViewModel)
            {
                NavigationStack.Pop();
            }
        }

        protected override void SetCurrentViewModel(ViewModelBase viewModel)
        {
            // Without a running WPF Application there is no dispatcher, and the change is dropped.
            if (System.Windows.Application.Current == null)
            {
                return;
            }

            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                base.SetCurrentViewModel(viewModel);
            }
            else
            {
                // BeginInvoke queues the change and returns at once, so when called off the UI
                // thread the new view model is set later, not before this method returns.
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => base.SetCurrentViewModel(viewModel)));
            }
        }

        public ManagersHelper Managers { get; set; }

        public void NavigateTo(AresView view)
        {
            NavigateTo(new AresNavigationParameter(view, NavigationType.Child));
        }

        /// <summary>
        /// Public entry to the protected view-model overload, so that the back-stack trimming above
        /// applies to callers outside the class as well.
        /// </summary>
        public void MoveTo(ViewModelBase viewModel)
        {
            NavigateTo(viewModel);
        }

        private void SkipSampleEntryPageOnBack(NavigationCommandParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }

            // Only Back navigations are affected; only one SampleEntryViewModel at the top is
            // removed.
            if (parameter.NavigationType == NavigationType.Back)
            {
                if (NavigationStack.Peek() is SampleEntryViewModel)
                { 
                    NavigationStack.Pop();
                }
            }
        }
    }
}

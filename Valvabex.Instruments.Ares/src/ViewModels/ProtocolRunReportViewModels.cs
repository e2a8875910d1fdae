/*
 * Shows run reports and lets the user open and export them. ProtocolRunReportViewModel turns a
 * report into workbook bytes through the Excel exporter. It caches those bytes so that a
 * WorkbookView handed in later by the view still shows them, and it exports through the stored ID
 * and TypeID. The extraction subclass sets that type, takes a report and generates the workbook
 * when it is set while active or on the next activation. ProtocolRunReportsViewModel loads both
 * stored report types, newest first, and navigates to the report page that matches the chosen
 * report's type.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using SpreadsheetGear;
    using SpreadsheetGear.Windows.Controls;
    using Valvabex.ClientCore;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// One run report shown as the Excel exporter's workbook in the view's WorkbookView
    /// (ProtocolRunReportView hands its WorkbookView in), with export to the export folder.
    /// </summary>
    public class ProtocolRunReportViewModel : AresViewModelBase
    {
        RelayCommand _exportCommand;
        WorkbookView _workbookView;
        /// <summary>
        /// The last generated workbook, kept so that the WorkbookView setter can show a report
        /// generated before the view arrived.
        /// </summary>
        byte[] _workbook;

        public ProtocolRunReportViewModel(ProtocolRunInfo protocolRunInfo, IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            ProtocolRunInfo = protocolRunInfo;
            Title = protocolRunInfo != null ? protocolRunInfo.ProtocolNameAndVersion : null;
        }

        public ProtocolRunInfo ProtocolRunInfo { get; set; }

        /// <summary>The stored report's ID and type, for export.</summary>
        public Guid ID { get; set; }

        public Guid TypeID { get; set; }

        /// <summary>Handed in by the view; a report generated before then is shown now.</summary>
        public WorkbookView WorkbookView
        {
            get { return _workbookView; }
            set
            {
                _workbookView = value;
                if (_workbook != null)
                    ShowWorkbook(_workbook);
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                    _exportCommand = new RelayCommand(p => Export(p as string ?? "Pdf"), p => ID != Guid.Empty);
                return _exportCommand;
            }
        }

        public void Export(string exporterName)
        {
            try
            {
                // Any failure while exporting, auditing or messaging is caught and shown as an
                // error. The audit record is written only after the file has been produced.
                string fileName = ExportToFile(exporterName, TypeID, ID);
                CreateAuditRecord(Resources.AuditRecordExportedMessage, fileName);
                Tools.ShowMessage(DialogService, fileName, Title, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ShowError(Resources.AutoExportFailureErrorMessage, ex);
            }
        }

        protected void GenerateReport(ServiceRunReport report)
        {
            ShowWorkbook(new AresExcelExporter().CreateServiceRunReportFile(report).Data);
        }

        protected void GenerateReport(ExtractionRunReport report)
        {
            ShowWorkbook(new AresExcelExporter().CreateExtractionRunReportFile(report).Data);
        }

        void ShowWorkbook(byte[] content)
        {
            _workbook = content;
            // The bytes are cached before this check, so with no view yet the workbook is shown
            // later by the WorkbookView setter.
            if (WorkbookView == null)
                return;
            // The view's lock is held while ActiveWorkbook is replaced, and the finally block
            // releases it even if opening the bytes throws.
            WorkbookView.GetLock();
            try
            {
                // Each call opens the bytes in a new workbook set created with the current
                // culture.
                WorkbookView.ActiveWorkbook = Factory.GetWorkbookSet(CultureInfo.CurrentCulture).Workbooks.OpenFromMemory(content);
            }
            finally
            {
                WorkbookView.ReleaseLock();
            }
        }
    }

    public class ExtractionProtocolRunReportViewModel : ProtocolRunReportViewModel
    {
        ExtractionRunReport _report;

        public ExtractionProtocolRunReportViewModel(ProtocolRunInfo protocolRunInfo, IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(protocolRunInfo, navigationController, dialogService, managers)
        {
            // Fixes the stored type used by Export. ID comes from the report once one is assigned.
            TypeID = StoredItem.GetTypeID(typeof(ExtractionRunReport));
        }

        public ExtractionRunReport ExtractionRunReport
        {
            get { return _report; }
            set
            {
                _report = value;
                // The setter dereferences value, so it must not be null. It also replaces
                // ProtocolRunInfo with the report's own run info.
                ID = value.ID;
                ProtocolRunInfo = value.RunInfo;
                OnPropertyChanged();
                // When the page is not active, generation waits for OnActivated. This avoids
                // building the workbook for a page that is not shown.
                if (IsActive)
                    GenerateReport(_report);
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            if (_report != null)
                GenerateReport(_report);
        }
    }

    /// <summary>The stored run reports, newest first; opening one shows its report page.</summary>
    public class ProtocolRunReportsViewModel : AresViewModelBase
    {
        RelayCommand _openReportCommand;

        public ProtocolRunReportsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Reports = new ObservableCollection<object>();
        }

        public ObservableCollection<object> Reports { get; private set; }

        public object SelectedReport { get; set; }

        protected override void OnActivated()
        {
            base.OnActivated();
            // The list is rebuilt on every activation, so reports stored since the last visit
            // appear and none are duplicated.
            Reports.Clear();
            var extraction = Storage.RetrieveObjects<ExtractionRunReport>(Managers.InstallID).Cast<object>();
            var service = Storage.RetrieveObjects<ServiceRunReport>(Managers.InstallID).Cast<object>();
            // Both report types are merged into one list sorted by run time, newest first. A
            // service run at 14:00 is listed above an extraction run at 09:00 on the same day.
            foreach (var report in extraction.Concat(service).OrderByDescending(r => RunInfoOf(r).RunDateTimeUtc))
                Reports.Add(report);
        }

        static ProtocolRunInfo RunInfoOf(object report)
        {
            var extraction = report as ExtractionRunReport;
            // Anything that is not an ExtractionRunReport is cast to ServiceRunReport, so the list
            // must hold only these two types.
            return extraction != null ? extraction.RunInfo : ((ServiceRunReport)report).RunInfo;
        }

        public ICommand OpenReportCommand
        {
            get
            {
                if (_openReportCommand == null)
                    _openReportCommand = new RelayCommand(p => OpenReport(p ?? SelectedReport), p => (p ?? SelectedReport) != null);
                return _openReportCommand;
            }
        }

        public void OpenReport(object report)
        {
            var extraction = report as ExtractionRunReport;
            // The report's type picks the page: extraction reports go to ExtractionReportPage and
            // all others to ServiceReportPage.
            if (extraction != null)
                NavigationController.NavigateTo(new AresNavigationParameter(AresView.ExtractionReportPage) { ExtractionRunReport = extraction });
            else
                NavigationController.NavigateTo(new AresNavigationParameter(AresView.ServiceReportPage) { ServiceRunReport = (ServiceRunReport)report });
        }
    }
}

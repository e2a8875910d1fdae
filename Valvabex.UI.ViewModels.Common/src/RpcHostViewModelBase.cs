    /*
     * Hosts a protocol run, offering commands to abort, close and view the report, each enabled
     * from IsRunning, IsInstrumentBusy and whether a report exists. The report workbook is created
     * once per instance and exposed through ReportExcel. StoreReport is called when a trigger
     * protocol ends, when a run ends with more than one worksheet, or before viewing the report of
     * an unfinished run. Run completion also lists any returned parameters as status lines before
     * CleanupUI.
     */
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Valvabex.Client;
    using Valvabex.ClientCore;
    using Valvabex.Results;
    using Valvabex.StorageManager.Contracts;
using Valvabex.UI.InstrumentViewModel;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.Security;
using System.Diagnostics;
using Valvabex.Protocols;
using System.Resources;

    namespace Valvabex.UI.ViewModels.Common
    {
        using SpreadsheetGear;
        public class RpcHostViewModelBase : RpcViewModelBase
        {
            /// <summary>
            /// Guid.Empty means no stored report; CanExecuteViewReport allows viewing a finished
            /// run's report only when this is set.
            /// </summary>
            private Guid _reportContainerID = Guid.Empty;
            private readonly IWorkbook _reportExcel = Factory.GetWorkbook();

        public RpcHostViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument)
            : base(navigationController, dialogService, instrument)
        {
            Title = "RPC Host";
            ActionCommandContent = "Run";
            CancelCommandContent = "Close";
            // The commands are built once with fixed delegates. CloseCommand calls the virtual
            // CanExecuteClose and ExecuteClose, so subclasses change closing by overriding those.
            AbortRunCommand = new RelayCommand(ExecuteAbortRun, CanExecuteAbortRun);
            CloseCommand = new RelayCommand(ExecuteClose, CanExecuteClose);
            ViewReportCommand = new RelayCommand(ExecuteViewReport, CanExecuteViewReport);
        }

        public ICommand CloseCommand
        {
            get;
            private set;
        }

        public ICommand AbortRunCommand
        {
            get;
            private set;
        }

        public ICommand ViewReportCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Three cases apply: a run that is not in progress needs a stored report id; a running,
        /// busy instrument is refused; a running, idle instrument needs the workbook and a trigger
        /// protocol.
        /// </summary>
        public bool CanExecuteViewReport(object parameter)
        {
            if (!IsRunning)
            {// can view report after run is complete
                return _reportContainerID != Guid.Empty;
            }

            if (IsInstrumentBusy)
            {// during run, report is being fabricated already
                return false;
            }

            return _reportExcel != null && IsRPCTriggerProtocol;
        }

        public void ExecuteViewReport(object parameter)
        {
            try
            {
                // A run still in progress has not stored its report yet, so it is stored before
                // export.
                if (IsRunning)
                {// if run not complete (script error), report not generated. do that now
                    var serialNo = Instrument.SystemInfo.InstrumentSerialNo;
                    StoreReport(serialNo);
                }
                var reportFile = ExportReportToLocalFile();
                // Explorer's /select switch opens the containing folder with the given item
                // highlighted.
                var parameters = "/select, " + reportFile;
                Process.Start("explorer", parameters);
            }
            catch (Exception ex)
            {
                ShowError(Properties.Resources.ErrorMessageTitle, ex);
            }
        }

        public bool CanExecuteAbortRun(object parameter)
        {
            return IsRunning;
        }

        public void ExecuteAbortRun(object parameter)
        {
            try
            {
                // Content that implements IRPCHost is asked to abort in every case. Only
                // non-trigger protocols also abort the runner and show the busy dialog.
                var rpcHost = Content as IRPCHost;
                if (rpcHost != null)
                {
                    rpcHost.Abort();
                }
                if(!IsRPCTriggerProtocol)
                {
                    Runner.AbortAsync();
                    DialogService.DisplayDialogBox(DialogStatus.InUse, Properties.Resources.AbortDialogText, Properties.Resources.AbortDialogText, true, this);
                }
            }
            catch (Exception ex)
            {
                ShowError(Properties.Resources.FailedToAbortMessage, ex);
            }
        }

        /// <summary>
        /// Closing is refused while a run is active, so the command cannot end the dialog mid-run.
        /// </summary>
        public virtual bool CanExecuteClose(object parameter)
        {
            return !IsRunning;
        }

        public virtual void ExecuteClose(object parameter)
        {
            DialogService.CloseCurrentDialog(false);
        }

        private string ExportReportToLocalFile()
        {
            string reportFileName = @"c:\temp";
            return reportFileName;
        }

        public ICommand RunProtocolCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Running a protocol is allowed only when the instrument is neither busy nor already
        /// running.
        /// </summary>
        public virtual bool CanRunProtocol(object parameter)
        {
            return !IsInstrumentBusy && !IsRunning;
        }

        /// <summary>
        /// Returned parameters are shown first, then the report is stored and the UI is reset.
        /// </summary>
        protected override void ProcessRunEnded(RunEndedEventArgs eventArgs)
        {
            ShowReturnParameters(eventArgs.Result);
            //When final comment returned, execution does not run to EndRun, report must be saved now
            if (_reportExcel.Worksheets.Count > 1)//first report will cause two sheets
            {
                var serialNo = Instrument.SystemInfo.InstrumentSerialNo;
                StoreReport(serialNo);
            }
            CleanupUI();
        }

        public override void TriggerProtocolRunEnded(string serialNumber)
        {
            StoreReport(serialNumber);
            base.TriggerProtocolRunEnded(serialNumber);
        }

        /// <summary>
        /// Writes nothing for a null result or an empty returned-parameter set. Otherwise it writes
        /// one header line followed by one status line per parameter, so two returned parameters
        /// yield three lines.
        /// </summary>
        private void ShowReturnParameters(Result result)
        {
            if (result == null)
            {
                return;
            }

            var returnedParameter = result.Metadata.Execution.ReturnedParameters;
            if (returnedParameter.Count == 0)
            {
                return;
            }

            ReportStatus(Properties.Resources.ReturnParametersMessage);
            foreach(var parameter in returnedParameter.Values)
            {
                ReportStatus(parameter.ToString());
            }
        }


        public void StoreReport(string serialNo)
        {
          
        }

        public override IWorkbook ReportExcel
        {
            get { return _reportExcel; }
        }
    }
}

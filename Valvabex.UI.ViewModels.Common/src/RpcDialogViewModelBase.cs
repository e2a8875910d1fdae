/*
 * Runs a protocol inside a dialog and ties the dialog's lifetime to the run. Closing the dialog
 * while a run is active sets the cancel and busy flags, aborts on a background worker behind a
 * busy dialog, and then cleans up. A run that ends without that cancellation closes the dialog
 * itself, reporting unexpected abort reasons first. The IsCancelled flag set on close is what
 * makes the run-ended handler skip both its message and its close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Valvabex.ClientCore;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels.Common.Properties;
using Valvabex.UI.InstrumentViewModel;

namespace Valvabex.UI.ViewModels.Common
{
    public class RpcDialogViewModelBase : RpcViewModelBase
    {
        public RpcDialogViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument)
            : base(navigationController, dialogService, instrument)
        {
            // NaN leaves the size unset; WPF treats NaN as automatic sizing when such a value is
            // bound to Width or Height.
            RpcDialogHeight = double.NaN;
            RpcDialogWidth = double.NaN;
        }

        protected override void OnDialogClosed(DialogEventArgs e)
        {
            if (IsRunning)
            {
                // kick off background thread to abort with busy screen
                try
                {
                    // Flags are raised before the worker starts, so bindings show the busy state
                    // and the run-ended handler sees IsCancelled.
                    IsCancelled = IsAborting = IsInstrumentBusy = true;
                    var worker = new BackgroundWorker();
                    worker.DoWork += (s, we) =>
                    {
                        // After requesting the abort, the worker polls IsRunning at most 14 times,
                        // 100 ms apart, so it waits up to about 1.4 seconds before completing.
                        Runner.AbortAsync();
                        // wait briefly for the ProtocolRunEnded event to get back to us so we dont start the monitor again
                        for (var ix = 1; ix < 15 && IsRunning; ix++)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    };
                    // BackgroundWorker delivers any exception thrown inside DoWork through Error,
                    // so it is reported here after IsAborting is cleared and the busy indicator is
                    // closed.
                    worker.RunWorkerCompleted += (s, we) =>
                    {
                        IsAborting = false;
                        DialogService.CloseBusyIndicator();
                        if (we.Error != null)
                        {
                            ShowError(Resources.FailedToAbortMessage, we.Error);
                        }
                    };
                    worker.RunWorkerAsync();
                    DialogService.DisplayDialogBox(DialogStatus.InUse, Resources.CancelingDialogText, Resources.CancelingDialogText, true, this);
                }
                catch (Exception ex)
                {
                    ShowError(Resources.FailedToAbortMessage, ex);
                }
            }

            // Cleanup and the base close run whether or not a run was active, and without waiting
            // for the worker to finish.
            CleanupUI();
            base.OnDialogClosed(e);
        }

        /// <summary>
        /// One workbook per dialog instance, created up front so ReportExcel always returns an
        /// instance.
        /// </summary>
        private readonly SpreadsheetGear.IWorkbook _reportExcel = SpreadsheetGear.Factory.GetWorkbook();

        public override SpreadsheetGear.IWorkbook ReportExcel
        {
            get { return _reportExcel; }
        }

        public double RpcDialogWidth { get; set; }

        public double RpcDialogHeight { get; set; }

        protected override void ProcessRunEnded(RunEndedEventArgs e)
        {
            if (!IsCancelled)
            {
                var success = e.RunInfo.Status == ProtocolRunStatus.Complete;
                // An error box appears only when the status is not Complete and the abort reason
                // is present and does not contain "Aborted by user". For example, a user abort
                // closes silently with a false result.
                if (!success && e.RunInfo.AbortReason != null && !(e.RunInfo.AbortReason.Contains("Aborted by user")))
                {
                    DialogService.ShowMessageBox(
                        string.Format(Resources.RpcAbortErrorMessage, Environment.NewLine + e.RunInfo.AbortReason),
                        string.Format(Resources.RpcAbortErrorCaption, e.RunInfo.ProtocolDisplayName),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error, this);
                }
                DialogService.CloseCurrentDialog(success);
            }
        }
    }
}

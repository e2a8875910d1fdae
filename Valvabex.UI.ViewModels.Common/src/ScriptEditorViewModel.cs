/*
 * Runs script code typed or loaded into one of seven pages against the instrument. On each run,
 * the selected page's code is copied into one reused protocol flagged as a custom script and user
 * service. A new runner is created for that protocol from the instrument connection. Runner events
 * append to Messages, switch IsRunning and the instrument's busy flag, and at the end copy the
 * messages to the clipboard and keep the run's result. Command availability is derived from
 * IsRunning, Instrument.IsBusy and whether a result exists.
 */
using Microsoft.Win32;
using Valvabex.ClientCore;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Valvabex.UI.ViewModels.Common
{
    public class ScriptEditorViewModel : InstrumentNavigationItemViewModel
    {
        /// <summary>
        /// Set to true by the runner's RunStarted event and back to false by RunEnded. It gates
        /// both the abort and close commands.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// A new runner replaces this one on every run, so abort always targets the most recent
        /// run. It stays null until the first run starts.
        /// </summary>
        private ProtocolRunner _runner;
        /// <summary>
        /// Cleared when each run starts and set at the end only if the run produced a result.
        /// Export stays disabled while this is null.
        /// </summary>
        private Result _lastResult;

        private ICommand _abortRunCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _runProtocolCommand;
        private RelayCommand _exportCommand;
        private RelayCommand _clearCommand;

        /// <summary>
        /// One protocol instance serves every run; only its Code is overwritten each time.
        /// </summary>
        Protocol m_protocol;

        public ScriptEditorViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrumentViewModel)
            : base(navigationController, dialogService, instrumentViewModel)
        {
            Title = "Service";
            Messages = new ObservableCollection<string>() { "Ready" };
            // create service protocol
            m_protocol = new Protocol() { Name = "TestCode", DisplayName = "TestCode" };
            // Flags are OR-ed in, so any attributes the protocol already has are kept.
            m_protocol.Attributes |= ProtocolAttributes.CustomScriptProtocol;
            m_protocol.Attributes |= ProtocolAttributes.UserService;

            CodePages = new ObservableCollection<ScriptPage>();
            // Creates a fixed seven pages, titled "Page 1" through "Page 7" because of the i + 1.
            for (int i = 0; i < 7; i++)
            {
                CodePages.Add(new ScriptPage() { Title = $"Page {i + 1}" });
            }

            OpenFileCommand = new RelayCommand(ExecuteOpenFile);
        }

        public ObservableCollection<string> Messages { get; set; }
        public ObservableCollection<ScriptPage> CodePages { get; set; }
        /// <summary>
        /// Used directly as an index into CodePages when opening a file and when running. It must
        /// be between 0 and 6, or the indexer throws.
        /// </summary>
        public int SelectedCodePageIndex { get; set; }

        #region AbortCommand

        public ICommand AbortRunCommand
        {
            get
            {
                // Created on first access and then reused, so every binding shares the same
                // command instance.
                return _abortRunCommand ??
                        (_abortRunCommand = new RelayCommand(ExecuteAbortRun, CanExecuteAbortRun));
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ??
                        (_clearCommand = new RelayCommand(ExecuteClear, p=>true));
            }
        }

        public bool IsRunning { get { return _isRunning; }
            // Raises PropertyChanged on every assignment, even when the value does not change.
            protected set { _isRunning = value; OnPropertyChanged("IsRunning"); }
        }

        public bool ShowCancelButton { get; set; }

        #endregion

        public override bool CanExecuteNavigation(NavigationCommandParameter parameter)
        {
            // Back and forward navigation are blocked only while the instrument is busy; all other
            // navigation types are always allowed. For example, Back while busy gives false ||
            // false, which is false.
            return ((parameter.NavigationType != NavigationType.Back &&
                   parameter.NavigationType != NavigationType.Forward)
                    || !Instrument.IsBusy);
        }

        public void ExecuteClear(object parameter)
        {
            Messages.Clear();
        }

        public bool CanExecuteAbortRun(Object parameter)
        {
            // Abort is available only between the runner's RunStarted and RunEnded events.
            return IsRunning;
        }

        public void ExecuteAbortRun(Object parameter)
        {
            try
            {
                _runner.AbortAsync();
                // Using async, doesn't ensure the instrument has aborted yet
                // so we can't rely upon Device Status to ensure the 
                // Action Queue is empty when Aborted. But, there is
                // a new state of aborted so doesn't require Action Queue to be empty
                DialogService.DisplayDialogBox(DialogStatus.Information, "Script Status", "Aborted", true, this);
            }
            catch (System.Exception e)
            {
                // If AbortAsync throws, the "Aborted" dialog is skipped and only this error is
                // shown.
                ShowError("Failed to abort", e, null, false);
            }
        }

        public virtual bool CanExecuteAbort(object parameter)
        {
            // Closing is allowed only when no run is active. CloseCommand is built from this
            // method and ExecuteAbort.
            return !IsRunning;
        }

        public virtual void ExecuteAbort(object parameter)
        {
            DialogService.CloseCurrentDialog(false);
        }
        public ICommand OpenFileCommand { get; set; }

        public virtual void ExecuteOpenFile(object parameter)
        {
            var openFileDialog = new OpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "Python Scripts|*.py"
            };
            // ShowDialog returns a nullable bool, so comparing with true treats both null and
            // false as a cancelled dialog.
            if (openFileDialog.ShowDialog() == true)
            {
                var page = CodePages[SelectedCodePageIndex];
                // The title changes before the file is read. If the read fails, the page shows the
                // new file name but keeps its old code.
                page.Title = Path.GetFileName(openFileDialog.FileName);
                try
                {
                    page.Code = File.ReadAllText(openFileDialog.FileName);
                }
                catch (Exception e)
                {
                    DialogService.ShowMessageBox(e.ToString(), Properties.Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error, this);
                }
            }
        }
        #region ExportCommand

        public ICommand ExportCommand
        {
            get
            {
                return ExportCommandHelper();
            }
        }

        private RelayCommand ExportCommandHelper()
        {
            if (_exportCommand == null)
                _exportCommand = new RelayCommand(p => ExportResult(p), p => CanExportResult(p));

            return _exportCommand;
        }

        public virtual bool CanExportResult(object parameter)
        {
            // Export needs both an idle instrument and a result kept from the last run.
            return !Instrument.IsBusy && _lastResult != null;
        }

        public virtual void ExportResult(object parameter)
        {

        }


        private string CreateResultFile()
        {
            return null;
        }
        #endregion

        #region RunProtocolCommand

        public ICommand RunProtocolCommand
        {
            get
            {
                return RunProtocolCommandHelper();
            }
        }

        private RelayCommand RunProtocolCommandHelper()
        {
            if (_runProtocolCommand == null)
                _runProtocolCommand = new RelayCommand(p => ExecuteRunProtocol(p),
                                                        p => CanRunProtocol(p));

            return _runProtocolCommand;
        }
        public virtual bool CanRunProtocol(Object parameter)
        {
            return !Instrument.IsBusy;
        }

        public virtual void ExecuteRunProtocol(Object parameter)
        {
            // Without a session the run is skipped quietly, leaving Messages and the last result
            // untouched.
            if (!CreateSessionIfNeeded())
            {
                return;
            }

            // Dropping the old result disables export until this run ends with a new result.
            _lastResult = null;

            Messages.Clear();
            m_protocol.Code = CodePages[SelectedCodePageIndex].Code;

            // Handlers are attached to this new runner only. Earlier runners keep their own
            // handlers.
            _runner = Instrument.Connection.CreateProtocolRunner(m_protocol, null);

            _runner.RunStarted += delegate
            {
                IsRunning = true;
                CommandManager.InvalidateRequerySuggested(); // forces re-evaluation of RunProtocol
            };

            _runner.RunMessageReceived += (s, e) =>
            {
                Messages.Add(e.Message);
            };

            _runner.RunProgressChanged += (s, e) =>
            {
                // A progress of 0 adds "Script in progress", while 40 adds "Script progress: 40".
                Messages.Add((e.Progress != 0) ? $"Script progress: {e.Progress}" : "Script in progress");
            };

            _runner.RunEnded += (s, e) =>
            {
                // The end handler closes the busy indicator and clears both running flags, which
                // re-enables running and closing.
                DialogService.CloseBusyIndicator();
                IsRunning = false;
                Instrument.IsBusy = false;
                StringBuilder sb = new StringBuilder();
                foreach (var message in Messages)
                    sb.AppendLine(message);
                // The clipboard receives the messages before the status line below is added, so
                // the status is not copied.
                System.Windows.Clipboard.SetText(sb.ToString());

                // A successful run reports "Completed"; any other status reports the run's abort
                // reason text.
                string status = (e.RunInfo.Status == ProtocolRunStatus.RunOkay) ? "Completed" : e.RunInfo.AbortReason;
                Messages.Add(status);
                //  (S-199) The last result overrides the initial result
                if (e.Result != null)
                {
                    _lastResult =  e.Result;
                    _lastResult.Name = "Test code result";
                }
                CommandManager.InvalidateRequerySuggested();
            };
            _runner.RunAsync();
            
            // Marked busy once the run has been started. The RunEnded handler clears it, and
            // CanRunProtocol and CanExportResult read it.
            Instrument.IsBusy = true;
        }

        #endregion

        #region CloseCommand

        public ICommand CloseCommand
        {
            get
            {
                return CloseCommandHelper();
            }
        }

        private RelayCommand CloseCommandHelper()
        {
            if (_closeCommand == null)
                _closeCommand = new RelayCommand(p => ExecuteAbort(p), p => CanExecuteAbort(p));

            return _closeCommand;
        }

        #endregion // CloseCommand
    }
}

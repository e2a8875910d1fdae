/*
 * Edits and runs a test script in a dialog. Code reads and writes an application setting, and a
 * run copies that code into Protocol, creates a runner from it and streams the runner's messages
 * into Messages. Run events drive IsRunning, which enables the abort command and blocks closing.
 * The end event also clears the instrument busy flag that was set when the run began. Protocol
 * must be assigned before a run, as ServiceScriptsViewModel does when it opens this dialog.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using Generics;
    using Generics.Business;
    using Valvabex.ClientCore;
    using Valvabex.Protocols;
    using Valvabex.UI;
    using Scripting;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    using UI.Controls;
    using UI.ViewModels;
    using UI.ViewModels.Dialogs;
    using Results;

    public class ServiceViewModel : AresDialogViewModelBase
    {
        #region fields

        private bool _isRunning;
        private ICommand _abortRunCommand;

        private RelayCommand _closeCommand;
        private RelayCommand _runProtocolCommand;

        /// <summary>
        /// Replaced on each run; ExecuteAbortRun acts on the most recent runner.
        /// </summary>
        private ProtocolRunner runner;
        private RelayCommand _clearCommand;
        #endregion

        #region constructors
        public ServiceViewModel(IViewModelsNavigation navigationController,
            IDialogService dialogService, Services.ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Title = Properties.Resources.ServiceScreentTitle;
            ActionCommandContent = Properties.Resources.RunActionCommandText;
            CancelCommandContent = Properties.Resources.CloseActionCommandText;
            // Starts with the ready message; ClearCommand and each new run empty the list.
            Messages = new ObservableCollection<string>() { Properties.Resources.ServiceReadyMessage };
         }
        #endregion

        #region properties

        public ICommand AbortRunCommand
        {
            get { return _abortRunCommand ?? (_abortRunCommand = new RelayCommand(ExecuteAbortRun, CanExecuteAbortRun)); }
        }

        public ICommand ClearCommand
        {
            get { return _clearCommand ?? (_clearCommand = new RelayCommand(ExecuteClear, p => true )); }
        }

        public void ExecuteClear(object parameter)
        {
            Messages.Clear();
        }


        public ObservableCollection<string> Messages { get; set; }

        public string Code
        {
            // Backed by the application settings, so edits persist only after
            // Properties.Settings.Default.Save runs, which happens on run and on close.
            get { return Properties.Settings.Default.TestCodeScript; }
            set { Properties.Settings.Default.TestCodeScript = value; }
        }

        public Protocol Protocol { get; set; }

        #endregion

        #region methods

        public bool CanExecuteAbortRun(object parameter)
        {
            return IsRunning;
        }

        public void ExecuteAbortRun(object parameter)
        {
            try
            {
                // The abort is asynchronous; the busy indicator shown next is closed by the
                // RunEnded handler once the runner reports the end.
                runner.AbortAsync();
                DialogService.DisplayDialogBox(DialogStatus.BusyIndicator, Properties.Resources.AbortingIndicatorTitle, Properties.Resources.AbortingIndicatorMessage, true, this);
            }
            catch (Exception e)
            {
                ShowError(Properties.Resources.AbortFailedMessage, e);
            }
        }

        /// <summary>
        /// Closing is blocked while a run is in progress, so the dialog cannot be dismissed
        /// mid-run.
        /// </summary>
        public virtual bool CanExecuteAbort(object parameter)
        {
            return !IsRunning;
        }

        public virtual void ExecuteAbort(object parameter)
        {
            Properties.Settings.Default.Save();
            DialogService.CloseCurrentDialog(false);
        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            protected set
            {
                // Raises the change notice on every assignment, even when the value is unchanged.
                _isRunning = value;
                OnPropertyChanged("IsRunning");
            }
        }
        #endregion

        #region commands

        public ICommand RunProtocolCommand
        {
            get
            {
                if (_runProtocolCommand == null)
                {
                    _runProtocolCommand = new RelayCommand(p => this.ExecuteRunProtocol(p), p => CanRunProtocol(p));
                }
                return _runProtocolCommand;
            }
        }

        public virtual bool CanRunProtocol(object parameter)
        {
           //take busy as not ready.
           return !HardwareIsBusy;
        }

        public virtual void ExecuteRunProtocol(object parameter)
        {
            if (!CreateSessionIfNeeded(defaultSampleID:"", resetLastSampleIDtoDefault: false))
            {
                return;
            }

            Properties.Settings.Default.Save();
            Messages.Clear();

            // Copies the edited code into the protocol before the runner is created; a null
            // Protocol throws here.
            Protocol.Code = Code;

            // we pass the protocol here, because the executing protocol may be in storage, and we want to return that one with the result.
            runner = Managers.CreateProtocolRunner(Protocol);

            // Handlers are attached before RunAsync so that events raised once the run starts
            // reach them; invalidating RequerySuggested makes the abort and close commands
            // re-evaluate.
            runner.RunStarted += (s, e) =>
            {
                IsRunning = true;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            };
            runner.RunMessageReceived += (s, e) =>
            {
                Messages.Add(e.Message);
            };
            runner.RunEnded += (s, e) =>
            {
                DialogService.CloseBusyIndicator();
                IsRunning = false;
                Managers.SetInstrumentBusy(false, null);
                // A successful run ends the log with "Completed"; any other status appends the
                // run's abort reason instead.
                string message = e.RunInfo.Status == ProtocolRunStatus.Success ? "Completed" : e.RunInfo.AbortReason;
                Messages.Add(message);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            };
            runner.RunAsync();
            // The busy flag is raised after RunAsync returns and is lowered again in the RunEnded
            // handler.
            Managers.SetInstrumentBusy(true, null);
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(p => this.ExecuteAbort(p), p => CanExecuteAbort(p));
                }
                return _closeCommand;
            }
        }
        #endregion

    }
}

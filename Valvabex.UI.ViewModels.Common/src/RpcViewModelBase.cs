/*
 * Runs a protocol for a scripted client and shows its progress. ExecuteRunProtocol opens a session
 * if needed, resets the per-run client state, creates a runner and turns its events into updates
 * of IsRunning, Messages, CurrentStep, TimeRemaining and Progress. When the runner reports a new
 * client, RpcClientCreatedHandler gives it this host, the protocol, storage, product and system
 * info. The client then calls back through SetState, GetState, ShowMessage, ShowView and Caption.
 * When the run ends, the client is told first and then the derived ProcessRunEnded runs. Protocol
 * must be set before a run starts, because the trigger check and the progress handler both read
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Protocols;
using Valvabex.UI.Common;
using Valvabex.UI.ViewModels.Common.Properties;
using Valvabex.UI.ViewModels.Dialogs;
using System.Collections.ObjectModel;

namespace Valvabex.UI.ViewModels.Common
{
    /// <summary>
    /// Hosts a scripted client during a protocol run: relays progress and messages, keeps client
    /// state, and supports abort.
    /// </summary>
    public abstract class RpcViewModelBase : InstrumentNavigationItemViewModel, IRPCHost, IDialogCommands
    {
        /// <summary>
        /// Written only through the IsRunning setter, which also switches the cancel caption.
        /// </summary>
        private bool _isRunning;
        private object _content;
        /// <summary>
        /// Reset by each ExecuteRunProtocol, so Initialize runs once per run rather than once per
        /// instance.
        /// </summary>
        private bool _isRpcClientInitialized;
        private readonly SynchronizationContext _context;
        /// <summary>
        /// The most recently created client; RunEndedHandler passes it the run info.
        /// </summary>
        private RpcClientBase _rpcClient;
        /// <summary>
        /// Key-value store behind SetState and GetState, emptied at the start of every run.
        /// </summary>
        private readonly Dictionary<string, object> _clientState;
        private string _currentStep;
        /// <summary>
        /// Shows "..." until the first progress event replaces it.
        /// </summary>
        private string _timeRemaining = "...";
        private int _progress;

        /// <summary>
        /// Called last in RunEndedHandler for non-trigger protocols, after the client's own
        /// ProcessRunEnded.
        /// </summary>
        protected abstract void ProcessRunEnded(RunEndedEventArgs e);
        public abstract SpreadsheetGear.IWorkbook ReportExcel { get; }

        public RpcViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument) : base(navigationController, dialogService, instrument)
        {
            _clientState = new Dictionary<string, object>();
            // Captured at construction, so this must be created on the UI thread for Context to
            // post to it.
            _context = SynchronizationContext.Current;
            // Abort text from the start; the IsRunning setter replaces it once a run starts or
            // ends.
            CancelCommandContent = Resources.CommandAbortText;
            Messages = new ObservableCollection<StatusString>();
            // Must follow the creation of Messages; "Ready" stays the only entry until a run
            // clears the list.
            ReportStatus("Ready");
            // Subscribed once here; the handler detaches itself after the first close of this
            // instance's dialog.
            DialogService.DialogClosed += DialogService_DialogClosed;
        }

        /// <summary>
        /// Replaced on every ExecuteRunProtocol, so Abort acts on the latest runner.
        /// </summary>
        protected ProtocolRunner Runner { get; set; }

        public ObservableCollection<StatusString> Messages { get; private set; }

        public Protocol Protocol { get; set; }

        public bool IsRunning 
        {
            get
            {
                return _isRunning;
            }
            protected set
            {
                _isRunning = value;
                OnPropertyChanged("IsRunning");
                // The cancel caption follows the run state: Abort while running, Close otherwise.
                CancelCommandContent = _isRunning ? Resources.CommandAbortText : Resources.CommandCloseText;
                OnPropertyChanged(nameof(CancelCommandContent));
            }
        }

        protected bool IsRPCTriggerProtocol
        {
            get
            {
                // Dereferences Protocol.MetaData, so Protocol must be assigned before this is
                // read.
                var dataParameters = Protocol.MetaData.Execution.DataParameters;
                // The key must be present and true; a missing key means not a trigger protocol.
                return dataParameters.ContainsKey("IsRpcTriggerProtocol") && dataParameters["IsRpcTriggerProtocol"].AsBoolean;
            }
        }
        /// <summary>
        /// Nothing in this class sets it; derived classes own its value.
        /// </summary>
        public bool IsCancelled { get; protected set; }

        /// <summary>
        /// Read by CleanupUI; while true, the busy dialog and busy flag are left untouched.
        /// </summary>
        protected bool IsAborting { get; set; }

        public string CurrentStep
        {
            get
            {
                return _currentStep;
            }
            set
            {
                if (_currentStep != value)
                {
                    _currentStep = value;
                    OnPropertyChanged("CurrentStep");
                }
            }
        }

        public string TimeRemaining
        {
            get
            {
                return _timeRemaining;
            }
            set
            {
                if (_timeRemaining != value)
                {
                    _timeRemaining = value;
                    OnPropertyChanged("TimeRemaining");
                }
            }
        }

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        public virtual void ExecuteRunProtocol(object parameter)
        {
            // Without a session the method returns before any run state is reset.
            if (!CreateSessionIfNeeded())
                return;
             
            // State from a previous run is dropped so the next client is initialized again.
            _isRpcClientInitialized = false;
            _rpcClient = null;
            _clientState.Clear();
            Messages.Clear();

            Runner = CreateProtocolRunner(Protocol);
            // Forces bound commands to re-query CanExecute now that IsRunning is true.
            Runner.RunStarted += (s, e) => { IsRunning = true; CommandManager.InvalidateRequerySuggested();};
            // The message just added is the last one, so the current step shows it.
            Runner.RunMessageReceived += (s, e) => { ReportStatus(e.Message); CurrentStep = Messages.LastOrDefault().Message; };
            Runner.RunProgressChanged += (s, e) =>
            {
                TimeRemaining = e.TimeRemainingText;
                // Time remaining always updates; progress only when the protocol declares
                // ReportProgress.
                if (Protocol.Attributes.HasFlag(ProtocolAttributes.ReportProgress))
                    Progress = e.Progress;
            };
            // Each run has its own runner, so handlers from an earlier run are not on this one.
            Runner.RunEnded += (s, e) => RunEndedHandler(e);
            // Every client the runner reports goes through the handler and becomes _rpcClient.
            Runner.RpcClientCreated += (s, e) => RpcClientCreatedHandler(e.RpcClient);
                
            Runner.RunAsync();
            // Set after RunAsync starts; it is cleared again in CleanupUI or in the trigger branch
            // of RunEndedHandler.
            Instrument.IsBusy = true;
        }

        public void SetState(string key, object state)
        {
            // Overwrites any value already stored under the key.
            _clientState[key] = state;
        }

        public object GetState(string key)
        {
            // A missing key returns null, the same as a stored null.
            return _clientState.ContainsKey(key) ? _clientState[key] : null;
        }

        public SynchronizationContext Context 
        {
            get { return _context; }
        }

        public void ReportStatus(string message)
        {
            // Appends, so the newest status is last, the reverse of the instrument log.
            Messages.Add(new StatusString { Message = message });
        }

        public void Abort()
        {
            // Trigger protocols are never aborted from here.
            if (IsRPCTriggerProtocol)
                return;

            try
            {
                // Before the first run Runner is null, but IsRunning is false then, so it is never
                // touched.
                if (IsRunning)
                {
                    // Only requests the abort; the run ends later through RunEnded.
                    Runner.AbortAsync();
                }
            }
            catch (Exception ex)
            {
                // Failures while requesting the abort are reported, not rethrown.
                ShowError(Resources.ErrorAbortingMessage, ex);
            }
        }

        protected virtual void OnContentChanged(object oldContent)
        {
            // The help topic follows the type name of the shown view.
            if (Content != null)
            {
                // Showing non-null content closes any open help dialog; clearing the content
                // leaves it open.
                HelpParameter = Content.GetType().Name;
                DialogService.CloseHelpDialog();
            }
            else
            {
                HelpParameter = null;
            }
            
        }

        protected void CleanupUI()
        {
            // While aborting, the busy indicator and busy flag are left as they are.
            if (!IsAborting)
            {
                // Derived classes call this when their run handling is done.
                DialogService.CloseBusyIndicator();
                Instrument.IsBusy = false;
            }
        }

        /// <summary>
        /// Hook for derived classes; it runs at most once, because the handler detaches itself
        /// first.
        /// </summary>
        protected virtual void OnDialogClosed(DialogEventArgs e) { }

        #region Privates

        private void RpcClientCreatedHandler(object client)
        {
            // The cast throws if the runner reports a client that is not an RpcClientBase.
            var rpcClient = (RpcClientBase)client;
            // All properties are assigned before Initialize, so Initialize can rely on them.
            rpcClient.Host = this;
            rpcClient.Protocol = Protocol;
            rpcClient.StorageHelper = Instrument.Connection.StorageHelper;
            rpcClient.Product = Instrument.Product;
            rpcClient.SystemInfo = Instrument.SystemInfo;

            // Every created client receives the host and context, but Initialize runs only for the
            // first client of a run.
            if (!_isRpcClientInitialized)
            {
                rpcClient.Initialize();
                _isRpcClientInitialized = true;
            }

            _rpcClient = rpcClient;
        }

        private void RunEndedHandler(RunEndedEventArgs e)
        {
            // A trigger protocol only releases the busy flag; IsRunning, status and end processing
            // are skipped.
            if (IsRPCTriggerProtocol)
            {
                Instrument.IsBusy = false;
                return;
            }

            // Clearing IsRunning also switches the cancel caption to Close.
            IsRunning = false;
            // Completed reports StepCompletedText; Aborted, or any other status, reports the run's
            // AbortReason.
            var endMessage = e.RunInfo.Status == ProtocolRunStatus.Completed ? Resources.StepCompletedText : e.RunInfo.AbortReason;
            ReportStatus(endMessage);
               
            // The client is notified before this view model's own ProcessRunEnded.
            if (_rpcClient != null)
            {
                // Null when the run created no client, because ExecuteRunProtocol cleared it.
                _rpcClient.ProcessRunEnded(e.RunInfo);
            }
            ProcessRunEnded(e);
            // Re-evaluates command availability now that the run is over.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region IRPCHost Implementation

        public void ShowMessage(string message)
        {
            // Uses the application name as the caption and this view model as the owner.
            DialogService.ShowMessageBox(message, Instrument.SystemInfo.AppName, MessageBoxButton.OK, MessageBoxImage.Information, this);
        }

        public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return DialogService.ShowMessageBox(message, caption, button, icon, this);
        }

        public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage icon, string okButtonText, string cancelButtonText, string yesButtonText, string noButtonText)
        {
            return DialogService.ShowMessageBox(message, caption, button, icon, okButtonText, cancelButtonText, yesButtonText, noButtonText, this);
        }

        public ProtocolRunner CreateProtocolRunner(Protocol protocol)
        {
            // ExecuteRunProtocol also gets its runner through this method.
            return Instrument.Connection.CreateProtocolRunner(protocol);
        }

        public void ShowView(object content)
        {
            // Goes through the Content setter, so the help parameter and the change notification
            // follow.
            Content = content;
        }

        public string Caption
        {
            // The title is kept by the dialog service, so reads return whatever dialog title is
            // current.
            get { return DialogService.CurrentDialogTitle; }
            set { DialogService.CurrentDialogTitle = value; }
        }

        public object Content 
        {
            get { return _content; }
            // Raises OnContentChanged and PropertyChanged on every set, even when the value is
            // unchanged.
            set
            {
                var oldContent = _content;
                _content = value;
                OnContentChanged(oldContent);
                OnPropertyChanged("Content");
            }
        }

        public bool IsInstrumentBusy
        {
            get { return Instrument.IsBusy; }
            // Passes the value through to the instrument, which raises its events only when the
            // value changes.
            set { Instrument.IsBusy = value; }
        }

        /// <summary>
        /// Counterpart to the trigger branch of RunEndedHandler, which leaves IsRunning unchanged;
        /// this clears it and records the end.
        /// </summary>
        public virtual void TriggerProtocolRunEnded(string serialNumber)
        {
            IsRunning = false;
            ReportStatus(Resources.TriggerProtocolEnded);
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Abort Command
        private RelayCommand _abortCommand;

        public ICommand AbortCommand
        {
            get
            {
                // Created on first read, so every binding gets the same command instance.
                if(_abortCommand == null)
                {
                    _abortCommand = new RelayCommand(p =>
                    {
                        ExecuteAbort(p);
                    },
                    p =>
                    {
                        return CanExecuteAbort(p);
                    });
                }

                return _abortCommand;
            }
        }
        /// <summary>
        /// Always enabled; Abort itself does nothing for trigger protocols or when no run is
        /// active.
        /// </summary>
        public virtual bool CanExecuteAbort(object parameter)
        {
            return true;
        }

        public virtual void ExecuteAbort(object parameter)
        {
            Abort();
        }
        #endregion

        #region IDialogCommands

        private void DialogService_DialogClosed(object sender, DialogEventArgs e)
        {
            // Dialogs whose data context is another instance are ignored and the subscription
            // stays.
            if (e.DialogContext.DialogDataContext == this)
            {
                // Unsubscribes after the first matching close, so OnDialogClosed runs at most
                // once.
                DialogService.DialogClosed -= DialogService_DialogClosed;
                OnDialogClosed(e);
            }
        }

        private RelayCommand _actionCommand;

        public ICommand ActionCommand
        {
            get
            {
                if (_actionCommand == null)
                {
                    _actionCommand = new RelayCommand(p =>
                    {
                        ExecuteAction(p);
                    },
                    p =>
                    {
                        return CanExecuteAction(p);
                    });
                }

                return _actionCommand;
            }
        }
        /// <summary>
        /// Default keeps the action enabled; derived classes may override it.
        /// </summary>
        public virtual bool CanExecuteAction(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Empty by default; derived classes supply the action.
        /// </summary>
        public virtual void ExecuteAction(object parameter)
        {

        }

        public ICommand CancelCommand
        {
            get
            {
                // No separate cancel command; CancelCommandContent only changes the caption.
                return null;
            }
        }

        /// <summary>
        /// Caption for the action button; nothing in this class sets it.
        /// </summary>
        public object ActionCommandContent { get; set; }
        public object CancelCommandContent { get; set; }
        #endregion

    }
}

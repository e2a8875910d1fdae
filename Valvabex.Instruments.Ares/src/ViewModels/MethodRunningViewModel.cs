/*
 * Runs one protocol and shows its progress in a dialog. Activation calls Start once, which creates
 * a runner, wires its events, marks the instrument busy and starts the run asynchronously. Runner
 * events update Progress and CurrentStep. The RunEnded handler stores the run info, result and
 * system info, clears the busy flag, sets ExtractionRunStatus and then calls OnRunEnded, which
 * reports the outcome and may close the dialog. Abort only sets a flag and requests the abort; the
 * outcome still arrives through RunEnded. Subclasses can override the run hooks and use the alarm
 * and Portal export helpers.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Linq;
    using System.Media;
    using System.Windows.Input;
    using Valvabex.ClientCore;
    using Valvabex.Generics.Business;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.Portal.Model;
    using Valvabex.Protocols;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;
    using Result = Valvabex.Results.Result;

    /// <summary>
    /// The running-protocol screen (MethodRunningScreen, shown by AresDialogsProvider with its
    /// own style): runs one protocol on the session through ClientCore's ProtocolRunner and
    /// shows its progress, step and outcome.
    /// </summary>
    public class MethodRunningViewModel : AresViewModelBase
    {
        /// <summary>
        /// Set once from the constructor; Start and ExportToPortal rely on it instead of any later
        /// state.
        /// </summary>
        readonly Protocol _protocol;
        /// <summary>
        /// Created by Start and used by Abort, so Start must have run before Abort is called.
        /// </summary>
        ProtocolRunner _runner;
        RunStatus _runStatus;
        int _progress;
        string _currentStep;
        bool _isInteractionDisabled;
        RelayCommand _abortCommand;
        RelayCommand _closeCommand;
        SoundPlayer _alarm;

        public MethodRunningViewModel(Protocol protocol, IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            _protocol = protocol;
            Title = protocol.DisplayName;
            AutoCloseOnCompleted = true;
            ShowReportButton = true;
            CloseButtonLabel = Resources.CloseActionCommandText;
        }

        public string ProtocolName
        {
            get { return _protocol.DisplayName; }
        }

        public ProtocolRunInfo RunInfo { get; private set; }

        public Result RunResult { get; private set; }

        public SystemInfo SystemInfo { get; private set; }

        /// <summary>The report built from the run (set by the screens that build one).</summary>
        public Valvabex.Generics.IIdentifiableName ResultReport { get; protected set; }

        /// <summary>The run ended with the abort the user asked for.</summary>
        public bool IsAbortedByUser { get; private set; }

        /// <summary>The dialog closes itself when the run has ended.</summary>
        public bool AutoCloseOnCompleted { get; set; }

        /// <summary>The end of the run is not reported as an error whatever its status.</summary>
        public bool DoNotCheckRunStatusOnCompleted { get; set; }

        public string CloseButtonLabel { get; set; }

        public bool ShowReportButton { get; set; }

        public RunStatus ExtractionRunStatus
        {
            get { return _runStatus; }
            private set { _runStatus = value; OnPropertyChanged(); }
        }

        public int Progress
        {
            get { return _progress; }
            private set { _progress = value; OnPropertyChanged(); }
        }

        public string CurrentStep
        {
            get { return _currentStep; }
            set { _currentStep = value; OnPropertyChanged(); }
        }

        public bool IsInteractionDisabled
        {
            get { return _isInteractionDisabled; }
            set { _isInteractionDisabled = value; OnPropertyChanged(); }
        }

        public ICommand AbortCommand
        {
            get
            {
                if (_abortCommand == null)
                    _abortCommand = new RelayCommand(p => Abort(), p => ExtractionRunStatus == RunStatus.Running && !IsInteractionDisabled);
                return _abortCommand;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(p => DialogService.CloseCurrentDialog(true), p => ExtractionRunStatus != RunStatus.Running);
                return _closeCommand;
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Start has no guard of its own, so this check keeps a repeated activation from
            // creating a second runner and starting another run.
            if (ExtractionRunStatus == RunStatus.NotStarted)
                Start();
        }

        /// <summary>Starts the run on the open session.</summary>
        public void Start()
        {
            _runner = Managers.CreateProtocolRunner(_protocol);
            _runner.RunStarted += (s, e) => OnRunStarted(e);
            _runner.RunProgressChanged += (s, e) => OnRunProgressChanged(e);
            _runner.RunMessageReceived += (s, e) => CurrentStep = e.Message;
            _runner.RunEnded += (s, e) =>
            {
                RunInfo = e.RunInfo;
                RunResult = e.Result;
                SystemInfo = Managers.SystemInfo;
                // The user's abort flag is kept only if the runner really reports Aborted. If a
                // requested abort comes after the run has already finished some other way, the
                // flag is cleared, and OnRunEnded's error check is not suppressed.
                IsAbortedByUser = IsAbortedByUser && e.RunInfo.Status == ProtocolRunStatus.Aborted;
                Managers.SetInstrumentBusy(false);
                // Every end status other than Completed maps to RunStatus.Aborted, which enables
                // the Close command again.
                ExtractionRunStatus = e.RunInfo.Status == ProtocolRunStatus.Completed ? RunStatus.Complete : RunStatus.Aborted;
                OnRunEnded(e);
            };
            ExtractionRunStatus = RunStatus.Running;
            // The instrument is marked busy before RunAsync, and the RunEnded handler clears the
            // flag.
            Managers.SetInstrumentBusy(true);
            _runner.RunAsync();
        }

        public void Abort()
        {
            IsAbortedByUser = true;
            CurrentStep = Resources.AbortingIndicatorMessage;
            // Only asks for the abort. The final status, and whether IsAbortedByUser survives, are
            // decided later in the RunEnded handler.
            _runner.AbortAsync();
        }

        protected virtual void OnRunStarted(EventArgs args)
        {
            Managers.StatusMessage = Title;
        }

        protected virtual void OnRunEnded(EventArgs args)
        {
            if (!DoNotCheckRunStatusOnCompleted)
            {
                // For an aborted run, the runner's AbortReason is put into the status message. An
                // error dialog is added only when the user did not ask for the abort.
                Managers.StatusMessage = RunInfo.Status == ProtocolRunStatus.Completed ? Resources.RunCompletedStatusMessage : string.Format(Resources.RunAbortedStatusMessage, RunInfo.AbortReason);
                if (RunInfo.Status != ProtocolRunStatus.Completed && !IsAbortedByUser)
                    ShowRunError(RunInfo);
            }
            if (AutoCloseOnCompleted)
                DialogService.CloseCurrentDialog(RunInfo.Status == ProtocolRunStatus.Completed);
            // The status changed inside a runner event, so WPF is told to requery CanExecute.
            // Abort then becomes disabled and Close enabled without waiting for further input.
            CommandManager.InvalidateRequerySuggested();
        }

        protected virtual void OnRunProgressChanged(RunProgressEventArgs args)
        {
            Progress = args.Progress;
        }

        /// <summary>Repeats the system alarm sound until StopAlarm.</summary>
        protected void StartAlarm()
        {
            _alarm = new SoundPlayer(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Media\Windows Critical Stop.wav"));
            // A failure to play the sound is logged as a warning and not rethrown, so the run flow
            // goes on. StopAlarm does nothing if StartAlarm never ran.
            try { _alarm.PlayLooping(); } catch (Exception ex) { Logger.Warn("Alarm", ex); }
        }

        protected void StopAlarm()
        {
            if (_alarm != null)
                _alarm.Stop();
        }

        /// <summary>
        /// Sends the run with its tracked samples to the Portal database (RunType Extraction);
        /// the report records whether it was stored.
        /// </summary>
        protected void ExportToPortal(ExtractionRunReport report, bool showBusy = false)
        {
            var run = new Run(RunType.Extraction)
            {
                UserName = report.RunInfo.UserID,
                InstrumentSerialNumber = report.SystemInfo != null ? report.SystemInfo.InstrumentSerialNo : null,
                ProcessingMethodName = report.RunInfo.ProtocolDisplayName
            };
            // Only positions in use become sample records. A position with no kit box falls back
            // to the report's catalog number and has no expiration date, and so does a box whose
            // ExpirationDate is DateTime.MinValue.
            foreach (var pos in report.ExtractionPositions.Where(p => p.IsInUse))
            {
                run.AddSampleRecord(new SampleRecord
                {
                    SampleID = pos.SampleID,
                    IsTracked = pos.IsTracked,
                    KitCatalogNumber = pos.KitBox != null ? pos.KitBox.CatalogNumber : report.CatalogNumber,
                    KitLotNumber = pos.LotNumber,
                    KitExpirationDate = pos.KitBox != null && pos.KitBox.ExpirationDate != DateTime.MinValue ? pos.KitBox.ExpirationDate : (DateTime?)null
                });
            }
            // The times are converted from UTC to local time. The end is start plus Duration: a
            // run at 08:00 UTC lasting 45 minutes ends 45 minutes after its local start time.
            run.Start(report.RunInfo.RunDateTimeUtc.ToLocalTime());
            run.End(report.RunInfo.Status == ProtocolRunStatus.Completed, report.RunInfo.RunDateTimeUtc.ToLocalTime() + report.RunInfo.Duration);
            // The report records the SaveRuns return value, so a failed save leaves
            // IsStoredToPortal false.
            report.IsStoredToPortal = ApolloDB.SaveRuns(new[] { run }, report.RunInfo.ProtocolDisplayName, run.InstrumentSerialNumber, showBusy);
        }
    }
}

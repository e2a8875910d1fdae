/*
 * Loads audit records from storage on a BackgroundWorker and wraps each one in an
 * AuditRecordViewModel. They are shown newest first, limited by a start date derived from a
 * DateInterval, and the loaded list can be exported to a text log file. Activation or a filter
 * change clears the list and calls ReadAuditRecordsAsync. DoWork parses or loads each stored entry
 * and hands it to ReportProgress, and ProgressChanged adds it to AuditRecords on the thread that
 * started the worker. RunWorkerCompleted then resets the busy state and raises AuditRecordsLoaded
 * or AuditRecordsLoadingFailed. Export follows the same worker pattern, collecting lines in the
 * static auditReport list, and both workers share BusyIndicator for progress text and abort
 * requests.
 */
using Valvabex.Generics.Business;
using Valvabex.UI.Common;
using Valvabex.UI.ViewModels.Common.Properties;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Collections.ObjectModel;
using Valvabex.ClientCore;
using System.Text;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.UI.ViewModels.Common
{
    public class AuditRecordsViewModel : NavigationItemViewModel, IHelpAware
    {
        /// <summary>
        /// Raised from RunWorkerCompleted when a read finished without an exception.
        /// </summary>
        public event EventHandler<EventArgs> AuditRecordsLoaded;

        /// <summary>
        /// Raised when a read ended with any exception, including the OperationCanceledException
        /// thrown after a user abort.
        /// </summary>
        public event EventHandler<EventArgs> AuditRecordsLoadingFailed;

        #region Fields

        RelayCommand _filterByStartDateCommand;
        RelayCommand _openAuditMessageCommand;
        RelayCommand _exportAuditRecordsCommand;
        CustomObservableCollection<AuditRecordViewModel> _auditRecords;
        AuditRecordViewModel _selectedAuditRecord;
        ObservableCollection<SortDescription> _sortOrder;
        /// <summary>
        /// The constructor calls SetDateFilter, so StartDateFilter matches this default before the
        /// first load.
        /// </summary>
        DateInterval _currentDateIntervalFilter = DateInterval.LastMonth;
        DateTime? _startDateFilter;
        DateTime? _endDateFilter;
        BusyViewModel _busyIndicator;
        readonly StorageHelper _storage;
        string _exportPath;
        string _exportDialogHelpParameter = "ExportLogs";
        readonly string _volumeName;
        /// <summary>
        /// Number of entries storage reported for the current read, used as the denominator of the
        /// busy message. DoWork adds to it and RunWorkerCompleted resets it to 0.
        /// </summary>
        int _currentLoadingCount = 0;

        // Audit report
        static List<string> auditReport;

        #endregion Fields

        #region Constructor
        public AuditRecordsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService,
                                     StorageHelper storage, string exporFoldertPath, string volumeName)
            : base(navigationController, dialogService)
        {
            // Runs before the storage fields are assigned; it only touches the date filter
            // properties.
            SetDateFilter();

            _storage = storage;
            _volumeName = volumeName;
            Title = Resources.AuditRecordsPageTitle;
            AuditRecordDialogTitle = Resources.AuditRecordDialogTitle;
            ExportingAutitRecordsErrorMessage = Resources.ExportingAutitRecordsErrorMessage;
            AuditRecordExportedMessage = Resources.AuditRecordExportedMessage;

            // These fixed header texts form the first line of the exported log, and its padding is
            // sized to them.
            DateColumn = "Date";
            StatusColumn = "Status";
            OperatorColumn = "Operator";
            OperationColumn = "Operation";
            ContextColumn = "Context / Message";
            ExportFolderTitle = "Export Folder";
            ErrorDialogTitle = "Error";
            ExportMessageTitle = Resources.ExportMessageTitle;
            ExportMessageOpenFolderButtonText = Resources.ExportMessageOpenFolderButtonText;
            ExportMessageCloseButtonText = Resources.ExportMessageCloseButtonText;
            RetrievingAutitRecordsErrorMessage = Resources.RetrievingAutitRecordsErrorMessage;
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Each activation starts a fresh read; the list is cleared first, so records already
        /// shown are replaced.
        /// </summary>
        protected override void OnActivated()
        {
            AuditRecords.Clear();
            ReadAuditRecordsAsync();
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// Created on first access. ProgressChanged appends to it, and callers clear it before
        /// starting a new read because reading only appends.
        /// </summary>
        public CustomObservableCollection<AuditRecordViewModel> AuditRecords
        {
            get
            {
                if (_auditRecords == null)
                    _auditRecords = new CustomObservableCollection<AuditRecordViewModel>();
                return _auditRecords;
            }
        }

        /// <summary>
        /// The sort order of the audit records
        /// </summary>
        public ObservableCollection<SortDescription> SortOrder
        {
            get
            {
                if (_sortOrder == null)
                {
                    _sortOrder = new ObservableCollection<SortDescription>();
                    // Default view order is newest first, by the local DateModified of each
                    // AuditRecordViewModel.
                    _sortOrder.Add(new SortDescription("DateModified", ListSortDirection.Descending));
                }

                return _sortOrder;
            }
        }

        public DateTime? StartDateFilter
        {
            get { return _startDateFilter; }

            set
            {
                if (_startDateFilter != value)
                {
                    _startDateFilter = value;
                    OnPropertyChanged("StartDateFilter");
                }
            }
        }

        public DateTime? EndDateFilter
        {
            get { return _endDateFilter; }

            set
            {
                if (_endDateFilter != value)
                {
                    _endDateFilter = value;
                    OnPropertyChanged("EndDateFilter");
                }
            }
        }

        public DateInterval CurrentDateIntervalFilter
        {
            get { return _currentDateIntervalFilter; }

            set
            {
                if (_currentDateIntervalFilter != value)
                {
                    _currentDateIntervalFilter = value;
                    OnPropertyChanged("CurrentDateIntervalFilter");
                }
            }
        }

        /// <summary>
        /// The busy indicator view model
        /// </summary>
        public BusyViewModel BusyIndicator
        {
            get
            {
                // Created once; both workers reset AbortIsRequested when they start and poll it
                // after each item to stop early.
                if (_busyIndicator == null)
                {
                    _busyIndicator = new BusyViewModel();
                    _busyIndicator.Abort += new EventHandler<EventArgs>(_busyIndicator_Abort);
                }

                return _busyIndicator;
            }
        }

        void _busyIndicator_Abort(object sender, EventArgs e)
        {
        }
        #endregion Properties

        protected StorageHelper Storage
        {
            get { return _storage; }
        }

        protected string VolumeName
        {
            get { return _volumeName; }
        }

        public string ExportPath
        {
            get { return _exportPath; }
            // ExportWorker_DoWork overwrites this with the full path of the written file. After an
            // export it therefore holds a file path, which the completion message and the explorer
            // call use. The folder dialog sets it again before each export.
            set
            {
                if (_exportPath != value)
                {
                    _exportPath = value;
                    OnPropertyChanged("ExportPath");
                }
            }
        }
        string _exportDialogCancelCommandContent = "Cancel";
        public string ExportDialogCancelCommandContent
        {
            get { return _exportDialogCancelCommandContent; }
            set
            {
                if (_exportDialogCancelCommandContent != value)
                {
                    _exportDialogCancelCommandContent = value;
                    OnPropertyChanged("ExportDialogCancelCommandContent");
                }
            }
        }
        string _auditRecordDialogTitle;
        public string AuditRecordDialogTitle
        {
            get { return _auditRecordDialogTitle; }
            set
            {
                if (_auditRecordDialogTitle != value)
                {
                    _auditRecordDialogTitle = value;
                    OnPropertyChanged("AuditRecordDialogTitle");
                }
            }

        }
        string _exportingAutitRecordsErrorMessage;
        public string ExportingAutitRecordsErrorMessage
        {
            get { return _exportingAutitRecordsErrorMessage; }
            set
            {
                if (_exportingAutitRecordsErrorMessage != value)
                {
                    _exportingAutitRecordsErrorMessage = value;
                    OnPropertyChanged("ExportingAutitRecordsErrorMessage");
                }
            }
        }
        string _auditRecordExportedMessage;
        public string AuditRecordExportedMessage
        {
            get { return _auditRecordExportedMessage; }
            set
            {
                if (_auditRecordExportedMessage != value)
                {
                    _auditRecordExportedMessage = value;
                    OnPropertyChanged("AuditRecordExportedMessage");
                }
            }
        }
        public AuditRecordViewModel SelectedAuditRecord
        {
            get { return _selectedAuditRecord; }
            set
            {
                if (_selectedAuditRecord != value)
                {
                    _selectedAuditRecord = value;
                    OnPropertyChanged("SelectedAuditRecord");
                }
            }
        }

        #region Table columns names

        string _dateColumn;
        public string DateColumn
        {
            get { return _dateColumn; }
            set
            {
                if (_dateColumn != value)
                {
                    _dateColumn = value;
                    OnPropertyChanged("DateColumn");
                }
            }
        }

        string _statusColumn;
        public string StatusColumn
        {
            get { return _statusColumn; }
            set
            {
                if (_statusColumn != value)
                {
                    _statusColumn = value;
                    OnPropertyChanged("StatusColumn");
                }
            }
        }

        string _operatorColumn;
        public string OperatorColumn
        {
            get { return _operatorColumn; }
            set
            {
                if (_operatorColumn != value)
                {
                    _operatorColumn = value;
                    OnPropertyChanged("OperatorColumn");
                }
            }
        }

        string _operationColumn;
        public string OperationColumn
        {
            get { return _operationColumn; }
            set
            {
                if (_operationColumn != value)
                {
                    _operationColumn = value;
                    OnPropertyChanged("OperationColumn");
                }
            }
        }

        string _contextColumn;
        public string ContextColumn
        {
            get { return _contextColumn; }
            set
            {
                if (_contextColumn != value)
                {
                    _contextColumn = value;
                    OnPropertyChanged("ContextColumn");
                }
            }
        }

        string _exportFolderTitle;
        public string ExportFolderTitle
        {
            get { return _exportFolderTitle; }
            set
            {
                if (_exportFolderTitle != value)
                {
                    _exportFolderTitle = value;
                    OnPropertyChanged("ExportFolderTitle");
                }
            }
        }

        #endregion Table columns names

        public string ExportDialogHelpParameter
        {
            get { return _exportDialogHelpParameter; }
            set
            {
                if (_exportDialogHelpParameter != value)
                {
                    _exportDialogHelpParameter = value;
                    OnPropertyChanged("ExportDialogHelpParameter");
                }
            }
        }

        string _exportMessageTitle;
        public string ExportMessageTitle
        {
            get { return _exportMessageTitle; }
            set
            {
                if (_exportMessageTitle != value)
                {
                    _exportMessageTitle = value;
                    OnPropertyChanged("ExportMessageTitle");
                }
            }
        }

        string _exportMessageOpenFolderButtonText;
        public string ExportMessageOpenFolderButtonText
        {
            get { return _exportMessageOpenFolderButtonText; }
            set
            {
                if (_exportMessageOpenFolderButtonText != value)
                {
                    _exportMessageOpenFolderButtonText = value;
                    OnPropertyChanged("ExportMessageOpenFolderButtonText");
                }
            }
        }

        string _exportMessageCloseButtonText;
        public string ExportMessageCloseButtonText
        {
            get { return _exportMessageCloseButtonText; }
            set
            {
                if (_exportMessageCloseButtonText != value)
                {
                    _exportMessageCloseButtonText = value;
                    OnPropertyChanged("ExportMessageCloseButtonText");
                }
            }
        }

        string _retrievingAutitRecordsErrorMessage;
        public string RetrievingAutitRecordsErrorMessage
        {
            get { return _retrievingAutitRecordsErrorMessage; }
            set
            {
                if (_retrievingAutitRecordsErrorMessage != value)
                {
                    _retrievingAutitRecordsErrorMessage = value;
                    OnPropertyChanged("RetrievingAutitRecordsErrorMessage");
                }
            }
        }

        string _errorDialogTitle;
        public string ErrorDialogTitle
        {
            get { return _errorDialogTitle; }
            set
            {
                if (_errorDialogTitle != value)
                {
                    _errorDialogTitle = value;
                    OnPropertyChanged("ErrorDialogTitle");
                }
            }
        }

        #region Actions

        #region Dates filtering
        /// <summary>
        /// Counts back from local midnight today, e.g. LastWeek gives today minus 7 days at 00:00.
        /// AddMonths clamps to month end, so LastMonth taken on the 31st lands on the last day of a
        /// shorter previous month. All sets null, and that null is what DoWork passes to
        /// Storage.Enumerate. A value not listed here leaves StartDateFilter unchanged, and
        /// EndDateFilter is not set anywhere in this class.
        /// </summary>
        void SetDateFilter()
        {
            switch (CurrentDateIntervalFilter)
            {
                case DateInterval.Today:
                    {
                        StartDateFilter = DateTime.Today;
                        break;
                    }
                case DateInterval.LastWeek:
                    {
                        StartDateFilter = DateTime.Today.AddDays(-7);
                        break;
                    }
                case DateInterval.LastMonth:
                    {
                        var monthBackDate = DateTime.Today.AddMonths(-1);
                        StartDateFilter = monthBackDate;
                        break;
                    }
                case DateInterval.LastThreeMonths:
                    {
                        var monthBackDate = DateTime.Today.AddMonths(-3);
                        StartDateFilter = monthBackDate;
                        break;
                    }
                case DateInterval.LastSixMonths:
                    {
                        var monthBackDate = DateTime.Today.AddMonths(-6);
                        StartDateFilter = monthBackDate;
                        break;
                    }
                case DateInterval.LastYear:
                    {
                        StartDateFilter = DateTime.Today.AddYears(-1);
                        break;
                    }
                case DateInterval.All:
                    {
                        StartDateFilter = null;
                        break;
                    }
            }
        }
        #endregion Dates filtering

        #region OpenAuditMessage
        /// <summary>
        /// Shows the record's full Message under AuditRecordDialogTitle; CanExecuteOpenAuditMessage
        /// keeps records with a null Message from reaching here.
        /// </summary>
        private void OpenAuditMessage(AuditRecordViewModel auditRecord)
        {

            DialogService.ShowMessageBox(auditRecord.Message,
                    AuditRecordDialogTitle,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, this);


        }
        #endregion OpenAuditMessage

        #region ReadAuditRecords


        #region Audit records retrieving

        /// <summary>
        /// Each call uses a new worker and only appends to AuditRecords, so callers clear the list
        /// first.
        /// </summary>
        public void ReadAuditRecordsAsync()
        {
            // Drops cached time zone data so later local/UTC conversions in parsing and in
            // DateModified use the current system time zone settings.
            TimeZoneInfo.ClearCachedData();
            BackgroundWorker auditRecordsRetriever = new BackgroundWorker();
            auditRecordsRetriever.WorkerReportsProgress = true;
            auditRecordsRetriever.DoWork += auditRecordsRetriever_DoWork;
            auditRecordsRetriever.ProgressChanged += auditRecordsRetriever_ProgressChanged;
            auditRecordsRetriever.RunWorkerCompleted += auditRecordsRetriever_RunWorkerCompleted;
            auditRecordsRetriever.RunWorkerAsync();
        }

        /// <summary>
        /// Runs after DoWork ends, whether it finished or threw. It clears the busy state, the
        /// expected count and the pause flag before reporting the outcome. The log line has an
        /// empty error part when there was no error.
        /// </summary>
        void auditRecordsRetriever_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BusyIndicator.IsBusy = false;
            _currentLoadingCount = 0;
            AuditRecords.IsPaused = false;
            Logger.Info($"{AuditRecords.Count} audit records retrieved. {e.Error?.Message}");

            if (e.Error != null)
            {
                // A user abort skips the error box and the error log but still raises
                // AuditRecordsLoadingFailed.
                if (!(e.Error is OperationCanceledException))
                { 
                    DialogService.ShowMessageBox(RetrievingAutitRecordsErrorMessage, ErrorDialogTitle, MessageBoxButton.OK, MessageBoxImage.Hand, this);
                    Logger.Error("Retrieving Audit records error", e.Error);
                }
                OnAuditRecordsLoadingFailed();
            }
            else
            {
                // Title becomes the loaded count followed by the page title, e.g. "250 " plus the
                // resource text; after a failure the previous Title stays.
                Title = $"{AuditRecords.Count} {Resources.AuditRecordsPageTitle}";
                OnAuditRecordsLoaded();
            }
        }


        /// <summary>
        /// Handles every ReportProgress call and uses only UserState. The first call carries null
        /// and only updates the message. Each later call adds one record, and a null record is
        /// skipped.
        /// </summary>
        void auditRecordsRetriever_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var auditRecord = e.UserState as AuditRecord;
            if (auditRecord != null)
            {
                var auditViewModel = new AuditRecordViewModel(auditRecord, NavigationController, DialogService);
                _auditRecords.Add(auditViewModel);
            }

            int currentItemCount = AuditRecords.Count;
            // The message is refreshed about ten times per load. With 250 expected entries step is
            // 25, so it updates at counts 0, 25, 50 and so on; with 10 or fewer, step is 1 and
            // every item updates it.
            int step = _currentLoadingCount > 10 ? _currentLoadingCount / 10 : 1;
            if (currentItemCount % step == 0)
                BusyIndicator.BusyMessage = $"{currentItemCount}/{_currentLoadingCount}";

            // Once past 600 items the collection stays paused until RunWorkerCompleted clears
            // IsPaused.
            if (currentItemCount > 600)
                AuditRecords.IsPaused = true;
        }

        /// <summary>
        /// Runs on the worker thread. It takes the entries newer than StartDateFilter from storage
        /// and turns each one into an AuditRecord, parsing its name when possible and otherwise
        /// loading it by key. Every record is handed to the UI side through ReportProgress. After
        /// each entry the abort flag is checked, and throwing ends the run with the error
        /// RunWorkerCompleted sees.
        /// </summary>
        void auditRecordsRetriever_DoWork(object sender, DoWorkEventArgs e)
        {
            BusyIndicator.AbortIsRequested = false;
            BusyIndicator.IsBusy = true;
            var auditRecordsRetriever = sender as BackgroundWorker;
            BusyIndicator.BusyMessage = "Loading...";
            var auditRecords = Storage.Enumerate<AuditRecord>(StartDateFilter);
            // Adds rather than assigns; the count only returns to 0 in RunWorkerCompleted.
            _currentLoadingCount += auditRecords.Count;
            // A first report with no record makes ProgressChanged show 0 of the expected total
            // before any item arrives.
            auditRecordsRetriever.ReportProgress(0, null);
            foreach (var r in auditRecords)
            {
                AuditRecord auditRecord = null;
                // Entries with an empty name, or names neither parser accepts, go to the
                // RetrieveObject fallback below.
                if (!string.IsNullOrEmpty(r.Value.Name))
                    auditRecord = TryParseAuditRecord(r.Value.Name);

                if (auditRecord != null)
                    auditRecordsRetriever.ReportProgress(AuditRecords.Count, auditRecord);
                else
                {
                    // If this yields null, ProgressChanged skips it, so AuditRecords.Count can end
                    // lower than the expected count.
                    auditRecord = Storage.RetrieveObject<AuditRecord>(r.Key);
                    auditRecordsRetriever.ReportProgress(AuditRecords.Count, auditRecord);
                }
                if (BusyIndicator.AbortIsRequested)
                    throw new OperationCanceledException(Resources.OperationAbortedMessage);
            }
        }
        protected virtual void OnAuditRecordsLoaded()
        {
            if (AuditRecordsLoaded != null)
                AuditRecordsLoaded(this, EventArgs.Empty);
        }
        protected virtual void OnAuditRecordsLoadingFailed()
        {
            if (AuditRecordsLoadingFailed != null)
                AuditRecordsLoadingFailed(this, EventArgs.Empty);
        }
        /// <summary>
        /// Reads a record out of an entry name. Names starting with the 13-character prefix
        /// "AuditRecord: " use the other format. Otherwise the fields are split on ';' in the order
        /// ID; result; operation; date; then optionally operator and message. There must be more
        /// than 3 fields, and the date field must contain the current culture's date separator, or
        /// the method returns null. Any exception, such as a bad Guid or date, also gives null,
        /// which sends the caller to storage.
        /// </summary>
        private AuditRecord TryParseAuditRecord(string record)
        {
            if (record.StartsWith("AuditRecord: "))
                return TryParseAuditRecord2(record.Substring(13));

            AuditRecord auditRecord = null;
            var splitted = record.Split(';');
            try
            {
                var splittedLength = splitted.Length;
                if (splittedLength > 3)
                {
                    var dateStr = splitted[3].TrimStart(' ');
                    if (dateStr.Contains(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator))
                    {
                        auditRecord = new AuditRecord();
                        auditRecord.ID = Guid.Parse(splitted[0]);
                        AuditItemOperationResult opResult;
                        // An unrecognised result text leaves opResult at the enum's default value
                        // instead of failing the parse.
                        Enum.TryParse(splitted[1].TrimStart(' '), true, out opResult);
                        auditRecord.Result = opResult;
                        auditRecord.Operation = splitted[2].TrimStart(' ');
                        // The date is read in the current culture as local time and stored as UTC;
                        // DateModified converts it back for display.
                        auditRecord.TimeStamp = DateTime.Parse(dateStr, CultureInfo.CurrentCulture.DateTimeFormat).ToUniversalTime();
                        if (splittedLength > 4)
                            auditRecord.Identity = new Security.Identity { Name = splitted[4].TrimStart(' ') };
                        if (splittedLength > 4)
                            auditRecord.Message = splitted[5].TrimStart(' ');
                    }
                }
            }
            catch
            {
                auditRecord = null;
            }

            return auditRecord;
        }
        /// <summary>
        /// Takes the text after the prefix and needs exactly 6 fields, ordered operation; message;
        /// result; operator; date; ID. A message containing ';' produces more fields, so the method
        /// returns null and the caller loads the record from storage. Only leading spaces are
        /// trimmed from each field.
        /// </summary>
        private AuditRecord TryParseAuditRecord2(string record)
        {
            AuditRecord auditRecord = null;
            var splitted = record.Split(';');
            try
            {
                if (splitted.Length == 6)
                {
                    var dateStr = splitted[4].TrimStart(' ');
                    if (dateStr.Contains(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator))
                    {
                        auditRecord = new AuditRecord();
                        auditRecord.ID = Guid.Parse(splitted[5]);
                        AuditItemOperationResult opResult;
                        Enum.TryParse(splitted[2].TrimStart(' '), true, out opResult);
                        auditRecord.Result = opResult;
                        auditRecord.Operation = splitted[0].TrimStart(' ');
                        auditRecord.TimeStamp = DateTime.Parse(dateStr, CultureInfo.CurrentCulture.DateTimeFormat).ToUniversalTime();
                        auditRecord.Identity = new Security.Identity { Name = splitted[3].TrimStart(' ') };
                        auditRecord.Message = splitted[1].TrimStart(' ');
                    }
                }
            }
            catch
            {
                auditRecord = null;
            }

            return auditRecord;
        }

        #endregion Audit records retrieving

        #endregion ReadAuditRecords

        #endregion Actions

        #region Commands

        /// <summary>
        /// Sets the StartDateFilter property with specified value.
        /// </summary>
        /// <value>Type: <see cref="ICommand"/>
        /// <para>
        /// If this command is called with CommandParameter =  DateInterval value
        /// CurrentDateIntervalFilter value set to this value and StartDateFilter set with corresponding DateTime
        /// </para>
        /// </value>
        public ICommand FilterByStartDateCommand
        {
            get
            {
                if (_filterByStartDateCommand == null)
                {
                    _filterByStartDateCommand =
                        new RelayCommand(
                            p => this.ExecuteFilterByStartDate(p),
                            p => this.CanExecuteFilterByStartDate(p));
                }

                return _filterByStartDateCommand;
            }
        }

        /// <summary>
        /// False when the interval is already active, so choosing the current interval again does
        /// not reload.
        /// </summary>
        public virtual bool CanExecuteFilterByStartDate(object parameter)
        {
            return parameter is DateInterval && CurrentDateIntervalFilter != (DateInterval)parameter;
        }

        public virtual void ExecuteFilterByStartDate(object parameter)
        {
            if (parameter is DateInterval)
            {
                var selectedInterval = (DateInterval)parameter;
                CurrentDateIntervalFilter = selectedInterval;
                SetDateFilter();
                // The list is cleared before the new read because ReadAuditRecordsAsync only
                // appends.
                AuditRecords.Clear();

                ReadAuditRecordsAsync();
            }
        }

        /// <summary>
        /// Opens the Message of the Audit Record.
        /// </summary>
        /// <value>Type: <see cref="ICommand"/>
        /// <para>
        /// If this command is called with CommandParameter equal to
        /// AuditRecordViewModel record it opens the mesage of the audit record
        /// From AuditRecordsViewModel context
        /// </para>
        /// </value>
        public ICommand OpenAuditMessageCommand
        {
            get
            {
                if (_openAuditMessageCommand == null)
                {
                    _openAuditMessageCommand =
                        new RelayCommand(
                            p => this.ExecuteOpenAuditMessage(p),
                            p => this.CanExecuteOpenAuditMessage(p));
                }

                return _openAuditMessageCommand;
            }
        }

        public virtual bool CanExecuteOpenAuditMessage(object parameter)
        {
            // Disabled for records whose Message is null, so OpenAuditMessage never shows a null
            // text.
            return parameter is AuditRecordViewModel && ((AuditRecordViewModel)parameter).Message != null;
        }

        public virtual void ExecuteOpenAuditMessage(object parameter)
        {
            if (parameter is AuditRecordViewModel)
            {
                var record = (AuditRecordViewModel)parameter;
                OpenAuditMessage(record);
            }
        }

        /// <summary>
        /// Exports AuditRecords from the Collection AuditRecords.
        /// </summary>
        /// <value>Type: <see cref="ICommand"/>
        /// <para>
        /// Shows a folder selection dialog and writes the audit records
        /// to a log file in the selected folder.
        /// </para>
        /// </value>
        public ICommand ExportAuditRecordsCommand
        {
            get
            {
                if (_exportAuditRecordsCommand == null)
                {
                    _exportAuditRecordsCommand =
                        new RelayCommand(
                            p => this.ExecuteExportAuditRecordsCommand(p),
                            p => this.CanExportAuditRecordsCommand(p));
                }

                return _exportAuditRecordsCommand;
            }
        }

        public virtual bool CanExportAuditRecordsCommand(object parameter)
        {
            // ExportPath starts as null, which this check lets through; only an empty string
            // blocks export.
            return AuditRecords.Count > 0 && ExportPath != "";
        }

        /// <summary>
        /// Shows a folder picker in an OK/Cancel dialog. Any result other than true, including
        /// null, returns without exporting. Otherwise the chosen folder becomes ExportPath and the
        /// background export starts.
        /// </summary>
        public virtual void ExecuteExportAuditRecordsCommand(object parameter)
        {
            var viewModel = new DirectorySelectViewModel(this);
            viewModel.HelpParameter = ExportDialogHelpParameter;
            viewModel.CancelCommandContent = ExportDialogCancelCommandContent;
            var dialogResult = DialogService.DisplayDialogBox(DialogStatus.OKCancel,
                                                     ExportFolderTitle,
                                                     viewModel, false, this);
            if (dialogResult != true)
            {
                return;
            }

            ExportPath = viewModel.SelectedPath;
            ExportAuditRecords();
        }


        #endregion Commands

        #region AuditRecords exporting

        /// <summary>
        /// Starts a fresh report list and a new worker for each export.
        /// </summary>
        public void ExportAuditRecords()
        {
            auditReport = new List<string>();
            BackgroundWorker exportWorker = new BackgroundWorker();
            exportWorker.WorkerReportsProgress = true;
            exportWorker.DoWork += ExportWorker_DoWork;
            exportWorker.ProgressChanged += ExportWorker_ProgressChanged;
            exportWorker.RunWorkerCompleted += ExportWorker_RunWorkerCompleted;
            exportWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Ends the export on the UI side. Any error, including an abort, shows the export error
        /// box. Otherwise the success message is built from the record count and ExportPath, which
        /// now names the written file. Choosing the open-folder button then starts explorer with
        /// "/select," to highlight that file.
        /// </summary>
        private void ExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BusyIndicator.IsBusy = false;

            if (e.Error != null)
            {
                DialogService.ShowMessageBox(ExportingAutitRecordsErrorMessage, ErrorDialogTitle, MessageBoxButton.OK, MessageBoxImage.Hand, this);
                return;
            }

            var message = string.Format(AuditRecordExportedMessage, AuditRecords.Count, ExportPath);
            if (DialogService.ShowYesNoMessageBox(message, ExportMessageTitle,
                                         MessageBoxImage.Asterisk,
                                         ExportMessageOpenFolderButtonText,
                                         ExportMessageCloseButtonText, this) == false)
            {
                return;
            }
            var arguments = "/select, " + ExportPath;
            {
                try
                {
                    Process.Start("explorer", arguments);
                }
                catch (Exception)
                {
                    DialogService.ShowMessageBox(ExportingAutitRecordsErrorMessage, ErrorDialogTitle, MessageBoxButton.OK, MessageBoxImage.Hand, this);
                }
            }
        }

        private void ExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is the index of the item just exported, so the message shows that index
            // against the total.
            BusyIndicator.BusyMessage = string.Format(Resources.ExportAuditRecordsIndicatorMessage, (int)e.UserState, AuditRecords.Count);
        }

        /// <summary>
        /// Reads AuditRecords by index from the worker thread, with the total fixed when the loop
        /// starts. Progress is reported at every tenth index as a percentage, e.g. index 50 of 200
        /// gives 25. Each iteration checks for an abort. The lines are then sorted, given a header
        /// and written to a new time-stamped file in the chosen folder.
        /// </summary>
        private void ExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            BusyIndicator.AbortIsRequested = false;
            BusyIndicator.IsBusy = true;
            var recordsCount = AuditRecords.Count;
            BusyIndicator.BusyMessage = string.Format(Resources.ExportAuditRecordsIndicatorMessage, 0, recordsCount);
            for (int i = 0; i < recordsCount; i++)
            {
                BuildAuditReport(AuditRecords[i]);
                if (i % 10 == 0)
                    worker.ReportProgress((int)(((double)i * 100) / recordsCount), i);

                if (BusyIndicator.AbortIsRequested)
                    throw new OperationCanceledException(Resources.ExportingAbortedMessage);
            }

            // Every line begins with the sortable timestamp, so sorting the text orders the lines
            // oldest first.
            auditReport.Sort();
            // The header and separator are inserted after sorting, so they stay the first two
            // lines. Their widths line up with the padded fields of BuildAuditReport while the
            // column names keep their constructor values.
            auditReport.Insert(0, string.Format("{0}                   |{1}  |{2}                |{3}                                       |{4}", DateColumn, StatusColumn, OperatorColumn, OperationColumn, ContextColumn));
            auditReport.Insert(1, "-----------------------|--------|------------------------|------------------------------------------------|------------------------------------------------------------------------------------------------");
            // _exportPath still holds the folder chosen in the dialog at this point; it becomes
            // the file path below.
            if (!Directory.Exists(_exportPath))
                Directory.CreateDirectory(_exportPath);

            string dateTimeStr = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // The file name is the local time stamp, an underscore, the volume name and ".log".
            var newPath = Path.Combine(ExportPath, $"{dateTimeStr}_{VolumeName:D3}{".log"}");
            // The completion handler reads this to report and select the written file.
            ExportPath = newPath;

            // Opened in append mode, so a second export in the same second with the same volume
            // name adds to the same file.
            using (StreamWriter outputFile = new StreamWriter(newPath, true))
            {
                foreach (string line in auditReport)
                    outputFile.WriteLine(line);
            }
        }

        /// <summary>
        /// Builds one report line per record and adds it to the shared static list. The time is
        /// local, in the "s" format plus three-digit milliseconds, e.g. "...T09:05:03.007". Result,
        /// operator and operation are left-aligned and padded to 8, 24 and 48 characters. Longer
        /// values are not cut and push the later columns right. The message is unpadded and the
        /// record ID ends the line.
        /// </summary>
        static void BuildAuditReport(AuditRecordViewModel auditRecord)
        {
            // report fields:
            // Date | Status | Operator | Operation | Message | Audit Record guid
            var lineReport = new StringBuilder();
            lineReport.AppendFormat("{0}.{1:d3}|", auditRecord.DateModified.ToString("s"), auditRecord.DateModified.Millisecond);
            lineReport.AppendFormat("{0,-8}|", auditRecord.Result);
            lineReport.AppendFormat("{0,-24}|", auditRecord.Operator);
            lineReport.AppendFormat("{0,-48}|", auditRecord.Operation);
            lineReport.AppendFormat("{0}|", auditRecord.Message);
            lineReport.Append(auditRecord.ID.ToString());
            auditReport.Add(lineReport.ToString());
        }
        #endregion AuditRecords exporting
    }
}

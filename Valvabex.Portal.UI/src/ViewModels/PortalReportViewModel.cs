/*
 * Backs a sample report screen. The user picks a template and a date interval, and can either type
 * sample IDs or import them from a text file. ExecuteReport checks those inputs and runs
 * LoadReport on a BackgroundWorker. LoadReport queries runs through RunRepository, drops the fixed
 * columns of variable types the template does not use, and fills SortFieldsList and TotalRecords.
 * On completion the resulting DataSet and GenerateReportTitle become ReportData. The date
 * properties and the two visibility flags form the shared state that LoadReport and ExecuteReport
 * read.
 */
using Valvabex.Generics;
using Valvabex.Portal.Model;
using Valvabex.Portal.Repository;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalReportViewModel : PortalViewModelBase
    {
        private IEnumerable<string> _sampleIDList = new List<string>();
        /// <summary>
        /// Fixed report columns grouped by variable type. LoadReport removes a group's columns when
        /// the template has no setting of that type, and sorts the remaining names into
        /// SortFieldsList.
        /// </summary>
        private List<KeyValuePair<VariantVariableType, string>> FixedColumnsMappingList = new List<KeyValuePair<VariantVariableType, string>>()
        {
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.General,"UserName"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Run,"InstrumentSerialNumber"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Run,"EndDateTime"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Run,"ProcessingMethodName"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Run,"VariantName"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"InputLabwareBarcode"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"InputDeckIndex"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"InputSampleBarcode"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"InputSampleIndex"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"InputNotes"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"OutputLabwareBarcode"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"OutputDeckIndex"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"OutputSampleBarcode"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"OutputSampleIndex"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Sample,"OutputNotes"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Kit,"KitCatalogNumber"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Kit,"KitLotNumber"),
            new KeyValuePair<VariantVariableType, string>(VariantVariableType.Kit,"KitExpirationDate"),
        };
        /// <summary>
        /// Sort fields that are always offered, whatever variable types the template uses. They
        /// always come first in SortFieldsList.
        /// </summary>
        private List<string> _noVariantsList = new List<string>()
        {
            "SampleID", "RunType", "StartDateTime"
        };
        /// <summary>
        /// The types LoadReport walks to find which ones the template leaves out, so their fixed
        /// columns can be removed.
        /// </summary>
        private List<VariantVariableType> AllVariantVariableTypes = new List<VariantVariableType>() { VariantVariableType.Run, VariantVariableType.Sample, VariantVariableType.General, VariantVariableType.Kit };

        /// <summary>
        /// Starts on the Today interval, so both date filters hold a value before any command runs.
        /// </summary>
        public PortalReportViewModel(IViewModelsNavigation navigationController, IDialogService dialogService) : base(navigationController, dialogService)
        {
            Title = Properties.Resources.PortalReportViewTitle;
            CurrentDateIntervalFilter = DateInterval.Today;
            SetDateFilter();
        }

        #region Props

        private SampleReportTemplateViewModel _sampleReportTemplate;

        /// <summary>
        /// Assigning null clears the field but raises no change notification, so bound views keep
        /// showing the previous template.
        /// </summary>
        public SampleReportTemplateViewModel SelectedSampleReportTemplate
        {
            get { return _sampleReportTemplate; }
            set
            {
                if (_sampleReportTemplate != value)
                {
                    _sampleReportTemplate = value;
                    if (_sampleReportTemplate != null)
                        OnPropertyChanged("SelectedSampleReportTemplate");
                }
            }
        }

        private DateInterval _currentDateIntervalFilter;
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

        private DateTime _startDateFilter;
        public DateTime StartDateFilter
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

        private DateTime _endDateFilter;
        public DateTime EndDateFilter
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

        public IEnumerable<string> SampleIDList
        {
            get
            {
                return _sampleIDList;
            }
            set
            {
                if (_sampleIDList != value)
                {
                    _sampleIDList = value;
                    OnPropertyChanged("SampleIDList");
                }
            }
        }

        private IEnumerable<string> _importedSampleIDList;
        public IEnumerable<string> ImportedSampleIDList
        {
            get
            {
                return _importedSampleIDList;
            }
            set
            {
                if (_importedSampleIDList != value)
                {
                    _importedSampleIDList = value;
                    OnPropertyChanged("ImportedSampleIDList");
                    OnPropertyChanged("ImportedSampleIDsCount");
                }
            }
        }

        /// <summary>
        /// Enumerates the list on each read, and returns 0 when nothing has been imported. The
        /// ImportedSampleIDList setter raises this property's change too, since it has no backing
        /// field of its own.
        /// </summary>
        public int ImportedSampleIDsCount
        {
            get
            {
                if (ImportedSampleIDList != null)
                    return ImportedSampleIDList.Count();
                else
                    return 0;
            }
        }

        private bool _isSampleIdListControlVisible;
        /// <summary>
        /// Showing the typed ID list hides the imported one, so the two are never shown together
        /// through this setter. Hiding it does not show the imported list.
        /// </summary>
        public bool IsSampleIDListControlVisible
        {
            get { return _isSampleIdListControlVisible; }
            set
            {
                if (_isSampleIdListControlVisible != value)
                {
                    if (value)
                    {
                        IsImportedIDListControlVisible = false;
                    }
                    _isSampleIdListControlVisible = value;
                    OnPropertyChanged("IsSampleIDListControlVisible");
                }
            }
        }

        private bool _IsImportedIDListControlVisible;
        public bool IsImportedIDListControlVisible
        {
            get { return _IsImportedIDListControlVisible; }
            set
            {
                if (_IsImportedIDListControlVisible != value)
                {
                    _IsImportedIDListControlVisible = value;
                    OnPropertyChanged("IsImportedIDListControlVisible");
                }
            }
        }

        private ReportData _reportData;
        public ReportData ReportData
        {
            get { return _reportData; }
            set
            {
                if (_reportData != value)
                {
                    _reportData = value;
                    OnPropertyChanged("ReportData");
                }
            }
        }

        private int _totalRecords;
        private List<string> _sortFieldsList;
        public List<string> SortFieldsList
        {
            get
            {
                return _sortFieldsList;
            }
            set
            {
                if (_sortFieldsList != value)
                {
                    _sortFieldsList = value;
                    OnPropertyChanged("SortFieldsList");
                }
            }
        }
        public int TotalRecords
        {
            get
            {
                return _totalRecords;
            }
            set
            {
                if (_totalRecords != value)
                {
                    _totalRecords = value;
                    OnPropertyChanged("TotalRecords");
                }
            }
        }

        #endregion Props

        #region Functions

        /// <summary>
        /// Rebuilt on every read, and needs SelectedSampleReportTemplate to be set.
        /// </summary>
        public string ReportTitle
        {
            get { return GenerateReportTitle(); }
        }

        /// <summary>
        /// Each flagged run type contributes its label, and unflagged ones leave an empty slot.
        /// With only pre- and post-processing set, the second line reads "RUN TYPES: Pre-Processing
        /// Post-Processing", with a double space.
        /// </summary>
        private string GenerateReportTitle()
        {
            string preProcessingRunType = "";
            string extractionRunType = "";
            string postProcessingRunType = "";

            if (SelectedSampleReportTemplate.IsPreProcessingRunType) { preProcessingRunType = "Pre-Processing"; }
            if (SelectedSampleReportTemplate.IsExtractionRunType) { extractionRunType = "Еxtraction"; }
            if (SelectedSampleReportTemplate.IsPostProcessingRunType) { postProcessingRunType = "Post-Processing"; }

            return $"REPORT: {SelectedSampleReportTemplate.Name} \nRUN TYPES: {preProcessingRunType} {extractionRunType} {postProcessingRunType}";
        }

        /// <summary>
        /// Derives StartDateFilter and EndDateFilter from CurrentDateIntervalFilter. ThisWeek means
        /// the seven days before today's midnight up to now. All uses the widest DateTime range,
        /// which ExecuteReport treats as "no date limit". DateRange starts from today until the
        /// user edits the dates. Other values leave both dates unchanged.
        /// </summary>
        private void SetDateFilter()
        {
            switch (CurrentDateIntervalFilter)
            {
                case DateInterval.Today:

                    StartDateFilter = DateTime.Today;
                    EndDateFilter = DateTime.Now;
                    break;

                case DateInterval.ThisWeek:

                    StartDateFilter = DateTime.Today.AddDays(-7);
                    EndDateFilter = DateTime.Now;
                    break;

                case DateInterval.All:

                    StartDateFilter = DateTime.MinValue;
                    EndDateFilter = DateTime.MaxValue;
                    break;

                case DateInterval.DateRange:

                    StartDateFilter = DateTime.Today;
                    EndDateFilter = DateTime.Now;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on the worker thread started by ExecuteReport, so it sets SortFieldsList and
        /// TotalRecords from that thread.
        /// </summary>
        public DataSet LoadReport(DatabaseContext context)
        {
            DataTable dataTable = new DataTable();
            RunRepository repository = new RunRepository(context);

            // With neither list visible, an empty ID list goes to the repository.
            IEnumerable<string> samplesIDs = new List<string>();
            if (IsSampleIDListControlVisible)
            {
                samplesIDs = SampleIDList;
            }

            // Checked second, so the imported list wins if both flags are somehow set.
            if (IsImportedIDListControlVisible)
            {
                samplesIDs = ImportedSampleIDList;
            }

            // Rejects bad IDs before any query runs, and the exception reaches the worker's
            // completed handler as e.Error.
            VerifySampleIDs(samplesIDs);

            // Run types and variable types come from the distinct values across the template's
            // settings.
            IEnumerable<RunType> runTypes = SelectedSampleReportTemplate.ReportTemplate.Settings.Select(d => d.RunType).Distinct();

            IEnumerable<VariantVariableType> variableTypes =
                    SelectedSampleReportTemplate.ReportTemplate.Settings.Select(d => d.VariantVariableType).Distinct();

            //Get all variables            
            dataTable = repository.GetRuns(variableTypes, runTypes, samplesIDs, StartDateFilter, EndDateFilter);

            // Strips spaces from column names so they match the space-free names in
            // FixedColumnsMappingList. For example, "End Date Time" becomes "EndDateTime".
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                dataTable.Columns[i].ColumnName =  dataTable.Columns[i].ColumnName.Replace(" ", ""); 
            }
            DataView view = dataTable.DefaultView;
            DataTable firstTable = view.ToTable();
            // The table is named after the template with its spaces removed.
            firstTable.TableName = SelectedSampleReportTemplate.Name.Replace(" ", "");

            // For each variable type the template does not use, its fixed columns are removed.
            // DataColumnCollection.Remove(string) throws when a column is absent, so the query
            // result must contain every fixed column after the renaming above.
            foreach (var type in AllVariantVariableTypes)
            {
                if (!variableTypes.Contains(type))
                {

                    foreach (var map in FixedColumnsMappingList)
                    {
                        if (map.Key == type)
                        {
                            firstTable.Columns.Remove(map.Value);
                        }
                    }
                }
            }

            // Example: for a template using only Run and Kit, the list becomes SampleID, RunType,
            // StartDateTime, then EndDateTime, InstrumentSerialNumber, KitCatalogNumber,
            // KitExpirationDate, KitLotNumber, ProcessingMethodName, VariantName.
            IEnumerable<string> fieldsWithVariants = FixedColumnsMappingList.Where(f => variableTypes.Contains(f.Key)).Select(s => s.Value);
            SortFieldsList = new List<string>(_noVariantsList);
            _sortFieldsList.AddRange(fieldsWithVariants.OrderBy(c=>c));

            DataSet result = new DataSet();
            result.Tables.Add(firstTable);

            // Counts the rows of the single table returned in the DataSet.
            TotalRecords = firstTable.Rows.Count;

            return result;
        }

        #endregion Functions

        #region Commands

        private ICommand _filterByDateCommand;
        /// <summary>
        /// Created lazily on first read and reused afterwards.
        /// </summary>
        public ICommand FilterByDateCommand
        {
            get
            {
                if (_filterByDateCommand == null)
                    _filterByDateCommand = new RelayCommand(p => ExecuteFilterByDate(p), p => CanExecuteFilterByDate(p));
                return _filterByDateCommand;
            }
        }

        /// <summary>
        /// Enabled only for a DateInterval that differs from the current one, so re-selecting the
        /// active interval does nothing.
        /// </summary>
        public virtual bool CanExecuteFilterByDate(object parameter)
        {
            return parameter is DateInterval && ((DateInterval)parameter) != CurrentDateIntervalFilter;
        }

        /// <summary>
        /// The interval must be set before SetDateFilter, because SetDateFilter reads it to pick
        /// the dates.
        /// </summary>
        public virtual void ExecuteFilterByDate(object parameter)
        {
            if (parameter is DateInterval)
            {
                DateInterval dateInterval = (DateInterval)parameter;
                CurrentDateIntervalFilter = dateInterval;
                SetDateFilter();
            }
        }

        private ICommand _executeReportCommand;
        public ICommand ExecuteReportCommand
        {
            get
            {
                if (_executeReportCommand == null)
                    _executeReportCommand = new RelayCommand(p => ExecuteReport(p), p => CanExecuteReport(p));
                return _executeReportCommand;
            }
        }

        public virtual bool CanExecuteReport(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Checks inputs, loads on a background thread and shows a busy dialog. If a check throws,
        /// the outer catch shows the error and no worker starts.
        /// </summary>
        public virtual void ExecuteReport(object parameter)
        {
            try
            {

                // A minimum start or maximum end date (the All interval) means there is no date
                // limit, so at least one sample ID is required instead. The imported list counts
                // whenever the typed list is hidden.
                if (StartDateFilter == DateTime.MinValue || EndDateFilter == DateTime.MaxValue)
                {
                    Validations.IsTrue
                     ((IsSampleIDListControlVisible && SampleIDList != null && SampleIDList.Any()) || (!IsSampleIDListControlVisible && ImportedSampleIDList != null && ImportedSampleIDList.Any()),
                         "Please enter a Sample ID or barcode");
                }
                else
                {
                    // DateTime.Compare returns a value below 1 when start is earlier than or equal
                    // to end, so equal dates pass.
                    Validations.IsTrue
                  (DateTime.Compare(StartDateFilter, EndDateFilter) < 1,
                      "Filter end date cannot be before the start date");    
                }

                var bw = new BackgroundWorker { WorkerSupportsCancellation = false };
                // The context is created inside the worker, so a connection failure from
                // CreateContext becomes e.Error rather than reaching the outer catch.
                bw.DoWork += (s, e) =>
                {
                    DatabaseContext context = CreateContext();
                    DataSet result = LoadReport(context);
                    e.Result = result;
                };

                bw.ProgressChanged += (s, e) =>
                {

                };

                // BackgroundWorker raises this on the context that started it, so setting
                // ReportData and closing the dialog happen there. The busy indicator is closed
                // first, whether or not the load failed.
                bw.RunWorkerCompleted += (s, e) =>
                {
                    DialogService.CloseBusyIndicator();

                    if (e.Error != null)
                    {
                        Logger.Error("Error while generating report", e.Error);
                        ShowError("Error while generating report", e.Error, "REPORT ERROR");
                    }
                    else
                    {
                        try
                        {
                            string reportTitle = GenerateReportTitle();
                            DataSet ds = e.Result as DataSet;
                            // Combines the loaded DataSet with the current title, and uses
                            // "SampleID,StartDateTime" as the sort.
                            ReportData = new ReportData(ds, reportTitle, ReportType.Samples, "SampleID,StartDateTime");
                        }
                        catch (Exception err)
                        {
                            Logger.Error("Error while generating report", err);
                            ShowError("Error while generating report", err, "REPORT ERROR");
                        }
                    }

                };

                // The worker starts before the busy dialog opens. The dialog is closed by the
                // completed handler above.
                bw.RunWorkerAsync();

                DialogService.DisplayDialogBox(DialogStatus.Pending, "", "Loading...", true, this);

            }
            catch (Exception e)
            {
                ShowError("Error while generating report", e, "REPORT ERROR");
            }

        }

        private ICommand _importSampleIdListCommand;
        public ICommand ImportSampleIdListCommand
        {
            get
            {
                if (_importSampleIdListCommand == null)
                    _importSampleIdListCommand = new RelayCommand(p => ExecuteImportSampleIdList(p), p => CanExecuteImportSampleIdList(p));
                return _importSampleIdListCommand;
            }
        }

        public virtual bool CanExecuteImportSampleIdList(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Lets the user pick one .txt file. Its contents are split on commas and
        /// Environment.NewLine with empty entries dropped, so "A1,,B2" followed by a line break and
        /// "C3" gives A1, B2 and C3.
        /// </summary>
        public virtual void ExecuteImportSampleIdList(object parameter)
        {
            var viewModel = new FileSelectViewModel(this);
            viewModel.SelectedDirectoryFilesFilter = "*.txt";
            viewModel.HelpParameter = "SelectSampleIDsListToImport";
            viewModel.IsMultiSelectionEnabled = false;

            if (DialogService.DisplayDialogBox(
                DialogStatus.Success,
                "IMPORT BARCODE LIST",
                viewModel,
                false,
                this))
            {
                // Only reached when the dialog returns true, meaning a file was confirmed.
                string path = viewModel.SelectedFile.FileInfo.FullName;
                try
                {
                    ImportedSampleIDList = File.ReadAllText(path).Split(new string[] { ",", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                catch (Exception e)
                {
                    // On a read failure the previous imported list stays. The view still switches
                    // to the imported list below.
                    ShowError(e.Message);
                }
                // Hides the typed list before showing the imported one, so LoadReport reads only
                // the imported IDs.
                IsSampleIDListControlVisible = false;
                IsImportedIDListControlVisible = true;
            }
        }

        /// <summary>
        /// Allows at most 1000 IDs, each at most 100 characters and containing no apostrophe. The
        /// first violation throws InvalidOperationException, and an empty list passes.
        /// </summary>
        private static void VerifySampleIDs(IEnumerable<string> list)
        {
            if (list.Count() > 1000)
            {
                throw new InvalidOperationException("File contains too many sample IDs");
            }

            foreach (string sampleID in list)
            {
                if (sampleID.Length > 100)
                {
                    throw new InvalidOperationException("Sample ID contains too many characters");
                }

                if (sampleID.Contains("'"))
                {
                    throw new InvalidOperationException("Sample ID contains invalid characters");
                }
            }
        }

        #endregion Commands
    }
}

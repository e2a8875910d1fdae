/*
 * Loads run data from a RunRepository for a runs screen and exposes it as DataTables for binding.
 * Activation creates the repository and loads the run list. Selecting a run starts queries for its
 * sample records, variant variables and tip type counts, and selecting a sample loads its
 * positions. Every query goes through RunQuery, which runs it on a BackgroundWorker under a busy
 * indicator and applies the result on completion. The callbacks compare their id with
 * m_currentRunId or m_currentSampleId, which are set before each query starts, so a slow result
 * for an earlier selection cannot overwrite a newer one.
 */
using Valvabex.Portal.Repository;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalRunReportViewModel : PortalViewModelBase
    {
        #region Fields

        private DataTable m_runs;
        private DataTable m_sampleRecords;
        private DataTable m_samplePositions;
        private DataTable m_variantVariables;
        private DataTable m_tipTypeCounts;

        private DataRowView m_selectedRunRow;
        private DataRowView m_selectedSampleRow;

        // Ids of the most recently requested run and sample; results for older requests are dropped.
        private Guid m_currentRunId;
        private Guid m_currentSampleId;

        /// <summary>
        /// Created anew on each activation from CreateContext and used by every Read method; it
        /// stays null until the first activation.
        /// </summary>
        private RunRepository m_runRepository;
        #endregion

        public PortalRunReportViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
            Title = "RUNS";
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            try
            {
                // Only failures while creating the context or repository, or while starting the
                // query, land in this catch. Errors from the query itself are reported by
                // RunQuery's completion handler.
                var context = CreateContext();
                m_runRepository = new RunRepository(context);
                ReadRuns();
            }
            catch (Exception x)
            {
                Logger.Error("Error while loading runs", x);
                ShowError("Error while loading runs", x, "LOAD ERROR");
            }
        }

        public DataTable Runs
        {
            get { return m_runs; }
            set
            {
                m_runs = value;
                OnPropertyChanged("Runs");
                // RunCountLabel is derived from m_runs, so it is notified together with Runs.
                OnPropertyChanged("RunCountLabel");
            }
        }

        public string RunCountLabel
        {
            get
            {
                // A null table counts as zero and gives "RUNS (0)", and a table of 12 rows gives
                // "RUNS (12)".
                int count = m_runs?.Rows.Count ?? 0;
                return $"RUNS ({count})";
            }
        }

        public DataTable SampleRecords
        {
            get { return m_sampleRecords; }
            set
            {
                m_sampleRecords = value;
                OnPropertyChanged("SampleRecords");
                OnPropertyChanged("SampleCountLabel");
            }
        }

        public string SampleCountLabel
        {
            get
            {
                int count = m_sampleRecords?.Rows.Count ?? 0;
                return $"SAMPLES ({count})";
            }
        }

        public DataTable SamplePositions
        {
            get { return m_samplePositions; }
            set
            {
                m_samplePositions = value;
                OnPropertyChanged("SamplePositions");
            }
        }

        public DataTable VariantVariables
        {
            get { return m_variantVariables; }
            set
            {
                m_variantVariables = value;
                OnPropertyChanged("VariantVariables");
            }
        }

        public DataTable TipTypeCounts
        {
            get { return m_tipTypeCounts; }
            set
            {
                m_tipTypeCounts = value;
                OnPropertyChanged("TipTypeCounts");
            }
        }

        public DataRowView SelectedRun
        {
            get { return m_selectedRunRow; }
            set 
            { 
                m_selectedRunRow = value;
                // Setting null only clears the selection, and no table is reloaded or emptied.
                if (value != null)
                {
                    // Positions belong to the previous run's sample, so they are emptied at once.
                    // The reset id no longer matches that sample, so a positions query still in
                    // flight for it drops its result. The other three tables stay until their new
                    // results arrive.
                    SamplePositions = new DataTable();
                    m_currentSampleId = Guid.Empty;
                    Guid runId = (Guid)value.Row["RunID"];
                    // Set before the queries start so their callbacks can compare against it.
                    // Example: choose run A, then run B before A's sample records return;
                    // m_currentRunId is B by then, so A's table is discarded.
                    m_currentRunId = runId;

                    // The three queries run independently, each with its own worker and busy
                    // indicator, and they may complete in any order.
                    ReadSampleRecords(runId);
                    ReadVariantVariables(runId);
                    ReadTipTypeCounts(runId);
                }
            }
        }

        public DataRowView SelectedSample
        {
            get { return m_selectedSampleRow; }
            set
            {
                m_selectedSampleRow = value;
                if (value != null)
                {
                    // Selecting a sample leaves m_currentRunId as it is and starts only the
                    // positions query.
                    Guid sampleId = (Guid)value.Row["SampleRecordID"];
                    m_currentSampleId = sampleId;
                    ReadSampleRecordPositions(sampleId);
                }
            }
        }
       
        private void ReadRuns()
        {
            // Passes the full DateTime range as bounds. This callback has no stale check, since no
            // selection id governs the run list.
            RunQuery(() => m_runRepository.GetRuns(DateTime.MinValue, DateTime.MaxValue), (t) => Runs = t);
        }

        private void ReadSampleRecords(Guid runId)
        {
            RunQuery(() => m_runRepository.GetSampleRecords(runId), (t) => { if (runId == m_currentRunId) SampleRecords = t; });
        }

        private void ReadSampleRecordPositions(Guid sampleRecordId)
        {
            RunQuery(() => m_runRepository.GetSampleRecordPositions(sampleRecordId), (t) => { if (sampleRecordId == m_currentSampleId) SamplePositions = t; });
        }

        private void ReadVariantVariables(Guid runId)
        {
            RunQuery(() => m_runRepository.GetVariantVariables(runId), (t) => { if (runId == m_currentRunId) VariantVariables = t; });
        }

        private void ReadTipTypeCounts(Guid runId)
        {
            RunQuery(() => m_runRepository.GetTipTypeCounts(runId), (t) => { if (runId == m_currentRunId) TipTypeCounts = t; });
        }

        /// <summary>
        /// The result is written to the captured local on the worker thread and read in the
        /// completion handler once the worker has finished. On error the exception message is shown
        /// and update is skipped, so the bound table keeps its earlier contents. The stale checks
        /// live in the update callbacks, so a discarded result still closes its busy indicator.
        /// </summary>
        private void RunQuery(Func<DataTable> query, Action<DataTable> update)
        {
            DataTable result = null;
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => { result = query(); };
            worker.RunWorkerCompleted += (s, e) =>
            {
                DialogService.CloseBusyIndicator();

                if (e.Error != null)
                {
                    DialogService.ShowMessageBox(e.Error.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, this);
                    return;
                }
                update(result);
            };
            worker.RunWorkerAsync();
            DialogService.DisplayDialogBox(DialogStatus.BusyIndicator, "", "Loading...", true, this);
        }
    }

    /// <summary>
    /// Holds a report DataSet with its title, ReportType and initial sort. The constructor sets all
    /// four, they remain settable afterwards, and the setters raise no change notification.
    /// </summary>
    public class ReportData
    {
        DataSet _reportTable;
        string _reportTitle;
        string _initialSort;
        ReportType _reportType;

        public ReportData(DataSet reportTable, string reportTitle, ReportType reportType, string initialSort)
        {
            ReportTable = reportTable;
            ReportTitle = reportTitle;
            ReportType = reportType;
            InitialSort = initialSort;
        }

        public DataSet ReportTable
        {
            get
            {
                return _reportTable;
            }
            set
            {
                if (_reportTable != value)
                {
                    _reportTable = value;
                }
            }
        }

        public string ReportTitle
        {
            get
            {
                return _reportTitle;
            }
            set
            {
                if (_reportTitle != value)
                {
                    _reportTitle = value;
                }
            }
        }

        public string InitialSort
        {
            get
            {
                return _initialSort;
            }
            set
            {
                if (_initialSort != value)
                {
                    _initialSort = value;
                }
            }
        }

        public ReportType ReportType
        {
            get
            {
                return _reportType;
            }
            set
            {
                if (_reportType != value)
                {
                    _reportType = value;
                }
            }
        }

    }
}

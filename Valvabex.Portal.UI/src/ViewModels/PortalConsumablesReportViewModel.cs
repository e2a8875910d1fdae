/*
 * Builds a consumables report for a chosen date window. A filter interval (today, past week, all,
 * or a custom range) sets the start and end dates, and the report command loads cartridge and tip
 * consumption for that window on a background worker. LoadReport assembles a DataSet in a fixed
 * order: a date header table, a title table and data table for cartridges, then the same pair for
 * tips. On completion the DataSet is wrapped in a ReportData together with the current Sort, and
 * the property change lets the view show it.
 */
using System;
using System.Linq;
using Valvabex.Portal.Repository;
using System.Windows.Input;
using Valvabex.UI.ViewModels;
using Valvabex.Portal.UI.Properties;
using System.Data;
using System.ComponentModel;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.Generics;

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalConsumablesReportViewModel : PortalViewModelBase
    {
        #region Local Variables
        private DateInterval _currentDateIntervalFilter;
        private DateTime _startDateFilter;
        private DateTime _endDateFilter;
        private ReportData _reportData;
        /// <summary>
        /// Default name prefix for the report, bindable and editable through ConsumablesReportName.
        /// </summary>
        private string _consumablesReportName = "Consumables_";

        private ICommand _filterByDateCommand;
        private ICommand _executeReportCommand;
        private string _sort;

        #endregion

        public PortalConsumablesReportViewModel(IViewModelsNavigation navigationController, IDialogService dialogService) :
            base(navigationController, dialogService)
        {
            this.Title = Resources.PortalConsumablesReportViewTitle;
            // The interval is set first because SetDateFilter derives the start and end dates from
            // it.
            CurrentDateIntervalFilter = DateInterval.Today;
            SetDateFilter();
        }

        #region Properties

        public string ConsumablesReportName
        {
            get
            {
                return _consumablesReportName;
            }

            set
            {
                if (_consumablesReportName != value)
                {
                    _consumablesReportName = value;
                    OnPropertyChanged("ConsumablesReportName");
                }
            }
        }

        /// <summary>
        /// Setting this alone does not move the dates; ExecuteFilterByDate also calls SetDateFilter
        /// so the two stay in step.
        /// </summary>
        public DateInterval CurrentDateIntervalFilter
        {
            get
            {
                return _currentDateIntervalFilter;
            }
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
        /// StartDateFilter and EndDateFilter are passed straight to the repository queries and
        /// printed in the report header.
        /// </summary>
        public DateTime StartDateFilter
        {
            get
            {
                return _startDateFilter;
            }
            set
            {
                if (_startDateFilter != value)
                {
                    _startDateFilter = value;
                    OnPropertyChanged("StartDateFilter");
                }
            }
        }

        public DateTime EndDateFilter
        {
            get
            {
                return _endDateFilter;
            }
            set
            {
                if (_endDateFilter != value)
                {
                    _endDateFilter = value;
                    OnPropertyChanged("EndDateFilter");
                }
            }
        }

        /// <summary>
        /// Replacing this raises the change notification the view uses to show a freshly generated
        /// report.
        /// </summary>
        public ReportData ReportData
        {
            get
            {
                return _reportData;
            }
            set
            {
                if (_reportData != value)
                {
                    _reportData = value;
                    OnPropertyChanged("ReportData");
                }
            }
        }

        /// <summary>
        /// Read only when a report is generated, so changing it later does not re-sort a report
        /// already shown.
        /// </summary>
        public string Sort
        {
            get
            {
                return _sort;
            }
            set
            {
                if (_sort != value)
                {
                    _sort = value;
                    OnPropertyChanged("Sort");
                }
            }
        }

        /// <summary>
        /// Maps the current interval to concrete dates. An interval not listed leaves the dates
        /// unchanged.
        /// </summary>
        private void SetDateFilter()
        {
            switch (CurrentDateIntervalFilter)
            {
                case DateInterval.Today:
                    {
                        this.StartDateFilter = DateTime.Today;
                        this.EndDateFilter = DateTime.Today;
                    }
                    break;
                case DateInterval.ThisWeek:
                    {
                        // The past-week window covers eight calendar days; for example, if today
                        // is the 10th, it runs from the 3rd through the 10th.
                        this.StartDateFilter = DateTime.Today.AddDays(-7);
                        this.EndDateFilter = DateTime.Today;
                    }
                    break;
                case DateInterval.All:
                    {
                        // The widest possible range; AddDateSection leaves both dates out of the
                        // header in this case.
                        this.StartDateFilter = DateTime.MinValue;
                        this.EndDateFilter = DateTime.MaxValue;
                    }
                    break;
                case DateInterval.DateRange:
                    {
                        // A custom range starts as today to today, and the user then edits the
                        // dates through their bound properties.
                        this.StartDateFilter = DateTime.Today;
                        this.EndDateFilter = DateTime.Today;
                    }
                    break;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds the report data with the given context. ExecuteReport calls it on a worker
        /// thread, and the table order added here is the order the report receives.
        /// </summary>
        public DataSet LoadReport(DatabaseContext context)
        {
            var runRepository = new RunRepository(context);
            var dataSet = new DataSet();
            AddDateSection(dataSet);
            LoadCartridgeSection(dataSet, runRepository);
            LoadTipSection(dataSet, runRepository);

            return dataSet;
        }

        private void AddDateSection(DataSet dataset)
        {
            var table = new DataTable();
            // The tableTitle_ prefix marks tables that hold section headings rather than data
            // rows.
            table.TableName = "tableTitle_DateTitle";
            table.Columns.Add("DateName");
            table.Columns.Add("Date");
            // With the all interval, the MinValue and MaxValue dates would be meaningless, so only
            // the report date is listed.
            if (this.CurrentDateIntervalFilter != DateInterval.All)
            {
                var startDate = table.NewRow();
                startDate["DateName"] = "Start Date:";
                // Dates are formatted month first, for example "03/07/2024" for 7 March.
                startDate["Date"] = string.Format("{0:MM/dd/yyyy}", StartDateFilter);
                table.Rows.Add(startDate);
                var endDate = table.NewRow();
                endDate["DateName"] = "End Date:";
                endDate["Date"] = string.Format("{0:MM/dd/yyyy}", EndDateFilter);
                table.Rows.Add(endDate);
            }
            var reportDate = table.NewRow();
            reportDate["DateName"] = "Report Date:";
            reportDate["Date"] = string.Format("{0:MM/dd/yyyy}", DateTime.Today);
            table.Rows.Add(reportDate);
            dataset.Tables.Add(table);
        }

        /// <summary>
        /// Adds a one-row heading table followed by the repository's consumption table, so each
        /// heading sits just before its data.
        /// </summary>
        private void LoadCartridgeSection(DataSet dataset, RunRepository runRepository)
        {
            var table = new DataTable();
            table.TableName = "tableTitle_Cartridge";
            table.Columns.Add("CartridgeConsumption");
            var sectionRow = table.NewRow();
            sectionRow["CartridgeConsumption"] = "Cartridge Consumption";
            table.Rows.Add(sectionRow);
            // The query runs before either table is added, so a failure here adds neither table to
            // the DataSet.
            var dt = runRepository.GetMaxwellCartridgeConsumption(StartDateFilter, EndDateFilter);
            dataset.Tables.Add(table);
            dataset.Tables.Add(dt);
        }

        private void LoadTipSection(DataSet dataset, RunRepository runRepository)
        {
            var table = new DataTable();
            table.TableName = "tableTitle_Tips";
            table.Columns.Add("TipConsumption");
            var sectionRow = table.NewRow();
            sectionRow["TipConsumption"] = "Tip Consumption";
            table.Rows.Add(sectionRow);
            var dt = runRepository.GetTipConsumption(StartDateFilter, EndDateFilter);
            dataset.Tables.Add(table);
            dataset.Tables.Add(dt);
        }

        public ICommand FilterByDateCommand
        {
            get
            {
                if (_filterByDateCommand == null)
                {
                    // Created on first access and then reused, so the view always binds to the
                    // same command instance.
                    this._filterByDateCommand = new RelayCommand(
                       p => this.ExecuteFilterByDate(p),
                       p => this.CanExecuteFilterByDate(p)
                       ); ;
                }
                return this._filterByDateCommand;
            }
        }

        public virtual bool CanExecuteFilterByDate(object parameter)
        {
            // The command is disabled for a non-interval parameter and for the interval already
            // active, so a button for the current filter appears unavailable.
            return parameter is DateInterval && ((DateInterval)parameter != CurrentDateIntervalFilter);
        }

        public virtual void ExecuteFilterByDate(object parameter)
        {
            // Setting the interval first matters, because SetDateFilter reads it to pick the
            // dates.
            if (parameter is DateInterval)
            {
                DateInterval t = (DateInterval)parameter;
                CurrentDateIntervalFilter = t;
                SetDateFilter();
            }
        }

        public ICommand ExecuteReportCommand
        {
            get
            {
                if (_executeReportCommand == null)
                {
                    this._executeReportCommand = new RelayCommand(
                       p => this.ExecuteReport(p),
                       p => this.CanExecuteReport(p)
                       ); ;
                }
                return this._executeReportCommand;
            }
        }

        /// <summary>
        /// Generating is always allowed; invalid dates are caught by ExecuteReport.
        /// </summary>
        public virtual bool CanExecuteReport(object parameter)
        {
            return true;
        }

        public virtual void ExecuteReport(object parameter)
        {
            try
            {
                // DateTime.Compare returns less than 1 when the start is earlier than or equal to
                // the end, so equal dates pass; a start of the 5th with an end of the 4th fails
                // the check, and the failure is reported through the catch below.
                Validations.IsTrue(DateTime.Compare(StartDateFilter, EndDateFilter) < 1, "Filter end date cannot be before the start date");
                var backgroundWorker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = false
                };
                backgroundWorker.DoWork += (s, e) =>
                {
                    // The context is created on the worker thread, and the report queries run
                    // against it there.
                    var context = CreateContext();
                    var data = LoadReport(context);
                    e.Result = data;
                };

                backgroundWorker.ProgressChanged += (s, e) =>
                {
                };

                backgroundWorker.RunWorkerCompleted += (s, e) =>
                {
                    DialogService.CloseBusyIndicator();
                    // Errors from the query or from LoadReport arrive here as e.Error rather than
                    // in the outer catch, which only sees failures from before the worker starts.
                    if (e.Error != null)
                    {
                        ShowError("Error while generating report",
                            e.Error, "REPORT ERROR");
                    }
                    else
                    {
                        var reportDataSet = e.Result as DataSet;
                        // The ReportData is built on the UI thread from the worker's result, with
                        // Sort as it stands at completion.
                        this.ReportData = new ReportData(reportDataSet, "Consumables Report", ReportType.Consumables, this.Sort);
                    }
                };

                backgroundWorker.RunWorkerAsync();
                // Opened after the worker starts; the completion handler closes it on both success
                // and error.
                DialogService.DisplayDialogBox(DialogStatus.Idle, "", "Loading...", true, this);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while generating report", ex);
                ShowError("Error while generating report", ex, "REPORT ERROR");
            }
        }

        #endregion           
    }
}

/*
 * Shows a report built from a DataSet inside a hosted Reporting Services viewer and wraps it with
 * WPF toolbar logic for sorting, paging, zoom, search, print and export. Assigning a ReportData
 * object starts the load. If it has an initial sort, the two sort descriptors are filled and
 * SortTable reorders the first table before calling ShowReport; otherwise ShowReport runs at once.
 * ShowReport builds the report definition and data sources on a BackgroundWorker, and its
 * completion handler fills the page and record counters and reveals the viewer host.
 * DialogProvider is called without null checks in every load, sort error, search and export path,
 * so it must be bound before ReportData.
 */
namespace Valvabex.Portal.UI.Views
{
    using log4net;
    using Microsoft.Reporting.WinForms;
    using Microsoft.Win32;
    using Valvabex.Portal.Model;
    using Valvabex.Portal.UI.ViewModels;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing.Printing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class ReportViewer : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// A change is acted on only when the new value is a ReportData whose ReportTable is
        /// non-null; any other value is stored but leaves the currently shown report in place.
        /// </summary>
        public static readonly DependencyProperty ReportDataProperty = DependencyProperty.Register("ReportData", typeof(object), typeof(ReportViewer), new PropertyMetadata(null, OnReportDataChanged));

        /// <summary>
        /// Handed to the folder-picker view model that btnExport_Click opens.
        /// </summary>
        public static readonly DependencyProperty HelpProviderProperty = DependencyProperty.Register("HelpProvider", typeof(IHelpAware), typeof(ReportViewer), new PropertyMetadata(null, OnHelpProviderChanged));
        /// <summary>
        /// Supplies the busy indicator, message boxes and the export folder dialog; ShowReport
        /// opens the busy indicator and both the completion handler and
        /// _reportViewer_RenderingComplete close it.
        /// </summary>
        public static readonly DependencyProperty DialogProviderProperty = DependencyProperty.Register("DialogProvider", typeof(IDialogService), typeof(ReportViewer), new PropertyMetadata(null, OnDialogProviderChanged));
        /// <summary>
        /// Folder that the export dialog starts in; the user's choice in that dialog is not written
        /// back here.
        /// </summary>
        public static readonly DependencyProperty ExportFolderProperty = DependencyProperty.Register("ExportFolder", typeof(string), typeof(ReportViewer), new PropertyMetadata(null, OnExportFolderChanged));

        /// <summary>
        /// Used as the leading part of the exported file name, ahead of the timestamp.
        /// </summary>
        public static readonly DependencyProperty ReportTemplateNameProperty = DependencyProperty.Register("ReportTemplateName", typeof(string), typeof(ReportViewer), new PropertyMetadata(null, OnReportTemplateNameChanged));

        public static readonly DependencyProperty ReportTemplateTitleProperty = DependencyProperty.Register("ReportTemplateTitle", typeof(string), typeof(ReportViewer), new PropertyMetadata(null, OnReportTemplateTitleChanged));

        /// <summary>
        /// Chooses the export render format and file extension; the default is Excel, and
        /// btnExport_Click treats every value other than PDF as Excel.
        /// </summary>
        public static readonly DependencyProperty ExportTypeProperty = DependencyProperty.Register("ExportType", typeof(ExportType), typeof(ReportViewer), new PropertyMetadata(ExportType.Excel));

        /// <summary>
        /// The three Show flags default to true, and WPF runs a change callback only on an actual
        /// change, so the bars keep their XAML visibility until one of these is set to false.
        /// </summary>
        public static readonly DependencyProperty ShowSortBarProperty = DependencyProperty.Register("ShowSortBar", typeof(bool), typeof(ReportViewer), new PropertyMetadata(true, OnShowSortBarChanged));
        public static readonly DependencyProperty ShowSearchBarProperty = DependencyProperty.Register("ShowSearchBar", typeof(bool), typeof(ReportViewer), new PropertyMetadata(true, OnShowSearchBarChanged));
        public static readonly DependencyProperty ShowReportTemplateNameProperty = DependencyProperty.Register("ShowReportTemplateName", typeof(bool), typeof(ReportViewer), new PropertyMetadata(true, OnShowReportTemplateNameChanged));

        /// <summary>
        /// The default list instance is created once at registration as part of the property
        /// metadata.
        /// </summary>
        public static readonly DependencyProperty SortListFieldsProperty = DependencyProperty.Register("SortListFields", typeof(List<string>), typeof(ReportViewer), new PropertyMetadata(new List<string>(), OnSortListFieldsChanged));

        #endregion

        #region Data Members
        private int _totalPages;
        private int _currentPage;
        private int _totalRecords;
        /// <summary>
        /// Set false when a report build starts and true when it completes, even when the build
        /// failed.
        /// </summary>
        private bool _isRendered;
        /// <summary>
        /// Set true after a sort so the next switch to print layout refreshes the viewer before
        /// changing mode; tglPrintLayout_Click clears it.
        /// </summary>
        private bool _isInvalidated;
        private string _zoomLevel;
        /// <summary>
        /// The order is relied on by index: _reportViewer_ZoomChange uses 0 for page width, 1 for
        /// whole page, and 2 to 7 for 200% down to 25%, and RenderingComplete uses index 4 for
        /// 100%. Reordering or inserting entries breaks both.
        /// </summary>
        private List<string> _zoomLevelList = new List<string>()
        { "Page Width", "Whole Page", "200%", "150%", "100%", "75%", "50%", "25%" };
        /// <summary>
        /// Kept between page setup dialogs so each opening starts from the last confirmed settings.
        /// </summary>
        private PageSettings _pageSettings = new PageSettings();
        private string _sortDescriptor1;
        private string _sortDescriptor2;
        #endregion

        #region PropertyChanged dependent on BindingMode TwoWay

        /// <summary>
        /// The setter returns early when the mode is unchanged. Otherwise it switches the viewer
        /// and raises the notification under the name of the read-only DisplayMode property, then
        /// replays the zoom handler with the viewer's current zoom so ZoomLevel matches it after
        /// the switch.
        /// </summary>
        public DisplayMode ReportViewerDisplayMode
        {
            get { return this._reportViewer.DisplayMode; }
            set
            {
                if (ReportViewerDisplayMode == value)
                    return;

                this._reportViewer.SetDisplayMode(value);
                this.OnPropertyChanged("DisplayMode");
                this._reportViewer_ZoomChange(this._reportViewer, new ZoomChangeEventArgs(this._reportViewer.ZoomMode, this._reportViewer.ZoomPercent));
            }

        }

        #endregion

        #region Constructor

        /// <summary>
        /// The viewer events are hooked after InitializeComponent because _reportViewer is created
        /// by it.
        /// </summary>
        public ReportViewer()
        {
            this.InitializeComponent();
            this._reportViewer.RenderingComplete += new RenderingCompleteEventHandler(this._reportViewer_RenderingComplete);
            this._reportViewer.ZoomChange += new ZoomChangedEventHandler(this._reportViewer_ZoomChange);
        }
        #endregion

        #region Methods

        #region Events

        /// <summary>
        /// Maps the viewer's zoom back to an entry of ZoomLevelList. For example, Percent mode at
        /// 150 gives index 3, "150%". A percentage not in the switch, such as 120, leaves ZoomLevel
        /// unchanged. Writing ZoomLevel calls SetReportViewerZoomMode again, but its equality check
        /// stops the loop once the value matches.
        /// </summary>
        private void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e)
        {
            if (e.ZoomMode == ZoomMode.PageWidth) ZoomLevel = this.ZoomLevelList[0];
            if (e.ZoomMode == ZoomMode.FullPage) ZoomLevel = this.ZoomLevelList[1];
            if (e.ZoomMode == ZoomMode.Percent)
            {
                switch (e.ZoomPercent)
                {
                    case 25:
                        ZoomLevel = this.ZoomLevelList[7];
                        break;
                    case 50:
                        ZoomLevel = this.ZoomLevelList[6];
                        break;
                    case 75:
                        ZoomLevel = this.ZoomLevelList[5];
                        break;
                    case 100:
                        ZoomLevel = this.ZoomLevelList[4];
                        break;
                    case 150:
                        ZoomLevel = this.ZoomLevelList[3];
                        break;
                    case 200:
                        ZoomLevel = this.ZoomLevelList[2];
                        break;
                }
            }
        }

        /// <summary>
        /// Runs after each render. Actual page counting makes GetTotalPages return the real total
        /// rather than an estimate. The zoom is reset to "100%" on every render, and the busy
        /// indicator is closed here as well as in ShowReport's completion handler.
        /// </summary>
        private void _reportViewer_RenderingComplete(object sender, RenderingCompleteEventArgs e)
        {
            this._reportViewer.PageCountMode = PageCountMode.Actual;
            this.TotalPages = this._reportViewer.GetTotalPages();
            this.CurrentPage = this._reportViewer.CurrentPage;
            this.ZoomLevel = this.ZoomLevelList[4];
            DialogProvider.CloseBusyIndicator();
        }

        /// <summary>
        /// Expects "first,second". For example, "Name,Date" gives Name and Date, both ascending
        /// because the toggles are cleared. Items after the second are ignored, and a string
        /// without a comma throws IndexOutOfRangeException on the second Split. "Name," yields an
        /// empty second descriptor, and SortTable then does nothing.
        /// </summary>
        private void UpdateInitialSortDescriptors(string initialSort)
        {
            this.SortDescriptor1 = initialSort.Split(',')[0];
            this.btnSortFirst.IsChecked = false;
            this.SortDescriptor2 = initialSort.Split(',')[1];
            this.btnSortSecond.IsChecked = false;
        }

        #region Dependency Property Handling
        /// <summary>
        /// By the time this callback runs, the new value is already stored, so SortTable reads it
        /// through ReportData. With an InitialSort, the report is shown only if both descriptors
        /// come out non-empty, because ShowReport is reached only from inside SortTable's check.
        /// </summary>
        private static void OnReportDataChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            ReportData data = e.NewValue as ReportData;

            if (data != null && data.ReportTable != null)
            {
                if (!string.IsNullOrEmpty(data.InitialSort))
                {
                    rptViewer.UpdateInitialSortDescriptors(data.InitialSort);
                    rptViewer.SortTable();
                }
                else
                    rptViewer.ShowReport(data.ReportTable, data.ReportTitle, data.ReportType);

            }
        }

        /// <summary>
        /// Typed as object so bindings can pass any value; only ReportData instances have an
        /// effect.
        /// </summary>
        public object ReportData
        {
            get
            {
                return GetValue(ReportDataProperty);
            }
            set
            {
                SetValue(ReportDataProperty, value);
            }
        }

        /// <summary>
        /// Writing the same value back to the property does not call this callback again, because
        /// WPF invokes it only when the value changes; the same holds for the other callbacks that
        /// copy e.NewValue back.
        /// </summary>
        private static void OnHelpProviderChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            IHelpAware helpProvider = e.NewValue as IHelpAware;

            if (helpProvider != null)
            {
                rptViewer.HelpProvider = helpProvider;
            }

        }

        public IHelpAware HelpProvider
        {
            get { return (IHelpAware)GetValue(HelpProviderProperty); }
            set { SetValue(HelpProviderProperty, value); }
        }

        private static void OnDialogProviderChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            IDialogService dialogProvider = e.NewValue as IDialogService;

            if (dialogProvider != null)
            {
                rptViewer.DialogProvider = dialogProvider;
            }

        }

        public IDialogService DialogProvider
        {
            get { return (IDialogService)GetValue(DialogProviderProperty); }
            set { SetValue(DialogProviderProperty, value); }
        }

        private static void OnExportFolderChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            string folder = e.NewValue as string;

            // A null or empty folder is skipped here, but the dependency property still holds it,
            // and the export dialog then starts with that value.
            if (!string.IsNullOrEmpty(folder))
            {
                rptViewer.ExportFolder = folder;
            }

        }

        public string ExportFolder
        {
            get { return (string)GetValue(ExportFolderProperty); }
            set { SetValue(ExportFolderProperty, value); }
        }

        private static void OnReportTemplateNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            string value = e.NewValue as string;

            if (!string.IsNullOrEmpty(value))
            {
                rptViewer.ReportTemplateName = value;
            }

        }

        public string ReportTemplateName
        {
            get { return (string)GetValue(ReportTemplateNameProperty); }
            set { SetValue(ReportTemplateNameProperty, value); }
        }

        private static void OnReportTemplateTitleChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            string value = e.NewValue as string;

            if (!string.IsNullOrEmpty(value))
            {
                rptViewer.ReportTemplateTitle = value;
            }

        }

        public string ReportTemplateTitle
        {
            get { return (string)GetValue(ReportTemplateTitleProperty); }
            set { SetValue(ReportTemplateTitleProperty, value); }
        }

        public ExportType ExportType
        {
            get { return (ExportType)GetValue(ExportTypeProperty); }
            set { SetValue(ExportTypeProperty, value); }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the sort controls keep their layout space when not
        /// shown; the search and template-name setters below do the same.
        /// </summary>
        private void SetSortBarVisibility(bool showSortBar)
        {
            if (showSortBar)
            {
                this._sortBar.Visibility = Visibility.Visible;
                this._tbSort.Visibility = Visibility.Visible;
            }
            else
            {
                this._sortBar.Visibility = Visibility.Hidden;
                this._tbSort.Visibility = Visibility.Hidden;
            }
        }

        private static void OnShowSortBarChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            rptViewer.SetSortBarVisibility((bool)e.NewValue);

        }

        public bool ShowSortBar
        {
            get { return (bool)GetValue(ShowSortBarProperty); }
            set { SetValue(ShowSortBarProperty, value); }
        }

        private void SetSearchBarVisibility(bool showSearchBar)
        {
            if (showSearchBar)
            {
                this.txbSearchText.Visibility = Visibility.Visible;
                this.spSearchButtons.Visibility = Visibility.Visible;
            }
            else
            {
                this.txbSearchText.Visibility = Visibility.Hidden;
                this.spSearchButtons.Visibility = Visibility.Hidden;
            }
        }

        private static void OnShowSearchBarChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            rptViewer.SetSearchBarVisibility((bool)e.NewValue);

        }

        public bool ShowSearchBar
        {
            get { return (bool)GetValue(ShowSearchBarProperty); }
            set { SetValue(ShowSearchBarProperty, value); }
        }

        private void SetShowReportTemplateNameVisibility(bool showReportTemplateName)
        {
            if (showReportTemplateName)
            {
                this.tbReportTemplate.Visibility = Visibility.Visible;
            }
            else
            {
                this.tbReportTemplate.Visibility = Visibility.Hidden;
            }
        }

        private static void OnShowReportTemplateNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            rptViewer.SetShowReportTemplateNameVisibility((bool)e.NewValue);

        }

        /// <summary>
        /// The property is registered as bool, so SetValue accepts only bool values even though
        /// this wrapper is typed as object.
        /// </summary>
        public object ShowReportTemplateName
        {
            get { return (object)GetValue(ShowReportTemplateNameProperty); }
            set { SetValue(ShowReportTemplateNameProperty, value); }
        }

        #endregion
        /// <summary>
        /// Also raises IsNextPageAvailable because that value is derived from the total.
        /// </summary>
        public int TotalPages
        {
            get
            {
                return this._totalPages;
            }
            set
            {
                if (this._totalPages != value)
                {
                    this._totalPages = value;
                    OnPropertyChanged("TotalPages");
                    OnPropertyChanged("IsNextPageAvailable");
                }
            }
        }

        public int TotalRecords
        {
            get
            {
                return this._totalRecords;
            }
            set
            {
                if (this._totalRecords != value)
                {
                    this._totalRecords = value;
                    OnPropertyChanged("TotalRecords");
                }
            }
        }

        /// <summary>
        /// A zero is ignored, so the last non-zero page stays visible to bindings. A real change
        /// also refreshes both page-availability flags.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return this._currentPage;
            }
            set
            {
                if (this._currentPage != value)
                {
                    if (value != 0)
                    {
                        this._currentPage = value;
                        OnPropertyChanged("CurrentPage");
                        OnPropertyChanged("IsNextPageAvailable");
                        OnPropertyChanged("IsPreviousPageAvailable");
                    }
                }
            }
        }

        private static void OnSortListFieldsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rptViewer = target as ReportViewer;

            if (rptViewer == null)
            {
                return;
            }

            List<string> values = e.NewValue as List<string>;

            if (values != null)
            {
                rptViewer.SortListFields = values;
            }

        }

        /// <summary>
        /// The callback ignores values that are not List&lt;string&gt;; no code here reads the list
        /// for sorting.
        /// </summary>
        public List<string> SortListFields
        {
            get { return (List<string>)GetValue(SortListFieldsProperty); }
            set { SetValue(SortListFieldsProperty, value); }
        }


        public DisplayMode DisplayMode
        {
            get
            {
                return this._reportViewer.DisplayMode;
            }
        }

        public List<string> ZoomLevelList
        {
            get
            {
                return this._zoomLevelList;
            }
        }

        /// <summary>
        /// A new value is pushed to the viewer before listeners are notified. A string that
        /// SetReportViewerZoomMode does not know is stored but leaves the viewer's zoom as it was.
        /// </summary>
        public string ZoomLevel
        {
            get
            {
                return this._zoomLevel;
            }
            set
            {
                if (this._zoomLevel != value)
                {
                    this._zoomLevel = value;
                    this.SetReportViewerZoomMode(this._zoomLevel);
                    OnPropertyChanged("ZoomLevel");
                }
            }
        }

        /// <summary>
        /// Raises its notification on every write, even an unchanged one, and does not sort by
        /// itself; sorting happens when a sort dropdown closes or a sort toggle is clicked.
        /// </summary>
        public string SortDescriptor1
        {
            get
            {
                return this._sortDescriptor1;
            }
            set
            {
                this._sortDescriptor1 = value;
                OnPropertyChanged("SortDescriptor1");
            }
        }

        public string SortDescriptor2
        {
            get
            {
                return this._sortDescriptor2;
            }
            set
            {
                this._sortDescriptor2 = value;
                OnPropertyChanged("SortDescriptor2");
            }
        }

        public bool IsRendered
        {
            get
            {
                return this._isRendered;
            }
            set
            {
                if (this._isRendered != value)
                {
                    this._isRendered = value;
                    OnPropertyChanged("IsRendered");
                }
            }
        }

        /// <summary>
        /// Uses inequality rather than less-than. Page 3 of 5 gives true, page 5 of 5 gives false,
        /// and before any report both are 0, which gives false.
        /// </summary>
        public bool IsNextPageAvailable
        {
            get
            {
                return !(this.CurrentPage == this.TotalPages);
            }
        }

        /// <summary>
        /// True from page 2 onward.
        /// </summary>
        public bool IsPreviousPageAvailable
        {
            get
            {
                return this.CurrentPage > 1;
            }
        }

        /// <summary>
        /// Compared by reference, so only assigning a different PageSettings instance raises the
        /// notification.
        /// </summary>
        public PageSettings PageSettings
        {
            get
            {
                return this._pageSettings;
            }
            set
            {
                if (this._pageSettings != value)
                {
                    this._pageSettings = value;
                    OnPropertyChanged("PageSettings");
                }
            }
        }

        #endregion

        #region PropertyChanged events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler is not needed here because the check and the call both run on the
        /// raising thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The definition is generated and loaded in DoWork, and every table is registered as a
        /// data source. RunWorkerCompleted then records counts and shows the viewer. The busy
        /// dialog is opened right after RunWorkerAsync and is closed by the completion handler.
        /// </summary>
        private void ShowReport(DataSet dataset, string reportTitle, ReportType reportType)
        {

            BackgroundWorker reportWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = false
            };

            reportWorker.DoWork += (s, e) =>
            {
                this.IsRendered = false;
                ReportGenerator generator = new ReportGenerator(dataset, "Test", reportTitle, reportType);

                using (Stream stream = generator.Generate())
                {
                    this._reportViewer.LocalReport.LoadReportDefinition(stream);
                }

                // Cleared first so data sources from a previously shown report are not kept
                // alongside the new ones.
                this._reportViewer.LocalReport.DataSources.Clear();

                for (int i = 0; i < dataset.Tables.Count; i++)
                {
                    // Each table is registered under its TableName, which is the name the local
                    // report looks up for each dataset in the loaded definition.
                    this._reportViewer.LocalReport.DataSources.Add(new ReportDataSource(dataset.Tables[i].TableName, dataset.Tables[i]));
                }
            };

            reportWorker.ProgressChanged += (s, e) =>
            {

            };

            // The busy indicator is closed before any error message box. After an error, the rest
            // of the handler still runs, so counts are recomputed and the viewer is shown either
            // way.
            reportWorker.RunWorkerCompleted += (s, e) =>
            {
                this.DialogProvider.CloseBusyIndicator();

                // If we got exception, we show it
                if (e.Error != null)
                {
                    this.DialogProvider.ShowMessageBox(e.Error.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, null);
                }

                //Calc total records for query
                this.TotalRecords = 0;
                // Sums the rows of all tables; for example, tables with 10 and 5 rows give
                // TotalRecords = 15.
                for (int i = 0; i < dataset.Tables.Count; i++)
                {
                    this.TotalRecords += dataset.Tables[i].Rows.Count;
                }

                this._reportViewer.PageCountMode = PageCountMode.Actual;
                this.TotalPages = this._reportViewer.GetTotalPages();
                // Moves the viewer to page 1, then mirrors it into CurrentPage so the navigation
                // flags update.
                this._reportViewer.CurrentPage = 1;
                this.CurrentPage = this._reportViewer.CurrentPage;

                // Swaps the empty-report placeholder for the viewer host.
                this._reportViewerHost.Visibility = Visibility.Visible;
                this._emptyReport.Visibility = Visibility.Hidden;
                this.IsRendered = true;
            };

            reportWorker.RunWorkerAsync();

            DialogProvider.DisplayDialogBox(DialogStatus.Busy, "", "Loading...", true);
        }

        /// <summary>
        /// Sets the default extension and filter for the current ExportType, listing the matching
        /// type first so it is the preselected filter. Any other export type leaves the dialog as
        /// it was.
        /// </summary>
        private void SetSaveFileDialogFileDetails(SaveFileDialog SaveFileDialog1)
        {

            switch (this.ExportType)
            {
                case ExportType.Excel:
                    SaveFileDialog1.DefaultExt = ".xls";
                    SaveFileDialog1.Filter = "Text files (*.xls)|*.xls|(*.pdf)|*.pdf|All files (*.*)|*.*";
                    break;
                case ExportType.PDF:
                    SaveFileDialog1.DefaultExt = ".pdf";
                    SaveFileDialog1.Filter = "Text files (*.pdf)|*.pdf|(*.xls)|*.xls|All files (*.*)|*.*";
                    break;
                default:
                    break;

            }

        }

        /// <summary>
        /// Translates a ZoomLevelList entry into viewer settings; for example, "75%" sets Percent
        /// mode at 75. The "500%" case is handled even though the list never offers it, and unknown
        /// strings fall through unchanged.
        /// </summary>
        private void SetReportViewerZoomMode(string zoomlevel)
        {
            switch (zoomlevel)
            {
                case "Page Width":
                    this._reportViewer.ZoomMode = ZoomMode.PageWidth;
                    break;
                case "Whole Page":
                    this._reportViewer.ZoomMode = ZoomMode.FullPage;
                    break;
                case "500%":
                    this._reportViewer.ZoomMode = ZoomMode.Percent;
                    this._reportViewer.ZoomPercent = 500;
                    break;
                case "200%":
                    this._reportViewer.ZoomMode = ZoomMode.Percent;
                    this._reportViewer.ZoomPercent = 200;
                    break;
                case "150%":
                    this._reportViewer.ZoomMode = ZoomMode.Percent;
                    this._reportViewer.ZoomPercent = 150;
                    break;
                case "100%":
                    this._reportViewer.ZoomMode = ZoomMode.Percent;
                    this._reportViewer.ZoomPercent = 100;
                    break;
                case "75%":
                    this._reportViewer.ZoomMode = ZoomMode.Percent;
                    this._reportViewer.ZoomPercent = 75;
                    break;
                case "50%":
                    this._reportViewer.ZoomMode = ZoomMode.Percent;
                    this._reportViewer.ZoomPercent = 50;
                    break;
                case "25%":
                    this._reportViewer.ZoomMode = ZoomMode.Percent;
                    this._reportViewer.ZoomPercent = 25;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Needs both descriptors to be non-empty. A checked toggle adds " DESC" to its descriptor;
        /// for example, Name and Date with only the second toggle checked give "Name,Date DESC".
        /// Only Tables[0] is sorted. Any exception is shown as a sorting message rather than
        /// thrown.
        /// </summary>
        private void SortTable()
        {
            try
            {
                if (this.ReportData != null)
                {
                    if (!string.IsNullOrEmpty(this.SortDescriptor1) && !string.IsNullOrEmpty(this.SortDescriptor2))
                    {
                        string sortExpression1 = this.SortDescriptor1;
                        string sortExpression2 = this.SortDescriptor2;

                        if (this.btnSortFirst.IsChecked == true)
                        {
                            sortExpression1 = sortExpression1 + " DESC";
                        }

                        if (this.btnSortSecond.IsChecked == true)
                        {
                            sortExpression2 = sortExpression2 + " DESC";
                        }

                        if ((this.ReportData as ReportData).ReportTable != null)
                        {
                            DataTable data = (this.ReportData as ReportData).ReportTable.Tables[0];
                            data.DefaultView.Sort = sortExpression1 + "," + sortExpression2;
                            // ToTable copies the rows in the view's sort order, so the sort is
                            // built into the data itself rather than depending on the view.
                            DataTable sortedData = data.DefaultView.ToTable();

                            (this.ReportData as ReportData).ReportTable.Tables.RemoveAt(0);
                            (this.ReportData as ReportData).ReportTable.Tables.Add(sortedData);
                            ShowReport((this.ReportData as ReportData).ReportTable, (this.ReportData as ReportData).ReportTitle, (this.ReportData as ReportData).ReportType);
                        }

                        // Set even when ReportTable was null and nothing was re-rendered.
                        this._isInvalidated = true;


                    }
                }
            }
            catch (Exception ex)
            {
                this.DialogProvider.ShowMessageBox(string.Format("Sorting failed: \n{0}", ex.Message), "REPORT ERROR", MessageBoxButton.OK, (MessageBoxImage.Asterisk), null);
            }

        }
        #endregion



        #region Eventhandling

        /// <summary>
        /// Any failure of the viewer's print dialog is reported as a single generic warning.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._reportViewer.PrintDialog();
            }
            catch
            {
                MessageBox.Show("Report cannot be printed", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// The name is built from ReportTemplateName plus a timestamp in yyyy.MM.dd_HH-mm-ss form,
        /// taken when the button is clicked. Cancelling the folder dialog returns before anything
        /// is rendered. The rendered bytes are written to the chosen folder, and the user can then
        /// open Explorer on that folder.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string mimeType;
            string encoding;
            string filenameExtension;
            string[] streamIDs;
            Warning[] warnings;

            string fileExtension = "Excel";
            string fileType = ".xls";

            // Compares the enum's name as text, so only the member named PDF switches to PDF
            // output.
            if (this.ExportType.ToString() == "PDF")
            {
                fileExtension = "Pdf";
                fileType = ".pdf";
            }

            string localFile = this.ReportTemplateName + " " + DateTime.Now.ToString("yyyy.MM.dd_HH-mm-ss") + fileType;

            var directorySelectVM = new DirectorySelectViewModel(this.HelpProvider)
            {
                HelpParameter = "ExportReport"
            };
            // Starts the picker at ExportFolder; the folder actually used is read back from
            // SelectedPath after the dialog.
            directorySelectVM.SelectedPath = this.ExportFolder;

            if (!this.DialogProvider.DisplayDialogBox(DialogStatus.Question, "EXPORT REPORT", directorySelectVM))
            {
                return;
            }

            byte[] result = this._reportViewer.LocalReport.Render(fileExtension, null, out mimeType, out encoding, out filenameExtension, out streamIDs, out warnings);

            string outputFileName = Path.Combine(directorySelectVM.SelectedPath, localFile);

            try
            {
                using (FileStream fs = new FileStream(outputFileName, FileMode.OpenOrCreate))
                {
                    fs.Write(result, 0, result.Length);
                }
            }
            catch (Exception)
            {
                this.DialogProvider.ShowMessageBox("Failed to export report", Properties.Resources.ExportMessageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var messageText = string.Format(Properties.Resources.ReportsExportedMessage, outputFileName);
            var openTheFolder = this.DialogProvider.ShowYesNoMessageBox(messageText, Properties.Resources.ExportMessageTitle, MessageBoxImage.Information, Properties.Resources.ExportMessageOpenFolderButtonText, Properties.Resources.ExportMessageCloseButtonText);
            if (!openTheFolder)
            {
                return;
            }

            // The "/select," argument makes Explorer open the folder with the exported file
            // highlighted; it runs only if the user chose the open-folder button.
            var argument = "/select, " + outputFileName;
            try
            {
                Process.Start("explorer", argument);
            }
            catch (Exception)
            {
                this.DialogProvider.ShowMessageBox(Properties.Resources.ExportOpenFolderErrorMessage, Properties.Resources.ExportMessageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Checking the toggle refreshes the report first if a sort happened since the last
        /// refresh, then switches to print layout; unchecking returns to normal layout. Both go
        /// through ReportViewerDisplayMode, which also resyncs ZoomLevel.
        /// </summary>
        private void tglPrintLayout_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked == true)
            {
                try
                {
                    if (this._isInvalidated)
                    {
                        this._reportViewer.RefreshReport();
                        this._isInvalidated = false;
                    }

                    this.ReportViewerDisplayMode = Microsoft.Reporting.WinForms.DisplayMode.PrintLayout;
                }
                catch
                {
                    MessageBox.Show("Report cannot be displayed in PrintLayout", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            else
            {
                try
                {
                    this.ReportViewerDisplayMode = Microsoft.Reporting.WinForms.DisplayMode.Normal;
                }
                catch
                {
                    MessageBox.Show("Report cannot be displayed in Normal", "WARNING", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Loads the stored settings into the viewer so the dialog opens with them, and keeps the
        /// dialog's result only when it closes with OK.
        /// </summary>
        private void btnPageSetup_Click(object sender, RoutedEventArgs e)
        {
            this._reportViewer.SetPageSettings(this.PageSettings);
            if (this._reportViewer.PageSetupDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.PageSettings = this._reportViewer.GetPageSettings();
            }
        }

        /// <summary>
        /// Continues the search started by btnFind_Click. The viewer reports "no search in
        /// progress" through an exception whose message is matched as text and shown as not found;
        /// other exceptions are swallowed without a message.
        /// </summary>
        private void btnFindNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.txbSearchText.Text))
                {
                    this._reportViewer.FindNext();
                }

            }
            catch (Exception ex)
            {
                if (ex.Message == "There is no search operation in progress.")
                {
                    this.DialogProvider.ShowMessageBox("String not found.", "SEARCH", MessageBoxButton.OK, MessageBoxImage.Information, null);
                }
            }
        }

        /// <summary>
        /// Searches from the viewer's current page. A return value of 0 means no match; otherwise
        /// the viewer moves to the page that was found.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txbSearchText.Text))
            {
                int pageFound = this._reportViewer.Find(this.txbSearchText.Text, this._reportViewer.CurrentPage);
                if (pageFound == 0)
                {

                    this.DialogProvider.ShowMessageBox("String not found.", "SEARCH", MessageBoxButton.OK, MessageBoxImage.Information, null);

                }
            }
        }

        /// <summary>
        /// Each navigation handler sets the viewer's page first and then reads it back into
        /// CurrentPage, so the bound page number and the availability flags follow what the viewer
        /// actually shows.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.TotalPages >= 1)
            {
                this._reportViewer.CurrentPage = 1;
                this.CurrentPage = this._reportViewer.CurrentPage;
            }
        }

        private void btnPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1; on page 1 the check 0 > 0 fails and nothing happens.
            if (this._reportViewer.CurrentPage - 1 > 0)
            {
                this._reportViewer.CurrentPage = this._reportViewer.CurrentPage - 1;
                this.CurrentPage = this._reportViewer.CurrentPage;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Bounded by TotalPages; on page 5 of 5, the check 6 <= 5 fails.
            if (this._reportViewer.CurrentPage + 1 <= this.TotalPages)
            {
                this._reportViewer.CurrentPage = this._reportViewer.CurrentPage + 1;
                this.CurrentPage = this._reportViewer.CurrentPage;
            }
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while no report is loaded, because TotalPages is still 0.
            if (this.TotalPages > 0)
            {
                this._reportViewer.CurrentPage = this.TotalPages;
                this.CurrentPage = this._reportViewer.CurrentPage;
            }

        }

        /// <summary>
        /// The toggle's new IsChecked state has already been applied when Click fires, so SortTable
        /// reads the updated direction.
        /// </summary>
        private void btnSort_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton)
            {
                SortTable();
            }
        }

        /// <summary>
        /// Re-sorts whenever the dropdown closes, even if the selection did not change, and
        /// rebuilds the report each time.
        /// </summary>
        private void cmbSortOrder2_DropDownClosed(object sender, EventArgs e)
        {
            SortTable();
        }

        private void cmbSortOrder1_DropDownClosed(object sender, EventArgs e)
        {
            SortTable();
        }


        #endregion

        #endregion
    }
}

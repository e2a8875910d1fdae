/*
 * Acts as the home view model for the data logger: it receives parsed measurements as an
 * IParserClient and stores each one as a GridViewItem in an observable collection shown by the
 * grid. Each activation calls Parser.Open, the parser calls back with data and connection events,
 * and the connection callbacks show error dialogs or swap the status image on the navigation bar.
 * Save writes the results to a fixed CSV file in the user's documents folder, Save As writes to a
 * file the user picks, and both go through SaveResults, which writes only the columns enabled in
 * ColumnSettings. Clear empties the collection, which also disables both save commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels;
using Valvabex.Instruments.DataLogger.Controls;

using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using USBPortLib;
using Valvabex.Instruments.DataLogger.Properties;
using System.Windows;

using log4net;
using System.Windows.Controls;

namespace Valvabex.Instruments.DataLogger.ViewModels
{
    /// <summary>
    /// MainWindow sets an instance of this class as the navigator's HomeViewModel, and
    /// SettingsViewModel reads its ColumnSettings from there.
    /// </summary>
    public class LogViewModel : DataLoggerViewModelBase, IParserClient
    {
        /// <summary>
        /// Readonly so bindings always see the same collection; clearing and adding change its
        /// contents, never the instance.
        /// </summary>
        private readonly ObservableCollection<GridViewItem> _results;

        #region AddCommands
        private RelayCommand _saveCommand;
        private RelayCommand _saveAsCommand;
        private RelayCommand _clearCommand;
        #endregion

        #region Variables
        private MeasurementParser _parser;
        #endregion

        #region Properties
        public ObservableCollection<GridViewItem> Results { get { return _results; } }
        private MeasurementParser Parser { get { return _parser; } set { _parser = value; } }


        private DataLoggerColumnSettings _ColumnSettings;
        public DataLoggerColumnSettings ColumnSettings
        {
            get
            {
                return _ColumnSettings;
            }

            set
            {
                // Compares by reference, so assigning the same settings object again raises no
                // notification.
                if (_ColumnSettings == value) return;

                _ColumnSettings = value;
                OnPropertyChanged("ColumnSettings");
            }
        }
        #endregion

        #region Constructors
        public LogViewModel(IViewModelsNavigation navigationController, IDialogService dialogService) : base(navigationController, dialogService)
        {
            _results = new ObservableCollection<GridViewItem>();

            // Loads the saved column choices from the user settings through the
            // DataLoggerColumnSettings constructor.
            ColumnSettings = new DataLoggerColumnSettings();
            // Passes this instance as the parser's client, so the parser's callbacks land in
            // DataParsed and the connection methods below.
            Parser = new MeasurementParser(this);
        }
        #endregion

        #region Methods

        protected override void OnActivated()
        {
            // Opens the parser before the base activation logic runs, and does so again on every
            // activation, not only the first.
            Init();
            base.OnActivated();
        }
        void Init()
        {
            Parser.Open();
        }

        /// <summary>
        /// Writes a header line and then one line per result, each field followed by the delimiter,
        /// including the last field on a line; a column appears only when its Show flag is true,
        /// and headers and values use the same order.
        /// </summary>
        private void SaveResults(StreamWriter writer)
        {
            string delimiter;
            bool isDecimalSeparatorPoint = (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ".");
            // Keeps the delimiter from clashing with decimal numbers: with a "." separator fields
            // are split by ",", while a culture that uses "," as its decimal separator gets ";".
            // For example, with only concentration and unit enabled under a "." culture, each row
            // reads concentration, comma, unit, comma, newline.
            delimiter = (isDecimalSeparatorPoint ? "," : ";");


            int idx;
            if (true == ColumnSettings.ShowSampleID)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.SampleIDColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowProtocol)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.ProtocolColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowConcentration)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.ConcentrationColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowUnit)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.UnitColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowStatus)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.StatusColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowTime)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.TimeColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowRawData)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.RawDataColumnHeader + delimiter);
            }
            // The low standard column takes the BlankColumnHeader resource as its heading, and the
            // high standard column below takes StandardColumnHeader.
            if (true == ColumnSettings.ShowLowStandard)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.BlankColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowHighStandard)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.StandardColumnHeader + delimiter);
            }
            if (true == ColumnSettings.ShowVolume)
            {
                writer.Write(Valvabex.Instruments.DataLogger.Properties.Resources.VolumeColumnHeader + delimiter);
            }
            // Ends the header line even when no column is enabled, in which case the output is
            // only empty lines.
            writer.Write(Environment.NewLine);

            // Reads Results by index while writing, so the collection must not change on another
            // thread while a save is running.
            for (idx = 0; idx < Results.Count; idx++)
            {
                if (true == ColumnSettings.ShowSampleID)
                {
                    writer.Write(Results[idx].SampleID + delimiter);
                }
                
                if (true == ColumnSettings.ShowProtocol)
                {
                    writer.Write(Results[idx].Protocol + delimiter);
                }
                if (true == ColumnSettings.ShowConcentration)
                {
                    writer.Write(Results[idx].Concentration + delimiter);
                }
                if (true == ColumnSettings.ShowUnit)
                {
                    writer.Write(Results[idx].Unit + delimiter);
                }
                if (true == ColumnSettings.ShowStatus)
                {
                    writer.Write(Results[idx].Status + delimiter);
                }
                if (true == ColumnSettings.ShowTime)
                {
                    // Time is formatted with ToString under the current culture, so the text
                    // depends on the machine's regional settings.
                    writer.Write(Results[idx].Time.ToString() + delimiter);
                }
                if (true == ColumnSettings.ShowRawData)
                {
                    writer.Write(Results[idx].RawData + delimiter);
                }
                if (true == ColumnSettings.ShowLowStandard)
                {
                    writer.Write(Results[idx].LowStandard + delimiter);
                }
                if (true == ColumnSettings.ShowHighStandard)
                {
                    writer.Write(Results[idx].HighStandard + delimiter);
                }
                if (true == ColumnSettings.ShowVolume)
                {
                    writer.Write(Results[idx].Volume + delimiter);
                }
                writer.Write(Environment.NewLine);
            }
        }
        #endregion

        #region Commands

        #region ClearCommand
        public ICommand ClearCommand
        {
            get
            {
                // Created lazily once on first read, so every binding gets the same command
                // instance.
                if (_clearCommand == null)
                {
                    _clearCommand = new RelayCommand(
                        param => this.ExecuteClear(param),
                        param => this.CanExecuteClear(param));
                }
                return _clearCommand;
            }
        }
        /// <summary>
        /// Clearing is always allowed, even when the list is already empty.
        /// </summary>
        public virtual bool CanExecuteClear(object parameter)
        {
            return true;
        }

       
        public virtual void ExecuteClear(object parameter)
        {
            // Emptying the collection makes CanExecuteSave and CanExecuteSaveAs return false until
            // new data arrives.
            _results.Clear();
        }
        #endregion
        #region SaveCommand
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(
                        param => this.ExecuteSave(param),
                        param => this.CanExecuteSave(param));
                }
                return _saveCommand;
            }
        }
        public virtual bool CanExecuteSave(object parameter)
        {
            // Saving is only offered when there is at least one result.
            return Results.Count > 0;
        }
        public virtual void ExecuteSave(object parameter)
        {
            // Resolves the current user's documents folder, so the fixed file name below lands in
            // a different place for each user.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            StreamWriter writer = null; 
            try
            {
                // StreamWriter with a path replaces any existing file of that name, so each Save
                // writes over the previous one.
                writer = new StreamWriter(path + "\\QuantusData.csv");
                SaveResults(writer);
            }
            catch (Exception e)
            {
               // Errors are not rethrown; they are shown to the user with the exception type name
               // as the dialog title.
               DialogService.ShowMessageBox(e.Message, e.GetType().Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            
            // The writer is closed after the try and catch, so it is closed whether or not
            // SaveResults succeeded.
            if (writer != null)
            {
                writer.Close();
            }
        }
        #endregion
        #region SaveAsCommand

        public ICommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand(
                        param => this.ExecuteSaveAs(param),
                        param => this.CanExecuteSaveAs(param));
                }
                return _saveAsCommand;
            }
        }
        public virtual bool CanExecuteSaveAs(object parameter)
        {
            return Results.Count > 0;
        }
        /// <summary>
        /// Offers .csv and .txt types; both get the same delimited content from SaveResults,
        /// whatever the extension.
        /// </summary>
        public virtual void ExecuteSaveAs(object parameter)
        {
            // Create SaveFileDialog
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "QuantusData"; // Default file name
            dlg.DefaultExt = ".csv"; // Default file extension
            dlg.Filter = "Comma Separated Values (*.csv)|*.csv|Text (*.txt)|*.txt"; // Filter files by extension

            
            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();
            // Process save file dialog box results 
            if (result == true)
            {
                // Save document 
                Stream stream = null;
                StreamWriter writer = null;
                // Nothing is written unless the dialog returned true, since ShowDialog gives null
                // or false when the user cancels.
                try
                {
                    // OpenFile opens the file the user chose, creating it or replacing an existing
                    // file.
                    stream = dlg.OpenFile();
                    writer = new StreamWriter(stream);
                    SaveResults(writer);
                }
                catch (Exception e)
                {
                    DialogService.ShowMessageBox(e.Message, e.GetType().Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
                finally
                {
                     // Closes the writer first so its buffered text is flushed into the stream,
                     // then closes the stream in case the writer was never created.
                     if (writer != null)
                    {
                        writer.Close();
                    }
                     if (stream != null)
                     {
                         stream.Close();
                     }
                }
            }
        }
        #endregion
        #endregion

        #region Method (Interface IParserClient)
        /// <summary>
        /// Parser callback for each decoded entry; adding to the observable collection notifies the
        /// grid, and SelfScrollDataGrid then scrolls the new row into view.
        /// </summary>
        public void DataParsed(DataEntry entry)
        {
            _results.Add(new GridViewItem(entry));
        }
        /// <summary>
        /// Both connection error callbacks use fixed English text instead of resources and pass
        /// this view model as the dialog's owner.
        /// </summary>
        public void ShowConnectionError()
        {
            DialogService.ShowMessageBox("Cannot connect to Quantus instrument.", "Connection Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, this);
        }

        public void ShowAnotherSoftwareConnectedError()
        {
            DialogService.ShowMessageBox("Another software is connected to Quantus instrument.", "Connection Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, this);
        }

        /// <summary>
        /// Expects NavigationController to be a DataLoggerNavigationController whose NavigationBar
        /// is already set, which MainWindow.Initialize does before navigating to this view.
        /// </summary>
        public void ChangeConnectionStatus(Boolean connected)
        {
            DataLoggerNavigationController ctrler = NavigationController as DataLoggerNavigationController;
            DataLoggerNavigationBar navigationBar = ctrler.NavigationBar;

            // Looks up the element named "statusImage" in the navigation bar's name scope; the
            // image must carry that exact name.
            Image buttonImage = navigationBar.FindName("statusImage") as Image;
            

            // Pack URIs point to image resources compiled into the QuantusSoftware assembly, one
            // for each connection state.
            if (connected)
            {
                buttonImage.Source = new BitmapImage(new Uri("/QuantusSoftware;component/Images/btn-connected.png", UriKind.Relative));
            }
            else
            {
                buttonImage.Source = new BitmapImage(new Uri("/QuantusSoftware;component/Images/btn-disconnected.png", UriKind.Relative));
            }
        }
        #endregion


    }
}

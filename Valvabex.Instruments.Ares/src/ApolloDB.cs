/*
 * Static gateway between the instrument software and the Portal database, used for connection
 * checks, reading sample and tray data, and exporting runs. Each database access builds a new
 * DatabaseContext from the shared connection string. The interactive calls run the database work
 * on a BackgroundWorker while a busy dialog is shown, then return what the worker left in captured
 * locals once DisplayDialogBox returns. A System.Timers.Timer started by StartTimer re-tests the
 * connection every configured interval, stores the outcome in IsConnected and raises
 * ConnectionStatusChecked. The static _connectionCheckDisabled flag makes a timer tick skip its
 * test while the connection string is being assigned or another test is running.
 */
using log4net;
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Portal.Model;
using Valvabex.Portal.Repository;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;

namespace Valvabex.Instruments.Ares
{
    public class ApolloDB
    {
        private static ILog Logger = Log.Initialize();
        /// <summary>
        /// Read by PopulatePositionTable, Save and GetTrayProcessing through ConnectionString, and
        /// used by CheckConnection and the timer check when no other string is passed.
        /// </summary>
        private static string _connectionString;
        /// <summary>
        /// While true, OnTimer returns without testing. The ConnectionString setter, OnTimer and
        /// TryConnect each set it for the length of their work.
        /// </summary>
        private static bool _connectionCheckDisabled;
        public static event EventHandler<EventArgs> ConnectionStatusChecked;
        private static Timer _timer;

        public static bool IsConnectionStatusCheckEnabled { get; set; }

        /// <summary>
        /// Stays null until the first timer check or an outside assignment, so null means the state
        /// is not yet known.
        /// </summary>
        public static bool? IsConnected { get; set; }

        public static IDialogService DialogService { get; set; }

        public static string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionCheckDisabled = true;
                if (_connectionString != value)
                {
                    _connectionString = value;
                }
                _connectionCheckDisabled = false;
            }
        }

        public static bool IsLastPortalUpdateFailed { get; internal set; }

        public static void StartTimer()
        {
            if (_timer == null)
            {
                _timer = new Timer();
                // The setting is in seconds and Timer.Interval is in milliseconds; for example 30
                // seconds becomes 30000.
                _timer.Interval = (int)TimeSpan.FromSeconds(Settings.Default.PortalCheckIntervalInSeconds).TotalMilliseconds;
                _timer.Elapsed += Timer_Elapsed;
            }

            // The timer is created once and then reused, so repeated calls neither add a second
            // Elapsed handler nor restart a timer that is already running.
            if (!_timer.Enabled)
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the check and the
        /// ConnectionStatusChecked handlers run off the UI thread.
        /// </summary>
        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnTimer();
        }

        public static void StopTimer()
        {
            // The instance is kept after stopping, so a later StartTimer resumes it with the same
            // interval and handler.
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        private static void OnTimer()
        {
            if (_connectionCheckDisabled || !IsConnectionStatusCheckEnabled)
            {
                return;
            }

            _connectionCheckDisabled = true;
            // IsConnected is written before the event is raised, so handlers read the new value.
            IsConnected = TryConnect(_connectionString);
            OnConnectionStatusChecked(EventArgs.Empty);
            _connectionCheckDisabled = false;
        }

        public static bool CheckConnection(string connectionString = null)
        {
            var res = false;

            var bgWorker = new BackgroundWorker();
            bgWorker.RunWorkerCompleted += (s, e) => { DialogService.CloseBusyIndicator(); };
            // A null argument falls back to the stored connection string.
            bgWorker.DoWork += (s, e) => { res = TryConnect(connectionString ?? _connectionString); };
            
            bgWorker.RunWorkerAsync();
            DialogService.DisplayDialogBox(DialogStatus.Busy, "", Resources.PortalConnectingDataContext);

            // res is assigned inside the worker, so the returned value depends on DisplayDialogBox
            // returning only after the completion handler has closed the busy indicator.
            return res;
        }

        private static bool TryConnect(string connectionString)
        {
            _connectionCheckDisabled = true;
            try
            {
                var context = new DatabaseContext(connectionString);
                var repositorySchema = new SchemaChangeRepository(context);
                // Any exception from building the context or testing the connection is logged and
                // reported as false instead of propagating.
                repositorySchema.TestConnection();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Failed testing connection", e);
            }
            finally
            {
                _connectionCheckDisabled = false;
            }
            return false;
        }

        public static Dictionary<int, SampleRecord> GetSamples(string barcodeFront, string barcodeBack)
        {
            var positionTable = new Dictionary<int, SampleRecord>();
            Exception err = null;

            // Exceptions thrown inside DoWork, such as the duplicate-position error, reach
            // RunWorkerCompleted as e.Error. They are kept in err and rethrown on the calling
            // thread.
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.RunWorkerCompleted += (s, e) =>
            {
                DialogService.CloseBusyIndicator();

                if (e.Error != null)
                {
                    err = e.Error;
                }
            };
            worker.DoWork += (s, e) =>
            {
                worker.ReportProgress(10);

                // Front-tray samples keep their SampleIndex as key and back-tray samples are
                // shifted by 24, so back index 3 becomes key 27. Both trays share one dictionary.
                PopulatePositionTable(positionTable,barcodeFront,0);
                
                PopulatePositionTable(positionTable, barcodeBack, 24);
            };

            worker.RunWorkerAsync();
            DialogService.DisplayDialogBox(DialogStatus.Busy, "", Resources.LoadingMessage);

            if (err != null)
            {
                Logger.Error($"Failed to process samples for front tray: {barcodeFront}, back tray: {barcodeBack}", err);
                throw err;
            }

            return positionTable;
        }

        private static void PopulatePositionTable(IDictionary<int,SampleRecord> positionTable, string barcode, int positionOffset)
        {
            // A null or empty barcode leaves the table unchanged, so one tray can be looked up on
            // its own.
            if (string.IsNullOrEmpty(barcode))
            {
                return;
            }

            // Both the scanned barcode and each record's labware barcode are upper-cased before
            // comparing, which makes the match case-insensitive.
            barcode = barcode.ToUpper();

            var context = new DatabaseContext(ConnectionString);
            var repositoryRun = new RunRepository(context);
            var run = repositoryRun.GetLatestRunByOutputLabwareBarcode(barcode);
            
            // When no run is found, or the latest run is not a sample run, the tray contributes no
            // entries.
            if (run == null || run.RunType != RunType.Sample)
            {
                return;
            }

            foreach (var sr in run.SampleRecords.Where(
                sr => !string.IsNullOrEmpty(sr.OutputPosition.LabwareBarcode) &&
                      sr.OutputPosition.LabwareBarcode.ToUpper() == barcode))
            {
                var index = sr.OutputPosition.SampleIndex + positionOffset;
                // Two records that map to the same key throw, so GetSamples never returns a table
                // where a later record has replaced an earlier one.
                if (positionTable.ContainsKey(index))
                {
                    throw new InvalidOperationException(
                        string.Format(Resources.PortalSamplePositionAlreadyExistError,
                            index, barcode));
                }

                positionTable.Add(index, sr);
            }
        }

        public static bool SaveRuns(Run[] runs, string methodName, string serialNo, bool showBusy)
        {
            // Without the busy dialog the save runs on the calling thread, and any exception is
            // logged and turned into false.
            if (!showBusy)
            {
                try
                {
                    Save(runs, methodName, serialNo);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error("Portal export failed", e);
                }

                return false;
            }

            var ok = true;
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    Logger.Error("Portal export failed", e.Error);
                    ok = false;
                }

                DialogService.CloseBusyIndicator();
            };
            worker.DoWork += (s, e) => { Save(runs, methodName, serialNo); };

            worker.RunWorkerAsync();
            DialogService.DisplayDialogBox(DialogStatus.Busy, "", Resources.ExportingToPortal);

            // ok is cleared only by the completion handler, so the result depends on
            // DisplayDialogBox waiting for that handler as well.
            return ok;
        }

        private static void Save(Run[] runs, string methodName, string serialNo)
        {
            // One repository and context are shared by all runs in the array.
            var repository = new RunRepository(new DatabaseContext(ConnectionString));
            foreach (var run in runs)
            {
                //add processing method data prior to saving the run 
                run.ProcessingMethodName = methodName;
                // The method name and serial number are set on every run, including runs that are
                // skipped below because they have no samples.
                run.InstrumentSerialNumber = serialNo;
                //Save runs with samples only
                if (run.SampleRecords.Any())
                {
                    Logger.InfoFormat("Exporting to Portal {0} sample records", run.SampleRecords.Count());
                    repository.Save(run);
                }
            }
        }

        public static TrayProcessing GetTrayProcessing(string barcode, out bool isSuccess)
        {
            // tray stays null when no sample run matches the barcode. That is not an error:
            // isSuccess is still true in that case.
            TrayProcessing tray = null;
            var success = false;

            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.RunWorkerCompleted += (s, e) =>
            {
                // Failure here means only an exception in DoWork. It is logged and also shown to
                // the user.
                success = e.Error == null;
                DialogService.CloseBusyIndicator();
                if (!success)
                {
                    Logger.Error("Failed to get data from Portal", e.Error);
                    Tools.ShowMessage(DialogService, Resources.FailedToRetrieveDataFromPortalError + e.Error.Message, AresConstants.ApplicationName, MessageBoxImage.Error);
                }
            };
            worker.DoWork += (s, e) =>
            {
                var context = new DatabaseContext(ConnectionString);
                worker.ReportProgress(10);

                var repositoryRun = new RunRepository(context);
                var run = repositoryRun.GetLatestRunByOutputLabwareBarcode(barcode);
                Logger.InfoFormat("Retrieved run for barcode {0}", barcode);
                Logger.Info(run);
                worker.ReportProgress(10);
                if (run != null && run.RunType == RunType.Sample)
                {
                    tray = new TrayProcessing();
                    tray.Barcode = barcode;
                    tray.DateModified = run.EndTime;
                    tray.Description = "none";
                    tray.KitID = run.KitCatalogNumber;
                    tray.Status = TrayStatus.LHPreprocessed;
                }
            };

            worker.RunWorkerAsync();
            DialogService.DisplayDialogBox(DialogStatus.Busy, "", Resources.LoadingMessage);
            // The out value is copied after the dialog returns, from the flag the completion
            // handler sets.
            isSuccess = success;
            return tray;
        }

        protected static void OnConnectionStatusChecked(EventArgs args)
        {
            // The handler is copied to a local before the null test so that an unsubscribe between
            // the test and the call cannot cause a null invocation. The sender is null because the
            // raising class is static.
            var handler = ConnectionStatusChecked;
            if (handler != null)
                handler(null, args);
        }
    }
}

/*
 * Hosts a WPF window for flashing firmware or FPGA images onto one USB-attached instrument,
 * provisioning its part number and resetting its NVS. Each button starts a BackgroundWorker whose
 * DoWork runs one operation and whose completion handler clears the busy flag and reports status;
 * firmware, FPGA and NVS-reset jobs share a completion handler that starts a diagnostics worker on
 * success. On load the window asserts local admin rights and stops the local Protocol Manager
 * service in the background; data loads and the Can* flags are re-raised only after that worker
 * completes, and closing the window restarts the service. Firmware goes through the Protocol
 * Manager when its endpoint answers, otherwise straight to the bootloader over USB. The busy flag,
 * the instrument controller and the Samba device field are shared by every job.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Globalization;

using Teltarex.AT91.SambaDeviceLibrary;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.FW;
using Valvabex.Generics.FW.Channels;
using Valvabex.Protocols;
using Valvabex.ProtocolManager;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Security;
using Valvabex.Security.Accounts;
using Valvabex.Sessions;
using Valvabex.StorageManager.Contracts;
using Valvabex.Utilities.Common;
using Valvabex.Utilities.IAdmin.Properties;
using ChannelFactory = Valvabex.Communication.ChannelFactory;
using SessionStatus = Valvabex.ProtocolManager.Contracts.SessionStatus;

namespace Valvabex.Utilities.IAdmin.UI
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor for the given device path; operations connect it lazily
        /// through InitializeInstrumentController, and OnClosing disconnects it.
        /// </summary>
        private readonly InstrumentController instrumentController;
        /// <summary>
        /// Assigned only by the direct-USB firmware path and kept after the upload, so the shared
        /// completion handler and OnClosing can close it.
        /// </summary>
        private SambaDevice sambaDevice;
        
        /// <summary>
        /// Each worker is recreated and wired in InitializeWorkers, which the constructor calls, so
        /// these initial instances are replaced before any button can start them.
        /// </summary>
        private BackgroundWorker workerProvision = new BackgroundWorker();
        private BackgroundWorker workerStopService = new BackgroundWorker();
        private BackgroundWorker workerUploadFW = new BackgroundWorker();
        private BackgroundWorker workerUploadFPGA = new BackgroundWorker();
        private BackgroundWorker workerResetNVS = new BackgroundWorker();

        /// <summary>
        /// Changed only through SetBusyFlag, which also re-raises the Can* properties; it gates
        /// every operation and blocks closing the window while true.
        /// </summary>
        private bool m_isBusy;
        /// <summary>
        /// Records which firmware path last ran, so DeviceDiagnostics knows whether to query
        /// through the Protocol Manager or the local controller.
        /// </summary>
        private bool usingServices;

        private bool _IsServiceTech;
        private PartNumberInfo _ProvisionedAs;
        private string _FileNameFW;
        private string _FileNameFPGA;
        private int _Progress;
        private string _StatusMessage;
        
        /// <summary>
        /// Filled once by InitializeData from the resource tables; ProvisionedAs is chosen from
        /// these entries.
        /// </summary>
        private ObservableCollection<PartNumberInfo> _PartNumbers = new ObservableCollection<PartNumberInfo>();

        #region Public Properties

        /// <summary>
        /// Gates both provisioning and NVS reset: the service must be stopped, the identity must be
        /// a service technician and no job may be running.
        /// </summary>
        public bool CanProvisionPN
        {
            get
            {
                return ServicesStopped && IsServiceTech && !m_isBusy;
            }

        }

        /// <summary>
        /// The file is checked on disk each time this is read, so a deleted image disables upload
        /// at the next change notification. Example: services stopped, an existing .bin selected
        /// and not busy gives true; any one failing gives false.
        /// </summary>
        public bool CanUploadFW
        {
            get
            {
                return ServicesStopped && !string.IsNullOrEmpty(FileNameFW) && !m_isBusy && System.IO.File.Exists(FileNameFW);
            }

        }

        /// <summary>
        /// Same test as CanUploadFW, applied to the FPGA image path.
        /// </summary>
        public bool CanUploadFPGA
        {
            get
            {
                return ServicesStopped && !string.IsNullOrEmpty(FileNameFPGA) && !m_isBusy && System.IO.File.Exists(FileNameFPGA);
            }

        }

        public bool IsServiceTech
        {
            get
            {
                return _IsServiceTech;
            }
            // Also notifies ServiceTechVisibility, which is derived from this value and has no
            // field of its own.
            private set
            {
                _IsServiceTech = value;
                OnPropertyChanged("IsServiceTech");
                OnPropertyChanged("ServiceTechVisibility");
            }
        }

        public ObservableCollection<PartNumberInfo> PartNumbers
        {
            get
            {
                return _PartNumbers;
            }
            private set
            {
                _PartNumbers = value;
                OnPropertyChanged("PartNumbers");
            }
        }

        public PartNumberInfo ProvisionedAs
        {
            get
            {
                return _ProvisionedAs;
            }
            set
            {
                _ProvisionedAs = value;
                OnPropertyChanged("ProvisionedAs");
            }
        }

        public string FileNameFW
        {
            get
            {
                return _FileNameFW;
            }
            // Raises CanUploadFW too, since that property depends on this path.
            set
            {
                _FileNameFW = value;
                OnPropertyChanged("FileNameFW");
                OnPropertyChanged("CanUploadFW");
            }
        }

        public string FileNameFPGA
        {
            get
            {
                return _FileNameFPGA;
            }
            // Raises CanUploadFPGA too, since that property depends on this path.
            set
            {
                _FileNameFPGA = value;
                OnPropertyChanged("FileNameFPGA");
                OnPropertyChanged("CanUploadFPGA");
            }
        }
        
        public int Progress
        {
            get
            {
                return _Progress;
            }
            // Fed with 0–100 values both by the Samba progress handler and by Manager_OnProgress,
            // which scales its fraction by 100 first.
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the technician-only controls' layout space when they are
        /// not shown.
        /// </summary>
        public Visibility ServiceTechVisibility
        {
            get
            {
                if (IsServiceTech)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public string StatusMessage
        {
            get
            {
                return _StatusMessage;
            }
            set
            {
                _StatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Set only by the stop-service completion handler; it stays false until that worker
        /// finishes, which keeps every operation disabled during startup.
        /// </summary>
        public bool ServicesStopped
        {
            get;
            private set;
        }

        #endregion
        

        /// <summary>
        /// Workers are wired before InitializeComponent, and DataContext is the window itself so
        /// XAML bindings resolve to these properties; path goes through
        /// Validations.NotNullNorWhiteSpace before the controller is built.
        /// </summary>
        internal MainWindow(string path)
        {
            Validations.NotNullNorWhiteSpace(path, "Invalid device path");

            this.instrumentController = new InstrumentController(path);
            this.InitializeWorkers();
            this.InitializeComponent();
            this.DataContext = this;
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises on the caller's thread; property setters here are called both from the UI thread
        /// and from worker threads.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Library-wide Samba status, written to the debug log only; attached in InitializeWorkers.
        /// </summary>
        private void SambaDevices_StatusChanged(object sender, ProgressChangedEventArgs e)
        {
            LogManager.Log.Debug(e.UserState.ToString());
        }

        /// <summary>
        /// Handles progress during a direct USB upload; ProgressPercentage is used as is, so 42
        /// gives "Loading firmware - 42% complete" and a bar value of 42.
        /// </summary>
        private void sambaDevice_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int progress = e.ProgressPercentage;
            this.StatusMessage = string.Format("Loading firmware - {0}% complete", progress);
            this.Progress = progress;
        }

        private void sambaDevice_DebugMessageSent(object sender, ProgressChangedEventArgs e)
        {
            LogManager.Log.Debug(e.UserState.ToString());
        }

        #endregion

        #region Flashing

        /// <summary>
        /// Runs on workerUploadFPGA and is reported by the shared completion handler, which clears
        /// busy.
        /// </summary>
        private void UploadFPGA()
        {
            if (!this.CanUploadFPGA)
                return;

            // Passes only when the Protocol Manager endpoint is unreachable: AssertServerIsReady
            // returns false only on EndpointNotFoundException, returns true (making this check
            // throw) when the server answers, and rethrows other errors. That call already sets
            // busy itself.
            Validations.IsTrue(AssertServerIsReady() != true, "Valvabex Protocol Manager is running, please stop it first.");
            this.SetBusyFlag(true);

            // Search for device
            this.StatusMessage = "Searching for device...";
            // Connects the controller only if not yet connected, then writes the FPGA image and
            // has the controller print the firmware versions.
            this.InitializeInstrumentController();
            this.instrumentController.WriteFPGA(this.FileNameFPGA);
            this.instrumentController.PrintFirmwareVersions();
        }


        /// <summary>
        /// Zeroes Progress both when a job starts and when it ends, and re-raises all three Can*
        /// properties so bound controls re-evaluate.
        /// </summary>
        private void SetBusyFlag(bool busy)
        {
            this.m_isBusy = busy;
            this.Progress = 0;
            this.OnPropertyChanged("CanUploadFW");
            this.OnPropertyChanged("CanUploadFPGA");
            this.OnPropertyChanged("CanProvisionPN");
        }

        

        /// <summary>
        /// Runs on workerUploadFW. AssertServerIsReady picks the path: with the Protocol Manager
        /// answering, exactly one device and no open sessions it runs the ProgramFirmware protocol
        /// there; when the endpoint is missing it drives the bootloader over USB; any other error
        /// in that check leaves the worker with that exception.
        /// </summary>
        private void UploadFirmware()
        {
            if (!this.CanUploadFW)
                return;

            this.SetBusyFlag(true);

            this.StatusMessage = "Ensuring TELTAREX bootloader driver is present...";

            Client PM = null;
            StorageManager.Client SM = null;

            if (AssertServerIsReady())
            {
                try
                {
                    // Update via Protocol Manager
                    PM = new Client(ClientAttributes.DisableAutoRPC);
                    SM = new StorageManager.Client();

                    // Create dummy session
                    this.CreateGenericSessionFor(PM);

                    StoredItem itm;
                    // Loads the stored ProgramFirmware protocol by its name-derived GUID; the
                    // whole image file is read into memory and added Base64-encoded as the
                    // Base64Image parameter.
                    SM.Retrieve(GuidFactory.FromString(typeof(IProtocol), "ProgramFirmware"), out itm);

                    Protocol protocol = itm.As<Protocol>();
                    protocol.MetaData.Execution.RequiredParameters.AddAsParameter("Base64Image", Base64.Encode(System.IO.File.ReadAllBytes(this.FileNameFW)));

                    // The sink subscribes itself to the client's event log in its constructor and
                    // forwards Message and Progress events to the status bar; no reference to it
                    // is kept here.
                    new EventSink(this, PM.Events);

                    this.StatusMessage = "Preparing to write firmware image...";

                    System.Guid ExecID_;
                    PM.Execute(protocol, out ExecID_);

                    // Blocks this worker thread until the workflow reports Finalized.
                    PM.Events.EventLog.WorkflowNotifications.WaitOne(WorkflowStatus.Finalized);

                    // Marks the service path so the diagnostics after a successful job query
                    // devices through the Protocol Manager.
                    this.usingServices = true;
                    // Shows the reboot prompt on the UI thread and waits, before the success audit
                    // record is written.
                    this.Manager_OnRebootRequest();

                    AuditRecordManager.Create(Valvabex.Utilities.IAdmin.Properties.Resources.AuditOperationFWUpdate, this.FileNameFW, AuditItemOperationResult.Success);
                }
                catch(Exception exc)
                {
                    // A failure is audited and shown, then rethrown so the shared completion
                    // handler receives it as e.Error.
                    AuditRecordManager.Create(Valvabex.Utilities.IAdmin.Properties.Resources.AuditOperationFWUpdate, this.FileNameFW, AuditItemOperationResult.Failure);
                    this.StatusMessage = exc.Message;
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike, closing whichever clients were created
                    // before any exception.
                    if (PM != null)
                    {
                        PM.Terminate();
                        PM.Disconnect();
                    }

                    if (SM != null)
                    {
                        SM.Disconnect();
                    }
                }
            }
            else 
            {
                this.usingServices = false;

                this.StatusMessage = "Searching for device...";

                try
                {
                    // Best effort: opens the USB channel, sends an NVS read carrying the
                    // protocol-termination notification, then asks the firmware to switch to the
                    // embedded loader; any exception is only logged and the device search below
                    // still runs.
                    var channel = ChannelFactory.Connect("USB", ConnectionAttributes.DisableChannelIOValidation);

                    channel.SendAndWaitForCompletion(this.GetChannelInitializationCommand());
                    Manager.TrySetFWLoader(channel, Valvabex.Communication.Structures.SetFlashAccess.FlashAccessType.Embedded);
                }
                catch(Exception exc)
                {
                    // Ignore if we could not take over the device... maybe something else has taken it over?
                    Generics.Log.Initialize().Warn(exc.Message);
                }

                // Polls up to 15 times with a one-second sleep after each try, giving the
                // bootloader about 15 seconds to enumerate. Example: found on try 3 exits after
                // three sleeps; never found ends with attempts at 16 and sambaDevice null.
                int attempts = 1;
                do // Wait until device is searchable, usually Windows will load its stuff after a few seconds
                {
                    LogManager.Log.Debug(string.Format("Searching for Samba device, attempt #{0} of {1}", attempts, 15));

                    this.sambaDevice = SambaDevices.GetFirstDevice();
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                    attempts++;
                } while (this.sambaDevice == null && attempts <= 15);

                // This message does not contain the Teltarex "device not found" text, so
                // worker_RunWorkerCompleted shows no reboot prompt for it.
                if (this.sambaDevice == null)
                    throw new Exception("No Devices Found");

                try
                {
                    // Start update
                    this.StatusMessage = "Initializing firmware...";

                    // Handlers are attached before Open so progress from the whole update reaches
                    // the status bar; the completion handler detaches them after a successful job.
                    this.sambaDevice.ProgressChanged += new EventHandler<ProgressChangedEventArgs>(sambaDevice_ProgressChanged);
                    this.sambaDevice.DebugMessageSent += new EventHandler<ProgressChangedEventArgs>(sambaDevice_DebugMessageSent);

                    this.sambaDevice.Open();
                    this.sambaDevice.UpdateFW(this.FileNameFW, FWLoaderAttributes.ResetAfterLoad);
                }
                catch (Exception e)
                {
                    LogManager.Log.Error("Error while updating firmware", e);
                    throw e;
                }
                finally
                {
                    // Closes the device on success and failure; close errors are logged, not
                    // rethrown, so the original exception still reaches the worker.
                    this.TryCloseSambaDevice();
                }
            }
        }

        /// <summary>
        /// Called from the shared completion handler on the UI thread, so the modal box can be
        /// owned by this window.
        /// </summary>
        private void PromptRebootRetry()
        {
            MessageBox.Show(
                this
                , "Please reboot the instrument and try again."
                , "Reboot request"
                , MessageBoxButton.OK
                , MessageBoxImage.Warning);
        }

        /// <summary>
        /// Returns true when the Protocol Manager answers with exactly one device and no active
        /// sessions, false only when its endpoint cannot be reached, and shows then rethrows any
        /// other error. It leaves busy set; callers clear it in their completion handlers.
        /// </summary>
        private bool AssertServerIsReady()
        {
            Client PM = null;

            try
            {
                this.SetBusyFlag(true);
                this.StatusMessage = "Checking server status...";

                // Check server - leave this here fore the stop/start service call to make sense
                PM = new Client(ClientAttributes.DisableAutoRPC);

                DeviceList DEVICES;
                DEVICES = PM.EnumerateDevices();

                // Together these pass only for a count of exactly one: two devices fail the first
                // with the more specific message, zero devices fail the second.
                Validations.IsTrue(DEVICES.Count <= 1, "Multiple devices detected, please remove all but one.", true);
                Validations.IsTrue(DEVICES.Count == 1, "Device not found: is it turned off or disconnected?", true);

                // With one device present, an existing session makes this throw, and no session
                // leads to a generic one being opened on this client.
                this.AssertStatusSessions(PM);

                return true;
            }
            catch (EndpointNotFoundException)
            {
                return false;
            }
            catch (Exception exc)
            {
                this.StatusMessage = exc.Message;
                throw;
            }
            finally
            {
                // The client is terminated and disconnected on every exit, including the false
                // return.
                if (PM != null)
                {
                    PM.Terminate();
                    PM.Disconnect();
                }
            }
        }

        /// <summary>
        /// With no sessions it opens a generic one on the given client; otherwise it throws naming
        /// every managed product holding a session, e.g. sessions for products A and B give "busy
        /// with 'A B'".
        /// </summary>
        private void AssertStatusSessions(Client Client)
        {
            this.StatusMessage = "Checking sessions...";

            SessionContexts CONTEXTS;
            Client.EnumerateSessions(out CONTEXTS);

            Exception EXCEPTION = null;
            int count = CONTEXTS.Count;

            if (count == 0)
            {
                this.CreateGenericSessionFor(Client);
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                foreach (var context in CONTEXTS)
                {
                    sb.Append(context.Value.Properties.ManagedProduct.Name + " ");
                }

                throw new InvalidOperationException(string.Format("Aborted: Server is currently busy with '{0}'.\r\nPlease close all active sessions.", sb.ToString().Trim()));
            }

            if (EXCEPTION != null)
                throw EXCEPTION;
        }

        /// <summary>
        /// Opens a session for the USB platform product; the returned session ID and status are not
        /// used.
        /// </summary>
        private void CreateGenericSessionFor(Client Client)
        {
            SessionProperties pars = new SessionProperties();
            pars.ManagedProduct = Valvabex.Products.ProductFactory.GetPlatformProduct("USB");
            Guid SessionID;
            SessionStatus SessionStatus;

            Client.Connect(pars, out SessionID, out SessionStatus);
        }

        /// <summary>
        /// Runs on a follow-up worker after a successful job and lists the device parameters, or
        /// shows an error box when none are found. The local path waits five seconds in all, then
        /// reads through the controller; the service path asks the Protocol Manager.
        /// </summary>
        private void DeviceDiagnostics()
        {
            this.StatusMessage = "Querying and restarting instrument, one moment please...";
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));

            IParameters PARAMETERS = null;

            if(!this.usingServices)
            {
                System.Threading.Thread.Sleep(3000);
                // InitializeInstrumentController does nothing while Connected is true, so the
                // second call reconnects only if reading left the controller disconnected.
                this.InitializeInstrumentController();

                PARAMETERS = this.instrumentController.GetParameters();
                this.InitializeInstrumentController();
            } else {
                try
                {
                    var PM = new Client(ClientAttributes.DisableAutoRPC);
                    
                    // At most 8 rounds: an empty device list waits 3 s and a device without
                    // properties waits 1 s, so the loop gives up after about 24 s at worst.
                    // Example: no device twice, then a ready device, ends after 6 s with its
                    // properties.
                    int attempts = 8;
                    while (PARAMETERS == null && attempts > 0)
                    {
                        PM.RefreshDiscovery();
                  
                        attempts--;

                        var DEVICES = PM.EnumerateDevices();

                        if (DEVICES.Count == 0)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(3));
                            continue;
                        }
                        else if (DEVICES[0].Properties.Count == 0)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                            continue;
                        }

                        PARAMETERS = DEVICES[0].Properties;
                    }
                }
                catch {
                    // Any failure on the Protocol Manager path, including creating the client,
                    // falls back to a direct Manager.Query.
                    PARAMETERS = Manager.Query(true);
                }
            }

            if(PARAMETERS == null || PARAMETERS.Count == 0)
            {
                MessageBox.Show(
                    "Diagnostics failure, device unreachable!"
                    , "Failure"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Error
                );

                return;
            }
            
            // Lists each parameter whose value is not an array and whose string form is not blank,
            // passing that string through Left(32, "...") to shorten long values.
            StringBuilder sb = new StringBuilder();

            foreach (IParameter p in PARAMETERS.Values)
            {
                if (p.Value.GetType().IsArray || string.IsNullOrWhiteSpace(p.AsString))
                    continue;

                sb.AppendFormat("   {0} = {1}                         \r\n", p.Name, p.AsString.Left(32, "..."));
            }

            // This runs on a worker thread, so these message boxes have no owner window.
            MessageBox.Show(
                sb.ToString()
                , "Diagnostics"
                , MessageBoxButton.OK
                , MessageBoxImage.Information
            );
        }

        /// <summary>
        /// Does nothing when no device was found or it is not open, and only logs close errors, so
        /// it can run from finally blocks and from OnClosing.
        /// </summary>
        private void TryCloseSambaDevice()
        {
            try
            {
                if (this.sambaDevice != null && this.sambaDevice.IsOpen)
                {
                    this.sambaDevice.Close();
                }
            }
            catch (Exception innerEx)
            {
                LogManager.Log.Warn("Error while closing 'Samba' device", innerEx);
            }
        }

        #endregion

        #region NVS Provisioning

        /// <summary>
        /// Runs on workerProvision, whose own completion handler reports status and clears busy;
        /// provisioning is not followed by diagnostics.
        /// </summary>
        private void ProvisionPN()
        {

            if (!CanProvisionPN) return;
            this.SetBusyFlag(true);

            // Busy is set before this check so the buttons stay disabled while it runs. Exceptions
            // caught below are logged and rethrown, so they reach endEvent.Error.
            Validations.IsTrue(this.AssertServerIsReady() != true, "Valvabex Protocol Manager is running, please stop it first.");
            // Proceeds only when the Protocol Manager endpoint is unreachable, as enforced by the
            // check above.
            this.StatusMessage = string.Format("Provisioning Instrument as '{0}'...", this.ProvisionedAs);

            NonVolatileStorageID NVSID;

            try
            {
                this.InitializeInstrumentController();
                
                // Writes the selected entry's part number, then reads the part number back through
                // the same NVS manager.
                this.instrumentController.NVSManager.SetPartNumber(this.ProvisionedAs.PartNumber);
                this.instrumentController.NVSManager.GetPartNumber(out NVSID);
            }
            catch (Exception exc)
            {
                this.StatusMessage = exc.Message;
                LogManager.Log.Error("Error while provisioning part number", exc);
                throw;
            }
        }

        /// <summary>
        /// ResetNVS logs its exceptions and rethrows them, so worker_RunWorkerCompleted sees the Error
        /// and runs no diagnostics.
        /// </summary>
        private void ResetNVS()
        {

            // Shares the CanProvisionPN gate with provisioning, and the confirmation prompt has
            // already run on the UI thread before this worker started.
            if (!CanProvisionPN) return;
            this.SetBusyFlag(true);

            this.StatusMessage = "Resetting instrument NVS...";

            try
            {
                this.InitializeInstrumentController();
                this.instrumentController.NVSManager.Reset();
            }
            catch (Exception exc)
            {
                this.StatusMessage = exc.Message;
                LogManager.Log.Error("Error while resetting instrument NVS", exc);
                throw;
            }
        }

        #endregion


        #region Initialization

        /// <summary>
        /// Called on worker threads by the firmware paths, so the prompt is marshalled to the UI
        /// thread with a blocking Invoke; the caller waits until OK is clicked and then three more
        /// seconds.
        /// </summary>
        private void Manager_OnRebootRequest()
        {
            this.Dispatcher.Invoke((Action)delegate()
            {
                MessageBox.Show(
                    this
                    , "Please reboot the instrument, then proceed by clicking on 'OK'."
                    , "Reboot request"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Warning);

                this.StatusMessage = "Waiting for instrument...";
            });

            Thread.Sleep(3000);
        }

        /// <summary>
        /// Takes percent as a fraction: 0.427 rounds to 43, giving "Programming - 43% complete". It
        /// never asks for an abort.
        /// </summary>
        private void Manager_OnProgress(bool valid, double percent, string message, out bool abort)
        {
            this.Progress = (int)Math.Round(percent * 100);
            this.StatusMessage = string.Format(message + " - {0}% complete",  this.Progress);

            abort = false;
        }

        /// <summary>
        /// Connects lazily; every operation calls it, and repeated calls do nothing while Connected
        /// is true.
        /// </summary>
        private void InitializeInstrumentController() 
        {
            if (instrumentController.Connected)
                return;

            this.instrumentController.Initialize();
        }
        
        /// <summary>
        /// Runs on the UI thread after the stop-service worker, whether or not the service stopped.
        /// It hooks the static FW Manager events, sets the technician flag from the current
        /// identity's roles, builds the part list, reads the instrument's part number and restores
        /// the last image paths.
        /// </summary>
        private void InitializeData()
        {
            Generics.FW.Manager.OnProgress += new ProgressDelegate(Manager_OnProgress);
            Generics.FW.Manager.OnRebootRequest += new WaitOnRebootDelegate(Manager_OnRebootRequest);

            this.IsServiceTech = new Identity().Roles.HasFlag(ValvabexRoles.ValvabexServiceTechnicians);

            ResourceSet partNames = InventoryPartNames.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            ResourceSet partNumbers = InventoryPartNumbers.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);

            // Entries are sorted by resource key, and each key is looked up in the part-number
            // table to pair a name with its number.
            foreach (DictionaryEntry de in partNames.Cast<DictionaryEntry>().OrderBy(d => d.Key))
            {
                this.PartNumbers.Add(new PartNumberInfo((string)de.Key, (string)de.Value, partNumbers.GetString((string)de.Key)));
            }

            try
            {
                // A connect or read failure only sets the status; on success the match ignores
                // case and surrounding spaces, and no match leaves ProvisionedAs null.
                this.InitializeInstrumentController();

                NonVolatileStorageID id;
                string part_number_str = this.instrumentController.NVSManager.GetPartNumber(out id);

                this.ProvisionedAs = this.PartNumbers.FirstOrDefault(p => p.PartNumber.Trim().ToLower() == part_number_str.Trim().ToLower());
            }
            catch (Exception ex)
            {
                LogManager.Log.Warn("Error while retrieving instrument part number", ex);
                this.StatusMessage = ex.Message;
            }

            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            this.Title = string.Format("Valvabex Instrument Programmer - {0}", versionInfo.ProductVersion);

            // Paths saved by the browse handlers come back here through the setters, so the Can*
            // flags update, including the file-exists check.
            object o = LocalRegistry.Tools.GetValue("DefaultImageFW");
            if(o != null)
                this.FileNameFW = o.ToString();
            o = LocalRegistry.Tools.GetValue("DefaultImageFPGA");
            if (o != null)
                this.FileNameFPGA = o.ToString();
        }

        /// <summary>
        /// Provisioning gets its own completion handler, while FPGA, firmware and NVS reset share
        /// worker_RunWorkerCompleted, which starts diagnostics on success.
        /// </summary>
        private void InitializeWorkers()
        {
            // Worker Provision
            this.workerProvision = new BackgroundWorker();
            this.workerProvision.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs endEvent)
            {
                this.StatusMessage = endEvent.Error != null ? endEvent.Error.Message : "Done.";
                this.SetBusyFlag(false);
            };
            this.workerProvision.DoWork += delegate(object s, DoWorkEventArgs startEvent)
            {
                this.ProvisionPN();
            };

            // Worker Stop Service
            this.workerStopService = new BackgroundWorker();
            this.workerStopService.DoWork += new DoWorkEventHandler(workerStopService_DoWork);
            this.workerStopService.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerStopService_RunWorkerCompleted);
            
            // Worker FPGA
            this.workerUploadFPGA = new BackgroundWorker();
            this.workerUploadFPGA.DoWork += delegate(object s, DoWorkEventArgs startEvent)
            {
                this.UploadFPGA();
            };
            this.workerUploadFPGA.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        
            // Worker FW
            this.workerUploadFW = new BackgroundWorker();
            this.workerUploadFW.DoWork += delegate(object s, DoWorkEventArgs startEvent)
            {
                this.UploadFirmware();
            };
            this.workerUploadFW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        
            // Worker NVS Reset
            this.workerResetNVS = new BackgroundWorker();
            this.workerResetNVS.DoWork += delegate(object s, DoWorkEventArgs startEvent) 
            {
                this.ResetNVS();
            };
            this.workerResetNVS.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // Samba Events
            SambaDevices.StatusChanged += new EventHandler<ProgressChangedEventArgs>(SambaDevices_StatusChanged);
        }

        #endregion

        #region Event Sink

        /// <FOR_REFERENCE>
        /// Event Sink class, we use it to act as an event handler for ProtocolManager events. This class will register
        /// against a Client to receive event messages and process them.
        /// </FOR_REFERENCE>
        private class EventSink : EventSub
        {
            private readonly ClientEvents m_EventsSource;
            private readonly MainWindow m_Host;
            
            /// <summary>
            /// Subscribes for every event type at construction; the finalizer unsubscribes, so the
            /// subscription lasts until this object is collected.
            /// </summary>
            public EventSink(MainWindow Host, ClientEvents Events)
            {
                this.m_Host = Host;
                this.m_EventsSource = Events;

                this.m_EventsSource.EventLog.Subscribe(EventType.All, this);
            }

            ~EventSink()
            {
                this.m_EventsSource.EventLog.Unsubscribe(EventType.All, this);
            }

            /// <summary>
            /// Message events replace the status text; Progress arrives as 0–100 and is divided by
            /// 100 because Manager_OnProgress expects a fraction, so 60 shows "Programming - 60%
            /// complete". Other types are ignored.
            /// </summary>
            protected override void EventHandler(object Sender, EventType Type, Event Payload)
            {
                switch (Type)
                {
                    case EventType.Message:
                        this.m_Host.StatusMessage = (Payload.Content as TimeStampedMessage).Message;
                        break;
                    case EventType.Progress:
                        bool abort;
                        this.m_Host.Manager_OnProgress(true, (Payload.Content as TimeStampedProgress).PercentageComplete / 100.0, "Programming", out abort);
                        break;
                }
            }
        }

        #endregion

        #region UI Handlers

        #region Background Jobs
        /// <summary>
        /// Starting a BackgroundWorker that is still running throws InvalidOperationException, so a
        /// new start must wait until the previous run completes.
        /// </summary>
        private void btnProvisionPN_Click(object sender, RoutedEventArgs e)
        {
            this.workerProvision.RunWorkerAsync();
        }

        /// <summary>
        /// The reset worker starts only when the ResetNVSPrompt confirmation is answered with OK.
        /// </summary>
        private void btnResetNVS_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(
                this
                , Valvabex.Utilities.IAdmin.Properties.Resources.ResetNVSPrompt
                , "Reset NVS?"
                , MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                this.workerResetNVS.RunWorkerAsync();
            }
        }

        private void btnUploadFW_Click(object sender, RoutedEventArgs e)
        {
            this.workerUploadFW.RunWorkerAsync();
        }

        private void btnUploadFPGA_Click(object sender, RoutedEventArgs e)
        {
            this.workerUploadFPGA.RunWorkerAsync();
        }

        #endregion
        
        #region Browse Dialogs

        /// <summary>
        /// Choosing a file updates FileNameFW, and with it CanUploadFW, and stores it as the
        /// default for the next start; a failed registry write is ignored and cancelling keeps the
        /// old path.
        /// </summary>
        private void btnBrowseFW_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Firmware Files|*.bin";

            if (dialog.ShowDialog().Value)
            {
                FileNameFW = dialog.FileName;

                try
                {
                    Generics.LocalRegistry.Tools.SetValue("DefaultImageFW", FileNameFW);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Accepts .rpd and .fpga files, with the same saving and ignoring rules as the firmware
        /// browse.
        /// </summary>
        private void btnBrowseFPGA_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "FPGA Files|*.rpd;*.fpga";

            if (dialog.ShowDialog().Value)
            {
                FileNameFPGA = dialog.FileName;

                try
                {
                    Generics.LocalRegistry.Tools.SetValue("DefaultImageFPGA", FileNameFPGA);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Window

        /// <summary>
        /// Checks admin rights first; if that or starting the stop-service worker throws, the error
        /// is logged and shown and the window closes. The Can* flags are raised now so controls
        /// start disabled while ServicesStopped is false.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountManager.AssertLocalAdmin(); // Assert we have administrator permissions

                
                this.OnPropertyChanged("CanUploadFW");
                this.OnPropertyChanged("CanUploadFPGA");
                this.OnPropertyChanged("CanProvisionPN");

                this.workerStopService.RunWorkerAsync();
            }
            catch (Exception exc)
            {
                string message = "Error while showing Instrument Admin Window";
                LogManager.Log.Error(message, exc);
                MessageBox.Show(string.Format("{0}.\n{1}", message, exc.Message), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }
        }

        #endregion

        #region Service Controller calls

        /// <summary>
        /// Runs off the UI thread; the Boolean returned by StopLocalService becomes e.Result.
        /// </summary>
        private void workerStopService_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Program.protocolHelper.StopLocalService();
        }

        /// <summary>
        /// An exception or a false result leaves ServicesStopped false, which keeps every operation
        /// disabled; data is loaded in either case.
        /// </summary>
        private void workerStopService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.ServicesStopped = false;
                LogManager.Log.Error("Error while stopping Protocol Manager service", e.Error);
            }
            else
            {
                this.ServicesStopped = (bool)e.Result;
            }

            if (!this.ServicesStopped)
            {
                this.StatusMessage = "Unable to stop Valvabex Protocol Manager";
            }

            // Initialize types info
            this.InitializeData();

            // Flag
            this.OnPropertyChanged("CanUploadFW");
            this.OnPropertyChanged("CanUploadFPGA");
            this.OnPropertyChanged("CanProvisionPN");
        }


        #endregion

        #region Misc

        /// <summary>
        /// Refuses to close while a job runs; otherwise it closes the Samba device, disconnects the
        /// controller and restarts the local Protocol Manager service that Window_Loaded stopped.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            
            if (this.m_isBusy)
            {
                MessageBox.Show("Programming is in progress, please try again later.", "Busy", MessageBoxButton.OK, MessageBoxImage.Warning);
                e.Cancel = true;
                return;
            }

            this.TryCloseSambaDevice();

            this.instrumentController?.Disconnect();

            Program.protocolHelper.StartLocalService();
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Builds an NVS read command and appends the string form of an EnableProtocolTermination
        /// notification to its sq0 field, so one send carries both when the USB channel is taken
        /// over.
        /// </summary>
        private Communication.Structures.ICommandStructure GetChannelInitializationCommand()
        {
            Communication.Structures.GetNonVolatileStorage nvs = new Communication.Structures.GetNonVolatileStorage();

            Communication.Structures.ControlNotificationCommand controlNotification = new Communication.Structures.ControlNotificationCommand();
            controlNotification.Notification = Communication.Structures.ControlNotification.EnableProtocolTermination;
            nvs.sq0 += controlNotification.ToString();

            return nvs;
        }

        /// <summary>
        /// Shared completion handler for the firmware, FPGA and NVS reset jobs. The reboot prompt
        /// appears only for an error whose message contains "'&lt;DeviceTeltarex name&gt;' device not
        /// found". On success, diagnostics run on a fresh worker, and that worker's completion
        /// writes the final status.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Busy is cleared before any prompt or diagnostics, so operations can be enabled again
            // while diagnostics still run.
            this.SetBusyFlag(false);

            if (e.Error != null)
            {
                this.StatusMessage = e.Error.Message;

                var dev = new Generics.FW.Devices.DeviceTeltarex();
                string errMessage = string.Format("'{0}' device not found", dev.Name);

                if (e.Error.Message.Contains(errMessage))
                {
                    this.PromptRebootRetry();
                }
            }
            else
            {
                // Only the direct USB firmware path assigns sambaDevice; here the device is closed
                // and its progress and debug handlers removed.
                if (this.sambaDevice != null)
                {
                    this.sambaDevice.Close();
                    this.sambaDevice.ProgressChanged -= new EventHandler<ProgressChangedEventArgs>(sambaDevice_ProgressChanged);
                    this.sambaDevice.DebugMessageSent -= new EventHandler<ProgressChangedEventArgs>(sambaDevice_DebugMessageSent);
                }

                // Diagnostics sleep and poll for several seconds, so they run on a new worker
                // instead of in this UI-thread handler; its result only sets the status, and busy
                // stays cleared meanwhile.
                var worker = new BackgroundWorker();
                worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs endEvent)
                {
                    this.StatusMessage = endEvent.Error != null ? endEvent.Error.Message : "Done.";
                };
                worker.DoWork += delegate(object s, DoWorkEventArgs startEvent)
                {
                    this.DeviceDiagnostics();
                };

                worker.RunWorkerAsync();
            }
        }
        #endregion

        #endregion

    }
}

/*
 * Runs a WPF window that provisions an instrument's part number, resets its non-volatile storage
 * and uploads firmware or FPGA images. On load it checks for local admin rights and stops the
 * local protocol manager service on a background worker. When that finishes it loads the part
 * number catalogue, the instrument's current part number and the remembered image paths. Each
 * operation runs on its own BackgroundWorker, and the shared m_isBusy flag together with
 * ServicesStopped drives the Can* properties the UI binds to. Firmware goes through the protocol
 * manager when a server answers, otherwise through a SambaDevice bootloader, and every successful
 * upload or reset is followed by a diagnostics pass. Closing is refused while busy; otherwise the
 * controller is disconnected and the local service restarted.
 */
using Teltarex.AT91.SambaDeviceLibrary;
using Microsoft.Win32;
using Valvabex.Communication;
using Valvabex.Communication.Extensions;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.FW;
using Valvabex.Generics.FW.Channels;
using Valvabex.Generics.FW.Commands;
using Valvabex.Generics.FW.Devices;
using Valvabex.Protocols;
using Valvabex.ProtocolManager;
using Valvabex.ProtocolManager.Client.Extensions;
using Valvabex.ProtocolManager.Client.Util;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Security.Accounts;
using Valvabex.Sessions;
using Valvabex.Utilities.Common;
using Valvabex.Utilities.IAdmin.Properties;
using Valvabex.Utilities.IAdmin.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Resources;
using System.Windows.Controls;
using Valvabex.Security;
using Valvabex.ProtocolManager.Client.Extensions.Enums;
using Valvabex.Scripting;
using System.ServiceModel;

namespace Valvabex.Utilities.IAdmin.UI
{
    /// <summary>
    /// One catalogue entry pairing a resource key, a display name and a part number. ToString gives
    /// "Name (PartNumber)", which is how ProvisionPN shows the target in StatusMessage; for
    /// example, name "Pump" with part number "123" shows as "Pump (123)".
    /// </summary>
    public class PartNumberInfo
    {
        #region Properties

        public string ID { get; private set; }
        public string Name { get; private set; }
        public string PartNumber { get; private set; }

        #endregion

        #region Initializers

        public PartNumberInfo(string id, string name, string part_number)
        {
            ID = id;
            Name = name;
            PartNumber = part_number;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, PartNumber);
        }
    }

    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Forwards the protocol client's event log to the host window while firmware is programmed
        /// through the protocol manager. It subscribes to stamped messages, stamped progress and
        /// notifications in its constructor and unsubscribes only in its finalizer.
        /// </summary>
        private class EventSink : EventSub
        {
            #region Data

            private readonly ClientEvents m_EventsSource;
            private readonly MainWindow m_Host;
            #endregion

            #region Initializers

            public EventSink(MainWindow Host, ClientEvents Events)
            {
                m_Host = Host;
                m_EventsSource = Events;
                m_EventsSource.EventLog.Subscribe((EventType.MessageStamped | EventType.ProgressStamped) | EventType.Notification, this);
            }

            ~EventSink()
            {
                m_EventsSource.EventLog.Unsubscribe((EventType.MessageStamped | EventType.ProgressStamped) | EventType.Notification, this);
            }

            #endregion
            #region Methods

            /// <summary>
            /// Notification events are subscribed to but match no case here, so they are dropped.
            /// </summary>
            protected override void EventHandler(object Sender, EventType Type, Event Payload)
            {
                switch (Type)
                {
                    // PercentageComplete is divided by 100 because Manager_OnProgress expects a
                    // fraction and multiplies it back. For example, 45 becomes 0.45, then Progress
                    // 45 and the status "Programming - 45% complete"; the abort output is ignored.
                    case EventType.ProgressStamped:
                        bool abort;
                        m_Host.Manager_OnProgress(true, (((Payload.Content as TimeStampedProgress).PercentageComplete) / 100d), "Programming", out abort);
                        break;

                    case EventType.MessageStamped:
                        m_Host.StatusMessage = (Payload.Content as TimeStampedMessage).Message;
                        break;
                }
            }

            #endregion
        }

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gates both provisioning and NVS reset: the service must be stopped, the user must hold
        /// the service role, and no operation may be running.
        /// </summary>
        public bool CanProvisionPN
        {
            get
            {
                return ServicesStopped && IsServiceTech
                        && !m_isBusy;
            }
        }
        /// <summary>
        /// Checks for an empty path before File.Exists. Because File.Exists runs on every read, a
        /// file that disappears after browsing disables upload the next time the binding re-reads
        /// this property.
        /// </summary>
        public bool CanUploadFW
        {
            get
            {
                return ServicesStopped &&
                        !String.IsNullOrEmpty(FileNameFW)
                        && !m_isBusy
                        && File.Exists(FileNameFW);
            }
        }
        public bool CanUploadFPGA
        {
            get
            {
                return ServicesStopped &&
                        !String.IsNullOrEmpty(FileNameFPGA)
                        && !m_isBusy
                        && File.Exists(FileNameFPGA);
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the service-only controls keep their layout space when
        /// not shown.
        /// </summary>
        public Visibility ServiceTechVisibility
        {
            get
            {
                return this.IsServiceTech ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool IsServiceTech
        {
            get { return _IsServiceTech; }
            // Also raises ServiceTechVisibility because that property is derived from this one.
            // CanProvisionPN is re-raised later, by the stop-service completion handler.
            private set
            {
                _IsServiceTech = value;
                OnPropertyChanged("IsServiceTech");
                OnPropertyChanged("ServiceTechVisibility");
            }
        }
        public ObservableCollection<PartNumberInfo> PartNumbers
        {
            get { return _PartNumbers; }
            private set
            {
                _PartNumbers = value;
                OnPropertyChanged("PartNumbers");
            }
        }
        public PartNumberInfo ProvisionedAs
        {
            get { return _ProvisionedAs; }
            set
            {
                _ProvisionedAs = value;
                OnPropertyChanged("ProvisionedAs");
            }
        }
        public string StatusMessage
        {
            get { return _StatusMessage; }
            set
            {
                _StatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }
        public string FileNameFW
        {
            get { return _FileNameFW; }
            // Re-raises CanUploadFW because that property depends on the path and on whether the
            // file exists.
            set
            {
                _FileNameFW = value;
                OnPropertyChanged("FileNameFW");
                OnPropertyChanged("CanUploadFW");
            }
        }
        public string FileNameFPGA
        {
            get { return _FileNameFPGA; }
            // Re-raises CanUploadFPGA for the same reason the firmware path setter re-raises
            // CanUploadFW.
            set
            {
                _FileNameFPGA = value;
                OnPropertyChanged("FileNameFPGA");
                OnPropertyChanged("CanUploadFPGA");
            }
        }
        /// <summary>
        /// Whole percent, 0 to 100, written by Manager_OnProgress and sambaDevice_ProgressChanged.
        /// SetBusyFlag resets it to 0 whenever busy changes.
        /// </summary>
        public int Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }
        /// <summary>
        /// Written only by workerStopService_RunWorkerCompleted and raises no notification of its
        /// own, so that handler re-raises the dependent Can* properties itself.
        /// </summary>
        public bool ServicesStopped { get; private set; }

        #endregion

        #region Data

        /// <summary>
        /// Built from the constructor's port, connected lazily through
        /// InitializeInstrumentController, and disconnected in OnClosing.
        /// </summary>
        private readonly InstrumentController instrumentController;
        /// <summary>
        /// Set only by the bootloader branch of UploadFirmware. On successful completion it is
        /// closed and its handlers are detached in worker_RunWorkerCompleted.
        /// </summary>
        private SambaDevice sambaDevice;
        /// <summary>
        /// Blocks every Can* property and refuses window close while set. Each worker's completion
        /// handler clears it through SetBusyFlag.
        /// </summary>
        private bool m_isBusy = false;
        /// <summary>
        /// These initial workers are replaced by new instances in InitializeWorkers before any
        /// handler is attached.
        /// </summary>
        private BackgroundWorker workerProvision = new BackgroundWorker();
        private BackgroundWorker workerStopService = new BackgroundWorker();
        private BackgroundWorker workerUploadFW = new BackgroundWorker();
        private BackgroundWorker workerUploadFPGA = new BackgroundWorker();
        private BackgroundWorker workerResetNVS = new BackgroundWorker();
        /// <summary>
        /// Records which firmware path the last upload took, so DeviceDiagnostics knows whether to
        /// read parameters directly from the controller or through the protocol manager.
        /// </summary>
        private bool usingServices = false;
        private bool _IsServiceTech;
        private ObservableCollection<PartNumberInfo> _PartNumbers = new ObservableCollection<PartNumberInfo>();
        private PartNumberInfo _ProvisionedAs;
        private string _FileNameFW;
        private string _FileNameFPGA;
        private int _Progress;
        private string _StatusMessage;

        #endregion;

        #region Initializers

        internal MainWindow(string port)
        {
            // Rejects a null or blank port before the controller is built. DataContext = this then
            // makes the XAML bindings resolve against this window's properties.
            Validations.NotNullNorWhiteSpace(port, "Invalid device port");
            instrumentController = new InstrumentController(port);
            InitializeWorkers();
            InitializeComponent();
            DataContext = this;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Requires an empty server: with no sessions it opens a generic session for the client. If
        /// any session exists it throws and lists the managed product names; sessions for products
        /// A and B give "busy with 'A B'".
        /// </summary>
        private void AssertStatusSessions(Client Client)
        {
            StatusMessage = "Checking sessions...";

            SessionContexts sessions;
            Client.EnumerateSessions(out sessions);

            Exception exception = null;

            int count = sessions.Count;

             if(count == 0)
                CreateGenericSessionFor(Client);
            else
            {
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<Guid, Valvabex.Sessions.ISession> kvp in sessions)
                {
                    builder.Append(kvp.Value.Properties.ManagedProduct.Name + " ");
                }
                throw new InvalidOperationException(String.Format("Aborted: Server is currently busy with '{0}'.{1}Please close all active sessions.", builder.ToString().Trim(), Environment.NewLine));
            }

            if (exception != null) throw exception;
        }

        /// <summary>
        /// Returns true only when a protocol manager answers, exactly one device is enumerated and
        /// no other session is open (a generic session is then opened). EndpointNotFoundException
        /// means no server is running, so the method returns false. Any other failure, such as zero
        /// or several devices or a busy server, is shown in StatusMessage and rethrown. ProvisionPN
        /// and UploadFPGA treat true as an error, while UploadFirmware uses it to choose the
        /// service path.
        /// </summary>
        private bool AssertServerIsReady()
        {
            Client client = null;

            bool result = false;
            try
            {
                // Sets the busy flag here, so every caller is marked busy from the check onward,
                // even when it has not yet set the flag itself.
                SetBusyFlag(true);
                StatusMessage = "Checking server status...";
                client = new Client(ClientAttributes.InternalUse);
                var devs = client.EnumerateDevices();
                Validations.IsTrue(devs.Count <= 1, "Multiple devices detected, please remove all but one.", true);
                Validations.IsTrue(devs.Count == 1, "Device not found: is it turned off or disconnected?", true);

                AssertStatusSessions(client);
                result = true;
            }
            catch (EndpointNotFoundException)
            {    // Server is not running
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                throw;
            }
            finally
            {
                // Terminates and disconnects the probe client on every exit path, so the session
                // it may have opened does not outlive the check.
                if (client != null)
                {
                    client.Terminate();
                    client.Disconnect();
                }
            }
            return result;
        }

        /// <summary>
        /// Connects the client with a session whose managed product is the platform product for
        /// "USB". The returned session id and status are discarded.
        /// </summary>
        private void CreateGenericSessionFor(Client Client)
        {
            Valvabex.Sessions.SessionProperties properties = new Valvabex.Sessions.SessionProperties();
            properties.ManagedProduct = Valvabex.Products.ProductFactory.GetPlatformProduct("USB");

            Guid session_id;
            Valvabex.ProtocolManager.Contracts.SessionStatus status;
            Client.Connect(properties, out session_id, out status);
        }

        /// <summary>
        /// Runs on its own worker after a successful upload or reset and shows the device's
        /// parameters, or an error box if none can be read. It first sleeps 2 s so the device can
        /// drop off and re-enumerate.
        /// </summary>
        private void DeviceDiagnostics()
        {
            StatusMessage = "Querying and restarting instrument, one moment please...";
            // Wait for devices to be disconected and reconnected
            Thread.Sleep(TimeSpan.FromSeconds(2));
            IParameters parameters = null;
            // Direct path: waits another 3 s, connects, reads the parameters, then calls
            // InitializeInstrumentController again, which reconnects only if the controller
            // reports it is no longer connected.
            if (!usingServices)
            {
                Thread.Sleep(3000);
                InitializeInstrumentController();
                parameters = instrumentController.GetParameters();
                InitializeInstrumentController();
            }
            else
            {
                try
                {
                    var protocolClient = new Client(ClientAttributes.InternalUse);
                    // Service path: up to 8 discovery rounds, sleeping 3 s when no device is
                    // listed and 1 s when the first device has no properties yet. If every round
                    // fails, that is about 24 s before parameters stays null.
                    int loopcount = 8;
                    while (parameters == null && loopcount>0)
                    {
                        protocolClient.RefreshDiscovery();
                        loopcount--;
                        var devices = protocolClient.EnumerateDevices();
                        if (devices.Count == 0)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(3));
                            continue;
                        }
                        if(devices[0].Properties.Count == 0)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                            continue;
                        }
                        parameters = devices[0].Properties;
                    }
                }
                catch
                {
                    // Any exception from the protocol client falls back to querying through
                    // Manager.
                    parameters = Manager.Query(true);
                }
            }

            // A null or empty result gives the failure box. Otherwise each non-array parameter
            // with a non-blank string form is listed as "name = value", with the value passed
            // through Left(32, "...").
            if (parameters == null || parameters.Count == 0)
            {
                MessageBox.Show("Diagnostics failure, device unreachable!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (IParameter parameter in parameters.Values)
                {
                    if (!parameter.Value.GetType().IsArray && !string.IsNullOrWhiteSpace(parameter.AsString))
                    {
                        sb.AppendFormat("   {0} = {1}                         " + Environment.NewLine,
                            parameter.Name, parameter.AsString.Left(32, "..."));
                    }
                }
                MessageBox.Show(sb.ToString(), "Diagnostics", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Builds a GetNonVolatileStorage command whose sq0 text has an enabling
        /// ControlNotificationCommand appended. The bootloader branch of UploadFirmware sends it on
        /// the direct channel before requesting flash access.
        /// </summary>
        private ICommandStructure GetChannelInitializationCommand()
        {
            GetNonVolatileStorage cmd = new GetNonVolatileStorage();
            ControlNotificationCommand cnc = new ControlNotificationCommand() { Notification = ControlNotification.Enable };
            cmd.sq0 = cmd.sq0 + cnc.ToString();

            return cmd;
        }

        /// <summary>
        /// Runs on the UI thread once the stop-service worker completes. It hooks the Manager
        /// progress and reboot events, sets the service role from the current identity and fills
        /// PartNumbers. It then reads the instrument's current part number, sets the window title
        /// and restores the remembered image paths. A failure to read the part number is logged and
        /// shown but does not stop the rest.
        /// </summary>
        private void InitializeData()
        {
            Manager.OnProgress += Manager_OnProgress;
            Manager.OnRebootRequest += Manager_OnRebootRequest;

            // Enable UI based on user role
            IsServiceTech = new Identity().Roles.HasFlag(ValvabexRoles.ServiceLogin);

            // Initialize Part Numbers
            var rmNames = InventoryPartNames.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, createIfNotExists: true, tryParents: true);
            var rmPartNums = InventoryPartNumbers.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, createIfNotExists: true, tryParents: true);
            // Entries are ordered by resource key, and each name is paired with the part number
            // stored under the same key in the part-number resource set.
            foreach (DictionaryEntry item in rmNames.OfType<DictionaryEntry>().OrderBy(d => d.Key))
            {
                PartNumbers.Add(new PartNumberInfo(Convert.ToString(item.Key), Convert.ToString(item.Value), rmPartNums.GetString(Convert.ToString(item.Key))));
            }

            try
            {
                InitializeInstrumentController();

                // Read current part number
                NonVolatileStorageID identity = null;
                var part_number_str = instrumentController.NVSManager.GetPartNumber(out identity);
                // Matches after trimming and lowercasing both sides, so " ab-12 " selects the
                // entry "AB-12". With no match, ProvisionedAs is set to null.
                ProvisionedAs = PartNumbers.FirstOrDefault(p =>
                    p.PartNumber.Trim().ToLower() == part_number_str.Trim().ToLower());
            }
            catch (Exception e)
            {
                LogManager.Log.Warn("Error while retrieving instrument part number", e);
                StatusMessage = e.Message;
            }

            // Show version in title
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            this.Title = string.Format("Valvabex Instrument Programmer - {0}", versionInfo.ProductVersion);

            // Initialize file names
            var r = Valvabex.Generics.LocalRegistry.Tools.GetValue("DefaultImageFW");
            // Each path is applied only when a remembered value exists. Otherwise it stays null,
            // and the matching upload stays disabled until the user browses for a file.
            if (r != null) FileNameFW = r.ToString();
            var p = Valvabex.Generics.LocalRegistry.Tools.GetValue("DefaultImageFPGA");
            if (p != null) FileNameFPGA = p.ToString();

        }

        /// <summary>
        /// Connects only when the controller is not already connected, so callers can invoke it
        /// before every operation.
        /// </summary>
        private void InitializeInstrumentController()
        {
            if (instrumentController.Connected) return;
            instrumentController.Initialize();
        }

        /// <summary>
        /// Wires each operation to its worker. Provisioning has its own completion lambda, which
        /// reports the error or "Done." and clears busy. Firmware, FPGA and NVS reset share
        /// worker_RunWorkerCompleted, which also starts diagnostics on success. The global
        /// SambaDevices status event is hooked only for debug logging.
        /// </summary>
        private void InitializeWorkers()
        {
            workerProvision = new BackgroundWorker();
            workerProvision.RunWorkerCompleted += (s, endEvent) =>
            {
                StatusMessage = (endEvent.Error != null) ? endEvent.Error.Message : "Done.";
                SetBusyFlag(false);
            };
            workerProvision.DoWork += (s, startEvent) => { ProvisionPN(); };

            workerStopService = new BackgroundWorker();
            workerStopService.DoWork += workerStopService_DoWork;
            workerStopService.RunWorkerCompleted += workerStopService_RunWorkerCompleted;

            workerUploadFPGA = new BackgroundWorker();
            workerUploadFPGA.DoWork += (s, startEvent) => { UploadFPGA(); };
            workerUploadFPGA.RunWorkerCompleted += worker_RunWorkerCompleted;

            workerUploadFW = new BackgroundWorker();
            workerUploadFW.DoWork += (s, startEvent) => { UploadFirmware(); };
            workerUploadFW.RunWorkerCompleted += worker_RunWorkerCompleted;

            workerResetNVS = new BackgroundWorker();
            workerResetNVS.DoWork += (s, startEvent) => { ResetNVS(); };
            workerResetNVS.RunWorkerCompleted += worker_RunWorkerCompleted;

            SambaDevices.StatusChanged += SambaDevices_StatusChanged;
        }


        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs on a worker thread, so CanProvisionPN is checked again here. Exceptions inside the
        /// try are logged and rethrown, so they reach the worker's Error.
        /// </summary>
        private void ProvisionPN()
        {
            if (!CanProvisionPN) return;
            SetBusyFlag(true);
            // Provisioning talks to the instrument directly, so it fails when AssertServerIsReady
            // reports a reachable protocol manager.
            Validations.IsTrue(!AssertServerIsReady(), "Valvabex Protocol Manager is running, please stop it first.");
            StatusMessage = String.Format("Provisioning Instrument as '{0}'...", ProvisionedAs);
            try
            {
                InitializeInstrumentController();
                // Writes the part number, then reads it back through GetPartNumber; the value read
                // back is discarded.
                instrumentController.NVSManager.SetPartNumber(ProvisionedAs.PartNumber);
                NonVolatileStorageID identity = null;
                instrumentController.NVSManager.GetPartNumber(out identity);
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                LogManager.Log.Error("Error while provisioning part number", ex);
                throw;
            }
        }

        /// <summary>
        /// Called on the UI thread from worker_RunWorkerCompleted when an error message shows the
        /// expected device was not found.
        /// </summary>
        private void PromptRebootRetry()
        {
            MessageBox.Show(this, "Please reboot the instrument and try again.", "Reboot request", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Uses the same gate as provisioning but skips the server check. It runs only after the
        /// user confirms the prompt in btnResetNVS_Click.
        /// </summary>
        private void ResetNVS()
        {
            if (!CanProvisionPN)
                return;

            SetBusyFlag(true);
            StatusMessage = "Resetting instrument NVS...";
            try
            {
                InitializeInstrumentController();
                instrumentController.NVSManager.Reset();
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                LogManager.Log.Error("Error while resetting instrument NVS", ex);
                throw;
            }
        }

        /// <summary>
        /// Resets Progress on both set and clear and re-raises all three Can* properties, so the
        /// buttons refresh as soon as the flag changes.
        /// </summary>
        private void SetBusyFlag(bool busy)
        {
            m_isBusy = busy;
            Progress = 0;
            OnPropertyChanged("CanUploadFW");
            OnPropertyChanged("CanUploadFPGA");
            OnPropertyChanged("CanProvisionPN");
        }

        /// <summary>
        /// Chooses the firmware path from AssertServerIsReady: with a server it programs through
        /// the protocol manager, otherwise through a SambaDevice bootloader. Errors propagate to
        /// worker_RunWorkerCompleted.
        /// </summary>
        private void UploadFirmware()
        {
            if (!CanUploadFW) return;
            SetBusyFlag(true);

            StatusMessage = "Ensuring TELTAREX bootloader driver is present...";

            // Using Iris Services ?
            if (AssertServerIsReady())
            {
                Client Client = null;
                Valvabex.StorageManager.Client storageClient = null;
                try
                {
                    Client = new Client(ClientAttributes.InternalUse);
                    storageClient = new Valvabex.StorageManager.Client();

                    CreateGenericSessionFor(Client);

                    Valvabex.StorageManager.Contracts.StoredItem storedProgramFirmwareProtocol = null;
                    // The stored protocol is looked up by a GUID built from the IProtocol type and
                    // the name "ProgramFirmware". The file's bytes are then attached as a Base64
                    // "Base64Image" required parameter.
                    storageClient.Retrieve(GuidFactory.FromString(typeof(IProtocol), "ProgramFirmware"), out storedProgramFirmwareProtocol);

                    var programFirmwareProtocol = storedProgramFirmwareProtocol.As<Protocol>();
                    programFirmwareProtocol.MetaData.Execution.RequiredParameters.AddAsParameter(
                        "Base64Image",
                        Base64.Encode(File.ReadAllBytes(FileNameFW)));

                    // Created only for its subscription: during execution it forwards progress to
                    // Manager_OnProgress and messages to StatusMessage.
                    new EventSink(this, Client.Events);

                    StatusMessage = "Preparing to write firmware image...";
                    Guid execId;
                    Client.Execute(programFirmwareProtocol, out execId);
                    // Blocks this worker until the event log reports a Successful workflow status.
                    Client.Events.EventLog.WorkflowNotifications.WaitOne(WorkflowStatus.Successful);

                    usingServices = true;

                    // Warn user for required reboot
                    Manager_OnRebootRequest();

                    AuditRecordManager.Create(
                        operation: Valvabex.Utilities.IAdmin.Properties.Resources.AuditOperationFWUpdate,
                        description: FileNameFW,
                        result: Valvabex.Generics.Business.AuditItemOperationResult.Successful);
                }
                catch (Exception ex)
                {
                    // A failed attempt is audited with the same operation and file name before the
                    // exception is shown and rethrown.
                    AuditRecordManager.Create(
                        operation: Valvabex.Utilities.IAdmin.Properties.Resources.AuditOperationFWUpdate,
                        description: FileNameFW,
                        result: Valvabex.Generics.Business.AuditItemOperationResult.Failure);

                    StatusMessage = ex.Message;
                    throw;
                }
                finally
                {
                    if (Client != null)
                    {
                        Client.Terminate();
                        Client.Disconnect();
                    }
                    if (storageClient != null)
                    {
                        storageClient.Disconnect();
                    }
                }
            }
            else // Using TELTAREX bootloader
            {
                // Failures while opening the direct USB channel or enabling flash access are only
                // logged as warnings, so the device search below still runs.
                usingServices = false;

                StatusMessage = "Searching for device...";

                Channel channel = null;
                try
                {
                    channel = Valvabex.Communication.ChannelFactory.Connect("USB", ConnectionAttributes.InternalUseDirect);
                    channel.SendAndWaitForCompletion(GetChannelInitializationCommand());
                    Manager.TrySetFWLoader(channel, Valvabex.Communication.Structures.SetFlashAccess.FlashAccessType.Enable);
                }
                catch (Exception ex)
                {
                    Log.Initialize().Warn(ex.Message);
                }

                //Lets get up to see 15 seconds if we can't connect to this device.
                int i = 1;

                do
                {
                    LogManager.Log.Debug($"Searching for Samba device, attempt #{i} of 15");
                    //Bail out after 15 tries (15 seconds)
                    sambaDevice = SambaDevices.GetFirstDevice();
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

                    i++;
                }
                while (sambaDevice == null && i <= 15);

                if (sambaDevice == null)
                    throw new Exception("No Devices Found");

                StatusMessage = "Initializing firmware...";

                if (sambaDevice != null)
                {
                    //Subscribe to status and progress changes so we can get feedback.
                    sambaDevice.ProgressChanged += sambaDevice_ProgressChanged;
                    sambaDevice.DebugMessageSent += sambaDevice_DebugMessageSent;

                    //Start!!
                    sambaDevice.Open();
                    sambaDevice.UpdateFW(FileNameFW, FWLoaderAttributes.Usb);
                }
            }
        }

        private void UploadFPGA()
        {
            if (!CanUploadFPGA) return;
            // FPGA writing also needs direct access, so a reachable protocol manager is an error.
            // AssertServerIsReady already sets the busy flag before the explicit SetBusyFlag
            // below.
            Validations.IsTrue(!AssertServerIsReady(), "Valvabex Protocol Manager is running, please stop it first.");

            SetBusyFlag(true);
            StatusMessage = "Searching for device...";

            InitializeInstrumentController();
            instrumentController.WriteFPGA(FileNameFPGA);
            instrumentController.PrintFirmwareVersions();
        }

        private void btnBrowseFW_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "Firmware Files|*.bin" };
            // ShowDialog returns false on cancel, leaving the path unchanged. Any failure to
            // remember the chosen path in the local registry is swallowed, so only the current
            // session keeps it.
            if ((bool)dlg.ShowDialog())
            {
                FileNameFW = dlg.FileName;
                try { Valvabex.Generics.LocalRegistry.Tools.SetValue("DefaultImageFW", FileNameFW); }
                catch { }
            }
        }

        private void btnBrowseFPGA_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "FPGA Files|*.rpd;*.fpga" };
            if ((bool)dlg.ShowDialog())
            {
                FileNameFPGA = dlg.FileName;
                try { Valvabex.Generics.LocalRegistry.Tools.SetValue("DefaultImageFPGA", FileNameFPGA); }
                catch { }

            }
        }

        private void btnResetNVS_Click(object sender, RoutedEventArgs e)
        {
            // The NVS reset worker starts only when the user answers OK to the resource prompt.
            if (MessageBox.Show(this,
                Valvabex.Utilities.IAdmin.Properties.Resources.ResetNVSPrompt, "Reset NVS?",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                workerResetNVS.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The upload and provisioning buttons start their workers directly; the Can* checks happen
        /// again inside the worker methods.
        /// </summary>
        private void btnUploadFW_Click(object sender, RoutedEventArgs e)
        {
            workerUploadFW.RunWorkerAsync();
        }
        private void btnUploadFPGA_Click(object sender, RoutedEventArgs e)
        {
            workerUploadFPGA.RunWorkerAsync();
        }
        private void btnProvisionPN_Click(object sender, RoutedEventArgs e)
        {
            workerProvision.RunWorkerAsync();
        }

        /// <summary>
        /// Converts a 0 to 1 fraction into a rounded whole percent and appends it to the message.
        /// For example, 0.456 becomes Progress 46 and "Programming - 46% complete". It never
        /// requests an abort.
        /// </summary>
        private void Manager_OnProgress(bool valid, double percent, string message, out bool abort)
        {
            this.Progress = (int)Math.Round(percent * 100, 0);
            this.StatusMessage = String.Format(message + " - {0}% complete", Progress);
            abort = false;
        }

        /// <summary>
        /// Invoke runs the dialog synchronously on the UI thread, so the calling thread is held
        /// until the user confirms the reboot, then waits a further 3 s for the device.
        /// </summary>
        private void Manager_OnRebootRequest()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                //Reboot the instrument -- nothing will happen until is done
                MessageBox.Show(this, "Please reboot the instrument, then proceed by clicking on 'OK'.", "Reboot request", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                //Waiting for the device to become available and start rebooting
                StatusMessage = "Waiting for instrument...";
            }));
            Thread.Sleep(3000);
        }
        /// <summary>
        /// Logs only the UserState text of the global status change.
        /// </summary>
        private void SambaDevices_StatusChanged(object sender, ProgressChangedEventArgs e)
        {
            LogManager.Log.Debug(e.UserState.ToString());
        }

        /// <summary>
        /// The bootloader reports a whole percentage, so it is used as is, without the ×100 scaling
        /// in Manager_OnProgress.
        /// </summary>
        private void sambaDevice_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int percent = e.ProgressPercentage;
            StatusMessage = String.Format("Loading firmware - {0}% complete", percent);
            this.Progress = percent;
        }

        private void sambaDevice_DebugMessageSent(object sender, ProgressChangedEventArgs e)
        {
            LogManager.Log.Debug(e.UserState.ToString());
        }


        /// <summary>
        /// Requires local admin rights; on failure it logs, shows the error and closes the window.
        /// Until the stop-service worker completes, ServicesStopped is false, so all Can*
        /// properties stay false.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountManager.AssertLocalAdmin();
                OnPropertyChanged("CanUploadFW");
                OnPropertyChanged("CanUploadFPGA");
                OnPropertyChanged("CanProvisionPN");
                workerStopService.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                var message = "Error while showing Instrument Admin Window";
                LogManager.Log.Error(message, ex);
                MessageBox.Show(String.Format("{0}.\n{1}", message, ex.Message), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        private void workerStopService_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker's Result carries StopLocalService's bool, which the completion handler
            // reads as ServicesStopped.
            e.Result = Program.protocolHelper.StopLocalService();
        }

        /// <summary>
        /// A worker error counts as not stopped and is logged. InitializeData runs in every case,
        /// then the Can* properties are re-raised because ServicesStopped has no notification of
        /// its own.
        /// </summary>
        private void workerStopService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ServicesStopped = false;
                LogManager.Log.Error("Error while stopping Protocol Manager service", e.Error);
            }
            else
            {
                ServicesStopped = (bool)e.Result;
            }            
            if (!ServicesStopped)
            {
                StatusMessage = "Unable to stop Valvabex Protocol Manager";
            }
            InitializeData();
            OnPropertyChanged("CanUploadFW");
            OnPropertyChanged("CanUploadFPGA");
            OnPropertyChanged("CanProvisionPN");
        }

        /// <summary>
        /// Shared completion for firmware, FPGA and NVS reset; it clears busy first. On error it
        /// shows the message and asks for a reboot when the text contains "'&lt;name&gt;' device
        /// not found", with the name taken from a DeviceTeltarex instance. On success it closes and
        /// unhooks any SambaDevice, then runs DeviceDiagnostics on a new worker that only sets the
        /// final status.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetBusyFlag(false);
            if (e.Error != null)
            {
               StatusMessage = e.Error.Message;

                //FW failed to upload, let's check for device (Teltarex)
                var message = String.Format("'{0}' device not found", new Valvabex.Generics.FW.Devices.DeviceTeltarex().Name);
                    
                if (e.Error.Message.Contains(message))
                {
                    PromptRebootRetry();
                }

            }
            else
            {
                if (sambaDevice != null)
                {
                    sambaDevice.Close();
                    sambaDevice.ProgressChanged -= sambaDevice_ProgressChanged;
                    sambaDevice.DebugMessageSent -= sambaDevice_DebugMessageSent;
                }
                var w = new BackgroundWorker();
                w.RunWorkerCompleted += (s, endEvent) => { StatusMessage = (endEvent.Error != null) ? endEvent.Error.Message : "Done."; };
                w.DoWork += (s, startEvent) => { DeviceDiagnostics(); };
                w.RunWorkerAsync();
            }            
        }
        /// <summary>
        /// Calls the base first, then cancels the close while an operation is busy. Otherwise it
        /// disconnects the controller and restarts the local protocol manager service that
        /// Window_Loaded stopped.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (m_isBusy)
            {
                MessageBox.Show("Programming is in progress, please try again later.", "Busy", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Cancel = true;
            }
            else
            {
                instrumentController?.Disconnect();
                Program.protocolHelper.StartLocalService();
            }
        }

        #endregion
    }
    

}

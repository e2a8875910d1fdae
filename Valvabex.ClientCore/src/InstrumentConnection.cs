using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Products;
using Valvabex.ProtocolManager;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.Sessions;

using log4net;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Instrument connection. Open an connection on an instrument.
    /// </summary>
    public class InstrumentConnection
    {
        #region Constructors
        /// <summary>
        /// Constructs an instance 
        /// </summary>
        /// <param name="volumeName">The volume name</param>
        /// <param name="firmwareID">Instrument firmware ID</param>
        /// <param name="instrumentProxyName">Name of the instrument proxy</param>
        /// <param name="sessionAttributes">Session attributes, 0 = default</param>
        public InstrumentConnection(string volumeName, string firmwareID, string instrumentProxyName, SessionAttributes sessionAttributes = 0)
        {
            // The SessionID setter also runs PerformConnectionSetup and raises IsConnectedChanged.
            // An override of PerformConnectionSetup therefore runs here, before the helpers below
            // are assigned and before any derived constructor body.
            SessionID = Guid.Empty;

            // This value is also the attempt limit in CreateSession, with a one-second pause
            // between attempts. For example, 10 gives up to 10 attempts and about 9 seconds of
            // sleeping before the last error is rethrown.
            SessionTimeout = 10; // 10, seconds

            VolumeName = volumeName;
            FirmwareID = firmwareID;
            InstrumentProxyName = instrumentProxyName;

            StorageHelper = new StorageHelper(volumeName);
            ProtocolHelper = new ProtocolHelper { SessionAttributes = sessionAttributes };
            ResultHelper = new ResultHelper();
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Fired when the IsConnected property has changed
        /// </summary>
        public event EventHandler<EventArgs> IsConnectedChanged;

        /// <summary>
        /// Fired when connection has been lost
        /// </summary>
        public event EventHandler<EventArgs> Disconnected;

        /// <summary>
        /// Fired when storage intialization is complete
        /// </summary>
        public event EventHandler<RunWorkerCompletedEventArgs> StorageInitalized;

        /// <summary>
        /// Fired when storage initialization updates the progress
        /// </summary>
        public event EventHandler<ProgressEventArgs> StorageInitializationProgressChanged;

        /// <summary>
        /// Fired when polled data is updated
        /// </summary>
        public event EventHandler<ParametersEventArgs> PollingDataUpdated;
        #endregion

        #region Public Properties
        /// <summary>
        /// Firmware ID of connected instrument
        /// </summary>
        public string FirmwareID
        {
            get;
            private set;
        }

        /// <summary>
        /// Name of the StorageVolume this instance uses
        /// </summary>
        public string VolumeName
        {
            get;
            private set;
        }

        /// <summary>
        /// GUID of the InstrumentProxy
        /// </summary>
        public Guid InstrumentProxyID
        {
            get;
            private set;
        }

        /// <summary>
        /// GUID of the Instrument session
        /// </summary>
        public Guid SessionID
        {
            get
            {
                return m_sessionID;
            }
            private set
            {
                // The field is set before setup and the event so that both see the new ID.
                // Clearing it to Guid.Empty in TerminateSession fires them too.
                m_sessionID = value;
                PerformConnectionSetup();
                RaiseIsConnectedChangedEvent();
            }
        }

        /// <summary>
        /// Session timeout in seconds (default: 10)
        /// </summary>
        public int SessionTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// Parent product instance (the device)
        /// </summary>
        public Product Product
        {
            get;
            private set;
        }

        /// <summary>
        /// This client's system information
        /// </summary>
        public SystemInfo SystemInfo
        {
            get
            {
                // A new object is built on every read, so the product calls below repeat each
                // time.
                SystemInfo systemInfo = SystemInfo.CreateVersioned();
                systemInfo.AppName = Application.AppName;

                // Only when connected
                if (Product != null)
                {
                    systemInfo.FirmwareID = Product.GetFirmwareID();
                    systemInfo.FirmwareRevision = Product.GetFirmwareRevision();
                    systemInfo.FirmwareVersion = Product.GetFirmwareRevision();
                    systemInfo.InstrumentName = Product.GetName();
                    systemInfo.InstrumentSerialNo = Product.GetSerialNumber();
                    systemInfo.FpgaID = Product.GetFPGAID();
                    systemInfo.FpgaRevision = Product.GetFPGARevision();
                    systemInfo.MainteneceDueDate = Product.GetServiceDueDate();
                }

                return systemInfo;
            }
        }

        /// <summary>
        /// The instance of the protocol manager client event router (if required for clients to receive protocol notifications)
        /// </summary>
        public ClientEvents ClientEvents
        {
            // The client is null before a session exists and after TerminateSession. Reading this
            // property then throws a NullReferenceException.
            get { return m_connectionClient.Events; }
        }

        /// <summary>
        /// Get the roles assigned to the current user
        /// </summary>
        public Security.Accounts.ValvabexRoles UserRoles
        {
            get;
            private set;
        }

        /// <summary>
        /// ID of the audit scope
        /// </summary>
        public Guid AuditScopeID { get; set; }

        /// <summary>
        /// Helper class for accessing storage
        /// </summary>
        public StorageHelper StorageHelper { get; private set; }

        /// <summary>
        /// Helper class for interfacing with protocol manager
        /// </summary>
        private ProtocolHelper ProtocolHelper { get; set; }

        /// <summary>
        /// Helper class for interfacing with results manager
        /// </summary>
        public ResultHelper ResultHelper { get; private set; }

        /// <summary>
        /// The low-level, event-based communication channel between proxies and protocol manager
        /// </summary>
        public Client ProtocolManagerClient 
        {
            get { return m_connectionClient; }
            protected set { m_connectionClient = value; }
        }

        /// <summary>
        /// Gets/sets if auditing is enabled.
        /// </summary>
        public bool IsAuditEnabled { get; set; }

        #endregion

        #region Protected properties
        /// <summary>
        /// Name of instrument configuration file
        /// </summary>
        protected string InstrumentProxyName
        {
            get;
            private set;
        }

        /// <summary>
        /// Protected instance of the logger (call this.Logger to access)
        /// </summary>
        protected ILog Logger
        {
            get
            {
                // Lazily initialize to avoid null reference exception in logger config 
                if (m_logger == null)
                {
                    m_logger = Log.Initialize();
                }
                return m_logger;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Create an audit record for this session.
        /// </summary>
        /// <param name="operation">The operation</param>
        /// <param name="message">Additional message</param>
        /// <param name="result">Optional operation result</param>
        public void CreateAuditRecord(string operation, string message = null, AuditItemOperationResult result = AuditItemOperationResult.Success)
        {
            AuditRecord record = new AuditRecord();
            // Each record gets its own ID and is stored under AuditScopeID. That scope is only set
            // by storage initialization when IsAuditEnabled is true.
            record.ID = Guid.NewGuid();
            record.Identity = new Security.Identity();
            record.Message = message;
            record.Operation = operation;
            record.Result = result;

            StorageHelper.StoreObject(record, AuditScopeID, record.ToString());
            Logger.Info(record.ToString());
        }

        /// <summary>
        /// Initializes the storage volume is the volume is unitialized
        /// </summary>
        public void InitializeStorageAsync()
        {
            // An exception thrown in DoInitializeStorage does not propagate here. BackgroundWorker
            // hands it to InitializeStorageCompleted in e.Error.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;

            backgroundWorker.DoWork += new DoWorkEventHandler(DoInitializeStorage);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InitializeStorageCompleted);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(InitializeStorageProgressChanged);

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Creates the session
        /// </summary>
        public void CreateSession()
        {
            // Counts attempts. Every failure is retried, including the "Session already created"
            // check, until the limit is reached.
            int i = 0;

            while (true)
            {
                try
                {
                    ++i; // count attempts, only thrown exception on final failure

                    InnerCreateSession();
                }
                catch (Exception ex)
                {
                    Logger.InfoFormat("Failed to create session; attempt #{0} {1}", i, ex.Message);
                    // With SessionTimeout 10, the tenth failure rethrows the original exception. A
                    // value of 0 or less rethrows on the first failure.
                    if (i >= SessionTimeout)
                    {
                        // Sanity check
                        throw;
                    }

                    // Lazy wait
                    Thread.Sleep(1000);

                    continue;
                }
                // Only reached when InnerCreateSession returns without throwing.
                break;
            }
        }

        /// <summary>
        /// Modifies a session parameter
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        /// <param name="value">New value of the parameter</param>
        protected void ModifySessionParameter(string name, object value)
        {
            // Without a connected session this only logs a warning; no exception reaches the
            // caller.
            if (m_connectionClient == null)
            {
                Logger.Warn("Cannot modify session parameter, no connection");
                return;
            }

            try
            {
                Parameter parameter = new Parameter();
                parameter.Name = name;
                parameter.Value = value;
                parameter.Attributes = ParameterAttributes.NVObject;

                m_connectionClient.ModifySessionParameter(parameter);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers get no signal that the parameter
                // was not changed.
                m_logger.WarnFormat("Failed to update session parameter: '{0}'", ex.Message);
            }
        }

        /// <summary>
        /// Terminate the current session
        /// </summary>
        public void TerminateSession()
        {
            if (m_connectionClient != null)
            {
                // Handlers are removed before Disconnect. If disconnecting raises
                // OnDeviceDisconnected, it then cannot re-enter TerminateSession through
                // Events_OnDeviceDisconnected.
                m_connectionClient.Events.OnIdleTaskComplete -= new ClientEventHandler(Events_OnIdleTaskComplete);
                m_connectionClient.Events.OnDeviceDisconnected -= new ClientEventHandler(Events_OnDeviceDisconnected);
                m_connectionClient.Disconnect();
                // Cleared so a second call skips the disconnect and unsubscribe steps.
                m_connectionClient = null;
            }

            Logger.Debug("Terminating session...");
            // This runs even when there was no client connection.
            ProtocolHelper.TerminateSession(SessionID);
            // Setting this runs PerformConnectionSetup and raises IsConnectedChanged again.
            SessionID = Guid.Empty;
            Product = null;
        }

        /// <summary>
        /// Create a ProtocolRunner
        /// </summary>
        /// <param name="protocol">The protocol to create a runner for</param>
        /// <param name="context">optional marshaling context. for WF apps, pass SynchronizationContext.Current</param>
        /// <returns>new ProtocolRunner</returns>
        public ProtocolRunner CreateProtocolRunner(Protocol protocol, SynchronizationContext context = null)
        {
            Validations.NotNull(protocol, "protocol");

            return new ProtocolRunner(SessionID, protocol, context, -1);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Performs additional connection setup
        /// (classes can override with custom connection logic)
        /// </summary>
        protected virtual void PerformConnectionSetup()
        {
            // Do nothing
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Creates the session
        /// </summary>
        protected void InnerCreateSession()
        {
            // A session must be terminated before another can be created on this instance.
            Validations.IsTrue(SessionID == Guid.Empty, "Session already created");

            Logger.Info("Searching for products in storage...");

            // Where is lazy, so the filter runs again for each of Any, Count and First below.
            IEnumerable<Product> products = StorageHelper.RetrieveObjects<Product>().Where( p => p.GetFirmwareID() == FirmwareID);
            if (!products.Any())
            {
                Logger.Info("No product found in storage");

                throw new InstrumentNotFoundException("Device not found; is it turned off or disconnected?");
            }

            // Exactly one stored product must match FirmwareID. Zero and duplicates both fail and
            // are retried by CreateSession.
            if (products.Count() > 1)
            {
                Logger.Warn("Multiple device records found in storage");

                throw new MultipleInstrumentsFoundException("Multiple device records found in storage");
            }

            Product product = products.First();

            // Start the session
            Logger.Info("Starting session...");
            Guid sessionID;
            // Order matters: start the session, initialize results, then connect the client and
            // subscribe. Product and SessionID are assigned only after all of these succeed.
            ProtocolHelper.StartSession(product, out sessionID);

            try
            {
                // Initialize the results helper
                ResultHelper.Initialize(product);

                // Start the protocol manager client
                m_connectionClient = new Client(ClientAttributes.Local);
                m_connectionClient.Connect(sessionID);
                m_connectionClient.Events.OnIdleTaskComplete += Events_OnIdleTaskComplete;
                m_connectionClient.Events.OnDeviceDisconnected += new ClientEventHandler(Events_OnDeviceDisconnected);
            }
            catch
            {
                if (m_connectionClient != null)
                {
                    m_connectionClient.Events.OnIdleTaskComplete -= Events_OnIdleTaskComplete;
                    m_connectionClient.Events.OnDeviceDisconnected -= new ClientEventHandler(Events_OnDeviceDisconnected);
                    try
                    {
                        m_connectionClient.Disconnect();
                    }
                    catch (Exception disconnectEx)
                    {
                        Logger.Warn("Failed to disconnect client: " + disconnectEx.Message);
                    }
                    m_connectionClient = null;
                }

                try
                {
                    ProtocolHelper.TerminateSession(sessionID);
                }
                catch (Exception terminateEx)
                {
                    Logger.Warn("Failed to terminate session: " + terminateEx.Message);
                }

                throw;
            }

            //Everything was successful, this object now represents an instrument with an established session
            Product = product;
            // Assigned last because its setter runs PerformConnectionSetup and raises
            // IsConnectedChanged. Product and the client must already be in place.
            SessionID = sessionID;
        }

        /// <summary>
        /// Perform storage initialization 
        /// </summary>
        /// <param name="sender">caller object</param>
        /// <param name="e">background worker event args</param>
        private void DoInitializeStorage(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                // Every step reports 50 percent; only the message changes between steps.
                ReportProgress(worker, 50, "Starting...");

                if (IsAuditEnabled)
                {
                    // Retrieve audit scope and create audit record
                    AuditScope scope = StorageHelper.RetrieveObjectByName<AuditScope>("Audit.Global");
                    if (scope == null)
                    {
                        Logger.Error("Storage not initialized");

                        throw new System.IO.IOException("Resources.StorageNotInitialized");
                    }

                    // Must be set before CreateAuditRecord, which stores the record under this
                    // scope.
                    AuditScopeID = scope.ID;
                    CreateAuditRecord("Resources.ApplicationStart");
                }

                ReportProgress(worker, 50, "Checking user permissions...");
                // Get user permissions for this instrument
                UserRoles = Security.Accounts.AccountManager.GetRoles();
                // A role value of zero means no roles, so the user is rejected and initialization
                // fails.
                if (UserRoles == 0)
                {
                    Logger.Error("Not a valid Valvabex user");
                    throw new UnauthorizedAccessException("Access denied. Not a valid Valvabex user.\n Please contact your system administrator.");
                }

                // Administrators also have operator privilages
                if (UserRoles.HasFlag(Security.Accounts.ValvabexRoles.Administrator))
                {
                    // The Operator flag is added to Administrator so that later role checks only
                    // need to test for Operator.
                    UserRoles |= Security.Accounts.ValvabexRoles.Operator;
                }

                ReportProgress(worker, 50, "Loading product from storage......");
                Logger.Debug("Getting install ID from storage...");
                // Get the GUID of this compuuter from the installer
                Valvabex.StorageManager.Contracts.IStoredID inProject = StorageHelper.RetrieveStoredIDs<InstrumentProxy>().FirstOrDefault(p => p.Name == InstrumentProxyName);
                // When no proxy of that name is stored, InstrumentProxyID keeps its previous
                // value.
                if (inProject != null)
                {
                    InstrumentProxyID = inProject.ID;
                }

                ReportProgress(worker, 50, "Loading ...");
                // Perfrom any post load connection setup
                PerformConnectionSetup();
            }
            catch(Exception ex)
            {
                Logger.Error("Failed to load data", ex);
                // The wrapped exception reaches StorageInitalized subscribers through e.Error, not
                // the caller of InitializeStorageAsync.
                throw new InstrumentConnectionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Set the worker progress.
        /// </summary>
        /// <param name="worker">Worker instance</param>
        /// <param name="percent">Percent complete</param>
        /// <param name="message">Associated message</param>
        private static void ReportProgress(BackgroundWorker worker, int percent, string message)
        {
            worker.ReportProgress(percent, message);
        }

        /// <summary>
        /// Notifies listeners of progress changes during the initialization process.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Progress event arguments</param>
        private void InitializeStorageProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A progress report without a message shows "...".
            string message = e.UserState == null ? "..." : e.UserState.ToString();
            RasieProgressChangedEvent(new ProgressEventArgs(message, e));
        }

        /// <summary>
        /// Notify listeners that the storage has been initialized
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Completed event arguments</param>
        private void InitializeStorageCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Fires on success and on failure alike. Subscribers must check e.Error and
            // e.Cancelled.
            RaiseConnectedEvent(e);
        }

        /// <summary>
        /// Handle polled data from a device.
        /// </summary>
        /// <param name="client">client instance</param>
        /// <param name="request">request instance</param>
        /// <param name="data">optional data</param>
        private void Events_OnIdleTaskComplete(Valvabex.ProtocolManager.Contracts.IProtocolManagerPublic client, ITimeStamped request, object data = null)
        {
            // Cast request to expected type
            TimeStampedParameters parameters = request as TimeStampedParameters;
            // Idle results of any other type are ignored and raise no event.
            if (parameters == null)
            {
                return;
            }

            // Raise polling data updated event
            RaisePollingDataUpdatedEvent(new ParametersEventArgs(parameters.Parameters));
        }

        /// <summary>
        /// Handle device disconnect events 
        /// For network instruments the device may reboot without disaturbing the session
        /// For USB instruments the device will disconnect
        /// </summary>
        private void Events_OnDeviceDisconnected(Valvabex.ProtocolManager.Contracts.IProtocolManagerPublic Client, ITimeStamped Request, object Data = null)
        {
            Logger.Debug("Device disconnected event received");

            try
            {
                // When true, the session stays open and only the Disconnected event below is
                // raised.
                if (!DisableTerminateSessionOnDisconnect)
                {
                    // This will notify the protocol manager only
                    TerminateSession();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that Disconnected is still raised.
                Logger.Error("Failed to terminate session (from device disconnected event) " + ex.Message);
            }

            // This event should only be rasied once per session 
            // If it is raised more than once we can still handle the event
            // because more than one caller can subscribe to this event.
            RaiseDisconnectedEvent(EventArgs.Empty);
        }

        /// <summary>
        /// When caller handles OnDeviceDisconnect themselves this property can be set to true to disable this class from 
        /// raising the event itself.
        /// </summary>
        public bool DisableTerminateSessionOnDisconnect
        {
            get;
            set;
        }

        /// <summary>
        /// Raises the progress changed event
        /// </summary>
        /// <param name="args">Event args</param>
        private void RasieProgressChangedEvent(ProgressEventArgs args)
        {
            if (StorageInitializationProgressChanged != null)
            {
                StorageInitializationProgressChanged(this, args);
            }
        }

        /// <summary>
        /// Raises the connected event
        /// </summary>
        /// <param name="args">Event args</param>
        private void RaiseConnectedEvent(RunWorkerCompletedEventArgs args)
        {
            if (StorageInitalized != null)
            {
                StorageInitalized(this, args);
            }
        }

        /// <summary>
        /// Raises the disconnected event
        /// </summary>
        /// <param name="args">Event args</param>
        private void RaiseDisconnectedEvent(EventArgs args)
        {
            if (Disconnected != null)
            {
                Disconnected(this, args);
            }
        }

        /// <summary>
        /// Raised the value changed event
        /// </summary>
        private void RaiseIsConnectedChangedEvent()
        {
            if (IsConnectedChanged != null)
            {
                IsConnectedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the polling data changed event
        /// </summary>
        /// <param name="args">parameters</param>
        private void RaisePollingDataUpdatedEvent(ParametersEventArgs args)
        {
            if (PollingDataUpdated != null)
            {
                PollingDataUpdated(this, args);
            }
        }
        #endregion

        #region Private properties
        /// <summary>
        /// Protocol manager client connection
        /// </summary>
        private Client m_connectionClient;

        /// <summary>
        /// Protected instance of a logger
        /// </summary>
        private ILog m_logger;

        /// <summary>
        /// Current session ID
        /// </summary>
        private Guid m_sessionID;
        #endregion
    }

    /// <summary>
    /// When the connection helper finds more than one instrument matching the GUID
    /// of the computer that is running the application then it raises this exception as there
    /// is either some problem with the database that contains information about the products on 
    /// the computer.
    /// </summary>
    public class MultipleInstrumentsFoundException : InstrumentConnectionException
    {
        /// <summary>
        /// Constructs an empty instance
        /// </summary>
        /// <param name="message">Exception message</param>
        public MultipleInstrumentsFoundException(string message) : base(message)
        {
            // Do nothing
        }

        /// <summary>
        /// Constructs an instance with an inner exception
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Inner exception</param>
        public MultipleInstrumentsFoundException(string message, Exception inner) : base(message, inner)
        {
            // Do nothing
        }
    }
}

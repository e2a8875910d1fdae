/*
 * ManagersHelper drives the instrument connection for one storage volume, using the protocol,
 * storage, settings and Quantus helpers it creates. ConnectAsync runs WorkerConnect on a
 * BackgroundWorker. That worker writes an application-start audit record, waits for accounts,
 * resolves the user's roles, finds the install ID and then loads settings from storage, reporting
 * through ProgressChanged and ConnectCompleted. CreateSession starts a protocol session for the
 * stored product whose firmware ID matches and connects a client. TerminateSession waits for the
 * busy flag and then tears the session down. Status, busy, sanitization and indicator state is
 * held here, and each change raises its own event.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.ViewModels;
using Valvabex.Products;
using Valvabex.ProtocolManager;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.UI.ViewModels;
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Valvabex.ClientCore;
using Products = Valvabex.Products;
using Valvabex.StorageManager.Contracts;
using Valvabex.Instruments;
using System.ComponentModel;
using System.Reflection;
using log4net;
using Valvabex.Protocols;
using Valvabex.Security;
using Valvabex.Security.Accounts;

namespace Valvabex.Instruments.Ares.Services
{
	/// <summary>
	/// This class encapsulates logic to initialize service clients (i.e. StorageManager client).
	/// </summary>
	public class ManagersHelper
	{
		/// <summary>
		/// The firmware ID that InnerCreateSession looks for among stored products;
		/// FirmwareIDSimulator is used instead while the static IsSimulator is true.
		/// </summary>
		const string FirmwareID = "Ares";
		const string FirmwareIDSimulator = "FW Simulator";
		/// <summary>
		/// Volume name plus ".Setup", so volume "Main" gives "Main.Setup". WorkerConnect needs
		/// exactly one stored InstrumentProxy with this name.
		/// </summary>
		readonly string InstallName;
		/// <summary>
		/// HasProductionTestPassed treats this serial number as meaning the production test has not
		/// passed.
		/// </summary>
		const string DefaultSerialNumber = "None";
		/// <summary>
		/// Set only after a successful Connect in InnerCreateSession, and cleared under
		/// m_terminateLock in TerminateSession.
		/// </summary>
		private Valvabex.ProtocolManager.Client m_connectionClient;
		private readonly ProtocolHelper _protocolHelper;
		private readonly StorageHelper _storageHelper;
		private readonly AresSettingsHelper _settingsHelper;
		private bool _isInstrumentBusy;
		private string _statusMessage;
		private RunStatus _sanitizationStatus;
		private ILog _logger;
		private bool _isRemoveSampleReminderOn;
		private QuantusHelper _quantusHelper;
		private ExtractionMethodRunningViewModel _extractionMethodRunningViewModel;
		private ApplicationStatus _appStatus;
		public InitializationWarning InitializationWarningCallback;

		/// <summary>
		/// Only builds the helpers here and does no connecting. The research-mode flag is passed to
		/// the settings helper so its defaults follow the mode. SessionID starts empty, which
		/// InnerCreateSession requires.
		/// </summary>
		public ManagersHelper(string volumeName, bool isResearchModeEnabled)
		{
			InstallName = volumeName + ".Setup";
			IsResearchModeEnabled = isResearchModeEnabled;

			Logger.InfoFormat("Creating protocol helper");
			_protocolHelper = new ProtocolHelper();
			Logger.InfoFormat("Creating storage helper");
			_storageHelper = new StorageHelper(volumeName);
			Logger.InfoFormat("Creating settings helper");
			_settingsHelper = new AresSettingsHelper(IsResearchModeEnabled);
			Logger.InfoFormat("Helper creation done");
			_quantusHelper = new QuantusHelper();
			SessionID = Guid.Empty;

			VolumeName = volumeName;
		}

		public bool IsRemoveSampleReminderOn
		{
			get { return _isRemoveSampleReminderOn; }
			// Raises the change event on every assignment, even when the value stays the same.
			set
			{
				_isRemoveSampleReminderOn = value;
				IsRemoveSampleReminderOnChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public ProtocolHelper ProtocolHelper
		{
			get { return _protocolHelper; }
		}
		public StorageHelper StorageHelper
		{
			get { return _storageHelper; }
		}
		public AresSettingsHelper SettingsHelper
		{
			get { return _settingsHelper; }
		}

		/// <summary>
		/// A new SystemInfo is built on each read. The version numbers come from the product parts
		/// of the executing assembly's file version. The instrument fields are filled only while a
		/// Product is loaded and otherwise keep their default values.
		/// </summary>
		public SystemInfo SystemInfo
		{
			get
			{
				SystemInfo info = new SystemInfo();

				FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
				info.SoftwareMajorVersion = fileInfo.ProductMajorPart;
				info.SoftwareMinorVersion = fileInfo.ProductMinorPart;
				info.SoftwareRevision = fileInfo.ProductBuildPart;
				info.SoftwareBuildNumber = fileInfo.ProductPrivatePart;

				info.AppName = AresMainViewModel.ApplicationName; // branded name of this standalone application
				if (Product != null)
				{
					info.FirmwareID = Product.GetFirmwareID();
					info.FirmwareRevision = Product.GetFirmwareRevision();
					info.InstrumentName = Product.GetName();
					info.InstrumentSerialNo = Product.GetSerialNumber();
					info.FpgaID = Product.GetFPGAID();
					info.FpgaRevision = Product.GetFPGARevision();
				}
				return info;
			}
		}
		/// <summary>
		/// Reads three calibration positions by key from the loaded product's properties; with no
		/// product, all of them keep their default values.
		/// </summary>
		public CalibrationInfo CalibrationInfo
		{
			get
			{
				CalibrationInfo calInfo = new CalibrationInfo();
				if (Product != null)
				{
					calInfo.TrayLocation = Product.Properties["TrayCalibrationLocation"].AsInt;
					calInfo.MagnetLocation = Product.Properties["MagnetCalibrationLocation"].AsInt;
					calInfo.PlungerLocation = Product.Properties["PlungerCalibrationLocation"].AsInt;
				}
				return calInfo;
			}
		}

		public bool HasSelfTestPassed { get; set; }
		/// <summary>
		/// Builds a fresh SystemInfo on each call and counts the test as passed whenever the serial
		/// number is anything other than "None".
		/// </summary>
		public bool HasProductionTestPassed
		{
			get { return (SystemInfo.InstrumentSerialNo != DefaultSerialNumber); }
		}
		public bool PromptForCleanUp { get; set; }
		public bool IsSanitizationAfterExtractionPending { get; set; }
		public bool IsSanitizationAfterStartupPending { get; set; }
		public Guid AuditScopeID { get; set; }
		public bool IsInstrumentBusy
		{
			get { return _isInstrumentBusy; }
			// The setter is protected; SetInstrumentBusy is the public route and also switches the
			// wait flag that TerminateSession uses.
			protected set
			{
				_isInstrumentBusy = value;
				IsInstrumentBusyChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public Object InstrumentBusyHelpContext { get; set; }

		public string StatusMessage
		{
			get { return _statusMessage; }
			set
			{
				_statusMessage = value;
				StatusMessageChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public RunStatus SanitizationRunStatus
		{
			get { return _sanitizationStatus; }
			set
			{
				_sanitizationStatus = value;
				SanitizationRunStatusChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public ServiceRunReport LastSanitizationReport { get; set; }

		public Guid SessionID { get; private set; }
		public Products.Product Product { get; private set; }
		public Guid InstallID { get; private set; }
		public static bool IsSimulator { get; set; }
		public static bool IsQuantusSimulator { get; set; }
		public static bool IsQuantusUISimulator { get; set; }

		public string VolumeName { get; private set; }

		public event EventHandler<ProgressEventArgs> ProgressChanged;
		protected virtual void OnProgressChanged(ProgressEventArgs args)
		{
			var handler = this.ProgressChanged;
			if (handler != null) handler(this, args);
		}

		public event EventHandler<RunWorkerCompletedEventArgs> ConnectCompleted;
		protected virtual void OnConnectCompleted(RunWorkerCompletedEventArgs args)
		{
			var handler = this.ConnectCompleted;
			if (handler != null) handler(this, args);
		}

		public ExtractionMethodRunningViewModel ExtractionMethodRunningViewModel
		{
			get { return _extractionMethodRunningViewModel; }
			// Assigning the same instance does nothing, so no handler gets attached twice. The new
			// view model is subscribed and the old one released, so only the current one forwards
			// RunStatus changes.
			set
			{
				if (_extractionMethodRunningViewModel != value)
				{
					if (value != null)
					{
						value.PropertyChanged += ExtractionMethodRunningViewModelPropertyChanged;
					}

					if (_extractionMethodRunningViewModel != null)
					{
						_extractionMethodRunningViewModel.PropertyChanged -= ExtractionMethodRunningViewModelPropertyChanged;
					}

					_extractionMethodRunningViewModel = value;
				}
			}
		}

		public log4net.ILog Logger
		{
			// Created lazily on first use; the constructor already logs through it.
			get
			{
				if(_logger == null)
				{
					_logger = Log.Initialize();
				}
				return _logger;
			}
		}
		public HelpViewModel HelpViewModel { get; set; }
		public ValvabexRoles UserRoles { get; private set; }
		public QuantusHelper QuantusHelper
		{
			get { return _quantusHelper; }
		}

		public ApplicationStatus AppStatus
		{
			// Loaded from storage on first read and cached after that. If nothing is stored, a new
			// status gets an ID derived from this type's full name; it is not saved here.
			get
			{
				if (_appStatus == null)
				{
					_appStatus = StorageHelper.RetrieveObject<ApplicationStatus>();
					// If none is stored, make a new one with our own seed.
					if (_appStatus == null)
					{
						_appStatus = new ApplicationStatus
						{
							ID = GuidFactory.FromString(typeof(ApplicationStatus), GetType().FullName),
						};
					}

				}
				return _appStatus;
			}
		}
		public static IndicatorLightMode IndicatorLightMode { get; set; }
		public object InstrumentProperties
		{
			get
			{
				// An anonymous object holding the serial port name from the product's runtime
				// properties; it is sent with ConnectedDomainEvent.
				return new
				{
					Serial = Product.RuntimeProperties["PortName"].AsString
				};
			}
		}
		public double CurrentTemperature { get; private set; }

		public bool IsResearchModeEnabled { get; set; }

		#region Methods

		public event EventHandler<System.EventArgs> IsRemoveSampleReminderOnChanged;
		public event EventHandler<System.EventArgs> IsInstrumentBusyChanged;
		public event EventHandler<System.EventArgs> StatusMessageChanged;
		public event EventHandler<System.EventArgs> SanitizationRunStatusChanged;
		public event EventHandler<System.EventArgs> ExtractionRunStatusChanged;
		public event EventHandler<System.EventArgs> IndicatorLightChanged;
		/// <summary>
		/// Each call makes a new worker. An exception that WorkerConnect rethrows reaches
		/// ConnectCompleted through the Error property of RunWorkerCompletedEventArgs.
		/// </summary>
		public void ConnectAsync()
		{
			var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			worker.DoWork += WorkerConnect;
			worker.RunWorkerCompleted += WorkerConnectCompleted;
			worker.ProgressChanged += WorkerProgressChanged;
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Resetting _whileBusyFlag while busy makes TerminateSession wait, for up to 30 seconds,
		/// until it is set again by a call with false.
		/// </summary>
		public void SetInstrumentBusy(bool isBusy, Object instrumentBusyHelpContext = null)
		{
			IsInstrumentBusy = isBusy;
			InstrumentBusyHelpContext = instrumentBusyHelpContext;
			if (isBusy)
				_whileBusyFlag.Reset();
			else
				_whileBusyFlag.Set();
		}

		public void SetIndicatorLightMode(IndicatorLightMode light)
		{
			IndicatorLightMode = light;
			IndicatorLightChanged?.Invoke(this, EventArgs.Empty);
		}

		private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// A missing UserState is replaced by "..." so that listeners always receive some text.
			string user_state = e.UserState == null ? "..." : e.UserState.ToString();
			OnProgressChanged(new ProgressEventArgs(user_state, e));
		}

		private void WorkerConnectCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			OnConnectCompleted(e);
		}

		/// <summary>
		/// Requires a product to be loaded already and replaces it with a fresh copy from the
		/// protocol helper for the current session.
		/// </summary>
		public void ReloadProduct()
		{
			Validations.NotNull(Product, "Product has not been loaded");
			Products.Product newProduct = (Product)ProtocolHelper.GetProduct(SessionID);
			Product = newProduct;
		}

		/// <summary>
		/// Makes up to 10 attempts one second apart, and the tenth failure is rethrown. For
		/// example, nine failures and then a success spend about nine seconds sleeping.
		/// </summary>
		public void CreateSession()
		{
			int tries = 0;
			while (true)
			{
				try
				{
					tries++;
					InnerCreateSession();
				}
				catch (Exception e)
				{
					Logger.InfoFormat("Failed to create session; attempt #{0} {1}", tries, e.Message);
					if (tries < 10)
					{
						Thread.Sleep(1000);
						continue;
					}
					else
						throw;
				}
				break;
			}
		}

		/// <summary>
		/// SessionID must be empty. It stays empty after a failed attempt, because it is assigned
		/// only once everything has succeeded, and that lets CreateSession retry.
		/// </summary>
		protected void InnerCreateSession()
		{
			Validations.IsTrue(SessionID == Guid.Empty, "Session already created");

			string productID = IsSimulator ? FirmwareIDSimulator : FirmwareID;

			Logger.Info("Searching for products in storage...");
			// Takes the first stored product whose firmware ID matches; with no match, it throws
			// the instrument-not-found message.
			Products.Product product_found = StorageHelper.RetrieveObjects<Products.Product>()
															.FirstOrDefault(p => p.GetFirmwareID() == productID);
			if (product_found == null)
			{
				Logger.Info("No product found in storage");
				throw new Exception(Resources.InstrumentNotFound);
			}

			Logger.Info("Starting session...");
			Guid sessionId;
			this.ProtocolHelper.StartSession(product_found, out sessionId);

			m_connectionClient = new Valvabex.ProtocolManager.Client();
			try
			{
				m_connectionClient.Connect(sessionId);
			}
			catch
			{
				// The started session is ended, so a retry of CreateSession does not leave it behind.
				m_connectionClient.Disconnect();
				m_connectionClient = null;
				this.ProtocolHelper.TerminateSession(sessionId);
				throw;
			}

			// Handlers are attached only after Connect succeeds, and TerminateSession detaches
			// them.
			m_connectionClient.Events.OnDeviceDisconnected += Events_OnDeviceDisconnected;
			m_connectionClient.Events.OnIdleTaskComplete += Events_OnIdleTaskComplete;

			// Remember data
			SessionID = sessionId;
			Product = product_found;

			// Raised after Product is set, so SystemInfo here includes the instrument fields.
			DomainEvents.Raise(new ConnectedDomainEvent
			{
				SystemInfo = this.SystemInfo,
				Properties = this.InstrumentProperties,
			});
		}

		/// <summary>
		/// Ignores requests that are not TimeStampedParameters. It stores the "Temperature"
		/// parameter rounded to one decimal, so 37.26 becomes 37.3.
		/// </summary>
		private void Events_OnIdleTaskComplete(IProtocolManagerPublic Client, ITimeStamped Request, object Data = null)
		{
			TimeStampedParameters timestampedParameters = Request as TimeStampedParameters;
			if (timestampedParameters == null)
			{
				return;
			}
			ParameterList parameters = timestampedParameters.Parameters as ParameterList;
			IParameter result;
			if (parameters.TryGetValue("Temperature", out result))
			{
				CurrentTemperature = Math.Round(result.AsDouble, 1);
			}
		}

		/// <summary>
		/// Errors from terminating the session are logged and swallowed, so
		/// DeviceDisconnectedDomainEvent is still raised with the request's message.
		/// </summary>
		private void Events_OnDeviceDisconnected(IProtocolManagerPublic Client, ITimeStamped Request, object Data = null)
		{
			Logger.Info("Device disconnected event received: " + Request);
			try
			{
				TerminateSession();
			}
			catch (Exception e)
			{
				Logger.Error("Failed to terminate session (from device disconnected event) " + e.Message);
			}

			DomainEvents.Raise<DeviceDisconnectedDomainEvent>(new DeviceDisconnectedDomainEvent
			{
				Reason = Request.GetMessage()
			});
		}

		// lock-shared WhileBusy
		private readonly ManualResetEvent _whileBusyFlag = new ManualResetEvent(true);
		/// <summary>
		/// Lets only one teardown run at a time, whether it comes from the disconnect event or from
		/// a direct call; the second caller finds the client already null.
		/// </summary>
		private object m_terminateLock = new object();
		/// <summary>
		/// The busy wait times out after 30 seconds and the teardown then continues anyway.
		/// DisconnectingDomainEvent is raised before the client is released.
		/// </summary>
		public void TerminateSession()
		{
			Logger.Info("Protocol termination wait - begin (max 30s)");
			_whileBusyFlag.WaitOne(TimeSpan.FromSeconds(30));
			Logger.Info("Protocol termination wait - end");

			DomainEvents.Raise(new DisconnectingDomainEvent());

			lock (m_terminateLock)
			{
				Logger.Info("Terminating session..." + SessionID);
				if (m_connectionClient != null)
				{
					m_connectionClient.Events.OnDeviceDisconnected -= Events_OnDeviceDisconnected;
					m_connectionClient.Events.OnIdleTaskComplete -= Events_OnIdleTaskComplete;
					m_connectionClient.Disconnect();
					m_connectionClient = null;
				}
				ProtocolHelper.TerminateSession(SessionID);
				// Clearing SessionID and Product lets CreateSession's empty-session precondition
				// pass again.
				SessionID = Guid.Empty;
				Product = null;
				Logger.Info("Session ID cleared");
			}
		}

		/// <summary>
		/// The runner is bound to whatever SessionID is current when this is called.
		/// </summary>
		public ProtocolRunner CreateProtocolRunner(Protocol protocol)
		{
			Validations.NotNull(protocol, "protocol");
			return new ProtocolRunner(SessionID, protocol);
		}
		
		/// <summary>
		/// Runs on the worker thread. Progress is reported at a fixed 50 percent with a message for
		/// each step, and every failure is rethrown after a progress message.
		/// </summary>
		private void WorkerConnect(object sender, DoWorkEventArgs e)
		{
			var worker = sender as BackgroundWorker;
			try
			{
				// initializing of audit record branch
				AuditScope audit_scope = StorageHelper.RetrieveObjectByName<AuditScope>("Audit.Global");
				// A missing "Audit.Global" scope is reported as uninitialized storage.
				if (audit_scope == null)
					throw new Exception(Resources.StorageNotInitialized);
				AuditScopeID = audit_scope.ID;
				AuditRecord audit_record = new AuditRecord()
				{
					ID = Guid.NewGuid(),
					Identity = new Identity(),
					Operation = Resources.ApplicationStart,
					Message = Resources.ApplicationStartMessage
				};
				StorageHelper.StoreObject(audit_record, AuditScopeID, audit_record.ToString());
				Logger.Info(audit_record.ToString());

				worker.ReportProgress(50, Resources.InitializingValvabexAccounts);
				AccountManager.WaitForInitialization();

				worker.ReportProgress(50, Resources.InitializationPermissionsMessage);
				UserRoles = AccountManager.GetRoles();
				// A user with no roles is refused with UnauthorizedAccessException, which the
				// first catch below logs as an invalid user.
				if (UserRoles == ValvabexRoles.None)
					throw new System.UnauthorizedAccessException(Resources.AccessDeniedExceptionMessage);

				// administrators are above instrument service techs
				if (UserRoles.HasFlag(ValvabexRoles.ProTech))
					UserRoles |= ValvabexRoles.Administrator;


				Logger.Debug("Getting install ID from storage...");
				// Single throws when zero or more than one proxy has InstallName, and that
				// exception falls into the general catch.
				var install_id = (from p in StorageHelper.RetrieveStoredIDs<InstrumentProxy>() where p.Name == InstallName select p).Single();
				InstallID = install_id.ID;

				worker.ReportProgress(50, Resources.LoadingProductMessage);


				worker.ReportProgress(50, Resources.LoadingSettingsMessage);
				// Kept last because Initialize reads every settings object through the storage
				// helper.
				_settingsHelper.Initialize(StorageHelper); // dependant on storage manager connection established
			}
			catch (System.UnauthorizedAccessException ex)
			{
				Logger.Error("Not a valid Valvabex user", ex);
				// The access-denied message is shown together with the exiting notice before the
				// exception is rethrown to ConnectCompleted.
				worker.ReportProgress(50, ex.Message + " " + Resources.ExitingApplicationMessage);
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error("Failed to load data", ex);
				worker.ReportProgress(50, Resources.ExitingApplicationMessage);
				throw;
			}
		}

		private void ExtractionMethodRunningViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only RunStatus changes are forwarded; all other property names are ignored.
			if(e.PropertyName == "RunStatus")
			{
				ExtractionRunStatusChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		#endregion Methods
	}
}

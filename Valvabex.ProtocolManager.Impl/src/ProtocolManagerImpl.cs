/*
 * Runs as a per-client service that opens sessions on managed instrument products, runs protocols
 * on them as tasks, and lets clients control those tasks and their event subscriptions. Most
 * public operations create a ServiceIdentity, log, check that a session is active and that the
 * caller may use it, then pass the work to Sessions, Subscriptions or Tasks; failures are audited
 * and rethrown as faults. The instance field SessionID is set by InitiateSession or OpenSession
 * and cleared by TerminateSession, so those calls must come before any task operation. Static
 * Logger and Config are loaded once by the static constructor. ProtocolTasks.ActiveTasks is a
 * static collection that every instance uses as a shared lock around protocol execution and abort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Services;
using Valvabex.Generics.Threading;
using Valvabex.Instruments;
using Valvabex.Metadata;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.ProtocolManager.Impl.Discovery;
using Valvabex.ProtocolManager.Impl.Extensions;
using Valvabex.Results;
using Valvabex.Security;
using Valvabex.Security.Accounts;
using Valvabex.Sessions;
using Valvabex.StorageManager;
using Protocol = Valvabex.Protocols.Protocol;
using Result = Valvabex.Results.Result;
using Configuration = Valvabex.Generics.Configuration;
using log4net;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.ProtocolManager.Impl
{
  /// <summary>
  /// PerSession gives each client channel its own instance, so SessionID and the cached auditor
  /// belong to one client. Single concurrency serializes calls on that instance, but instances
  /// still meet on the static ProtocolTasks collections, which is why Execute and Abort lock them.
  /// </summary>
  [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.PerSession)]
  [Audited]
  public class ProtocolManagerImpl : IProtocolManager, ISessionManager, ISessionManagerPublic, IEventSubscription,
    IDeviceManager, IDeviceManagerPublic, IProtocolManagerPublic, IIdentifiable
  {
    /// <summary>
    /// Filled lazily by Auditor and then kept for the life of the instance.
    /// </summary>
    private ClientAudit m_Auditor;
    /// <summary>
    /// Hooked to the AppDomain by the static constructor. It only logs: if ExceptionObject is not
    /// an Exception the cast throws, the empty catch swallows that, and nothing is logged.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
      try
      {
        Exception exception = (Exception)args.ExceptionObject;
        Logger.Error(exception);
      }
      catch
      {
      };
    }
    /// <summary>
    /// Built on first access from the state at that moment: the current SessionID, or a new random
    /// GUID when no session is active, and the managed product's class name, or an empty string
    /// when the session is unknown. The cached object is not rebuilt when SessionID changes later.
    /// </summary>
    internal ClientAudit Auditor
    {
      get
      {
        if (m_Auditor == null)
        {
          Guid id = SessionID != Guid.Empty ? SessionID : Guid.NewGuid();
          m_Auditor = new ClientAudit(Sessions.Contains(SessionID) ? Sessions[SessionID].Properties.ManagedProduct.ClassName : string.Empty,
            id, string.Format("Session '{0}'", id));
        }
        return m_Auditor;
      }
    }
    /// <summary>
    /// Passed as the first argument to every AuditThis call, so sessions flagged VOLATILE produce
    /// no audit entries.
    /// </summary>
    internal bool IsAuditable
    {
      get
      {
        if (Auditor == null)
          return false;
        return !Sessions.Is(SessionID, SessionAttributes.VOLATILE);
      }
    }
    /// <summary>
    /// These four are set only by the instance constructor; Tasks is given the same Subscriptions
    /// and Sessions objects, so task events reach this instance's subscribers.
    /// </summary>
    internal readonly SessionManager Sessions = null;
    internal readonly Subscriptions Subscriptions = null;
    internal readonly ProtocolTasks Tasks = null;
    internal readonly ProtocolTasksIdle IdleTasks = null;
    /// <summary>
    /// Static and shared by all instances; set once in the static constructor.
    /// </summary>
    internal static ILog Logger = null;
    internal static ProtocolManagerConfig Config = null;

    /// <summary>
    /// Callers in the protocol-service or administrator role may use any session; any other caller
    /// must be the identity that owns the session.
    /// </summary>
    private void AssertSessionAccess(Identity ClientIdentity, Guid SessionID, bool AssertOnlineInstrument)
    {
      if (!AccountManager.IsInRole(ClientIdentity, ValvabexRoles.ProtocolService) &&
        !AccountManager.IsInRole(ClientIdentity, ValvabexRoles.Administrator))
        AssertSessionIdentityMatch(ClientIdentity, SessionID, AssertOnlineInstrument);
    }
    private void AssertSessionAccess(Identity ClientIdentity, bool AssertOnlineInstrument)
    {
      AssertSessionAccess(ClientIdentity, SessionID, AssertOnlineInstrument);
    }
    /// <summary>
    /// Makes InitiateSession fail while this instance already holds a session, so one instance
    /// carries at most one session at a time.
    /// </summary>
    private void AssertInactiveSession()
    {
      if (Guid.Empty != SessionID)
        throw new InvalidOperationException("Session is active, terminate first");
    }
    private void AssertActiveSession(bool AssertOnlineInstrument)
    {
      AssertActiveSession(SessionID, AssertOnlineInstrument);
    }
    /// <summary>
    /// Checks in order: an empty ID raises InvalidOperationException, and an ID the session manager
    /// does not hold raises ArgumentException.
    /// </summary>
    private void AssertActiveSession(Guid SessionID, bool AssertOnlineInstrument)
    {
      if (Guid.Empty == SessionID)
        throw new InvalidOperationException("Session is inactive, initiate first");
      if (!Sessions.Contains(SessionID))
        throw new ArgumentException("Session has expired or terminated");
      if (AssertOnlineInstrument)
      {
        var inst = Sessions[SessionID];
      }
      else
      {
        Sessions.GetByID(SessionID);
      }
    }
    /// <summary>
    /// Compares the caller with the session's stored owner using the Identity != operator; the
    /// exception message carries the caller's name.
    /// </summary>
    private void AssertSessionIdentityMatch(Identity ToMatch, Guid SessionID, bool AssertOnlineInstrument)
    {
      if (Sessions[SessionID].UserIdentity != ToMatch)
        throw new System.Security.SecurityException(
          string.Format("Access denied, session owner mismatch (access denied for '{0}')", ToMatch.Name));
    }
    /// <summary>
    /// ActiveTasks is static, so the count covers tasks of every session and every client, not just
    /// this one.
    /// </summary>
    private void AssertMaximumConcurrentTasks()
    {
      if (ProtocolTasks.ActiveTasks.Count >= Config["MaximumConcurrentTasks"].AsInt)
        throw new InvalidOperationException("Maximum concurrent tasks threshold violated, remove some tasks first");
    }
    /// <summary>
    /// Lists the current session's tasks and reports not ready as soon as one key is a TaskID
    /// marked active; keys of any other type are skipped.
    /// </summary>
    private bool IsSessionReady(object Context)
    {
      TaskList tl = null;
      Tasks.Enumerate(SessionID, out tl);
      foreach (IIdentifiable id in tl.Keys)
        if (id as TaskID == null ? false : (id as TaskID).IsActive)
          return false;
      return true;
    }
    /// <summary>
    /// Precondition: the caller must hold the lock on ProtocolTasks.ActiveTasks, because
    /// Monitor.Wait below throws SynchronizationLockException otherwise; Execute takes that lock
    /// first. The serial-number check applies only to protocols without the VOLATILE flag.
    /// </summary>
    private void AssertSessionIsReadyForExecution(IProtocol ToExecute)
    {
      if (!ToExecute.Attributes.HasFlag(ProtocolAttributes.VOLATILE) &&
        !ToExecute.Attributes.HasFlag(ProtocolAttributes.VOLATILE))
      {
        Validations.IsTrue(Sessions[SessionID].Properties.ManagedProduct.IsSerialNumberValid(),
          "Serial number missing or invalid", true);
      }

      // Idle protocols do not wait: with a zero timeout the readiness check effectively runs once.
      // Other protocols wait up to 30 s for the session's active tasks to finish, giving up the
      // caller's lock on the task list meanwhile (Monitor.Wait releases it at every level held), so
      // other clients' calls go on.
      DateTime waitUntil = DateTime.UtcNow + TimeSpan.FromSeconds(
        ToExecute.Attributes.HasFlag(ProtocolAttributes.IDLE) ? 0 : 30);
      bool isReady;
      // Polls roughly every 50 ms, or sooner when another thread pulses ActiveTasks; with the 30 s
      // limit that is at most about 600 checks. The assignment inside the condition keeps the last
      // result for the test that follows.
      while (!(isReady = IsSessionReady(null)) && DateTime.UtcNow < waitUntil)
        System.Threading.Monitor.Wait(ProtocolTasks.ActiveTasks, 50);
      // The two exception types let callers tell a skipped idle run (OperationCanceledException)
      // apart from a refused ordinary run (InvalidOperationException).
      if (!isReady)
        if (ToExecute.Attributes.HasFlag(ProtocolAttributes.IDLE))
          throw new OperationCanceledException(string.Format("Session is busy with another protocol, idle protocol '{0}' execution cancelled", ToExecute.Name));
        else
          throw new InvalidOperationException("Session is busy with another protocol");
    }
    /// <summary>
    /// Only SYSTEMLEVEL protocols wait, for up to 20 s, for the host to become available; if it
    /// does not, Validations.IsTrue raises an error that includes the host's current description.
    /// </summary>
    private void AssertHostIsReadyForExecution(IProtocol ToExecute)
    {
      if (ToExecute.Attributes.HasFlag(ProtocolAttributes.SYSTEMLEVEL))
        Validations.IsTrue(ProtocolManagerHost.WaitUntilAvailable(TimeSpan.FromSeconds(20), true, "FW"),
          string.Format("Host is busy with another privileged procedure ({0})", ProtocolManagerHost.Description));
      return;
    }
    /// <summary>
    /// Runs once per AppDomain, before the first instance is created. It loads and validates the
    /// configuration, then hooks the unhandled-exception logger. A failure is logged and rethrown,
    /// and the runtime then raises TypeInitializationException on every later use of the type.
    /// </summary>
    static ProtocolManagerImpl()
    {
      Logger = Log.Initialize();
      Config = new ProtocolManagerConfig();
      try
      {
        Configuration.Retrieve(ProtocolManagerImpl.Config);
        ProtocolManagerImpl.Config.Validate();
        Logger.Info(string.Format("Protocol Manager Initialized; Configured with: {0}", Config));
        System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      }
      catch (Exception exp)
      {
        Logger.Error("Initialization failure", exp);
        throw;
      }
    }

    internal Guid SessionID = Guid.Empty;
    /// <summary>
    /// Each instance gets its own session manager, subscription list and task tables; a
    /// construction failure is logged and rethrown as a fault.
    /// </summary>
    public ProtocolManagerImpl()
    {
      try
      {
        Sessions = new SessionManager(this);
        Subscriptions = new Subscriptions();
        Tasks = new ProtocolTasks(Subscriptions, Sessions);
        IdleTasks = new ProtocolTasksIdle();
      }
      catch (Exception exp)
      {
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }

    /// <summary>
    /// Clears the ManagedDevices discovery state; only failures are audited.
    /// </summary>
    public void RefreshDiscovery()
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        ManagedDevices.Reset();
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      };
    }
    /// <summary>
    /// Waits up to 3 s for the host and ignores the outcome, so the device list is returned even if
    /// the host is still busy.
    /// </summary>
    public DeviceList EnumerateDevices()
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        ProtocolManagerHost.WaitUntilAvailable(TimeSpan.FromSeconds(3));
        return ManagedDevices.Discovered;
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
      // Reached only when LogAndThrowAsFault returns without throwing.
      return new DeviceList();
    }

    public ParameterList GetDiscoveryReport()
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        return ManagedDevices.Report;
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      };
      // Reached only when LogAndThrowAsFault returns without throwing.
      return new ParameterList();
    }

    /// <summary>
    /// Only adds degradation flags to Status and never clears any. Driver and volatile products
    /// return at once. For example, a ServiceDue equal to or earlier than the current UTC time adds
    /// DEVICEDEGRADEDFORSERVICE, while a future date leaves Status unchanged.
    /// </summary>
    private void VerifyInstrument(SessionProperties Properties, ref SessionStatus Status)
    {
      Validations.IsTrue(SessionID != Guid.Empty, "Invalid session identifier");

      if (Properties.ManagedProduct.Attributes.HasFlag(ProductAttributes.DRIVER) ||
        Properties.ManagedProduct.Attributes.HasFlag(ProductAttributes.VOLATILE))
      {
        return;
      }

      IParameter param = null;
      if (Properties.ManagedProduct.RuntimeProperties.TryGetValue("RuntimeFlags", out param))
      {
        RuntimeFlags runtimeFlags = param.AsEnumOf<RuntimeFlags>();
        if (runtimeFlags.HasFlag(RuntimeFlags.DeviceDegradedCustomerSupport))
        {
          Status |= SessionStatus.DEVICEDEGRADEDCUSTOMERSUPPORT;
        }
      }

      IParameter svcDueParam = null;
      if (Properties.ManagedProduct.RuntimeProperties.TryGetValue("ServiceDue", out svcDueParam) &&
        svcDueParam.AsValueTypeOf<DateTime>() <= DateTime.UtcNow)
      {
        Status |= SessionStatus.DEVICEDEGRADEDFORSERVICE;
      }
    }

    /// <summary>
    /// May return null when the product names no startup protocol; TryExecuteSyncProtocol treats
    /// null as a success.
    /// </summary>
    private Protocol RetrieveStartupProtocol(IProduct SessionProduct)
    {
      return SessionProduct.TryRetrieveProtocolByDefaultPropertyName("StartupProtocolID");
    }

    /// <summary>
    /// Falls back to the startup protocol, so the result is null only when neither protocol is
    /// defined.
    /// </summary>
    private Protocol RetrieveAbortProtocol(IProduct SessionProduct)
    {
      Protocol proto = SessionProduct.TryRetrieveProtocolByDefaultPropertyName("AbortProtocolID");
      if (proto == null)
      {
        //
        // If abort protocol is not found, try to find startup protocol
        // to abort to the next best state
        //
        return RetrieveStartupProtocol(SessionProduct);
      }
      return proto;
    }

    /// <summary>
    /// Returns true for a null protocol or a successful run and false on failure, never throwing.
    /// With TerminateSessionOnFailure set, a failure also sends a HALTED application event to the
    /// session's subscribers. The finally block removes the finished task, and a failure to remove
    /// it is only logged.
    /// </summary>
    private bool TryExecuteSyncProtocol(Protocol ToExecute, bool TerminateSessionOnFailure)
    {
      if (ToExecute == null)
        return true;

      Guid taskId = Guid.Empty;
      try
      {
        Logger.InfoFormat("Executing protocol '{0}'", ToExecute.Name);
        // The flag stays set on the passed protocol object. SYNCHRONOUS makes Execute wait up to
        // 60 s and also skips Execute's error-message check, so a startup run started from that
        // check does not start another startup run.
        ToExecute.Attributes |= ProtocolAttributes.SYNCHRONOUS;
        Execute(ToExecute, out taskId);
        return true;
      }
      catch (Exception exp)
      {
        Logger.ErrorFormat("Protocol '{0}' failed to execute: {1}", ToExecute.Name, exp);
        if (TerminateSessionOnFailure)
        {
          Subscriptions.RelayEvent(SessionID, typeof(ManagedDevices).Name, new Event(
            EventType.APPLICATION, WorkflowStatus.HALTED, new TimeStampedException(exp)));
        }
        return false;
      }
      finally
      {
        // Execute fills taskId through its out parameter once the engine exists; Empty means no
        // task was created, so there is nothing to remove.
        if (Guid.Empty != taskId)
        {
          try { Remove(taskId); }
          catch { Logger.WarnFormat("Failed to remove task '{0}'", taskId); };
        }
      }
    }

    /// <summary>
    /// Initiates a protocol manager session
    /// </summary>
    public void InitiateSession(SessionProperties Properties, out Guid SessionID, out SessionStatus Status)
    {
      SessionID = Guid.Empty;
      Status = SessionStatus.NOTSET;
      Identity id = null;
      Protocol startupProto = null;
      // Set only when this call claims BUSYDRIVER on a product that did not already carry it, so
      // the catch block releases only a claim this call made.
      bool driverClaimed = false;
      try
      {
        AssertInactiveSession();
        Validations.NotNull(Properties, "Properties").Validate();
        id = new ServiceIdentity();
        Logger.InfoFormat("New session for product {0} by {1}", Properties.ManagedProduct.Name, id.Name);

        //
        // User client is responsible for tracking the other one.
        // Instrument driver is responsible for tracking exactly one instance.
        //
        driverClaimed = !Properties.ManagedProduct.Attributes.HasFlag(ProductAttributes.BUSYDRIVER);
        Properties.ManagedProduct.Claim(ProductAttributes.BUSYDRIVER, true);

        // Volatile products skip the wait of up to 30 s for the host to be released.
        if (!Properties.ManagedProduct.Attributes.HasFlag(ProductAttributes.VOLATILE))
        {
          //
          // Wait for any scripts to release the driver
          //
          ProtocolManagerHost.WaitUntilAvailable(TimeSpan.FromSeconds(30));
        }

        SessionContext ctxt = new SessionContext(id, Properties);
        // Sets both the out parameter and the instance field; the field is what later calls on
        // this instance act on.
        SessionID = this.SessionID = Sessions.Add(ctxt);
        Logger.InfoFormat("Session '{0}' created", SessionID.ToString());
        // Only looked up here; it runs after the try block, once the session exists and is
        // subscribed.
        startupProto = RetrieveStartupProtocol(Properties.ManagedProduct);
        // Subscribe repeats the active-session and access checks for the new session before
        // registering.
        Subscribe(SessionID);
        Status |= SessionStatus.CREATED;
        this.AuditThis(IsAuditable, AuditItemOperationResult.SUCCESS, id, Properties.ToString());
      }
      catch (Exception exp)
      {
        // On failure the driver claim made above is undone; an error during the release is only
        // logged, so the original exception is the one faulted.
        if (driverClaimed)
        {
          try { Properties.ManagedProduct.Claim(ProductAttributes.BUSYDRIVER, false); }
          catch (Exception releaseExp) { Logger.Warn(releaseExp.Message); }
        }
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }

      // Runs after the session exists, so its degradation flags are added to a Status that already
      // holds CREATED.
      VerifyInstrument(Properties, ref Status);

      //
      // User clients declare exclusivity for instruments
      // Instrument driver is responsible for tracking its own instances.
      //
      Properties.ManagedProduct.Claim(ProductAttributes.BUSYUSERCLIENT, true);
      // StartupProtocolIsCritical defaults to true, so by default a failed startup run sends a
      // HALTED event. The method then returns: the session stays created and claimed, but idle
      // tasks and the timeout handler are not installed.
      if (!TryExecuteSyncProtocol(startupProto, Properties.ManagedProduct.DefaultProperties.TryGetValueTypeByName<bool>("StartupProtocolIsCritical", true)))
      {
        return;
      }
      // Reached only after a successful or absent startup protocol.
      IdleTasks.Install(Properties.ManagedProduct);

      // The lambda reads this.SessionID when the timeout fires, not when it is installed, and
      // relays through the static ActiveSubscriptions instead of this instance's list.
      this.Sessions[SessionID].Properties.CommunicationChannel.SessionTimeoutHandler = () =>
      {
        ProtocolTasks.ActiveSubscriptions.RelayEvent(this.SessionID, typeof(ManagedDevices).Name, new Event(
          EventType.APPLICATION, WorkflowStatus.HALTED, new TimeStampedMessage("Device disconnected, firmware timeout")));
      };
    }
    /// <summary>
    /// Opens a protocol manager session
    /// </summary>
    public void OpenSession(Guid SessionID)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.DebugFormat("Opening session '{0}' by {1}", SessionID.ToString(), id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, SessionID, false);
        this.SessionID = SessionID;
        Logger.DebugFormat("Session '{0}' opened", SessionID.ToString());
        Subscribe(SessionID);
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// Terminates a protocol manager session
    /// </summary>
    public void TerminateSession(Guid SessionID)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("Terminate session '{0}' by {1}", SessionID.ToString(), id.Name);
        AssertSessionAccess(id, SessionID, false);
        SessionAttributes attribs = Sessions[SessionID].Attributes;

        Tasks.Abort(SessionID);
        Tasks.RelaySessionEvent(SessionID, this.GetType().Name, new Event(EventType.APPLICATION, WorkflowStatus.RELEASED,
          new TimeStampedMessage("Session Termination")));
        Sessions.WaitTerminationInterval(SessionID, Config);
        Unsubscribe(SessionID, true);
        Sessions.WaitTerminationInterval(SessionID, Config);
        Tasks.Remove(SessionID);
        try
        {
          Sessions[SessionID].Properties.ManagedProduct.Claim(
            ProductAttributes.BUSYDRIVER | ProductAttributes.BUSYUSERCLIENT, false);
        }
        catch (Exception exp)
        {
          Logger.Warn(exp.Message);
        }
        Sessions.Remove(SessionID);
        Logger.InfoFormat("Session '{0}' terminated", SessionID.ToString());
        if (this.SessionID == SessionID)
          this.SessionID = Guid.Empty;
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// Checks neither an active session nor the caller's role; it returns every session the manager
    /// holds.
    /// </summary>
    public void EnumerateSessions(out SessionContexts Enumerated)
    {
      Enumerated = new SessionContexts();
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("Session enumeration by {0}", id.Name);
        Enumerated = Sessions.Enumerate();
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// A null parameter or value is rejected; AddOrReplace means a parameter with an existing name
    /// replaces the stored one instead of duplicating it.
    /// </summary>
    public void ModifySessionParameter(Parameter Modified)
    {
      Identity id = null;
      try
      {
        Validations.NotNull(Modified, "Modified");
        Validations.NotNull(Modified.Value, "Modified.Value");
        id = new ServiceIdentity();
        Logger.InfoFormat("Modify session parameter '{0}'='{1}'", Modified.Name, Modified.AsString);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, false);
        Sessions.GetByID(SessionID).Properties.ManagedProduct.RuntimeProperties.AddOrReplace(Modified);
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }

    /// <summary>
    /// Also called internally by InitiateSession and OpenSession after SessionID is set.
    /// </summary>
    public void Subscribe(Guid SessionID)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.DebugFormat("Subscribing to session '{0}' events by {1}", SessionID.ToString(), id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, SessionID, false);
        Subscriptions.Subscribe(SessionID);
        Logger.DebugFormat("Session '{0}' events subscribed", SessionID.ToString());
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// With IgnoreFailures true, errors are only logged as warnings, with no audit or fault;
    /// TerminateSession relies on this so cleanup goes on.
    /// </summary>
    public void Unsubscribe(Guid SessionID, bool IgnoreFailures)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.DebugFormat("Unsubscribing from session '{0}' events by {1}", SessionID.ToString(), id.Name);
        if (!Sessions.Contains(SessionID))
          return; // Session is already terminated, if it doesn't belong to us, that's a security exception
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, SessionID, false);
        Subscriptions.Unsubscribe(SessionID, false);
        Logger.DebugFormat("Session '{0}' events unsubscribed", SessionID.ToString());
      }
      catch (Exception exp)
      {
        if (IgnoreFailures)
        {
          Logger.Warn(exp.Message);
          return;
        }
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }

    /// <summary>
    /// Type GUID, so every instance reports the same value whatever session it holds.
    /// </summary>
    public Guid ID
    {
      get { return GetType().GUID; }
    }
    /// <summary>
    /// Lists only the current session's tasks; before the lookup it starts as an empty list.
    /// </summary>
    public void EnumerateTasks(out TaskList Enumerated)
    {
      Enumerated = new TaskList();
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("Enumerating Tasks by {0}", id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, false);
        Tasks.Enumerate(SessionID, out Enumerated);
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }

    public void Execute(Protocol ToExecute, out Guid TaskID)
    {
      TaskID = Guid.Empty;
      Identity id = null;
      // The lock is on the task collection shared by all instances. This makes the concurrency
      // limit check and the task start atomic across clients. Monitor locks are re-entrant, so the
      // nested Execute calls made through TryExecuteSyncProtocol on the same thread do not
      // deadlock. The waits for a busy session and for a synchronous run give up the lock, so
      // while a product is reinitialised between the limit check and the task start, other
      // clients may start tasks.
      lock (ProtocolTasks.ActiveTasks)
      {
        try
        {
          id = new ServiceIdentity();
          Logger.InfoFormat("Execute '{0}' by {1}", ToExecute.Name, id.Name);

          // Battery power only logs a warning and does not block execution.
          if (ProtocolManagerHost.IsBatteryPowered)
          {
            Logger.WarnFormat("Host '{0}' is battery powered", Environment.MachineName);
          }
          AssertActiveSession(SessionID, false);
          AssertSessionAccess(id, false);
          AssertHostIsReadyForExecution(ToExecute);
          AssertSessionIsReadyForExecution(ToExecute);
          // Counts are compared with >=. For example, with MaximumConcurrentTasks set to 4, a
          // fifth task is refused while four are active. Checked after the wait for the session,
          // which gives up the lock, so that the check and the task start stay atomic.
          AssertMaximumConcurrentTasks();

          // RuntimeTracing is optional; ContainsKey keeps a missing key from being read.
          if (Config.ContainsKey("RuntimeTracing") && Config["RuntimeTracing"].AsBoolean)
          {
            Logger.InfoFormat("Runtime tracing elected");
            ToExecute.Attributes |= ProtocolAttributes.PROFILING;
          }

          //
          // N.B.: Checks product runtime properties against error messages. Abort and startup protocols
          // are exempt from this check.
          //
          if (Sessions.Contains(SessionID) && !ToExecute.Attributes.HasFlag(ProtocolAttributes.SYNCHRONOUS))
          {
            // Error messages left by an earlier run make the product reinitialize through its
            // startup protocol. That runs through a nested Execute on this thread while the lock
            // is still held.
            IProduct product = Sessions[SessionID].Properties.ManagedProduct;
            if (!product.Attributes.HasFlag(ProductAttributes.VOLATILE))
            {
              if (product.RuntimeProperties.ErrorMessages != null &&
                  product.RuntimeProperties.ErrorMessages.Length != 0)
              {
                Logger.ErrorFormat("Product '{0}' has incurred errors in a previous protocol run, Reinitializing.", product.Name);
                
                if (!TryExecuteSyncProtocol(RetrieveStartupProtocol(product), product.DefaultProperties.TryGetValueTypeByName<bool>(
                  "StartupProtocolIsCritical", true)))
                {
                  // A failed reinitialization returns without a fault and with TaskID still
                  // Guid.Empty, so the caller receives no task.
                  return;
                }
              }
            }
          }

          // The task ID is taken from the engine before the task starts, so the catch block can
          // remove a synchronous task that failed.
          ProtocolEngine eng = new ProtocolEngine(ToExecute, Sessions[SessionID],
            new Profiler() { Mode = ProfilerMode.PerOperation });
          TaskID = eng.Result.ID;

          // The required-parameter text is captured before and after Tasks.Execute returns, so the
          // audit shows any change. For example, unchanged text is written as OUT=IN=... and
          // changed text as separate IN= and OUT= parts.
          string reqBefore = ToExecute.MetaData.Execution.RequiredParameters.ToString();
          if (ToExecute.Attributes.HasFlag(ProtocolAttributes.SYNCHRONOUS))
          {
            // Synchronous runs (startup, reinitialization and abort runs from
            // TryExecuteSyncProtocol) are given a 60 s limit; other runs are started without one.
            Tasks.Execute(SessionID, eng, TimeSpan.FromSeconds(60));
          }
          else
          {
            Tasks.Execute(SessionID, eng);
          }
          string reqAfter = ToExecute.MetaData.Execution.RequiredParameters.ToString();

          if (!ToExecute.Attributes.HasFlag(ProtocolAttributes.IDLE))
          {
            this.AuditThis(IsAuditable, AuditItemOperationResult.SUCCESS, id,
            (reqBefore != reqAfter) ?
            string.Format("'{0}' ({1}), IN={2} OUT={3}", ToExecute.Name, TaskID, reqBefore, reqAfter) :
            string.Format("'{0}' ({1}), OUT=IN={2}", ToExecute.Name, TaskID, reqBefore));
          }
          return;
        }
        catch (Exception exp)
        {
          // Removes a synchronous task that failed, so it does not stay in the session's task
          // list.
          if (ToExecute.Attributes.HasFlag(ProtocolAttributes.SYNCHRONOUS) && TaskID != Guid.Empty)
          {
            Remove(TaskID);
          }
          // Idle protocols are neither audited nor logged on failure; they are only rethrown as a
          // fault.
          if (!ToExecute.Attributes.HasFlag(ProtocolAttributes.IDLE))
          {
            this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
            FaultExceptions.LogAndThrowAsFault(Logger, exp);
          }
          else
          {
            FaultExceptions.ThrowAsFault(exp);
          }
          return;
        }
      }
    }
    /// <summary>
    /// Looks up the result only within the current session; the empty Result set first is what the
    /// caller gets when LogAndThrowAsFault returns.
    /// </summary>
    public void Retrieve(Guid TaskID, out Valvabex.Results.Result TaskResult)
    {
      TaskResult = new Result();
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("Result requested for '{0}' by {1}", TaskID.ToString(), id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, false);
        Tasks.GetResult(SessionID, TaskID, out TaskResult);
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// Pauses a task of the current session for the given duration and audits both success and
    /// failure.
    /// </summary>
    public void Pause(Guid TaskID, TimeSpan Duration)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("Pause requested for '{0}' by {1}", TaskID.ToString(), id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, true);
        Tasks.Pause(SessionID, TaskID, Duration);
        this.AuditThis(IsAuditable, AuditItemOperationResult.SUCCESS, id, string.Format("Task '{0}' pause for {1}",
          TaskID, Duration));
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// Resumes a paused task of the current session; success and failure are both audited.
    /// </summary>
    public void Continue(Guid TaskID)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("Resume requested for '{0}' by {1}", TaskID.ToString(), id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, true);
        Tasks.Continue(SessionID, TaskID);
        this.AuditThis(IsAuditable, AuditItemOperationResult.SUCCESS, id, string.Format("Task '{0}' resumed",
          TaskID));
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// Holds the shared task lock so the abort and the follow-up abort protocol run are not
    /// interleaved with another client's Execute; the nested Execute re-enters the same lock.
    /// AbortProtocolIsCritical defaults to true, so a failed abort protocol sends a HALTED event.
    /// Any error is audited and logged as a warning but not rethrown, so the caller sees success.
    /// </summary>
    public void Abort(Guid TaskID)
    {
      lock (ProtocolTasks.ActiveTasks)
      {
        Identity id = null;
        try
        {
          id = new ServiceIdentity();
          Logger.InfoFormat("Abort requested for '{0}' by {1}", TaskID.ToString(), id.Name);
          AssertActiveSession(SessionID, false);
          AssertSessionAccess(id, true);
          Tasks.Abort(SessionID, TaskID);
          this.AuditThis(IsAuditable, AuditItemOperationResult.SUCCESS, id, string.Format("Task '{0}' aborted",
            TaskID));
          if (Sessions.Contains(SessionID))
          {
            IProduct product = Sessions[SessionID].Properties.ManagedProduct;
            TryExecuteSyncProtocol(RetrieveAbortProtocol(product), product.DefaultProperties.TryGetValueTypeByName<bool>(
              "AbortProtocolIsCritical", true));
          }
        }
        catch (Exception exp)
        {
          this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
          Logger.Warn(exp);
        }
      }
    }
    /// <summary>
    /// The message text is written verbatim to both the log and the audit entry.
    /// </summary>
    public void Message(Guid TaskID, string Message)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("Message '{0}' pending for '{1}' by {2}", Message, TaskID.ToString(), id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, true);
        Tasks.Message(SessionID, TaskID, Message);
        this.AuditThis(IsAuditable, AuditItemOperationResult.SUCCESS, id, string.Format("Task '{0}' messaged '{1}'", TaskID, Message));
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// Passes a client's reply for the given RPC ID to the current session's tasks; a null reply is
    /// logged as "null".
    /// </summary>
    public void RPC(Guid RPCID, object Reply)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.InfoFormat("RPC '{0}' reply broadcasted by {1} containing '{2}'", RPCID, id.Name,
          (Reply == null) ? "null" : Reply.ToString());
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, true);
        Tasks.RPC(SessionID, RPCID, Reply);
        this.AuditThis(IsAuditable, AuditItemOperationResult.SUCCESS, id, string.Format("RPC '{0}' reply sent", RPCID));
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
    /// <summary>
    /// Audits only failures; TryExecuteSyncProtocol and Execute's catch block call it to drop
    /// finished or failed synchronous tasks.
    /// </summary>
    public void Remove(Guid TaskID)
    {
      Identity id = null;
      try
      {
        id = new ServiceIdentity();
        Logger.DebugFormat("Remove requested for '{0}' by {1}", TaskID.ToString(), id.Name);
        AssertActiveSession(SessionID, false);
        AssertSessionAccess(id, false);
        Tasks.Remove(SessionID, TaskID);
      }
      catch (Exception exp)
      {
        this.AuditThis(IsAuditable, AuditItemOperationResult.FAILURE, id, exp.Message);
        FaultExceptions.LogAndThrowAsFault(Logger, exp);
      }
    }
  }
}

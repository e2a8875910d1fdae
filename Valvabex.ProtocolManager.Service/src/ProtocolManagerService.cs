/*
 * Windows service that hosts the ProtocolManagerImpl WCF endpoint, registers this host and starts
 * device monitoring, then undoes all of it on stop. The constructor sets up logging, the
 * unhandled-exception hook and the thread pool. Public Start and Stop wrap the protected OnStart
 * and OnStop so console mode can drive the same lifecycle. The system is kept awake from start
 * until stop.
 */
using System;
using System.ServiceModel;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using Valvabex.ProtocolManager.Impl;
using Valvabex.ProtocolManager.Impl.Discovery;
using Valvabex.Security.Accounts;
using Valvabex.Generics;
using log4net;
using Valvabex.Generics.Windows;
using Valvabex.Generics.Services;
using log4net.Appender;
using log4net.Core;
using System.Threading;

namespace Valvabex.ProtocolManager
{
  public class ProtocolManagerService : ServiceBase
  {
    protected static ILog Logger;

    protected bool IsService;
    private ServiceHost m_ProtocolManager;
    private ServiceHost m_ProtocolManagerREST;
    private IContainer components;

    /// <summary>
    /// Logs any exception that escapes to the AppDomain, swallowing logging failures so the handler
    /// itself never throws.
    /// </summary>
    private static void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs args ) {
      try {
        Exception e = ( Exception ) args.ExceptionObject;
        Logger.Error( e );
      } catch {
      }
    }

    /// <summary>
    /// Logger is static, so every construction reassigns it. Any failure here is only logged, so a
    /// partly built service can still be run.
    /// </summary>
    public ProtocolManagerService( bool RunAsService ) {
      try {
        Logger = Log.Initialize();

        Logger.DebugFormat( "Service Initializing ({0} mode)", 
          ( RunAsService == true ) ? "Service" : "Debug" );

        IsService = RunAsService;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                InitializeComponent();
                // Raises the pool minimums for worker and I/O completion threads to 16, so up to
                // 16 threads are created on demand. A false return means the values were refused
                // and is only logged.
                if ( !ThreadPool.SetMinThreads( 16, 16 ) ) {
                    Logger.Error( "Failed to increase thread pool idle count" );
                }

            } catch ( Exception e ) {
        Logger.Error( "Service Initialization Failure", e );
      }
    }

    /// <summary>
    /// Exposes the protected OnStart for console mode, passing no start arguments.
    /// </summary>
    public void Start() {
      OnStart( new string[] { } );
    }

    protected override void OnStart( string[] args ) {
      try {
                SystemPower.RequireSystemAwake = true;
                Logger.Debug( "Protocol Manager Service Started" );
        m_ProtocolManager = new ServiceHost( typeof( ProtocolManagerImpl ) );
        m_ProtocolManager.Description.Behaviors.Add( new SessionInstanceContexts() );
        m_ProtocolManager.Description.Behaviors.Add( new FaultReplyBehavior() );
        m_ProtocolManager.Open();

                Logger.Info( "Discovery Engine Started" );
                ManagedHost.Register( IsService );
                ManagedDevices.Monitor();

            } catch ( Exception e ) {
        Logger.Error( "Service Failed to Start", e );
        // OnStop releases whatever was opened before the failure. Under the service manager the
        // exception is rethrown so the start is reported as failed. In console mode it is
        // swallowed and the process keeps waiting for a key.
        OnStop();
        if ( IsService ) {
          throw;
        }
      }
    }

    public void Stop() {
      OnStop();
    }

    /// <summary>
    /// Host teardown is skipped when m_ProtocolManager is null, so a second call, or a stop after a
    /// failed start, does not close twice. The system-awake flag is cleared in every case.
    /// </summary>
    protected override void OnStop() {
      Logger.Debug( "Service Stopped" );

      if ( m_ProtocolManager != null ) {
        try {
          ProtocolManagerHost.Terminate();
          m_ProtocolManager.Close();
          if ( m_ProtocolManagerREST != null ) {
            m_ProtocolManagerREST.Close();
          }
        } catch ( Exception e ) {
          // If a graceful Close throws, Abort forces the hosts down, and any error from Abort is
          // ignored.
          Logger.Error( "Service Failed to Stop, Aborting.", e );

          try {
            m_ProtocolManager.Abort();
            if ( m_ProtocolManagerREST != null ) {
              m_ProtocolManagerREST.Abort();
            }
          } catch {                     
          }
        }

        // Runs whether the hosts closed cleanly or were aborted, so this host is unregistered in
        // both cases.
        ManagedHost.Unregister();
        m_ProtocolManager = null;
        m_ProtocolManagerREST = null;
      }
            SystemPower.RequireSystemAwake = false;
        }

    protected override void Dispose( bool disposing ) {
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }


    private void InitializeComponent() {
      this.components = new Container();
      this.ServiceName = "ProtocolManagerService";
    }
  }
}

/*
 * Installer run by the install tooling to register the service. It sets the start mode, account
 * and Server dependency, starts the service on commit and sets it to restart after failures. On
 * rollback it deletes the service entry. A static lock serializes the install, commit, rollback
 * and uninstall steps within one process.
 */
using System;
using System.Collections;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Valvabex.ProtocolManager.Impl.Discovery;
using Valvabex.Security.Accounts;
using Valvabex.Generics.Windows;
using System.ComponentModel;
using System.Configuration.Install;


namespace Valvabex.ProtocolManager
{
    [RunInstaller( true )]
    public class ServiceInstallerCode : Installer
    {
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller processInstaller;
        private const string serviceName = "Valvabex Protocol Manager";
        private static object serviceSyncLock = new object();

        public ServiceInstallerCode()
        {
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();
            // Runs as LocalSystem unless AccountManager reports a service-hosted account, in which
            // case a user account is requested.
            if (!AccountManager.IsServiceHostedAccount)
                processInstaller.Account = ServiceAccount.LocalSystem;
            else
                processInstaller.Account = ServiceAccount.User;
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.Description = "Valvabex Protocol Manager Services";
            // Makes the service manager start the Server service (LanmanServer) before this one
            // and refuse to start this one without it.
            serviceInstaller.ServicesDependedOn = new string [] { "LanmanServer" };
            serviceInstaller.ServiceName = serviceName;
            serviceInstaller.DisplayName = serviceName;
            Installers.Add( serviceInstaller );
            Installers.Add( processInstaller );
        }

        public override void Uninstall( System.Collections.IDictionary savedState )
        {
            lock ( serviceSyncLock )
            {
                base.Uninstall( savedState );
            }
        }

        public override void Rollback( System.Collections.IDictionary savedState )
        {
            lock ( serviceSyncLock )
            {
                base.Rollback( savedState );

                // After the base rollback, deletes the service by name through sc, quoting the
                // name because it contains spaces.
                string command = string.Format( "/c sc delete \"{0}\"", serviceName );
                Execute.Application( "cmd.exe", command );            
            }
        }

        public override void Install( IDictionary stateSaver )
        {
            lock ( serviceSyncLock )
            {
                base.Install( stateSaver );
            }
        }

        public override void Commit( IDictionary savedState )
        {
            lock ( serviceSyncLock )
            {
                base.Commit( savedState );

                // Start the service.
                ServiceController sc = new ServiceController( serviceName );
                // ServiceController.Start throws if the service cannot be started, which skips the
                // failure-action setup below.
                sc.Start();

                // Configure the service to restart on failures.
                string command = string.Format( "/c sc failure \"{0}\" reset= 0 actions= restart/5000/restart/5000/restart/5000", serviceName );
                // Restarts the service 5000 ms after each of the first three failures. The command
                // is given 10 seconds to finish.
                Execute.ProcessArguments args = new Execute.ProcessArguments {
                    Path = "cmd.exe",
                    Arguments = command,
                    Timeout = TimeSpan.FromSeconds( 10 ),
                };
                Execute.Application( args );
            }
        }
    }
}

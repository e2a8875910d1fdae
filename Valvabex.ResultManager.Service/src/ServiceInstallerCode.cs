/*
 * Registers the service to run as LocalSystem, start automatically and depend on LanmanServer. One
 * name is used as both ServiceName and DisplayName. Install, Commit, Uninstall and Rollback each
 * run their base step inside a shared static lock. After commit the service is started and given
 * restart-on-failure actions through sc. After a rollback its registration is deleted through sc.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using Valvabex.Generics.Windows;

namespace Valvabex.ResultManager
{

	[RunInstaller( true )]
	public class ServiceInstallerCode : Installer
	{
		private ServiceInstaller serviceInstaller;
		private ServiceProcessInstaller processInstaller;
		
		/// <summary>
		/// This one string is the service and display name, the target of the sc commands and the
		/// name the ServiceController starts.
		/// </summary>
		private string serviceName = "Valvabex Result Manager";

		/// <summary>
		/// Static, so every installer instance in the process serializes its phases on the same
		/// lock.
		/// </summary>
		private static object serviceSyncLock = new object();

		public ServiceInstallerCode()
		{
			this.processInstaller = new ServiceProcessInstaller();
			this.serviceInstaller = new ServiceInstaller();
			this.processInstaller.Account = ServiceAccount.LocalSystem;
			this.serviceInstaller.StartType = ServiceStartMode.Automatic;
			this.serviceInstaller.Description = "Valvabex Result Manager Services";
			this.serviceInstaller.ServicesDependedOn = new string[] { "LanmanServer" };
			this.serviceInstaller.ServiceName = this.serviceName;
			this.serviceInstaller.DisplayName = this.serviceName;
			
			this.Installers.Add(this.serviceInstaller);
			this.Installers.Add(this.processInstaller);
		}

		public override void Rollback(IDictionary savedState)
		{ 
			lock(serviceSyncLock)
			{
				// The base rollback runs first, and then sc delete removes any registration left
				// behind.
				base.Rollback(savedState);

				// remove the service registration after a failed install
				Execute.Application( "cmd.exe" , "/c sc delete \"" + this.serviceName + "\"" );
			}
		}

		public override void Uninstall(IDictionary savedState)
		{
			lock(serviceSyncLock)
			{
				base.Uninstall(savedState);
			}
		}

		public override void Install(IDictionary stateSaver)
		{
			lock(serviceSyncLock)
			{
				base.Install(stateSaver);
			}
		}

		public override void Commit(IDictionary savedState)
		{ 
			lock(serviceSyncLock)
			{
				base.Commit(savedState);

				// start the new service
				ServiceController service = new ServiceController( this.serviceName );
				// If the start throws, the failure actions are never set; otherwise sc asks for a
				// restart after 5000 ms on each of the first three failures, with reset= 0, and
				// the call gets a 10-second timeout.
				service.Start();

				// and set failure restart actions
				Execute.Application( 
					new Execute.ProcessArguments() { Path = "cmd.exe" , 
					Arguments = "/c sc failure \"" + this.serviceName + "\" reset= 0 actions= restart/5000/restart/5000/restart/5000" ,
					Timeout = TimeSpan.FromSeconds( 10 ) } );
			}
		}

	}
}

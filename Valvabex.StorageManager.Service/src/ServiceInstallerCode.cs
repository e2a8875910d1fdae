/*
 * Lets installer tools register the program as the automatically started Windows service "Valvabex
 * Storage Manager" under the LocalSystem account. RunInstaller marks the class so those tools find
 * it.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Valvabex.StorageManager
{
	[RunInstaller(true)]
	public class ServiceInstallerCode : Installer
	{
		public ServiceInstallerCode()
		{
			this.Installers.Add(new ServiceInstaller()
			{
				ServiceName = "Valvabex Storage Manager",
				DisplayName = "Valvabex Storage Manager",
				Description = "Valvabex Storage Manager Services",
				StartType = ServiceStartMode.Automatic
			});
			this.Installers.Add(new ServiceProcessInstaller() { Account = ServiceAccount.LocalSystem });
		}
	}
}

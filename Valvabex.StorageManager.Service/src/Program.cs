/*
 * Entry point of the Storage Manager. Without /debug it hands StorageManagerService to the service
 * control manager. With /debug it calls AccountManager.AssertAdmin and runs the same service in
 * the console until a key is pressed.
 */
namespace Valvabex.StorageManager
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.ServiceProcess;

	using Valvabex.Security.Accounts;

	internal static class Program
	{
		private static void Main(string[] args)
		{
			bool svc = !args.Contains("/debug");

			Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

			if (svc)
			{
				ServiceBase.Run(new ServiceBase[] { new StorageManagerService(svc) });
			}
			else
			{
				AccountManager.AssertAdmin(true);

				// in this mode we are to emulate the service only
				StorageManagerService service = new StorageManagerService(svc);
				service.Start();

				Console.WriteLine("- Running: Hit any key to abort -");
				Console.ReadKey();

				service.Stop();
			}
		}
	}
}

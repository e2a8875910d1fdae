namespace Valvabex.ResultManager
{
	using System;
	using System.Diagnostics;
	using System.Linq;

	using System.ServiceProcess;

	using Valvabex.Security.Accounts;

	internal static class Program
	{
		#region Service and Account Setup Routines

		private static void Setup( string[] args )
		{
			// immediately set our process priority to above normal
			// this hopefully ensures we get CPU resources, but we shouldnt really go any higher
			// as to not starve out the application.  The service doesn't do a lot.
			Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
		}

		#endregion

		private static void Main(string[] args)
		{
			// Only an exact "/debug" argument selects console mode. Anything else runs under the
			// service manager.
			bool svc = !args.Contains( "/debug" );

			// we can setup permissions if we need to here
			Setup( args );

			if (true == svc)
			{
				ServiceBase[] servicesToRun;

				servicesToRun = new ServiceBase[] 
				{ 
					new ResultManagerService(svc),
				};

				ServiceBase.Run(servicesToRun);
			}
			else
			{
				AccountManager.AssertAdmin( true );

				// in this mode we are to emulate the service only
				ResultManagerService service = new ResultManagerService( svc );

				service.Start();

				// use the host
				Console.WriteLine( "- Running: Hit any key to abort -" );
				// Blocks until a key is pressed. Stop then closes the host and releases the awake
				// request.
				Console.ReadKey();

				service.Stop();
			}
		}
	}
}

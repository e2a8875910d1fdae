/*
 * Starts the Protocol Manager either under the Windows service control manager or, when given
 * /debug, as a console process that runs the same service object until a key is pressed.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Valvabex.Generics;
using Valvabex.Security.Accounts;
using log4net;
using log4net.Config;

namespace Valvabex.ProtocolManager
{
  static class Program
  {

    private static void Setup( string[] args ) {
      Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
    }

    static void Main( string[] args ) {

      // The check is an exact, case-sensitive match on a whole argument, so any other spelling
      // starts service mode.
      bool run_as_service = !args.Contains( "/debug" );
      Setup( args );

      if ( run_as_service ) {
        ServiceBase.Run( new ServiceBase[] {
          new ProtocolManagerService( run_as_service )
        } );
      } else {
        AccountManager.AssertAdmin( true );
        ProtocolManagerService service = new ProtocolManagerService( run_as_service );
        service.Start();

        Console.WriteLine( "- Running: Hit any key to abort -" );
        // Blocks until a key press, then runs the same teardown the service manager would trigger.
        Console.ReadKey();
        service.Stop();
      }
    }
  }
}

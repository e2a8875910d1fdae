using System;
using System.Diagnostics;
using System.Linq;
using Valvabex.Generics.Windows;

namespace Valvabex.Security
{
    /// <summary>
    /// User Account Control: whether this process runs elevated, and relaunching it elevated.
    /// </summary>
    public static class UAC
    {
        /// <summary>
        /// True when the process account is a local administrator (under Mono: root).
        /// </summary>
        public static bool IsProcessElevated
        {
            get { return SecurityUtils.IsLocalAdministrator(new Identity()); }
        }

        /// <summary>
        /// Returns true when an elevated copy of this program was started with the same arguments
        /// and will do the work, false when this process is to go on (already elevated, no UAC on
        /// this platform, or the relaunch failed).
        /// </summary>
        public static bool AssertElevatedPrivileges(string[] Args, bool showErrorMessages = true)
        {
            if (IsProcessElevated || Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;

            try
            {
                Execute.Application(new Execute.ProcessArguments
                {
                    Path = Process.GetCurrentProcess().MainModule.FileName,
                    Arguments = string.Join(" ", Args.Select(a => "\"" + a + "\"")),
                    SelfElevate = true,
                });
                return true;
            }
            catch (Exception ex)
            {
                if (showErrorMessages)
                    Console.Error.WriteLine("Elevation failed: {0}", ex.Message);
                return false;
            }
        }

        public static new string ToString()
        {
            return string.Format("UAC: account '{0}', elevated: {1}", new Identity().Name, IsProcessElevated);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Valvabex.Generics;

namespace Valvabex.Security
{
    public static class IdentityUtils
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string UserName, string Domain, string Password, int LogonType, int LogonProvider, out IntPtr Token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr Handle);

        [DllImport("libcrypt.so.1", EntryPoint = "crypt")]
        private static extern IntPtr Crypt(string Key, string Salt);

        private const int LOGON32_LOGON_NETWORK = 3;

        /// <summary>
        /// Checks the password of the named account and, when it is right, sets LoggedOn to that
        /// account. A wrong name or password throws, leaving LoggedOn as it was. An empty domain
        /// means the local machine.
        /// </summary>
        public static void Logon(string UserName, string Domain, string Password, ref Identity LoggedOn)
        {
            Validations.NotNullNorWhiteSpace(UserName, "UserName");

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                IntPtr token;
                if (!LogonUser(UserName, string.IsNullOrWhiteSpace(Domain) ? "." : Domain, Password, LOGON32_LOGON_NETWORK, 0, out token))
                    throw new SecurityException(string.Format("Logon failure for '{0}' (error {1})", UserName, Marshal.GetLastWin32Error()));
                try { LoggedOn = new Identity(new WindowsIdentity(token)); }
                finally { CloseHandle(token); }
                return;
            }

            // Under Mono on Unix the password is checked against the account's shadow entry, which
            // only root can read.
            string hash = File.ReadAllLines("/etc/shadow").Select(l => l.Split(':')).Where(f => f.Length > 1 && f[0] == UserName).Select(f => f[1]).FirstOrDefault();
            if (string.IsNullOrEmpty(hash) || !hash.StartsWith("$") || Password == null
                || Marshal.PtrToStringAnsi(Crypt(Password, hash)) != hash)
                throw new SecurityException(string.Format("Logon failure for '{0}': unknown user name or bad password", UserName));

            LoggedOn = new Identity(new WindowsIdentity(UserName));
        }
    }
}

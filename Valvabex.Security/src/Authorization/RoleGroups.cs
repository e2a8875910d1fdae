/*
 * Maps each single role bit to its OS group and manages those groups and local accounts by running
 * OS commands: net on Windows, and getent, groupadd, groupdel, gpasswd, useradd and chpasswd
 * elsewhere. Every public method goes through Run, which starts the command, waits for it and
 * returns its exit code. Methods that change something pass that code to Check, which throws
 * InvalidOperationException on any nonzero value. Create and Delete probe with Exists first, so
 * repeating them does nothing the second time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Valvabex.Security.Accounts;

namespace Valvabex.Security.Authorization
{
    /// <summary>
    /// The OS group behind each role bit, and the OS commands that create, delete and fill the
    /// groups and accounts ("net" on Windows; groupadd/gpasswd/useradd under Mono on Unix).
    /// </summary>
    public static class RoleGroups
    {
        /// <summary>
        /// Holds only the three single bits. Aliases such as Admin share Administrator's value and
        /// so find "ValvabexAdministrators", but a combined value such as User | Administrator
        /// (0x3) has no entry.
        /// </summary>
        public static readonly IDictionary<ValvabexRoles, string> Names = new Dictionary<ValvabexRoles, string>
        {
            { ValvabexRoles.User, "ValvabexUsers" },
            { ValvabexRoles.Administrator, "ValvabexAdministrators" },
            { ValvabexRoles.Service, "ValvabexServiceTechnicians" },
        };

        private static bool IsWindows
        {
            // Any platform other than Win32NT, such as Unix under Mono, takes the Unix command
            // branch in every method below.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static bool Exists(string Group)
        {
            // Only exit code 0 counts as found, so any failure of the command reads as a missing
            // group, not only an unknown name.
            return IsWindows ? Run("net", "localgroup \"" + Group + "\"") == 0 : Run("getent", "group " + Group) == 0;
        }

        public static bool UserExists(string UserName)
        {
            return IsWindows ? Run("net", "user \"" + UserName + "\"") == 0 : Run("getent", "passwd " + UserName) == 0;
        }

        /// <summary>
        /// Creates the group when missing; on Unix a group created meanwhile by another process
        /// counts as created (groupadd -f).
        /// </summary>
        public static void Create(string Group)
        {
            if (!Exists(Group))
                Check(IsWindows ? Run("net", "localgroup \"" + Group + "\" /add") : Run("groupadd", "-f " + Group), "create group " + Group);
        }

        public static void Delete(string Group)
        {
            if (Exists(Group))
                Check(IsWindows ? Run("net", "localgroup \"" + Group + "\" /delete") : Run("groupdel", Group), "delete group " + Group);
        }

        public static void AddMember(string Group, string UserName)
        {
            // No existence check is made first; whatever exit code the command returns goes
            // straight to Check.
            Check(IsWindows ? Run("net", "localgroup \"" + Group + "\" \"" + UserName + "\" /add") : Run("gpasswd", "-a " + UserName + " " + Group), "add " + UserName + " to " + Group);
        }

        public static void RemoveMember(string Group, string UserName)
        {
            Check(IsWindows ? Run("net", "localgroup \"" + Group + "\" \"" + UserName + "\" /delete") : Run("gpasswd", "-d " + UserName + " " + Group), "remove " + UserName + " from " + Group);
        }

        /// <summary>
        /// Creates the local account when missing and sets its password.
        /// </summary>
        public static void SetUser(string UserName, string Password)
        {
            if (IsWindows)
            {
                // net user with a name and password sets the password of an existing account, and
                // with /add it creates the account with that password, so a single command covers
                // both cases.
                Check(Run("net", "user \"" + UserName + "\" \"" + Password + "\"" + (UserExists(UserName) ? "" : " /add")), "set account " + UserName);
                return;
            }
            if (!UserExists(UserName))
            {
                // Exit code 9: the name is taken, by a configuration running beside this one.
                int created = Run("useradd", "-r -M -s /usr/sbin/nologin " + UserName);
                // The account is a system account (-r) with no home directory (-M) and a nologin
                // shell. Treating 9 as success still lets the chpasswd step below set the
                // password.
                Check(created == 9 ? 0 : created, "create account " + UserName);
            }
            // chpasswd reads "name:password" lines from standard input, so Run writes the pair
            // there rather than onto the command line.
            Check(Run("chpasswd", null, UserName + ":" + Password), "set password of " + UserName);
        }

        private static void Check(int ExitCode, string What)
        {
            if (ExitCode != 0)
                throw new InvalidOperationException(string.Format("Failed to {0} (exit code {1})", What, ExitCode));
        }

        private static int Run(string File, string Arguments, string Input = null)
        {
            var info = new ProcessStartInfo(File, Arguments ?? string.Empty)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = Input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                if (Input != null)
                {
                    // Closing standard input signals the end of input, so a command reading it,
                    // such as chpasswd, can finish.
                    process.StandardInput.WriteLine(Input);
                    process.StandardInput.Close();
                }
                // Both streams are drained before WaitForExit, so a command that writes a lot
                // cannot stall on a full pipe; the text is discarded.
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

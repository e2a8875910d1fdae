using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using log4net;
using Valvabex.Generics;
using Valvabex.Security.Authorization;

namespace Valvabex.Security.Accounts
{
    /// <summary>
    /// Valvabex roles are memberships of the OS groups in RoleGroups, read through
    /// WindowsPrincipal. The Assert methods throw a SecurityException when the check fails.
    /// </summary>
    public static class AccountManager
    {
        public const string ValvabexService = "ValvabexService";

        private static ILog Logger = Log.Initialize();

        /// <summary>
        /// The last configuration started in this process, complete when there is none.
        /// </summary>
        private static Task m_Initialization = Task.FromResult(true);

        /// <summary>
        /// True once the ValvabexService account is configured, so services can run under it.
        /// </summary>
        public static bool IsServiceHostedAccount
        {
            get { return new ValvabexServiceUser().EncryptedPassword != null; }
        }

        /// <summary>
        /// Blocks until a configuration started by CreateDefaultConfiguration has ended.
        /// </summary>
        public static void WaitForInitialization()
        {
            m_Initialization.ContinueWith(t => { }).Wait();
        }

        /// <summary>
        /// Creates the role groups and the ValvabexService account (with a new password when none
        /// is stored) and puts the account in the Service group. With silenceErrors a failure is
        /// logged and the task still completes; without, the task carries the failure.
        /// </summary>
        public static Task CreateDefaultConfiguration(bool silenceErrors)
        {
            return m_Initialization = Task.Run(() =>
            {
                try
                {
                    foreach (string group in RoleGroups.Names.Values)
                        RoleGroups.Create(group);

                    var user = new ValvabexServiceUser();
                    if (user.EncryptedPassword == null || !RoleGroups.UserExists(ValvabexService))
                    {
                        // 14 characters, the longest "net user" takes without asking.
                        byte[] random = new byte[9];
                        using (var rng = new RNGCryptoServiceProvider())
                            rng.GetBytes(random);
                        string password = Convert.ToBase64String(random) + "#7";
                        RoleGroups.SetUser(ValvabexService, password);
                        user.EncryptedPassword = Encryption.Encrypt(password);
                    }
                    if (!GetRoles(new Identity(ValvabexService, true, null)).HasFlag(ValvabexRoles.Service))
                        AssignRole(ValvabexService, ValvabexRoles.Service);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to create the Valvabex groups and service account", ex);
                    if (!silenceErrors)
                        throw;
                }
            });
        }

        public static void DeleteValvabexGroups()
        {
            foreach (string group in RoleGroups.Names.Values)
                RoleGroups.Delete(group);
        }

        public static void AssignRole(string UserName, ValvabexRoles Role)
        {
            foreach (var group in RoleGroups.Names.Where(g => Role.HasFlag(g.Key)))
                RoleGroups.AddMember(group.Value, UserName);
        }

        public static void RevokeRole(string UserName, ValvabexRoles Role)
        {
            foreach (var group in RoleGroups.Names.Where(g => Role.HasFlag(g.Key)))
                RoleGroups.RemoveMember(group.Value, UserName);
        }

        public static ValvabexRoles GetRoles()
        {
            return GetRoles(new Identity());
        }

        public static ValvabexRoles GetRoles(Identity Account)
        {
            ValvabexRoles roles = ValvabexRoles.None;
            foreach (var group in RoleGroups.Names)
            {
                if (Account.Holds(p => p.IsInRole(group.Value)))
                    roles |= group.Key;
            }
            return roles;
        }

        /// <summary>
        /// True when the account holds every role in Role (always for None).
        /// </summary>
        public static bool IsInRole(Identity Account, ValvabexRoles Role)
        {
            return GetRoles(Account).HasFlag(Role);
        }

        public static bool IsInRole(ValvabexRoles Role)
        {
            return IsInRole(new Identity(), Role);
        }

        /// <summary>
        /// The current account must hold Role or a role above it.
        /// </summary>
        public static void AssertMinimalRole(ValvabexRoles Role)
        {
            ValvabexRoles roles = GetRoles();
            if ((int)roles < (int)Role)
                throw new SecurityException(string.Format("Access denied: role '{0}' required, '{1}' holds '{2}'", Role, new Identity().Name, roles));
        }

        /// <summary>
        /// The current account must hold the Administrator role, or, with AllowLocalAdministrator,
        /// be a local administrator.
        /// </summary>
        public static void AssertAdmin(bool AllowLocalAdministrator)
        {
            if (!IsInRole(ValvabexRoles.Administrator) && !(AllowLocalAdministrator && SecurityUtils.IsLocalAdministrator(new Identity())))
                throw new SecurityException("Access denied: administrator privileges required");
        }

        public static void AssertLocalAdmin()
        {
            if (!SecurityUtils.IsLocalAdministrator(new Identity()))
                throw new SecurityException("Access denied: local administrator privileges required");
        }

        /// <summary>
        /// The current account must be a Valvabex service account: the ValvabexService account or
        /// a service technician (both in the Service group).
        /// </summary>
        public static void AssertValvabexServiceAccount()
        {
            if (!IsInRole(ValvabexRoles.Service))
                throw new SecurityException("Access denied: Valvabex service account required");
        }
    }
}

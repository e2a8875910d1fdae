/*
 * Checks account and role handling against the local machine's users and groups. The cases create
 * the default configuration, assign and revoke a role, log in with right and wrong passwords
 * against required roles, and compare identities by name. Real system accounts are changed, so
 * each case that changes one undoes it in a finally block.
 */
using System.Net;
using Valvabex.Security;
using Valvabex.Security.Accounts;
using Valvabex.Security.Authorization;
using Xunit;

namespace Security.Tests
{
    // Runs as root: creates the Valvabex groups and accounts on this machine (fAdmin -install).
    public class AccountManagerTests
    {
        // The test host has no entry assembly, which Valvabex.Generics's default log setup reads.
        public AccountManagerTests() { Valvabex.Generics.Log.ConfigFilename = "Tests"; }

        [Fact]
        public void RolesFollowGroupMembership()
        {
            // CreateDefaultConfiguration returns a task, and waiting up to 60 seconds for it must
            // succeed before any role is checked.
            Assert.True(AccountManager.CreateDefaultConfiguration(false).Wait(60000));
            Assert.True(AccountManager.IsInRole(new Identity(AccountManager.ValvabexService, true, null), ValvabexRoles.Service));

            var nobody = new Identity("nobody", true, null);
            // Assigning Admin must also give nobody ProtocolAdministrator, but not Service.
            AccountManager.AssignRole("nobody", ValvabexRoles.Admin);
            try
            {
                Assert.True(AccountManager.IsInRole(nobody, ValvabexRoles.ProtocolAdministrator));
                Assert.False(AccountManager.IsInRole(nobody, ValvabexRoles.Service));
            }
            finally
            {
                AccountManager.RevokeRole("nobody", ValvabexRoles.Admin);
            }
            // Once the role is revoked, the identity created before the assignment reports no
            // roles.
            Assert.Equal(ValvabexRoles.None, nobody.Roles);
        }

        [Fact]
        public void LoginChecksPasswordThenRoles()
        {
            // SetUser sets up the login account with this password, and userdel removes it in the
            // finally block.
            RoleGroups.SetUser("vbxlogin", "Right#Pass1");
            try
            {
                var right = new LoginCredentials(string.Empty, "vbxlogin", new NetworkCredential("", "Right#Pass1").SecurePassword);
                var wrong = new LoginCredentials(string.Empty, "vbxlogin", new NetworkCredential("", "wrong").SecurePassword);

                // The right password with no required role succeeds and the wrong one gives
                // LogonFailure. The right password with a required Supervisor role the account
                // lacks gives AccessDenied.
                Assert.Equal(LoginErrorCodes.Success, new LoginDialog(ValvabexRoles.None).Authenticate(right));
                Assert.Equal(LoginErrorCodes.LogonFailure, new LoginDialog(ValvabexRoles.None).Authenticate(wrong));
                Assert.Equal(LoginErrorCodes.AccessDenied, new LoginDialog(ValvabexRoles.Supervisor).Authenticate(right));
            }
            finally
            {
                System.Diagnostics.Process.Start("userdel", "vbxlogin").WaitForExit();
            }
        }

        [Fact]
        public void SessionOwnerMatchesByName()
        {
            // Valvabex.ProtocolManager.Impl compares a session's copied owner with the caller; Valvabex.ClientCore with a new Identity().
            Assert.True(new Identity(new Identity()) == new Identity());
            // Identities whose names differ compare as unequal.
            Assert.True(new Identity("nobody", true, null) != new Identity());
        }
    }
}

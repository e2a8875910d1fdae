using System;
using System.Net;
using log4net;
using Valvabex.Generics;
using Valvabex.Security.Accounts;

namespace Valvabex.Security
{
    public enum LoginErrorCodes
    {
        Success = 0,
        /// <summary>Unknown user name or bad password</summary>
        LogonFailure,
        /// <summary>The account lacks the roles asserted</summary>
        AccessDenied,
    }

    /// <summary>
    /// Authenticates the credentials a login screen collected and asserts the account holds the
    /// given roles (None asserts none).
    /// </summary>
    public class LoginDialog
    {
        private static ILog Logger = Log.Initialize();

        public LoginDialog(ValvabexRoles AssertRoles)
        {
            this.AssertRoles = AssertRoles;
        }

        public ValvabexRoles AssertRoles { get; private set; }

        public LoginErrorCodes Authenticate(LoginCredentials Credentials)
        {
            Identity identity = null;
            try
            {
                IdentityUtils.Logon(Credentials.UserName, Credentials.Domain, new NetworkCredential(string.Empty, Credentials.Password).Password, ref identity);
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
                return LoginErrorCodes.LogonFailure;
            }

            return AccountManager.IsInRole(identity, AssertRoles) ? LoginErrorCodes.Success : LoginErrorCodes.AccessDenied;
        }
    }
}

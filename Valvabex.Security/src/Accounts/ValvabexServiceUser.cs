using Valvabex.Generics;

namespace Valvabex.Security.Accounts
{
    /// <summary>
    /// The local ValvabexService account. AccountManager.CreateDefaultConfiguration makes up its
    /// password and keeps it encrypted in the Valvabex Services registry key.
    /// </summary>
    public class ValvabexServiceUser
    {
        public string Name
        {
            get { return AccountManager.ValvabexService; }
        }

        /// <summary>
        /// Null until the account has been configured.
        /// </summary>
        public string EncryptedPassword
        {
            get { return LocalRegistry.Service.GetValue(Name) as string; }
            internal set { LocalRegistry.Service.SetValue(Name, value); }
        }

        public string DecryptedPassword
        {
            get { return Encryption.Decrypt(Validations.NotNull(EncryptedPassword, "The Valvabex service account is not configured")); }
        }
    }
}

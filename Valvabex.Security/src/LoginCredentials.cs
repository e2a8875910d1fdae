using System.Security;

namespace Valvabex.Security
{
    /// <summary>
    /// What a login dialog collects; an empty domain means the local machine.
    /// </summary>
    public class LoginCredentials
    {
        public LoginCredentials(string Domain, string UserName, SecureString Password)
        {
            this.Domain = Domain;
            this.UserName = UserName;
            this.Password = Password;
        }

        public string Domain { get; private set; }
        public string UserName { get; private set; }
        public SecureString Password { get; private set; }
    }
}

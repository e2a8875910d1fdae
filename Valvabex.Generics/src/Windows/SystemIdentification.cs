using System;
using System.Security.Cryptography;
using System.Text;

namespace Valvabex.Generics.Windows
{
    /// <summary>
    /// Identifiers derived from this machine, the same on every call.
    /// </summary>
    public static class SystemIdentification
    {
        /// <summary>
        /// Upper-case hex digits of a hash of the machine name, Length characters long (at most 40).
        /// </summary>
        public static string GetUnique(int Length)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                return BitConverter.ToString(hash).Replace("-", string.Empty).Substring(0, Length);
            }
        }
    }
}

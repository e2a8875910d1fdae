using System.Security.Principal;

namespace Valvabex.Security
{
    public static class SecurityUtils
    {
        /// <summary>
        /// True when the account belongs to the local Administrators (under Mono: the root group).
        /// </summary>
        public static bool IsLocalAdministrator(Identity ToCheck)
        {
            return ToCheck != null && ToCheck.Holds(p => p.IsInRole(WindowsBuiltInRole.Administrator));
        }
    }
}

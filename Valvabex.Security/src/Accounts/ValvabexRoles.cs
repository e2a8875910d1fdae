using System;

namespace Valvabex.Security.Accounts
{
    /// <summary>
    /// Each bit is membership of one OS group (Authorization.RoleGroups). Bits rise with
    /// privilege, so AssertMinimalRole compares values; the other names are the ones callers use
    /// for the same three groups.
    /// </summary>
    [Flags]
    public enum ValvabexRoles
    {
        None = 0,
        // Names callers use for the three groups; the group's own name comes last in each block
        // so that ToString prints it.
        Operator = User,
        /// <summary>ValvabexUsers</summary>
        User = 0x1,
        Admin = Administrator,
        Supervisor = Administrator,
        ProtocolAdministrator = Administrator,
        StorageManager = Administrator,
        VALVABEX_ADMINISTRATOR = Administrator,
        /// <summary>ValvabexAdministrators</summary>
        Administrator = 0x2,
        ProTech = Service,
        ProtocolService = Service,
        ValvabexServiceTechnicians = Service,
        DefaultServiceTechnicianRoleName = Service,
        VALVABEX_SUPER_USER = Service,
        /// <summary>ValvabexServiceTechnicians, also holding the ValvabexService account</summary>
        Service = 0x4,
    }
}

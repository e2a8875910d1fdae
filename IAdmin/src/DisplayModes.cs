/*
 * Names four display modes, with None as the zero default.
 */
namespace Valvabex.Utilities.IAdmin
{
    enum DisplayModes
    {
        None,
        FirmwareFPGA,
        Export,
        Import
    }
}

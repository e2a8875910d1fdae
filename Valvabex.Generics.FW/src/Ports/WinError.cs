/*
 * An internal set of standard Windows system error codes with their numeric values.
 */
namespace Valvabex.Generics.FW.Ports
{
    internal enum WinError : int
    {
        ERROR_NOT_SUPPORTED     = 0x32,
        ERROR_INSUFFICIENT_BUFFER = 122,
        ERROR_NO_MORE_ITEMS     = 0x103,
        ERROR_IO_PENDING        = 997,
        ERROR_TIMEOUT           = 1460,
    }
}

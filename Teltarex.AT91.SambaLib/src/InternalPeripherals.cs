/*
 * Declares the peripheral window 0xF0000000 to 0xFFFFFFFF as a writable memory space.
 */
namespace Teltarex.AT91.SambaDeviceLibrary
{
    internal class InternalPeripherals : MemorySpace
    {
        internal InternalPeripherals()
        {
            StartAddr = 0xF0000000;
            EndAddr = 0xFFFFFFFF;
            ReadOnly = false;
        }
    }
}

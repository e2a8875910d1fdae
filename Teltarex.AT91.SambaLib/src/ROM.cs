/*
 * Declares the read-only ROM window 0x300000 to 0x3FFFFF as a memory space.
 */
namespace Teltarex.AT91.SambaDeviceLibrary
{
    internal class ROM : MemorySpace
    {
        internal ROM()
        {
            startAddr = 0x300000;
            endAddr = 0x3FFFFF;
            readOnly = true;
        }
    }
}

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Spans 1 MB from 0x00200000, whatever RAM size the chip ID decodes to.
    /// </summary>
    class RAM : MemorySpace
    {
        internal RAM()
        {
            StartAddr = 0x00200000;
            EndAddr = 0x002FFFFF;
            ReadOnly = false;
        }
    }
}

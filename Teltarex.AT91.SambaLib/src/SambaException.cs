using System;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Error of the boot monitor link.
    /// </summary>
    public class SambaException : Exception
    {
        public SambaException(string message) : base(message) { }
    }

    /// <summary>
    /// Error of the flash controller or of a flash write.
    /// </summary>
    public class FlashException : Exception
    {
        public FlashException(string message) : base(message) { }
    }
}

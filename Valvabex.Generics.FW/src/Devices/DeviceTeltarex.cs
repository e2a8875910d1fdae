namespace Valvabex.Generics.FW.Devices
{
    /// <summary>
    /// The controller chip in its embedded loader, found on USB by vendor and product ID.
    /// </summary>
    public class DeviceTeltarex : IDeviceFW
    {
        public string Name
        {
            get { return "Teltarex AT91 SAM-BA"; }
        }

        public DeviceTechnology Technology
        {
            get { return DeviceTechnology.USB; }
        }

        /// <summary>
        /// Vendor 0x03EB, product 0x6124, as they appear in a USB device path.
        /// </summary>
        public string USBIdentifier
        {
            get { return "vid_03eb&pid_6124"; }
        }
    }
}

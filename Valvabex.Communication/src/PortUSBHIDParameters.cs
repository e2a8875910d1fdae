/*
 * Builds the parameter list for one USB HID port: a device path stored under Name, the vendor and
 * product IDs that discovery compares with each device's attributes, a polling switch, and fixed
 * timing values. PortUSBHIDDiscovery reads VendorID, ProductID and PollingMode by these exact key
 * names.
 */
using System;

#region Class Contracts

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

#endregion

namespace Valvabex.Communication
{
    #region Class Attributes

    // Only the four timing keys are marked optional; the rest are declared required, with the
    // types listed here.
    [Contains(Key = "Name", Type = typeof(string))]
    [Contains(Key = "VendorID", Type = typeof(int))]
    [Contains(Key = "ProductID", Type = typeof(int))]
    [Contains(Key = "ReadTimeout", Type = typeof(TimeSpan), Optional = true)]
    [Contains(Key = "WriteTimeout", Type = typeof(TimeSpan), Optional = true)]
    [Contains(Key = "CooloffTimeout", Type = typeof(TimeSpan), Optional = true)]
    [Contains(Key = "PacketInterval", Type = typeof(TimeSpan), Optional = true)]
    [Contains(Key = "PollingMode", Type = typeof(bool))]

    #endregion

    public class PortUSBHIDParameters : PortParameters
    {
        #region Default Constructor

        /// <summary>
        /// USB port details
        /// </summary>
        /// <param name="VendorID">Valvabex HID device</param>
        /// <param name="ProductID">libusb</param>
        /// <param name="Path">Valvabex HID device</param>
        public PortUSBHIDParameters(
            int VendorID = 0x23C5,
            int ProductID = 0x0001,
            String Path = "USB",
            bool PollingMode = false)
        {
            // BroadcastAdded passes only Path, so each port it registers keeps the default IDs and
            // has polling off.
            Add(new Parameter() { Name = "Name", Value = Path });
            // The timing values take no constructor arguments, so every instance starts with
            // these.
            Add(new Parameter() { Name = "ReadTimeout", Value = TimeSpan.FromSeconds(1) });
            Add(new Parameter() { Name = "WriteTimeout", Value = TimeSpan.FromSeconds(1) });
            Add(new Parameter() { Name = "CooloffTimeout", Value = TimeSpan.FromMilliseconds(200) });
            Add(new Parameter() { Name = "PacketInterval", Value = TimeSpan.FromMilliseconds(2) });

            Add(new Parameter() { Name = "VendorID", Value = VendorID });
            Add(new Parameter() { Name = "ProductID", Value = ProductID });
            Add(new Parameter() { Name = "PollingMode", Value = PollingMode });
        }

        #endregion
    }
}

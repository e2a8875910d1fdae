using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Valvabex.Communication;
using Valvabex.Generics.FW.Devices;

namespace Valvabex.Generics.FW.Ports
{
    /// <summary>
    /// Lists the attached loader devices and creates ports for them.
    /// </summary>
    public static class PortFWFactory
    {
        /// <summary>
        /// Device interface class of all USB devices.
        /// </summary>
        static readonly Guid UsbDeviceInterface = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        /// <summary>
        /// Device paths of the attached devices of the given kind, with their technology.
        /// </summary>
        public static Dictionary<string, DeviceTechnology> Enumerate(IDeviceFW Device)
        {
            var found = new Dictionary<string, DeviceTechnology>();

            if (Device.Technology == DeviceTechnology.USB)
            {
                Match ids = Regex.Match(Device.USBIdentifier, @"vid_([0-9a-f]{4})&pid_([0-9a-f]{4})", RegexOptions.IgnoreCase);
                int vendor = int.Parse(ids.Groups[1].Value, NumberStyles.HexNumber);
                int product = int.Parse(ids.Groups[2].Value, NumberStyles.HexNumber);

                foreach (string path in USBIo.GetPluggedInsturmentNames(UsbDeviceInterface, vendor, product))
                    found[path] = DeviceTechnology.USB;
            }

            return found;
        }

        public static T Create<T>(string Name) where T : IPortFW, new()
        {
            T port = new T();
            port.Name = Name;
            return port;
        }
    }
}

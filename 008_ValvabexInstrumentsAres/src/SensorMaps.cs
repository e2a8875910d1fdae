/*
 * Holds two static lookup tables keyed by sensor. One gives the property name of each sensor's
 * opto-interrupter bit, and the other gives its display name for error messages.
 */
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares
{
    public static class SensorMaps
    {
        /// <summary>
        /// Door has no entry here, so indexing IDs with Sensors.Door throws KeyNotFoundException.
        /// Only Names covers the door.
        /// </summary>
        public static Dictionary<Sensors, string> IDs = new Dictionary<Sensors, string>()
        {
            {Sensors.Tray, "TrayStepperOptoInterrupterBit"},
            {Sensors.PlungerBar, "PlungerStepperOptoInterrupterBit"},
            {Sensors.MagnetBar, "MagnetStepperOptoInterrupterBit"}
        };

        public static Dictionary<Sensors, string> Names = new Dictionary<Sensors, string>()
        {
            {Sensors.Tray, FirmwareErrorMessages.TraySensor},
            {Sensors.PlungerBar, FirmwareErrorMessages.PlungerBarSensor},
            {Sensors.MagnetBar, FirmwareErrorMessages.MagnetBarSensor},
            {Sensors.Door, FirmwareErrorMessages.DoorSensor}
        };
    }
}

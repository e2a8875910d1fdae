using System.Collections.Generic;
using Valvabex.Generics;
namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// List the name and the id of the sensors
    /// </summary>
    /// <remarks>
    /// This class is to extend as many sensor added in the ARES class and
    /// this class will be use by the sensormessage class to check which sensor
    /// is opened and closed. This will add the highest resolution for the 
    /// position of the sensor
    /// </remarks>
    public static class SensorMaps
    {
        /// <summary>
        /// This is where all the specific sensors are identified and listed.
        /// </summary>
        public static Dictionary<Sensors, string> IDs =
            new Dictionary<Sensors, string>
            {
                {Sensors.Tray, "TrayStepperOptoInterrupterBit"},
                {Sensors.PlungerBar, "PlungerStepperOptoInterrupterBit"},
                {Sensors.MagnetBar, "MagnetStepperOptoInterrupterBit"}

            };
        /// <summary>
        /// This is a list of specific sensors that are called out
        /// </summary>
        public static Dictionary<Sensors, string> Names =
            new Dictionary<Sensors, string>
            {
                {Sensors.Tray, FirmwareErrorMessages.TraySensor},
                {Sensors.PlungerBar, FirmwareErrorMessages.PlungerBarSensor},
                {Sensors.MagnetBar, FirmwareErrorMessages.MagnetBarSensor},
                {Sensors.Door, FirmwareErrorMessages.DoorSensor}
            };
    }
}

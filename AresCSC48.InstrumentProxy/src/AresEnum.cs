using System;

namespace Valvabex.Instruments.Ares
{
    //This Enum defines the sensor type
    public enum Sensors
    {
        /// <summary>
        /// Tray Axis
        /// </summary>
        Tray,

        /// <summary>
        /// PlungerBar Axis
        /// </summary>
        PlungerBar,

        /// <summary>
        /// MagnetBar Axis
        /// </summary>
        MagnetBar,

        /// <summary>
        /// Door sensor
        /// </summary>
        Door,


    }

    //3 flags value can be loaded in the InterlockType
    [Flags]
    public enum InterlockType
    {
        /// <summary>
        /// Flags can be combined; All is Touchsensor and Door together, value 0x03.
        /// </summary>
        None = 0x00,

        Touchsensor = 0x01,

        Door = 0x02,

        /// <summary>
        /// A new interlock source needs its own single bit here and should be ORed into All.
        /// </summary>
        All = Touchsensor | Door,
    }
}

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Constants used by the Ares machine proxy
    /// </summary>
    public static class AresInstrumentProxyConstants
    {
        //
        //I/O CONSTANTS
        //

        /// <summary>
        /// The port number of the Axes OptoInterrupterSensors
        /// </summary>
        public const int PortNumberAxesOptoInterrupter = 3;   // port 3

        /// <summary>
        /// The port number of the Door Sensor
        /// </summary>
        public const int PortNumberDoorSensor = 4;    // port 4

        /// <summary>
        /// The bit state when the door is close
        /// </summary>
        public const int DoorOpenCloseBit = 0;    // port 4, bit 0

        /// <summary>
        /// The temperature sensor coefficient
        /// </summary>
        /// <remarks>
        ///         DAC = Temperature x 10 [bais on a given table]
        /// </remarks>
        public const int TempSensorCoefficient = 10;

        /// <summary>
        /// The temperature divider
        /// </summary>
        public const int TempDACDivider = 1;

        /// <summary>
        /// The port number of the GCA Sample oven heater
        /// </summary>
        public const int OvenHeaterPort = 26;

        /// <summary>
        /// The port number of the GCA Capillary array heater
        /// </summary>
        public const int ArrayHeaterPort = 27;

        //
        // AXES CONTROL CONSTANTS
        //

        /// <summary>
        /// The axis control bit for PlungerBar
        /// </summary>
        public const int AxisPlungerBarControlBit = 272;

        /// <summary>
        /// The axis control bit for MagnetBar
        /// </summary>
        public const int AxisMagnetBarControlBit = 272;

        /// <summary>
        /// The axis control bit for Tray
        /// </summary>
        public const int AxisTrayControlBit = 273;

        //
        //BACKLASH CONSTANTS
        //

        /// <summary>
        /// The backlash for PlungerBar
        /// </summary>
        public const int AxisPlungerBarBacklash = 0;

        /// <summary>
        /// The backlash for MagnetBar
        /// </summary>
        public const int AxisMagnetBarBacklash = 0;

        /// <summary>
        /// The backlash for Tray
        /// </summary>
        public const int AxisTrayBacklash = 0;

        //
        // I/O PORT CONSTANTS
        //

        /// <summary>
        /// The LED bit mask for the power light
        /// </summary>
        public const int PowerLedMask = 4;      // port 12, bit 2

        /// <summary>
        /// The bit mask for the setting the translucent power switch ON/OFF
        /// </summary>
        public const int PowerSwitchMask = 8;      // port 12, bit 3

        /// <summary>
        /// The bit mask for the setting the UVLamp ON/OFF
        /// </summary>
        public const int UVLampBitMask = 2;

        /// <summary>
        /// The bit mask for the setting the VisionLights ON/OFF
        /// </summary>
        public const int VisionLightBitMask = 16;

        /// <summary>
        /// The LED bit mask for the indicator lights
        /// </summary>
        public const int IndicatorLedBitMask = 0xE0; // port 12 bit 5, 6, 7

        //
        // INDICATOR LEDS STATUS VALUES
        //

        /// <summary>
        /// Indicates both green and red indicators are turned off
        /// </summary>
        public const int IndicatorLed_AllLedOff = 0;

        /// <summary>
        /// Indicates red indicator blinking
        /// </summary>
        public const int IndicatorLed_BlinkRed = 1;

        /// <summary>
        /// Indicates red indicator constant red
        /// </summary>
        public const int IndicatorLed_TurnOnRed = 2;

        /// <summary>
        /// Indicates green indicator blinking
        /// </summary>
        public const int IndicatorLed_BlinkGreen = 3;

        /// <summary>
        /// Indicates constant green indicator
        /// </summary>
        public const int IndicatorLed_TurnOnGreen = 4;

        /// <summary>
        /// Indicates YELLOW indicator blinking
        /// </summary>
        public const int IndicatorLed_BlinkYellow = 5;

        /// <summary>
        /// Indicates YELLOW indicator constant yellow
        /// </summary>
        public const int IndicatorLed_TurnOnYellow = 6;

        /// <summary>
        /// The vision device control bitmask
        /// </summary>
        public const int VisionDevCtrlBitMask = 1;
    }
}

using System;
using System.Collections.Generic;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// List of all firmware commands
    /// </summary>
    public static class FirmwareCommands
    {
        /// <summary>
        /// Command used for polling devices
        /// </summary>
        public const String AxisQuery = "mA";
        /// <summary>
        /// Motion segment commands
        /// </summary>
        public const String MotionSegmentSetup = "mB";
        /// <summary>
        /// Motion commands
        /// </summary>
        public const String Motion = "mC";
        /// <summary>
        /// Channel type commands
        /// </summary>
        public const String GetChannelType = "aA";
        /// <summary>
        /// Channel commands
        /// </summary>
        public const String ChannelSetup = "aB";
        /// <summary>
        /// Readings commands
        /// </summary>
        public const String Read = "aC";
        /// <summary>
        /// GPIO set commands
        /// </summary>
        public const String GPIOSet = "cA";
        /// <summary>
        /// GPIO get commands
        /// </summary>
        public const String GPIOGet = "cB";
        /// <summary>
        /// NVS set commands
        /// </summary>
        public const String NVSSet = "sN";
        /// <summary>
        /// Firmware information commands
        /// </summary>
        public const String FWGet = "sA";
        /// <summary>
        /// Interlock commands
        /// </summary>
        public const String Interlock = "sB";
        /// <summary>
        /// Peripheral commands
        /// </summary>
        public const String Peripheral = "dS";
        /// <summary>
        /// Orbital shake commands
        /// </summary>
        public const String OrbitalShakeSetting = "mD";
        /// <summary>
        /// Orbital shake staging
        /// </summary>
        public const String OrbitalShakeStaging = "mE";
        /// <summary>
        /// Orbital shake commands
        /// </summary>
        public const String OrbitalShake = "mF";
        /// <summary>
        /// SID commands
        /// </summary>
        public const String SIDChipAccess = "sD";
        /// <summary>
        /// Delay command
        /// </summary>
        public const String Delay = "|B";
        /// <summary>
        /// Control notification commands
        /// </summary>
        public const String ControlNotification = "|D";
        /// <summary>
        /// Firmware loader commands
        /// </summary>
        public const String FWLoader = "sF";
        /// <summary>
        /// Motion commands
        /// </summary>
        public const String motionEncoder = "mH";
        /// <summary>
        /// Machine vision commands
        /// </summary>
        public const String MachineVision = "sV";
        /// <summary>
        /// Rfid commands
        /// </summary>
        public const String Rfid = "sR";
        /// <summary>
        /// Barcode
        /// </summary>
        public const String Barcode = "sS";
    }
}

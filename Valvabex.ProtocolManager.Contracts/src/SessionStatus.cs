using System;
using System.Runtime.Serialization;

namespace Valvabex.ProtocolManager.Contracts
{
    /// <summary>
    /// Flags: Active and deviation bits combine, e.g. Active with PreventativeMaintenanceIsDue
    /// gives 4097.
    /// </summary>
    [DataContract]
    [Flags]
    public enum SessionStatus : int
    {
        /// <summary>
        /// Zero means no bits set; test flags with HasFlag or masks, not equality.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Active = 1,

        //Bit Mask Values 
        [EnumMember]
        ProductInstrumentDeviation = 16,
        [EnumMember]
        ProductFirmwareDeviation = 32,
        [EnumMember]
        ProductCalibrationDeviation = 64,
        [EnumMember]
        PreventativeMaintenanceIsDue = 4096,
        [EnumMember]
        PreviousProtocolInterrupted = 8192,
        /// <summary>The product's runtime flags ask for customer support.</summary>
        [EnumMember]
        DEVICEDEGRADEDCUSTOMERSUPPORT = 16384,

        /// <summary>Names the protocol manager uses: NOTSET before a session exists, CREATED once
        /// it is, DEVICEDEGRADEDFORSERVICE when the product's service is due.</summary>
        NOTSET = Unknown,
        CREATED = Active,
        DEVICEDEGRADEDFORSERVICE = PreventativeMaintenanceIsDue,

    }//enum 
}

using System;
using System.Linq;
using System.Xml.Serialization;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Enum class from 'NVS' section of firmware. Represents data such as serial number, instrument name, boot count, firmware count,
    /// brownout flag, etc.
    /// </summary>
    public enum InstrumentVariable
    {
        SerialNumber,
        InstrumentName,
        BootCount,
        HoursOn,
        FlashCount,
        BrownoutFlag,
        SessionTimeoutFlag,
        RuntimeFlags,
        ServiceDue,
        PayloadCRC,
        PayloadPages,
        /// <summary>
        /// The explicit 14 and 15 leave 11 to 13 unused. PayloadPages is 10.
        /// </summary>
        GspSetFlag = 14,
        PartNumber = 15,
        /// <summary>
        /// Sent as quoted strings like PartNumber.
        /// </summary>
        LidVersion,
        NumberOfReagentChambers
    }
}

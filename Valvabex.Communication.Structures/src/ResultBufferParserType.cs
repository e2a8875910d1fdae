/*
 * Keys each parser to its slot in the parser registry and to its queue in ResultBuffer.
 */
namespace Valvabex.Communication.Structures
{
    public enum ResultBufferParserType
    {
        /// <summary>
        /// Values run from 0 in declaration order; there are twenty distinct values, since the last
        /// three members reuse earlier ones.
        /// </summary>
        DataAcquisitionResult,
        DataAcquisitionChannelType,
        GPIO,
        InterlockEvents,
        MotionEvents,
        UnderrunEvents,
        MotionAxisInfo,
        Protocol,
        FWParameters,
        FPGAParameters,
        NVSVariable,
        PeripheralInfo,
        SID,
        RFID,
        Barcode,
        EncoderStallDriftInfo,
        PowerOffRequest,
        DiagnosticsMessage,
        MachineVision,
        PeripheralLaser,
        /// <summary>
        /// Other names callers use for the kinds above.
        /// </summary>
        Peripheral = PeripheralInfo,
        NoneButGPIO = GPIO,
        RFID_DATA_PARSABLE = RFID
    }
}

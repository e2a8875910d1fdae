namespace Valvabex.Communication.Structures
{
    public enum ResultBufferParserType
    {
        /// <summary>
        /// Each parser kind gets its own queue. Inserting a member shifts the numbers of those
        /// after it.
        /// </summary>
        DataAcquisitionResult,
        DataAcquisitionChannelType,
        GPIO,
        InterlockEvents,
        MotionEvents,
        UnderrunEvents,
        MotionAxisInfo,
        /// <summary>
        /// Protocol has no parser registered, but Clear still creates an empty queue for it.
        /// </summary>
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
        ParametersFW = FWParameters,
        FW = FWParameters,
        FPGA = FPGAParameters,
        NVSData = NVSVariable,
        Peripheral = PeripheralInfo,
        PeripheralSerialPortData = PeripheralInfo,
        NoneButGPIO = GPIO,
        ChannelTypeResult = DataAcquisitionChannelType,
        ControlNotificationResult = Protocol,
        BarcodeDataResult = Barcode,
        MachineVisionDataResult = MachineVision,
        RFID_DATA_PARSABLE = RFID,
        SID_DATA_PARSABLE = SID,
        InterlockEvent = InterlockEvents,
        MotionEvent = MotionEvents,
        EncoderError = EncoderStallDriftInfo
    }
}

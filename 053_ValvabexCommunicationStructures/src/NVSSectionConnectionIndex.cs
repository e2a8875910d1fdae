namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Indexes of the payload signature and page count (the PayloadCRC and PayloadPages instrument
    /// variables).
    /// </summary>
    public enum NVSSectionConnectionIndex
    {
        PayloadSignature = InstrumentVariable.PayloadCRC,
        PayloadPageCount = InstrumentVariable.PayloadPages
    }

    /// <summary>
    /// Protocol manager variables.
    /// </summary>
    public enum ProtocolManagerVariable
    {
        CommunicationTimeout
    }

    /// <summary>
    /// Serial ports whose peripherals take a timeout and an X-quoted command.
    /// </summary>
    public enum SerialPortNumber
    {
        OnTheDeck = 1,
        RFID = 2
    }
}

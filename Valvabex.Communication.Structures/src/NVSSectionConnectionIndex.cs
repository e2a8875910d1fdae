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
    /// Serial ports whose peripherals take a timeout and an X-quoted command; the deck peripherals
    /// sit on ports 1 to 5.
    /// </summary>
    public enum SerialPortNumber
    {
        OnTheDeck = 6,
        RFID = 7
    }
}

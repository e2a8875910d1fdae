namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Reads tag memory: blocks StartIndex to StartIndex + NumberOfBlocks of the reader's tag.
    /// </summary>
    public class GetRFIDMemoryOperation : Operation
    {
        public GetRFIDMemoryOperation(RFIDOperationParameters ToGet)
        {
            sq0 = new RfidCommand
            {
                RFIDIndex = ToGet["RFIDIndex"].AsInt,
                CommandType = RFIDCommandType.ReadTagMem,
                StartIndex = ToGet["StartIndex"].AsInt,
                NumberOfBlocks = ToGet["NumberOfBlocks"].AsInt
            }.ToString();
            go = 1;
        }
    }

    /// <summary>
    /// Writes ValueToWrite (hex) into tag memory from StartIndex.
    /// </summary>
    public class WriteRFIDMemoryOperation : Operation
    {
        public WriteRFIDMemoryOperation(RFIDOperationParameters ToSet)
        {
            sq0 = new RfidCommand
            {
                RFIDIndex = ToSet["RFIDIndex"].AsInt,
                CommandType = RFIDCommandType.WriteTagMem,
                StartIndex = ToSet["StartIndex"].AsInt,
                NumberOfBlocks = ToSet["NumberOfBlocks"].AsInt,
                Value = ToSet["ValueToWrite"].AsString
            }.ToString();
            go = 1;
        }
    }

    /// <summary>
    /// Sends the configuration command to one reader.
    /// </summary>
    public class ConfigureRFIDReaderOperation : Operation
    {
        public ConfigureRFIDReaderOperation(int RFIDIndex)
        {
            sq0 = new RfidCommand { RFIDIndex = RFIDIndex, CommandType = RFIDCommandType.Configuration }.ToString();
            go = 1;
        }
    }
}

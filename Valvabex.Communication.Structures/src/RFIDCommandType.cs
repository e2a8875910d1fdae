using System;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Command Type over Radio
    /// </summary>
    public enum RFIDCommandType
    {
        /// <summary>
        /// Set config parameters
        /// </summary>
        Configuration = 0,

        /// <summary>
        /// Read only RFID tag
        /// </summary>
        ReadTag = 1,

        /// <summary>
        /// Read RFID tag data
        /// </summary>
        ReadTagMem = 2,

        /// <summary>
        /// Write RFID tag data
        /// </summary>
        WriteTagMem = 3,

        Write = WriteTagMem
    }
}

namespace Valvabex.Generics.FW.Channels
{
    //COMMANDS FROM TRACE CODE/////////////////////////////////////
    ////////////////////////////////////////////////////////////////
    //WRITE COMMAND
    //  Inputs: Address int *cast to byte array
    //  Outputs: Status byte
    //  Purpose: Write data from the download buffer to the specified address.
    //  Limitations: Target address must be start of 64-byte page to succeed.
    //////////////////////////////////////////////////////////////// 
    ////////////////////////////////////////////////////////////////
    //(SET|CLEAR) LOCK COMMAND
    //  Inputs: Page Lock bit int * cast to byte array
    //  Outputs: Operation Status
    //  Purpose: Sets or clears the addressed page lock bit, write protecting the page.
    //----------------------------------------
    //ERASE ALL COMMAND
    //  Inputs: NONE
    //  Outputs: Operation Status
    //  Purpose: Erases the entire flash contents
    //////////////////////////////////////////////////////////////// 
    ////////////////////////////////////////////////////////////////
    //(OPERATION STATUS) Flash Status Codes
    //  0=UNKNOWN_ERROR
    //  1=OPERATION_SUCCESS
    //  2=INVALID_ADDRESS
    //  3=INVALID_LENGTH
    //  4=INVALID_COMMAND
    //  5=FLASH_BUSY
    //  6=FLASH_LOCK_ERROR
    //  7=FLASH_WRITE_ERROR
    //  8=PAGE_WRITE_PROTECTED 

    static class SyntaxFWTeltarex
    {
        /// <summary>
        /// Flash mode, command and status registers for the two embedded flash controllers. Each
        /// controller's block is 0x10 apart: MR at +0, CR at +4, SR at +8.
        /// </summary>
        internal const uint MC_FMR_EFC0         = 0xFFFFFF60;
        internal const uint MC_FMR_EFC1         = 0xFFFFFF70;
        internal const uint MC_FCR_EFC0         = 0xFFFFFF64;
        internal const uint MC_FCR_EFC1         = 0xFFFFFF74;
        internal const uint MC_FSR_EFC0         = 0xFFFFFF68;
        internal const uint MC_FSR_EFC1         = 0xFFFFFF78;
        
        /// <summary>
        /// Address read to identify the chip.
        /// </summary>
        internal const uint ChipIDAddr          = 0xFFFFF240;

        /// <summary>
        /// Key value sent with flash commands; a command without it is expected to be rejected.
        /// </summary>
        internal const uint WriteProtKey = 0x5A;

        /// <summary>
        /// Command codes are single bits: 0x01, 0x02, 0x04 and 0x08.
        /// </summary>
        internal const uint WritePageCommand = 0x01;
        internal const uint SetLockBitCommand = 0x02;  // No EFC under AT91SAM7SE512
        /// <summary>
        /// The set and clear lock commands are noted as having no EFC under AT91SAM7SE512.
        /// </summary>
        internal const uint ClearLockBitCommand = 0x04; // No EFC under AT91SAM7SE512
        internal const uint EraseAllCommand = 0x08;

        /// <summary>
        /// Text sent to the device; its effect is not shown here.
        /// </summary>
        internal const string InhibitTerminal = "N#";
    }
}

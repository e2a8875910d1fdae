namespace Teltarex.AT91.SambaDeviceLibrary
{
    static class SAM7Syntax
    {
        internal const uint EFCWriteProtKey = 0x5A;
        internal const uint ResetRegWriteProtKey = 0xA5;
        internal const uint EFCRegisterAddrIncrement = 0x0010;

        internal enum RegisterAddress : uint
        {
            MC_FMR_EFC0 = 0xFFFFFF60,
            MC_FCR_EFC0 = 0xFFFFFF64,
            MC_FSR_EFC0 = 0xFFFFFF68,
            /// <summary>
            /// Enumerate reads the chip ID from this same address.
            /// </summary>
            ChipID = 0xFFFFF240,
            MC_RSTC_CR = 0xFFFFFD00,
            UdpGlobalState = 0xFFFB0004
        }
    }
}

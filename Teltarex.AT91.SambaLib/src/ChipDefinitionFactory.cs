/*
 * Turns a 32-bit chip ID into a TeltarexChipDefinition by decoding bit fields for flash size, RAM
 * size and architecture, then matching the ID against a fixed table. Create returns null when any
 * field is unknown or the ID is not in the table. GetSupportedDevices reuses Create by sweeping a
 * range of IDs and keeping each one that gives a definition. For example, 0x27090540 gives flash
 * code 5 (64 KB), RAM code 9 (16 KB) and architecture 0x70, so its name is "AT91SAM7S64".
 */
namespace Teltarex.AT91.SambaDeviceLibrary
{
    static class ChipDefinitionFactory
    {
        /// <summary>
        /// Sizes are decoded first and passed through in bytes, so the name gets the flash size in
        /// KB; for example, 131072 bytes of flash appends "128".
        /// </summary>
        internal static TeltarexChipDefinition Create( uint chipID )
        {
            int flashSize = GetFlashSize( chipID );
            if( flashSize < 0 )
            {
                return null;
            }

            int ramSize = GetRamSize( chipID );
            if( ramSize < 0 )
            {
                return null;
            }

            string architecture = GetArchitecture( chipID ) + ( flashSize / 1024 ).ToString();
            if( string.IsNullOrEmpty( architecture ) )
            {
                return null;
            }

            uint FLASH_START_ADDR = 0x00100000;
            // Clearing the lowest four bits lets IDs that differ only there share one entry; the
            // two "Rev A" entries use fixed RAM sizes of 0x8000 and 0x10000 bytes instead of the
            // decoded size.
            switch( chipID & 0xFFFFFFF0 )
            {
                case 0x27050240:
                    return new TeltarexChipDefinition( chipID, architecture, false, (uint)flashSize, 64, 1, 8, FLASH_START_ADDR, (uint)ramSize );
                case 0x27080340:
                    return new TeltarexChipDefinition( chipID, architecture, false, (uint)flashSize, 128, 1, 8, FLASH_START_ADDR, (uint)ramSize );
                case 0x27090540:
                    return new TeltarexChipDefinition( chipID, architecture, false, (uint)flashSize, 128, 1, 16, FLASH_START_ADDR, (uint)ramSize );
                case 0x270A0740:
                    return new TeltarexChipDefinition( chipID, architecture, false, (uint)flashSize, 256, 1, 8, FLASH_START_ADDR, (uint)ramSize );
                case 0x270C0740:
                    return new TeltarexChipDefinition( chipID, architecture + " Rev A", false, (uint)flashSize, 256, 1, 8, FLASH_START_ADDR, 0x8000 );
                case 0x270B0940:
                    return new TeltarexChipDefinition( chipID, architecture, false, (uint)flashSize, 256, 1, 16, FLASH_START_ADDR, (uint)ramSize );
                case 0x270D0940:
                    return new TeltarexChipDefinition( chipID, architecture + " Rev A", false, (uint)flashSize, 256, 1, 16, FLASH_START_ADDR, 0x10000 );
                case 0x270B0A40:
                    return new TeltarexChipDefinition( chipID, architecture, false, (uint)flashSize, 256, 2, 32, FLASH_START_ADDR, (uint)ramSize );
                case 0x272A0340:
                    return new TeltarexChipDefinition( chipID, architecture, true, (uint)flashSize, 128, 1, 8, FLASH_START_ADDR, (uint)ramSize );
                case 0x272A0940:
                    return new TeltarexChipDefinition( chipID, architecture, true, (uint)flashSize, 256, 1, 16, FLASH_START_ADDR, (uint)ramSize );
                case 0x272A0A40:
                    return new TeltarexChipDefinition( chipID, architecture, true, (uint)flashSize, 256, 2, 32, FLASH_START_ADDR, (uint)ramSize );

                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads bits 8-11 and maps them to KB of flash, returned in bytes; code 0x9 gives 256 *
        /// 1024 = 262144, code 0 gives 0, and unlisted codes give -1.
        /// </summary>
        static int GetFlashSize( uint chipID )
        {
            uint code = ( chipID >> 8 ) & 0x00000F;

            int flashSize = 0;
            switch( code )
            {
                case 0x00: flashSize = 0; break;
                case 0x01: flashSize = 8; break;
                case 0x02: flashSize = 16; break;
                case 0x03: flashSize = 32; break;
                case 0x05: flashSize = 64; break;
                case 0x07: flashSize = 128; break;
                case 0x09: flashSize = 256; break;
                case 0x0A: flashSize = 512; break;
                case 0x0C: flashSize = 1024; break;
                case 0x0E: flashSize = 2048; break;
                default: return -1;
            }

            return flashSize * 1024;
        }

        /// <summary>
        /// Reads bits 16-19 and maps them to KB of RAM, returned in bytes; code 0 is not listed and
        /// gives -1, so Create rejects it.
        /// </summary>
        static int GetRamSize( uint chipID )
        {
            uint code = ( chipID >> 16 ) & 0x00000F;

            int ramSize = 0;
            switch( code )
            {
                case 0x01: ramSize = 1; break;
                case 0x02: ramSize = 2; break;
                case 0x03: ramSize = 6; break;
                case 0x04: ramSize = 112; break;
                case 0x05: ramSize = 4; break;
                case 0x06: ramSize = 80; break;
                case 0x07: ramSize = 160; break;
                case 0x08: ramSize = 8; break;
                case 0x09: ramSize = 16; break;
                case 0x0A: ramSize = 32; break;
                case 0x0B: ramSize = 64; break;
                case 0x0C: ramSize = 128; break;
                case 0x0D: ramSize = 256; break;
                case 0x0E: ramSize = 96; break;
                case 0x0F: ramSize = 512; break;
                default: return -1;
            }
            return ramSize * 1024;
        }

        static string GetArchitecture( uint chipID )
        {
            // Reads bits 20-27; only 0x70 and 0x72 give a name, and any other value gives an empty
            // string.
            uint architecture = ( chipID >> 20 ) & 0xFF;
            switch( architecture )
            {
                case 0x70: return "AT91SAM7S";
                case 0x72: return "AT91SAM7SE";

                default: return string.Empty;
            }
        }

        internal static System.Collections.Generic.IEnumerable<TeltarexChipDefinition> GetSupportedDevices()
        {
            var supportedDevices = new System.Collections.Generic.List<TeltarexChipDefinition>();

            // Stepping by 0x10 visits each masked ID exactly once, because Create ignores the low
            // four bits; this is 0x50000 calls to Create.
            for( uint deviceID = 0x27000000; deviceID < 0x27500000; deviceID += 0x10 )
            {
                var parsedDeviceID = Create( deviceID );
                if( parsedDeviceID != null )
                {
                    supportedDevices.Add( parsedDeviceID );
                }
            }

            return supportedDevices;
        }
    }
}

/*
 * Holds the fixed memory layout and identity of one chip, set once through the internal
 * constructor and read-only outside the library. FlashPlaneFactory divides its flash size by page
 * size and plane count, and its lock regions by plane count, and any remainder is dropped by that
 * integer division.
 */
using System.ComponentModel;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Geometry of one supported chip, as decoded from its chip ID register by ChipDefinitionFactory.
    /// </summary>
    public class TeltarexChipDefinition
    {
        /// <summary>
        /// Takes every value at once, since the private setters leave no other way to fill the
        /// object.
        /// </summary>
        internal TeltarexChipDefinition(uint id, string name, bool canBootToRom, uint flashSize, uint flashPageSize, uint numberOfFlashPlanes, uint numberOfLockRegions, uint flashBaseAddress, uint ramSize)
        {
            ID = id;
            Name = name;
            CanBootToRom = canBootToRom;
            FlashSize = flashSize;
            FlashPageSize = flashPageSize;
            NumberOfFlashPlanes = numberOfFlashPlanes;
            NumberOfLockRegions = numberOfLockRegions;
            FlashBaseAddress = flashBaseAddress;
            RamSize = ramSize;
        }

        /// <summary>
        /// The Description texts are what ComponentModel-aware viewers show beside each property.
        /// </summary>
        [Description("Value of the chip ID register")]
        public uint ID { get; private set; }

        [Description("Chip name")]
        public string Name { get; private set; }

        [Description("Chip can boot from ROM (boot from flash is a flag)")]
        public bool CanBootToRom { get; private set; }

        [Description("Flash size in bytes")]
        public uint FlashSize { get; private set; }

        [Description("Flash page size in bytes")]
        public uint FlashPageSize { get; private set; }

        [Description("Number of flash planes")]
        public uint NumberOfFlashPlanes { get; private set; }

        [Description("Number of flash lock regions")]
        public uint NumberOfLockRegions { get; private set; }

        [Description("Flash base address")]
        public uint FlashBaseAddress { get; private set; }

        [Description("RAM size in bytes")]
        public uint RamSize { get; private set; }

        /// <summary>
        /// The name alone, so anything that displays the object as text shows the chip name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

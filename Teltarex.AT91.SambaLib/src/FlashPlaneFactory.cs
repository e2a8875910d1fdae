/*
 * Gives each flash plane an equal, contiguous share of the chip's pages and lock regions, numbered
 * from zero.
 */
using System.Collections.Generic;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Splits the chip's pages and lock regions evenly over its flash planes.
    /// </summary>
    static class FlashPlaneFactory
    {
        internal static List<FlashPlane> Create(Samba samba, TeltarexChipDefinition def)
        {
            List<FlashPlane> planes = new List<FlashPlane>();
            // Integer division: 262144 bytes, 256-byte pages and 2 planes give 512 pages per
            // plane, so plane 1 gets pages 512 to 1023.
            uint pagesPerPlane = def.FlashSize / def.FlashPageSize / def.NumberOfFlashPlanes;
            uint regionsPerPlane = def.NumberOfLockRegions / def.NumberOfFlashPlanes;

            for (uint i = 0; i < def.NumberOfFlashPlanes; i++)
            {
                planes.Add(new FlashPlane(samba, i, i * pagesPerPlane, (i + 1) * pagesPerPlane - 1, i * regionsPerPlane, (i + 1) * regionsPerPlane - 1));
            }

            return planes;
        }
    }
}

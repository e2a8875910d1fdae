using System;

namespace Valvabex.Communication.Structures
{
    public struct Chip
    {
        /// Only used for custom SID chips.
        public String ROM;

        /// <summary>
        /// Position of the chip, paired with the Payload strings.
        /// </summary>
        public Int32 index;
        public String[] Payload;
    }
}

/*
 * Packs a DateTime into an Int32 to hour precision, unpacks it again, and finds the start of a
 * week.
 */
using System;

namespace Valvabex.Generics.Extensions
{
    public static class ExtensionsDateTime
    {
        public static Int32 ToShortBinary(this DateTime ToConvert)
        {
            // Year minus 2000 goes in byte 3, month in byte 2, day in byte 1 and hour in byte 0;
            // BitConverter follows machine byte order.
            var lResult = new byte[] { 0, 0, 0, (byte)(ToConvert.Year - 2000) };
            lResult[2] = (byte)ToConvert.Month;
            lResult[1] = (byte)ToConvert.Day;
            lResult[0] = (byte)ToConvert.Hour;
            return BitConverter.ToInt32(lResult, 0);
        }

        public static DateTime FromShortBinary(this Int32 ToConvert)
        {
            if (ToConvert == 0)
                return DateTime.MinValue;

            try
            {
                var B = BitConverter.GetBytes(ToConvert);
                return new DateTime(B[3] + 2000, B[2], B[1], B[0], 0, 0);
            }
            catch
            {
                // Packed fields that form no valid date, such as month 0, also yield MinValue.
                return DateTime.MinValue;
            }
        }

        public static DateTime StartOfWeek(this DateTime ToExtend, DayOfWeek DayStartOfWeek = DayOfWeek.Monday)
        {
            // With a Monday start, a Sunday gives 0 - 1 = -1, which is raised to 6, so the result
            // is six days earlier at midnight.
            int lDiff = ((int)ToExtend.DayOfWeek) - ((int)DayStartOfWeek);
            if (lDiff < 0) lDiff += 7;
            return ToExtend.AddDays(-1 * lDiff).Date;
        }
    }
}

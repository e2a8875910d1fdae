/*
 * Converts duration text such as "01:02:03.5" into a TimeSpan. Parse first cuts off the fractional
 * part after '.', then reads the rest as one, two or three colon-separated fields. Each field's
 * parser checks its range against the DurationUnits. Bad digits or an out-of-range field throw,
 * and the caller handles the exception.
 */
using System;

namespace Valvabex.UI.Controls
{
    internal class TimeSpanParser
    {
        public TimeSpan Parse(string text, DurationUnits durationUnits)
        {
            var timeSpan = new TimeSpan();
            // ParseMilliseconds runs first because it removes the ".fraction" part from text
            // through ref. That leaves only whole fields for the colon split; ".5" leaves empty
            // text, so the split is skipped.
            timeSpan = timeSpan.Add(this.ParseMilliseconds(ref text));

            if (text.Length > 0)
            {
                var parts = text.Split(':');

                // The fields are read right to left: "2:30" is 30 s plus 2 min, and "1:02:03" is 3
                // s plus 2 min plus 1 h.
                if (parts.GetLength(0) == 1)
                {
                    timeSpan = timeSpan.Add(this.ParseSeconds(parts[0], durationUnits));
                }
                else if (parts.GetLength(0) == 2)
                {
                    timeSpan = timeSpan.Add(this.ParseSeconds(parts[1], durationUnits));
                    timeSpan = timeSpan.Add(this.ParseMinutes(parts[0], durationUnits));
                }
                else if (parts.GetLength(0) == 3)
                {
                    timeSpan = timeSpan.Add(this.ParseSeconds(parts[2], durationUnits));
                    timeSpan = timeSpan.Add(this.ParseMinutes(parts[1], durationUnits));
                    timeSpan = timeSpan.Add(this.ParseHours(parts[0], durationUnits));
                }
            }

            return timeSpan;
        }

        public TimeSpan ParseMilliseconds(ref string text)
        {
            if (text.LastIndexOf('.') >= 0)
            {
                var parts = text.Split('.');

                if (parts.GetLength(0) > 2)
                {
                    throw new Exception("There should be just one '.'");
                }

                if (parts.GetLength(0) == 1)
                {
                    throw new Exception("There should digits around '.'");
                }

                if (parts.GetLength(0) == 2)
                {
                    // The fraction is truncated to whole milliseconds: ".2345" gives 2345 × 1000 /
                    // 10^4 = 234.5, which becomes 234 ms.
                    var milliseconds = int.Parse(parts[1]);
                    text = parts[0];
                    // The fraction is scaled by its length: ".5" gives 500 ms and ".25" gives 250 ms.
                    return new TimeSpan(0, 0, 0, 0, (int)(milliseconds * 1000.0 / Math.Pow(10, parts[1].Length)));
                }
            }

            return new TimeSpan();
        }

        public TimeSpan ParseSeconds(string text, DurationUnits durationUnits)
        {
            var result = int.Parse(text);
            // SSS lets the only field reach 99 seconds. All other units stop at 59.
            int maximum = ((durationUnits == DurationUnits.SSS) ? 100 : 60);

            if (result >= 0 && result < maximum)
            {
                return new TimeSpan(0, 0, result);
            }

            throw new Exception("Seconds out of range");
        }

        public TimeSpan ParseMinutes(string text, DurationUnits durationUnits)
        {
            var result = int.Parse(text);
            // MMSSS lets minutes reach 99. All other units stop at 59.
            int maximum = durationUnits == DurationUnits.MMSSS ? 100 : 60;

            if (result >= 0 && result < maximum)
            {
                return new TimeSpan(0, result, 0);
            }

            throw new Exception("Minutes out of range");
        }

        public TimeSpan ParseHours(string text, DurationUnits durationUnits)
        {
            var result = int.Parse(text);

            if (result >= 0 && result < 100)
            {
                // Hours from 0 to 99 are split into days and hours, so 30 becomes 1 day 6 hours.
                return new TimeSpan(result / 24, result % 24, 0, 0);
            }

            throw new Exception("Hours out of range");
        }
    }
}

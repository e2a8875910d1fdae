/*
 * Builds and parses the encoder setup text of one axis, where the label, stall reaction, drift
 * reaction and direction are each optional. Fields are written in the order A, B, C, D, the same
 * order the pattern requires, so a letter given out of order makes parsing fail.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Encoder setup of one axis, "mH&lt;axis&gt;A&lt;label&gt;B&lt;stall reaction&gt;C&lt;drift
    /// reaction&gt;D&lt;direction&gt;"; fields left unset are not sent, so "mH3" alone takes over the
    /// encoder position. Stalls and drifts come back as "mH&lt;axis&gt;A&lt;label&gt;B1/..." or "C1/...".
    /// </summary>
    public class EncoderSetupCommand : Command
    {
        public int Axis { get; set; }
        public int? Label { get; set; }
        public int? StallReactionLevel { get; set; }
        public int? DriftReactionLevel { get; set; }
        public int? Direction { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(FirmwareCommands.motionEncoder + Axis);
            if (Label.HasValue) sb.Append("A" + Label);
            if (StallReactionLevel.HasValue) sb.Append("B" + StallReactionLevel);
            if (DriftReactionLevel.HasValue) sb.Append("C" + DriftReactionLevel);
            if (Direction.HasValue) sb.Append("D" + Direction);
            return sb.ToString();
        }

        public override string RegularExpressionPattern
        {
            // Each optional letter group is numbered before its inner value group, so the values
            // sit in groups 3, 5, 7 and 9; values may be negative.
            get { return @"^mH(\d+)(A(-?\d+))?(B(-?\d+))?(C(-?\d+))?(D(-?\d+))?$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match m;
            if (!TryMatch(ToParse, out m))
                return false;

            Axis = int.Parse(m.Groups[1].Value);
            // Example: "mH3B-1D0" gives axis 3, stall reaction -1 and direction 0, and leaves
            // label and drift reaction null.
            Label = m.Groups[3].Success ? (int?)int.Parse(m.Groups[3].Value) : null;
            StallReactionLevel = m.Groups[5].Success ? (int?)int.Parse(m.Groups[5].Value) : null;
            DriftReactionLevel = m.Groups[7].Success ? (int?)int.Parse(m.Groups[7].Value) : null;
            Direction = m.Groups[9].Success ? (int?)int.Parse(m.Groups[9].Value) : null;
            return true;
        }

        public override void Validate()
        {
        }
    }
}

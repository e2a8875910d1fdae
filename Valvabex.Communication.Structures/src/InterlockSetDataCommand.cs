/*
 * Parses and formats the sB interlock command, whose meaning depends on the instrument ID after
 * sB. For ID 0 the letters carry a persistent mask (A), a volatile mask (B) and underrun limits
 * for channels from C onward. For any other ID they carry Label, ReactionLevel, Margin and
 * Position as A to D. TryParse reads the ID first and picks the interpretation from it, and
 * ToString writes back the matching form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    public class InterlockSetDataCommand : Command
    {
        public InterlockSetDataCommand()
            : base()
        {
            InstrumentID = 0;
            PersistentMask = null;
            VolatileMask = null;
            // Keyed by channel number, with C as channel 1. ToString leaves out null values.
            UnderrunLimits = new Dictionary<int, int?>();
        }

        public int InstrumentID { get; set; }

        // A
        public Int32? PersistentMask { get; set; }

        // B
        public Int32? VolatileMask { get; set; }

        // C
        public Dictionary<int, int?> UnderrunLimits { get; set; }

        public int Label { get; set; }
        public int ReactionLevel { get; set; }
        public int Margin { get; set; }
        public int Position { get; set; }

        private void AppendIfHasValue(int? ToAppend, StringBuilder ToString, string FormattedAs = null)
        {
            if (ToString == null)
                return;

            if (!ToAppend.HasValue)
                return;

            // FormattedAs receives the value already turned into a string, so A{0} with 3 gives
            // A3.
            if (string.IsNullOrWhiteSpace(FormattedAs))
                ToString.Append(ToAppend.Value.ToString());
            else
                ToString.AppendFormat(FormattedAs, ToAppend.Value.ToString());
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (InstrumentID == 0)
            {
                sb.AppendFormat("sB{0}", InstrumentID);

                AppendIfHasValue(PersistentMask, sb, "A{0}");
                AppendIfHasValue(VolatileMask, sb, "B{0}");

                foreach (KeyValuePair<int, int?> pair in UnderrunLimits)
                {
                    // Adding 'B' to the channel number gives the letter back: channel 1 becomes C,
                    // so sB0A3C10 parses and prints unchanged.
                    if (pair.Value.HasValue)
                        sb.AppendFormat("{0}{1}", (char)(pair.Key + 'B'), pair.Value);
                }
            }
            else
            {
                // All four values are always written, zeros included, so sB2A5 parses to Label 5
                // and prints as sB2A5B0C0D0.
                sb.AppendFormat("sB{0}A{1}B{2}C{3}D{4}", InstrumentID, Label, ReactionLevel, Margin, Position);
            }
            
            return sb.ToString();
        }

        public override void Validate()
        {
        }

        public override string RegularExpressionPattern
        {
            get
            {
                // Any capital letter is accepted here; the ID decides what each letter means.
                return @"^sB(\d+)([A-Z]\d+)*$";
            }
        }

        public override bool TryParse(string ToParse)
        {
            Match match;
            if (!this.TryMatch(ToParse, out match))
                return false;

            this.InstrumentID = int.Parse(match.Groups[1].Value);

            if (InstrumentID == 0)
            {
                foreach (Capture capture in match.Groups[2].Captures)
                {
                    string code = capture.Value.Substring(0, 1);
                    int data = int.Parse(capture.Value.Substring(1));

                    switch (code)
                    {
                        case "A":
                            PersistentMask = data;
                            break;

                        case "B":
                            VolatileMask = data;
                            break;

                        default:
                            // Remaining letters are underrun channels - C = Channel 1
                            int index = code[0] - 'B';
                            if (!UnderrunLimits.ContainsKey(index))
                                UnderrunLimits.Add(index, data);
                            else
                                UnderrunLimits[index] = data;
                            break;
                    }
                }
            }
            else
            {
                foreach (Capture capture in match.Groups[2].Captures)
                {
                    string code = capture.Value.Substring(0, 1);
                    int data = int.Parse(capture.Value.Substring(1));


                    // For a non-zero ID, letters other than A to D are accepted by the pattern but
                    // ignored.
                    switch (code)
                    {
                        case "A":
                            Label = data;
                            break;
                        case "B":
                            ReactionLevel = data;
                            break;
                        case "C":
                            Margin = data;
                            break;
                        case "D":
                            Position = data;
                            break;
                    }
                }
            }

            return true;
        }

    }
}

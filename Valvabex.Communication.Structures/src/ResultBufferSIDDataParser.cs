/*
 * Parses SID chip replies shaped sD<chip>A<label>B<page>C<code>/<values>, where the values are one
 * or more comma-separated tokens. E.g. "sD0A1B2C3/AB12,CD34" gives ChipIndex 0, Label 1,
 * PageNumber 2, FWCode 3 and Value "AB12,CD34".
 */
using System;

namespace Valvabex.Communication.Structures
{
    public class ResultBufferSIDDataParser : ResultBufferParser
    {
        public ResultBufferSIDDataParser()
            : base(ResultBufferParserType.SID)
        { }

        public override string RegularExpressionPattern
        {
            get { return @"^sD(\d+)A(\d+)B(\d+)C(\d+)/(([A-Za-z0-9\/\+_\-]+)(,[A-Za-z0-9\/\+_\-]+)*)$"; }
        }

        public int ChipIndex { get; protected set; }
        public int Label { get; protected set; }
        public int PageNumber { get; protected set; }
        public int FWCode { get; protected set; }
        public string Value { get; protected set; }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;
            string ChipIndexString = this.MatchAttempt.Groups[1].Value;
            string LabelString = this.MatchAttempt.Groups[2].Value;
            string PageNumberString = this.MatchAttempt.Groups[3].Value;
            string FWCodeString = this.MatchAttempt.Groups[4].Value;
            // Group 5 spans the whole comma list, and the inner groups 6 and 7 are not read.
            string ValueString = this.MatchAttempt.Groups[5].Value;

            // Digit runs beyond the Int32 range make Convert.ToInt32 throw OverflowException
            // instead of returning false.
            this.ChipIndex = Convert.ToInt32(ChipIndexString);
            this.Label = Convert.ToInt32(LabelString);
            this.PageNumber = Convert.ToInt32(PageNumberString);
            this.FWCode = Convert.ToInt32(FWCodeString);
            this.Value = ValueString;

            return true;
        }
    }
}

/*
 * Parses axis query replies shaped mA<axis>/<letter><value>. E.g. "mA3/P-120" gives AxisID 3 and
 * Value "P-120", letter included. A failed match returns false and leaves both properties at their
 * previous values.
 */
using System;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Motion axis data parsing class. 
    /// </summary>
	public class ResultBufferMotionAxisInfoParser : ResultBufferParser
	{
        public ResultBufferMotionAxisInfoParser()
            : base(ResultBufferParserType.MotionAxisInfo)
        { }

        public override string RegularExpressionPattern
        {
            get { return @"^mA(\d+)/([A-Z]-?\d+)$"; }
        }

        public int AxisID { get; protected set; }

        public string Value { get; protected set; }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;

            string AxisIDString = this.MatchAttempt.Groups[1].Value;
            string AxisValueString = this.MatchAttempt.Groups[2].Value;

            // Convert.ToInt32 throws OverflowException for digit runs beyond the Int32 range
            // instead of returning false.
            this.AxisID = Convert.ToInt32(AxisIDString);
            this.Value = AxisValueString;

            return true;
        }
	}
}

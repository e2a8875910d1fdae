using System;
using System.Linq;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Interlock event parsing class.
    /// </summary>
    public class ResultBufferInterlockEventsParser : ResultBufferParser
    {
        /// <summary>
        /// Type constructor
        /// </summary>
        public ResultBufferInterlockEventsParser()
            : base(ResultBufferParserType.InterlockEvents)
        { }

        public override string RegularExpressionPattern
        {
            // Reply form is sB<id><letter><number>/<value>. The letter decides which property the
            // number fills.
            get { return @"^sB(\d+)([A-Z])(\d+)/(\w+)$"; }
        }

        #region Properties

        /// <summary>
        /// Parsed instrument ID number.
        /// </summary>
        public int InstrumentID { get; protected set; }
        /// <summary>
        /// Parsed persistent mask.
        /// </summary>
        public int? PersistentMask { get; protected set; }
        /// <summary>
        /// Parsed volatile mask.
        /// </summary>
        public int? VolatileMask { get; protected set; }
        /// <summary>
        /// Parsed axis underrun number.
        /// </summary>
        public int? AxisUnderrun { get; protected set; }
        /// <summary>
        /// Parsed axis underrun limit.
        /// </summary>
        public int? AxisUnderrunLimit { get; protected set; }
        /// <summary>
        /// Parsed label.
        /// </summary>
        public int Label { get; set; }
        /// <summary>
        /// Parsed interlock setting.
        /// </summary>
        public string Value { get; protected set; }

        #endregion

        /// <summary>
        /// Based on regular expression pattern and UART data result which is expected to be in form: 'sB&lt;InstrumentID>[A&lt;PersistentMask>|B&lt;VolatileMask>|&lt;A-Z>&lt;LimitValue>]/&lt;value>' attempts to parse
        /// data.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending standard interlock event request command.</param>
        /// <returns>True if data successfully parsed.</returns>
        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;
            string InstrumentIDString = this.MatchAttempt.Groups[1].Value;

            this.InstrumentID = Convert.ToInt32(InstrumentIDString);
            String PersistentMaskString = null;
            string VolatileMaskString = null;
            String AxisString = null;
            String AxisLimitString = null;
            String LabelString = null;
            String ValueString = null;
            // Instrument 0 carries masks and axis underrun limits, and every other ID carries a
            // label.
            if (this.InstrumentID == 0)
            {
                AxisString = this.MatchAttempt.Groups[2].Value;
                AxisLimitString = this.MatchAttempt.Groups[3].Value;
                ValueString = this.MatchAttempt.Groups[4].Value;

                this.Value = ValueString;
                switch (AxisString)
                {
                    case "A":
                        {
                            PersistentMaskString = AxisLimitString;
                            this.PersistentMask = Convert.ToInt32(PersistentMaskString);
                            break;
                        }
                    case "B":
                        {
                            VolatileMaskString = AxisLimitString;
                            this.VolatileMask = Convert.ToInt32(VolatileMaskString);
                            break;
                        }
                    default:
                        {
                            // Letters after B map to axis numbers: C gives 1, D gives 2, and so
                            // on.
                            this.AxisUnderrun = AxisString[0] - 'B';
                            this.AxisUnderrunLimit = Convert.ToInt32(AxisLimitString);
                            break;
                        }
                }
            }
            else
            {
                LabelString = this.MatchAttempt.Groups[2].Value;
                AxisLimitString = this.MatchAttempt.Groups[3].Value;
                ValueString = this.MatchAttempt.Groups[4].Value;

                // Only letter A sets Label. Any other letter leaves Label unchanged from the
                // previous parse.
                if (LabelString == "A")
                    this.Label = Convert.ToInt32(AxisLimitString);
                this.Value = ValueString;
            }

            return true;
        }
    }
}

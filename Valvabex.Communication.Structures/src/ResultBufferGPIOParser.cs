using System;
using System.Linq;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// GPIO parsing class.
    /// </summary>
    public class ResultBufferGPIOParser : ResultBufferParser
    {
        /// <summary>
        /// Type constructor.
        /// </summary>
        public ResultBufferGPIOParser()
            : base(ResultBufferParserType.GPIO)
        { }

        public override string RegularExpressionPattern
        {
            // The mask (A) and output ID (E) parts are optional and must appear in that order when
            // present.
            get { return @"^cB(\d+)(A\d+)?(E\d+)?/([+-]?\d+)$"; }
        }

        /// <summary>
        /// Parsed port ID.
        /// </summary>
        public int PortNumber { get; protected set; }
        /// <summary>
        /// Parsed GPIO mask.
        /// </summary>
        public int Label { get; protected set; }
        /// <summary>
        /// Output ID.
        /// </summary>
        public int OutputID { get; protected set; }
        /// <summary>
        /// Parsed value.
        /// </summary>
        public int Value { get; protected set; }

        /// <summary>
        /// Based on regular expression pattern and UART data result which is expected to be in form: 'cB&lt;port>[A&lt;mask>][E&lt;output ID]/&lt;value>' attempts to parse
        /// data.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending standard GPIO data.</param>
        /// <returns>True if data successfully parsed.</returns>
        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;
            string PortNumberString = this.MatchAttempt.Groups[1].Value;
            // The optional groups include their leading letter, which Substring(1) strips before
            // conversion.
            string MaskString = this.MatchAttempt.Groups[2].Value;
            string OutputIDString = this.MatchAttempt.Groups[3].Value;
            string ValueString = this.MatchAttempt.Groups[4].Value;

            this.PortNumber = Convert.ToInt32(PortNumberString);
            // When a part is absent, Label and OutputID keep the value from the previous parse,
            // because the parser instance is reused.
            if (!String.IsNullOrEmpty(MaskString))
                this.Label = Convert.ToInt32(MaskString.Substring(1));
            if (!String.IsNullOrEmpty(OutputIDString))
                this.OutputID = Convert.ToInt32(OutputIDString.Substring(1));
            // The value may be signed, as in "-5".
            this.Value = Convert.ToInt32(ValueString);

            return true;
        }
    }
}

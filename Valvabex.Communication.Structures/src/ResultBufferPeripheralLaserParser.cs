using System;
using System.Linq;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Class used to parse peripheral data.
    /// </summary>
    public class ResultBufferPeripheralLaserParser : ResultBufferParser
    {
        /// <summary>
        /// Type constructor.
        /// </summary>
        public ResultBufferPeripheralLaserParser()
            : base(ResultBufferParserType.PeripheralLaser)
        { }

        public override String RegularExpressionPattern
        {
            // Laser replies have no port number, and the value may be empty.
            get { return @"^sL/([A-Za-z0-9\.?\d*\/\+_\-\`@]*)$"; }
        }

        #region Properties

        /// <summary>
        /// Parsed value.
        /// </summary>
        public String Value { get; protected set; }

        #endregion

        /// <summary>
        /// Based on regular expression pattern and UART data result which is expected to be in form: 'sL/&lt;value>' attempts to parse
        /// data.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending standard peripheral data.</param>
        /// <returns>True if data successfully parsed.</returns>
        public override Boolean TryParse(String ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;

            String ValueString = this.MatchAttempt.Groups[1].Value;

            // The value is kept as raw text.
            this.Value = ValueString;

            return true;
        }
    }
}

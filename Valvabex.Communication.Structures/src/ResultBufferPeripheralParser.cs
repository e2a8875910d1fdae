using System;
using System.Linq;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Class used to parse peripheral data.
    /// </summary>
    public class ResultBufferPeripheralParser : ResultBufferParser
    {
        /// <summary>
        /// Type constructor.
        /// </summary>
        public ResultBufferPeripheralParser()
            : base(ResultBufferParserType.PeripheralInfo)
        { }

        public override String RegularExpressionPattern
        {
            // Allows letters, digits and the listed symbols, and the value may be empty.
            get { return @"^dS(\d+)/([A-Za-z0-9\.?\d*\/\+_\-\`@]*)$"; }
        }

        #region Properties

        /// <summary>
        /// Parsed port ID.
        /// </summary>
        public Int32 PortNumber { get; protected set; }
        /// <summary>
        /// Parsed value.
        /// </summary>
        public String Value { get; protected set; }

        /// <summary>
        /// Result buffer integer status value (In firmware stored in CommStatus->Status).
        /// </summary>
        public Int32 Status { get; protected set; }

        #endregion

        /// <summary>
        /// Based on regular expression pattern and UART data result which is expected to be in form: 'dS&lt;port>/&lt;value>' attempts to parse
        /// data.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending standard peripheral data.</param>
        /// <returns>True if data successfully parsed.</returns>
        public override Boolean TryParse(String ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;

            String PortNumberString = this.MatchAttempt.Groups[1].Value;
            String ValueString = this.MatchAttempt.Groups[2].Value;

            // The port is digits only, so conversion throws only beyond the Int32 range.
            this.PortNumber = Convert.ToInt32(PortNumberString);
            this.Value = ValueString;

            return true;
        }
    }
}

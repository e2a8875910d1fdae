using System;
using System.Linq;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Class used to parse NVS data.
    /// </summary>
    public class ResultBufferNVSDataParser : ResultBufferParser
    {
        /// <summary>
        /// Type constructor
        /// </summary>
        public ResultBufferNVSDataParser()
            : base(ResultBufferParserType.NVSVariable)
        { }

        public override string RegularExpressionPattern
        {
            // The pattern has no end anchor, so characters after the allowed set are ignored and
            // the value may be empty.
            get { return @"^sN(\d+)I(\d+)/([A-Za-z0-9\/\+_\-]*)"; }
        }

        #region Properties

        /// <summary>
        /// Parsed firmware section.
        /// </summary>
        public int FirmwareSection { get; protected set; }
        /// <summary>
        /// Message index.
        /// </summary>
        public int Index { get; protected set; }
        /// <summary>
        /// Parsed value.
        /// </summary>
        public string Value { get; protected set; }

        #endregion

        /// <summary>
        /// Based on regular expression pattern and UART data result which is expected to be in form: 'sN&lt;firmware section>I&lt;Value index>/&lt;value>' attempts to parse
        /// data.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending standard data NVS data query command.</param>
        /// <returns>True if data successfully parsed.</returns>
        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;

            string FirmwareSectionString = this.MatchAttempt.Groups[1].Value;
            string IndexString = this.MatchAttempt.Groups[2].Value;

            this.FirmwareSection = Convert.ToInt32(FirmwareSectionString);
            this.Index = Convert.ToInt32(IndexString);
            // Value may be an empty string when nothing follows the slash.
            this.Value = this.MatchAttempt.Groups[3].Value;

            return true;
        }
    }
}

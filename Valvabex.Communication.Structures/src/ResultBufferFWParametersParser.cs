using System;
using System.Linq;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Parser class for firmware parameters returned by instrument on firmware information query
    /// </summary>
    public class ResultBufferFWParametersParser : ResultBufferParser
    {
        /// <summary>
        /// Type constructor.
        /// </summary>
        public ResultBufferFWParametersParser()
            : base(ResultBufferParserType.FWParameters)
        { }

        public override string RegularExpressionPattern
        {
            // Only the reply for index 0 is accepted. The first field allows word characters and
            // dots, and the others allow letters, digits, dots and commas.
            get { return @"^sA0/([\w.]+)/([A-Za-z0-9.,]+)/([A-Za-z0-9.,]+)/([A-Za-z0-9.,]+)$"; }
        }

        #region Properties

        /// <summary>
        /// Parsed firmware ID.
        /// </summary>
        public string FWid { get; protected set; }
        /// <summary>
        /// Parsed firmware revision.
        /// </summary>
        public string FWrev { get; protected set; }
        /// <summary>
        /// Parsed FPGA ID.
        /// </summary>
        public string FPGAid { get; protected set; }
        /// <summary>
        /// Parsed FPGA revision.
        /// </summary>
        public string FPGArev { get; protected set; }

        #endregion

        /// <summary>
        /// Based on regular expression pattern and UART data result which is expected to be in form: 'sA0/&lt;FW.ID>/&lt;FWRev>/&lt;FPGA.id>/&lt;FPGArev>' attempts to parse
        /// data.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending standard firmware parameters query</param>
        /// <returns>True if data successfully parsed.</returns>
        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;
            // Values stay as strings, so a revision such as "1.2,3" is kept exactly as sent.
            this.FWid = this.MatchAttempt.Groups[1].Value;
            this.FWrev = this.MatchAttempt.Groups[2].Value;
            this.FPGAid = this.MatchAttempt.Groups[3].Value;
            this.FPGArev = this.MatchAttempt.Groups[4].Value;

            return true;
        }
    }
}

using System;
using System.Linq;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Result parser class which parses data acquisition channel type.
    /// </summary>
    public class ResultBufferDataAcquisitionChannelTypeParser : ResultBufferParser
    {
        /// <summary>
        /// Parses channel type replies of the form aA&lt;channel&gt;/&lt;type&gt;.
        /// </summary>
        public ResultBufferDataAcquisitionChannelTypeParser()
            : base(ResultBufferParserType.DataAcquisitionChannelType)
        { }

        public override string RegularExpressionPattern
        {
            get { return @"^aA(\d+)/(\d+)$"; }
        }

        /// <summary>
        /// Parsed channel number.
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// Parsed channel type.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Attempts to parse data acquisition channel type.
        /// </summary>
        /// <param name="ToParse">String data returned from instrument after sending </param>
        /// <returns>True if parsing successful.</returns>
        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
                return false;
            string ChannelString = this.MatchAttempt.Groups[1].Value;
            string TypeString = this.MatchAttempt.Groups[2].Value;

            // Both groups are digits only, so conversion throws only on values beyond the Int32
            // range.
            this.Channel = Convert.ToInt32(ChannelString);
            this.Type = Convert.ToInt32(TypeString);

            return true;
        }
    }
}

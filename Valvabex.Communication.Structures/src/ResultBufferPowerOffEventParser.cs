/*
 * Recognizes the line PoweroffRequest as a power-off request and stores the matched text in
 * Message.
 */
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class ResultBufferPowerOffEventParser : ResultBufferParser
    {
        public ResultBufferPowerOffEventParser(): base(ResultBufferParserType.PowerOffRequest)
        {
        }

        public override string RegularExpressionPattern
        {
            // Anchored at both ends, so the whole line must be that one word.
            get { return @"^(PoweroffRequest)$"; }
        }

        /// <summary>
        /// Stores the power off message provided in the firmware's result buffer
        /// </summary>
        public string Message { get; set; }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }

            Message = MatchAttempt.Groups[1].Value;

            return true;
        }
    }
}

/*
 * Extracts the free-text message from a diagnostics reply line that starts with dG/, e.g. dG/motor
 * hot gives the message motor hot.
 */
namespace Valvabex.Communication.Structures
{
    public class ResultBufferDiagnosticsMessageEventParser : ResultBufferParser
    {
        public ResultBufferDiagnosticsMessageEventParser()
            :  base(ResultBufferParserType.DiagnosticsMessage)
        {
            
        }

        public override string RegularExpressionPattern
        {
            // The dot does not match a line break, so a message with an embedded line break fails
            // the match; an empty message after dG/ is accepted.
            get { return @"^dG/(.*)$"; }
        }

        /// <summary>
        /// Stores the diagnostics message provided in the firmware's result buffer
        /// </summary>
        public string Message { get; set; }

        public override bool TryParse(string toParse)
        {
            if (!base.TryParse(toParse))
            {
                return false;
            }

            Message = MatchAttempt.Groups[1].Value;

            return true;
        }
    }
}

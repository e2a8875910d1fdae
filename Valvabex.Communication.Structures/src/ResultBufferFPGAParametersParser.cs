/*
 * Reads two fields from an sA reply of the form sA{n}/{id}/{rev}, keeping both as strings because
 * they may hold letters, dots and commas.
 */
namespace Valvabex.Communication.Structures
{
    public class ResultBufferFPGAParametersParser : ResultBufferParser
    {
        public ResultBufferFPGAParametersParser() : base(ResultBufferParserType.FPGAParameters)
        {
        }

        public override string RegularExpressionPattern
        {
            // The leading number is matched but not stored; sA0/X1/2.3 gives id X1 and revision
            // 2.3.
            get { return @"^sA[0-9]+/([A-Za-z0-9.,]+)/([A-Za-z0-9.,]+)$"; }
        }

        public string FPGAid
        {
            get; 
            protected set;
        }

        public string FPGArev
        {
            get;
            protected set;
        }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }

            FPGAid = MatchAttempt.Groups[1].Value;
            FPGArev = MatchAttempt.Groups[2].Value;

            return true;
        }
    }
}

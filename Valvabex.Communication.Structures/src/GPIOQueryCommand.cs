using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Reads a GPIO port, "cB&lt;port&gt;" or "cB&lt;port&gt;E&lt;output id&gt;"; the reply is
    /// "cB&lt;port&gt;[E&lt;id&gt;]/&lt;value&gt;".
    /// </summary>
    public class GPIOQueryCommand : Command
    {
        public int PortNo { get; set; }

        public int? OutputID { get; set; }

        public override string ToString()
        {
            return OutputID.HasValue ? string.Format("cB{0}E{1}", PortNo, OutputID) : string.Format("cB{0}", PortNo);
        }

        public override string RegularExpressionPattern
        {
            get { return @"^cB(\d+)(E(\d+))?$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
                return false;

            PortNo = int.Parse(matchAttempt.Groups[1].Value);
            OutputID = matchAttempt.Groups[3].Success ? (int?)int.Parse(matchAttempt.Groups[3].Value) : null;
            return true;
        }

        public override void Validate()
        {
        }
    }
}

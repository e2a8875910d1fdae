using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Asks a firmware component for its identity, "sA&lt;component&gt;". Component 0 (the main
    /// firmware) answers "sA0/&lt;FW id&gt;/&lt;FW rev&gt;/&lt;FPGA id&gt;/&lt;FPGA rev&gt;", the others
    /// "sA&lt;n&gt;/&lt;id&gt;/&lt;rev&gt;".
    /// </summary>
    public class CommandFWGetParameters : Command
    {
        public int FirmwareComponent { get; set; }

        public override string ToString()
        {
            return FirmwareCommands.FWGet + FirmwareComponent;
        }

        public override string RegularExpressionPattern
        {
            get { return @"^sA(\d+)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
                return false;

            FirmwareComponent = int.Parse(matchAttempt.Groups[1].Value);
            return true;
        }

        public override void Validate()
        {
        }
    }
}

/*
 * Builds and parses the flash access command, which writes the access type as its integer value
 * after the command prefix.
 */
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Chooses what the controller starts on its next reboot, "sF&lt;access type&gt;".
    /// </summary>
    public class FWLoaderCommand : Command
    {
        public SetFlashAccess.FlashAccessType AccessType { get; set; }

        public override string ToString()
        {
            return FirmwareCommands.FWLoader + (int)AccessType;
        }

        public override string RegularExpressionPattern
        {
            get { return @"^sF(\d+)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
                return false;

            // Any digits are cast to FlashAccessType, even a value no member names; digits too
            // many for an int make int.Parse throw instead of returning false.
            AccessType = (SetFlashAccess.FlashAccessType)int.Parse(matchAttempt.Groups[1].Value);
            return true;
        }

        public override void Validate()
        {
        }
    }
}

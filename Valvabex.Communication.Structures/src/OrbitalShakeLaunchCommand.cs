using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    public class OrbitalShakeLaunchCommand : Command
    {

        public override string ToString()
        {
            // Always "mF0". The number in parsed text is matched but not stored, so any "mF<n>" is
            // written back as "mF0".
            return "mF0";
        }

        public override string RegularExpressionPattern
        {
            get
            {
                return @"^mF(\d+)$";
            }
        }

        public override bool TryParse(string ToParse)
        {
            Match match;

            if (!this.TryMatch(ToParse, out match))
                return false;
            return true;
        }

        // Required virtual function, has a meaning for derived commands - however here we have no need for it...
        public override void Validate()
        {
        }

    }
}

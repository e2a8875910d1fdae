using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class NVSGetDataCommand : Command
    {

        public int FirmwareSection { get; set; }

        public int Index { get; set; }
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("sN{0}I{1}", this.FirmwareSection, this.Index);

            return sb.ToString();
        }

        public override string RegularExpressionPattern
        {
            get
            {
                // prefix suffix are anchored (starting with ^ and ending in $).  This is so that they don't accidentally allow mangled or altered commands.
                return @"^sN(\d+)I(\d+)$";
            }
        }


        public override bool TryParse(string ToParse)
        {
            Match match;
            if (!this.TryMatch(ToParse, out match))
                return false;

            // The pattern guarantees digits in both groups, so parsing fails only on values beyond
            // the int range.
            this.FirmwareSection = int.Parse(match.Groups[1].Value);
            this.Index = int.Parse(match.Groups[2].Value);

            return true;
        }

        public override void Validate()
        {
        }
    }
}

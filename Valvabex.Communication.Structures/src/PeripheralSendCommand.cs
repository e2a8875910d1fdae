/*
 * Parses and formats dS, which sends a quoted text command to the peripheral on a numbered serial
 * port. For example, dS1C"1A100R" gives port 1 and FWCommand "1A100R" with its quotes.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class PeripheralSendCommand : Command
    {

        public int SerialPortNo { get; set; }

        public String FWCommand { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("dS{0}", SerialPortNo);

            // FWCommand keeps its surrounding quotes from TryParse, as the simulator's patterns expect.
            sb.Append("C" + FWCommand);

            return sb.ToString();
        }

        public override string RegularExpressionPattern
        {
            get
            {
                // The quoted part needs at least one character, and the whole text must end with a
                // quote.
                return @"^dS(\d+)(C"".+"")$";
            }
        }

        public override bool TryParse(string ToParse)
        {
            Match match;
            if (!this.TryMatch(ToParse, out match))
                return false;

            this.SerialPortNo = int.Parse(match.Groups[1].Value);
            this.FWCommand = match.Groups[2].Value.Substring(1); // remove the C prefix.

            return true;
        }

        public override void Validate()
        {
        }
    }
}

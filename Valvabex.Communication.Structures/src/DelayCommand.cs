/*
 * Command for a pause in milliseconds, written and read as |B{ms}, e.g. |B250; DelayCommandAction
 * performs the wait.
 */
using System.Text.RegularExpressions;

using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class DelayCommand : Command
    {
        public int DelayInMS
        {
            get;
            set;
        }

        public override string ToString()
        {
            return string.Format("|B{0}", DelayInMS);
        }

        public override void Validate()
        {
        }

        public override string RegularExpressionPattern
        {
            get { return @"^\|B(\d+)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            // The pattern allows only digits, so negative values never parse, and a digit run
            // above int.MaxValue makes int.Parse throw OverflowException.
            DelayInMS = int.Parse(matchAttempt.Groups[1].Value);

            return true;
        }
    }
}

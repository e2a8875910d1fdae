using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Asks for the named parameters of one axis, e.g. "mA3HCBFI"; each letter comes back as
    /// "mA3/H1200;".
    /// </summary>
    public class GetAxisInfoCommand : Command
    {
        public int Axis { get; set; }

        private Dictionary<string, int> param = new Dictionary<string, int>();

        /// <summary>
        /// Requested letters; the values are not sent.
        /// </summary>
        public Dictionary<string, int> Param
        {
            get { return param; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("mA{0}", Axis);
            foreach (string letter in Param.Keys)
                sb.Append(letter);
            return sb.ToString();
        }

        public override string RegularExpressionPattern
        {
            get { return @"^mA(\d+)([A-Z]*)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
                return false;

            Axis = int.Parse(matchAttempt.Groups[1].Value);
            Param.Clear();
            foreach (char letter in matchAttempt.Groups[2].Value)
                Param[letter.ToString()] = 0;

            return true;
        }

        public override void Validate()
        {
        }
    }
}

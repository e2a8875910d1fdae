/*
 * Parses and formats a write or read of non-volatile storage: sN and a section number, then I, V
 * and C parameters. These are kept as raw strings in one sorted table behind the Index, Value and
 * CommitFlag properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class NVSSetDataCommand : Command
    {
        SortedDictionary<string, string> m_paramTable = new SortedDictionary<string, string>();
        
        public NVSSetDataCommand()
            : base()
        {
            Index = null;
        }

        public int FirmwareSection { get; set; }

        public int? Index
        {
            get { string s; return m_paramTable.TryGetValue("I", out s) && !string.IsNullOrEmpty(s) ? int.Parse(s) : (int?)null; }
            set { m_paramTable["I"] = value.HasValue ? value.ToString() : null; }
        }

        public string Value
        {
            get
            {
                if (!m_paramTable.ContainsKey("V"))
                {
                    return null;
                }
                // Removes every leading and trailing double quote, so a quoted value V"a b" reads
                // as a b.
                return m_paramTable["V"].Trim(new [] {'"'});
            }
            set { m_paramTable["V"] = value; }
        }

        public int? CommitFlag
        {
            // Reading CommitFlag when no C was parsed or set throws KeyNotFoundException.
            get { return int.Parse(m_paramTable["C"]); }
            set { m_paramTable["C"] = value.ToString(); }
        }

        public override void Validate()
        {

        }

        public override string RegularExpressionPattern
        {
            get
            {
                // prefix suffix are anchored (starting with ^ and ending in $).  This is so that they don't accidentally allow mangled or altered commands.
                // A bare value (the project's Base64) runs from V to the closing commit flag.
                return @"^sN(\d+)(V[A-Za-z0-9+_\-]*(?=C\d+$)|[IVC]\d+|V"".*"")*$";
            }
        }


        public override bool TryParse(string ToParse)
        {
            Match match;
            if (!this.TryMatch(ToParse, out match))
                return false;

            this.FirmwareSection = int.Parse(match.Groups[1].Value);

            foreach (Capture capture in match.Groups[2].Captures)
            {
                string code = capture.Value.Substring(0, 1);
                string data = capture.Value.Substring(1);

                m_paramTable[code] = data;
            }

            return true;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("sN{0}", this.FirmwareSection);

            foreach (KeyValuePair<string, string> pair in m_paramTable)
            {
                if (pair.Value != null)
                {
                    sb.AppendFormat("{0}{1}", pair.Key, pair.Value);
                }
            }

            return sb.ToString();
        }
    }
}

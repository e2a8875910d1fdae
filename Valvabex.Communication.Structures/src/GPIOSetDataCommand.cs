/*
 * Parses and formats the cA GPIO command: a port number followed by optional lettered values A to
 * E. The values are held in one sorted table that backs the five nullable properties.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class GPIOSetDataCommand : Command
    {
        SortedDictionary<string, int?> m_paramTable = new SortedDictionary<string, int?>();

        public GPIOSetDataCommand()
            : base()
        {
            // Every letter is put in the table as null here, so the property getters always find
            // their key. ToString skips the nulls.
            OutputMask = null;
            NegativeEdgeMask = null;
            PositiveEdgeMask = null;
            EventProcessingCode = null;
            OutputID = null;
        }

        public int PortNo { get; set; }

        public int? OutputMask
        {
            get { return m_paramTable["A"]; }
            set { m_paramTable["A"] = value; }
        }

        public int? NegativeEdgeMask
        {
            get { return m_paramTable["B"]; }
            set { m_paramTable["B"] = value; }
        }

        
        public int? PositiveEdgeMask
        {
            get { return m_paramTable["C"]; }
            set { m_paramTable["C"] = value; }
        }

        public int? EventProcessingCode {
            get { return m_paramTable["D"]; }
            set { m_paramTable["D"] = value; }
        }

        public int? OutputID {
            get { return m_paramTable["E"]; }
            set { m_paramTable["E"] = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("cA{0}", this.PortNo);

            // The sorted table emits letters in A to E order, whatever order they were parsed in.
            // For example, cA2C5A1 parses to port 2, A 1 and C 5, and prints as cA2A1C5.
            foreach (KeyValuePair<string, int?> pair in m_paramTable)
            {
                if (pair.Value.HasValue)
                {
                    sb.AppendFormat("{0}{1}", pair.Key, pair.Value);
                }
            }

            return sb.ToString();
        }

        public override void Validate()
        {
              

        }

        public override string RegularExpressionPattern
        {
            get
            {
                // After the port, only the letters A to E, each followed by digits, are accepted.
                return @"^cA(\d+)([A-E]\d+)*$";
            }
        }

        public override bool TryParse(string ToParse)
        {
            Match match;
            if (!this.TryMatch(ToParse, out match))
                return false;

            this.PortNo = int.Parse(match.Groups[1].Value);

            foreach (Capture capture in match.Groups[2].Captures)
            {
                string code = capture.Value.Substring(0, 1);
                int data = int.Parse(capture.Value.Substring(1));

                // A repeated letter overwrites the earlier value, so cA1A3A4 keeps A as 4.
                m_paramTable[code] = data;
            }

            return true;
        }
    }
}

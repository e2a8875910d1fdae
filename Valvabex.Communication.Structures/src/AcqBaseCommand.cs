using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Acquisition command: "aB" sets a channel up, "aC" reads it. Parameters are a capital letter
    /// and a number each, e.g. "aC4A1B500"; the reply is "aC4A1/&lt;rate&gt;/&lt;reading&gt;".
    /// </summary>
    public class AcqBaseCommand : Command
    {
        protected SortedDictionary<char, int?> m_paramTable = new SortedDictionary<char, int?>();

        /// <summary>
        /// Setup ("aB") instead of read ("aC").
        /// </summary>
        public bool IsSetup { get; set; }

        public int Channel { get; set; }

        /// <summary>
        /// Label sent back with the reading.
        /// </summary>
        public int ID
        {
            get { return m_paramTable.ContainsKey('A') ? m_paramTable['A'].GetValueOrDefault() : 0; }
            set { m_paramTable['A'] = value; }
        }

        /// <summary>
        /// Acquisition time in milliseconds.
        /// </summary>
        public int? DelayInMs
        {
            get { return Get('B'); }
            set { m_paramTable['B'] = value; }
        }

        protected int? Get(char letter)
        {
            int? value;
            return m_paramTable.TryGetValue(letter, out value) ? value : null;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}{1}", IsSetup ? FirmwareCommands.ChannelSetup : FirmwareCommands.Read, Channel);
            foreach (KeyValuePair<char, int?> pair in m_paramTable)
            {
                if (pair.Value.HasValue)
                    sb.AppendFormat("{0}{1}", pair.Key, pair.Value);
            }
            return sb.ToString();
        }

        public override string RegularExpressionPattern
        {
            get { return @"^a([BC])(\d+)([A-Z]-?\d+)*$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
                return false;

            IsSetup = matchAttempt.Groups[1].Value == "B";
            Channel = int.Parse(matchAttempt.Groups[2].Value);
            m_paramTable.Clear();
            foreach (Capture capture in matchAttempt.Groups[3].Captures)
                m_paramTable[capture.Value[0]] = int.Parse(capture.Value.Substring(1));

            return true;
        }

        public override void Validate()
        {
        }
    }
}

using System.Text;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// RFID reader command, "sR&lt;reader&gt;D&lt;command type&gt;[S&lt;start block&gt;N&lt;blocks&gt;][V"&lt;hex data&gt;"]";
    /// the reply is "sR&lt;reader&gt;/&lt;data&gt;".
    /// </summary>
    public class RfidCommand : Command
    {
        public int RFIDIndex { get; set; }
        public RFIDCommandType CommandType { get; set; }
        public int? StartIndex { get; set; }
        public int? NumberOfBlocks { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}{1}D{2}", FirmwareCommands.Rfid, RFIDIndex, (int)CommandType);
            if (StartIndex.HasValue) sb.Append("S" + StartIndex);
            if (NumberOfBlocks.HasValue) sb.Append("N" + NumberOfBlocks);
            if (Value != null) sb.Append("V\"" + Value + "\"");
            return sb.ToString();
        }

        public override string RegularExpressionPattern
        {
            get { return @"^sR(\d+)D(\d+)(S(\d+))?(N(\d+))?(V""(.*)"")?$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match m;
            if (!TryMatch(ToParse, out m))
                return false;

            RFIDIndex = int.Parse(m.Groups[1].Value);
            CommandType = (RFIDCommandType)int.Parse(m.Groups[2].Value);
            StartIndex = m.Groups[4].Success ? (int?)int.Parse(m.Groups[4].Value) : null;
            NumberOfBlocks = m.Groups[6].Success ? (int?)int.Parse(m.Groups[6].Value) : null;
            Value = m.Groups[8].Success ? m.Groups[8].Value : null;
            return true;
        }

        public override void Validate()
        {
        }
    }
}

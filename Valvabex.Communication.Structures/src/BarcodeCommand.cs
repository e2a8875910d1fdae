/*
 * Builds and parses the barcode command text: reader index, label and operation number, each
 * written as a decimal integer after its prefix letter.
 */
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Barcode reader command, "sS&lt;reader&gt;A&lt;label&gt;D&lt;operation&gt;"; a read answers
    /// "sS&lt;reader&gt;A&lt;label&gt;/&lt;barcode&gt;".
    /// </summary>
    public class BarcodeCommand : Command
    {
        public int ReaderIndex { get; set; }
        public int Label { get; set; }
        public BarcodeOperationType Operation { get; set; }

        public override string ToString()
        {
            // Reader 2, label 5 and operation 1 give "sS2A5D1" when FirmwareCommands.Barcode is
            // the "sS" that the pattern expects.
            return string.Format("{0}{1}A{2}D{3}", FirmwareCommands.Barcode, ReaderIndex, Label, (int)Operation);
        }

        public override string RegularExpressionPattern
        {
            get { return @"^sS(\d+)A(\d+)D(\d+)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match m;
            if (!TryMatch(ToParse, out m))
                return false;

            ReaderIndex = int.Parse(m.Groups[1].Value);
            Label = int.Parse(m.Groups[2].Value);
            // The cast accepts any number, even one that no BarcodeOperationType member names.
            Operation = (BarcodeOperationType)int.Parse(m.Groups[3].Value);
            return true;
        }

        public override void Validate()
        {
        }
    }
}

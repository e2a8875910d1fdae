/*
 * Command carrying NVS content for a chip, written and read as
 * sD{chip}A{label}B{page}C{code}{content}. ToString appends NVSContent straight after the code
 * digit, and TryParse takes everything after that digit back as content. FWCode has a protected
 * setter, so outside subclasses it is set only by TryParse.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    public class SIDCommand : Command
    {
        #region Properties

        public int ChipIndex
        {
            get;
            set;
        }

        public string NVSContent
        {
            get;
            set;
        }

        public int FWCode
        {
            get;
            protected set;
        }

        public int PageNumber
        {
            get;
            set;
        }

        public int Label
        {
            get;
            set;
        }

        #endregion //Properties

        #region Methods

        public override string ToString()
        {
            var resultBuffer = new StringBuilder();
            // Chip 1, label 5, page 2, code 0 and content XYZ give sD1A5B2C0XYZ.
            resultBuffer.AppendFormat("sD{0}A{1}B{2}C{3}" + NVSContent, ChipIndex, Label, PageNumber, FWCode);
            return resultBuffer.ToString();
        }

        public override string RegularExpressionPattern
        {
            // C takes exactly one digit, so with sD1A5B2C12X the code is 1 and the content is 2X.
            get { return @"^sD(\d+)A(\d+)B(\d+)C(\d)(.+)*$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            ChipIndex = int.Parse(matchAttempt.Groups[1].Value);
            Label = int.Parse(matchAttempt.Groups[2].Value);
            PageNumber = int.Parse(matchAttempt.Groups[3].Value);
            FWCode = int.Parse(matchAttempt.Groups[4].Value);
            // Group 5 holds the last repetition of (.+)*; the greedy .+ takes the whole remainder
            // in one repetition, and the group is empty when nothing follows the code digit.
            NVSContent = matchAttempt.Groups[5].Value;

            return true;
        }

        public override void Validate()
        {
            throw new NotImplementedException();
        }

        #endregion //Methods
    }
}

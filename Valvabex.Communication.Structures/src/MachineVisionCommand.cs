/*
 * Command sent to a machine-vision unit, written and read as sV{index}C"{sub}". The sub-command is
 * letters and digits with an optional trailing question mark. Both properties have protected
 * setters, so outside subclasses they are set only by TryParse.
 */
using System.Text.RegularExpressions;

using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class MachineVisionCommand : Command
    {
        #region Properties

        public MachineVisionCommand()
            : base()
        {
        }

        public int MachineVisionIndex
        {
            get;
            protected set;
        }

        public string SubCommand
        {
            get;
            protected set;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // The quotes are part of the text, matching the quoted group in the pattern.
            return string.Format("sV{0}C\"{1}\"", MachineVisionIndex, SubCommand);
        }

        public override void Validate()
        {
            throw new System.NotImplementedException();
        }

        public override string RegularExpressionPattern
        {
            // For example, sV0C"ABC1?" gives index 0 and sub-command ABC1?; spaces or other
            // punctuation inside the quotes make the match fail.
            get { return @"^sV(\d+)C""([A-Za-z0-9]+\??)""$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            MachineVisionIndex = int.Parse(matchAttempt.Groups[1].Value);
            SubCommand = matchAttempt.Groups[2].Value;
            
            return true;
        }
        #endregion
    }
}

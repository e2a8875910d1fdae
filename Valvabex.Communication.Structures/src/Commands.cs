/*
 * Holds a list of commands that itself acts as one command. ToString concatenates the children's
 * text, and TryParse splits concatenated text back into commands. TryParse matches the whole input
 * against one pattern, walks the repeated captures, and lets CommandFactory build each command
 * from its first two characters. Parsed commands are appended to whatever the list already holds.
 */
namespace Valvabex.Communication.Structures
{
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    using Valvabex.Generics;

    public class Commands : List<ICommand>, ICommand
    {
        #region Methods

        public override string ToString()
        {
            StringBuilder resultBuffer = new StringBuilder();

            foreach (var command in this)
            {
                resultBuffer.Append(command.ToString());
            }

            return resultBuffer.ToString();
        }

        #endregion

        #region Default Constructor

        #endregion //Default Constructor

        #region IParseable Implementation

        /// <summary>
        /// Each general alternative starts with a lowercase letter or | followed by one of
        /// ABCNSDEFHVR, which is the two-character key CommandFactory expects; the ^ and $ anchors
        /// make any leftover text fail the whole parse.
        /// </summary>
        public string RegularExpressionPattern
        {
            // Group 1 captures every command in turn, so Captures yields them in order.
            // An NVS write with a bare Base64 value ends at its commit flag.
            get { return @"^(sN\d+I\d+V[A-Za-z0-9+_\-]*?C\d+|[a-z\|][ABCNSDEFHVR][-?\d+]*([A-Z][-?\d]*|V\"".*\""|C\"".+\""|T\"".+\"")*)+$"; }
        }

        public bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {

                return false;
            }

            // For |B10mC3, the captures are |B10 and mC3, which give a DelayCommand and a
            // MotionLaunchCommand.
            foreach (Capture capture in matchAttempt.Groups[1].Captures)
            {

                // A prefix absent from the registry makes CommandFactory throw ArgumentException,
                // so this can throw even though the pattern matched.
                var cmd = CommandFactory.Parse(capture.Value.Substring(0, 2), capture.Value);

                // The list is not cleared first; parsing twice into one instance keeps the first
                // batch and adds the second after it.
                base.Add(cmd);
            }

            return true;
        }

        public void Validate()
        {
            throw new System.NotImplementedException();
        }

        public bool TryMatch(string ToParse, out Match Matched)
        {
            Matched = Regex.Match(ToParse, this.RegularExpressionPattern);
            return Matched.Success;
        }

        #endregion //IParseable Implementation
    }
}

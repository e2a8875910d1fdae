/*
 * Command that asks for a control notification. It is written as |D{code}, with an A{label} suffix
 * only for Timestamp. TryParse reads a code digit from 0 to 2 and an optional label; the pattern
 * has no end anchor, so text after a valid prefix is accepted and ignored.
 */
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    public class ControlNotificationCommand : Command
    {
        #region Default Constructor

        #endregion //Default Constructor

        #region Properties

        public ControlNotification Notification
        {
            get;
            set;
        }

        /// <summary>
        /// Label ID to attach to timestamp from controller
        /// </summary>
        public int LabelID
        {
            get;
            set;
        }
        #endregion //Properties

        #region Methods
        public override string ToString()
        {
            string strCommand = string.Format("|D{0}", (int)Notification);
            // Other notifications drop the label, so a ToString and TryParse round trip keeps
            // LabelID only for Timestamp.
            if (Notification == ControlNotification.Timestamp)
            {
                strCommand += string.Format("A{0}", LabelID);
            }
            return strCommand;
        }

        public override void Validate()
        {
            
        }

        public override string RegularExpressionPattern
        {
            get { return @"^\|D([012])(A(\d+))?"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            // The capture is limited to 0, 1 or 2, so int.Parse cannot fail here.
            Notification = (ControlNotification) int.Parse(matchAttempt.Groups[1].Value);
            int intVal;
            // Group 3 is empty when the A part is absent, so TryParse then returns false and
            // LabelID keeps any value from an earlier parse of the same instance.
            if (int.TryParse(matchAttempt.Groups[3].Value, out intVal))
            {
                LabelID = intVal;
            }

            return true;
        }

        #endregion //Methods
    }
}

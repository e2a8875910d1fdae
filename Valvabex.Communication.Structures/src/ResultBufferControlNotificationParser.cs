/*
 * Reads a control notification reply, |D{code} optionally followed by A{label}/{timestamp}, into a
 * new ControlNotificationResult on each successful parse.
 */
using System;

namespace Valvabex.Communication.Structures
{
    public class ControlNotificationResult
    {
        public int LabelID { get; set; }
        public ControlNotification Notification { get; set; }
        /// <summary>
        /// Stays 0 when the reply has no label and timestamp part.
        /// </summary>
        public uint TimeStamp { get; set; }
    }

    public class ResultBufferControlNotificationParser : ResultBufferParser
    {
        public ResultBufferControlNotificationParser()
            : base(ResultBufferParserType.Protocol)
        {
        }

         public override string RegularExpressionPattern
        {
            // The label and timestamp come together or not at all; |D2A5/1234 gives code 2, label
            // 5 and timestamp 1234.
            get { return @"^\|D([012])(A(\d+)/(\d+))?$"; }
        }

         public ControlNotificationResult Parsed
         {
             get;
             private set;
         }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }

            var notificationStr = MatchAttempt.Groups[1].Value;
            var labelIDStr = MatchAttempt.Groups[3].Value;
            var timeStampStr = MatchAttempt.Groups[4].Value;
            
            // A new object is made on each parse, so a result a caller already holds is not
            // changed by later lines.
            Parsed = new ControlNotificationResult();
           
            Parsed.Notification = (ControlNotification)int.Parse(notificationStr);
            // Groups 3 and 4 are empty when the optional part is absent, and the checks keep
            // int.Parse from failing on them.
            if (labelIDStr != "")
            {
                Parsed.LabelID = int.Parse(labelIDStr);
            }
            if (timeStampStr != "")
            {
                // UInt32 takes timestamps up to 4294967295; longer digit runs throw
                // OverflowException.
                Parsed.TimeStamp = UInt32.Parse(timeStampStr);
            }

            return true;
        }
    }
}

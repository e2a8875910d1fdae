/*
 * Answers control notification commands with a reply string. For a Timestamp notification it
 * appends |D2A{label}/{elapsed};, where elapsed is the whole milliseconds since the start time
 * given at construction; other notifications append nothing.
 */
using System;
using System.Text;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class CommandControlNotificationAction
    {
        #region Default Constructor
        public CommandControlNotificationAction(DateTime startTime)
        {
           m_startTime = startTime;
        }

        #endregion //Default Constructor


        #region Methods

        public void ProcessCommand(ControlNotificationCommand command, ref StringBuilder resultBuffer)
        {
            var labelID = command.LabelID;
            var notification = command.Notification;
            
            switch (notification)
            {
                case ControlNotification.Timestamp:
                    // DateTime.Now is local time, so the elapsed span is only meaningful if the
                    // start time was taken the same way.
                    TimeSpan timeSpan = DateTime.Now - m_startTime;
                    // The 2 after |D is written literally, not taken from the enum; the int cast
                    // truncates, so 1234.9 ms becomes 1234.
                    var resultBufferNoti = String.Format("|D2A{0}/{1};", labelID, (int)timeSpan.TotalMilliseconds);
                    resultBuffer.AppendSafe(resultBufferNoti);
                    break;
            }
        }
        #endregion //Methods

        #region Properties
    
        #endregion //Properties

        #region Data Members

        private readonly DateTime m_startTime;
        #endregion //Data Members
    }
}

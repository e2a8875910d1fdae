/*
 * Classifies an exception by its message, which is captured once at construction. IsStall and
 * IsDrift each look for one fixed phrase, and IsStallOrDrift is true when either phrase is
 * present.
 */
using System;

namespace Valvabex.Instruments
{
    public class FirmwareError
    {
        private readonly string m_message;

        public FirmwareError(Exception e)
        {
            this.m_message = e.Message;
        }

        public bool IsStall
        {
            get
            {
                // The Contains check is ordinal and case-sensitive, so a message such as "Axis 2:
                // Stall detected" matches.
                return m_message.Contains("Stall detected");
            }
        }

        public bool IsDrift
        {
            get
            {
                return m_message.Contains("Drift detected");
            }
        }

        public bool IsStallOrDrift
        {
            get
            {
                return this.IsStall || this.IsDrift;
            }
        }
    }
}

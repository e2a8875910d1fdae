using System;

namespace Valvabex.Generics
{
    /// <summary>
    /// One tick of a RealtimeScheduler: its 1-based index, time since the schedule started and the
    /// scheduler's context.
    /// </summary>
    public class RealtimeScheduleArgs : EventArgs
    {
        public object Context { get; set; }
        public TimeSpan Elapsed { get; set; }
        public int Index { get; set; }
    }
}

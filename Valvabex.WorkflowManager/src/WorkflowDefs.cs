using System;

namespace Valvabex.WorkflowManager
{
    static class WorkflowDefs
    {
        // For most cases we will be executing agains a hardware device
        // we need a default to protect against execution thread always locking
        // the core
        //
        public static TimeSpan MaxTimeout
        {
            // Seven days lets long instrument steps finish while still putting an upper bound on
            // waits.
            get { return TimeSpan.FromDays(7); }
        }

        // Thread manipulation
        //
        public static TimeSpan SpinTime
        {
            // Polling interval for threads that spin while checking state.
            get { return TimeSpan.FromMilliseconds(200); }
        }
    }
}

namespace Valvabex.Scripting.Trace
{
    /// <summary>
    /// Where a trace message comes from; passed as the sender of debug events.
    /// </summary>
    public static class TraceContext
    {
        public enum Status
        {
            Busy
        }
    }
}

using System;

namespace Valvabex.Generics
{
    public class OutProcArgs : EventArgs
    {
        public OutProcState State { get; internal set; }
        public Exception Error { get; internal set; }
        /// <summary>
        /// Null both when the status is absent and when it is unchanged since the last event.
        /// </summary>
        public IParameters Status { get; internal set; } // can be null, constructed only on change of XML !!
    }
}

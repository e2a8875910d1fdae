using System;
using Valvabex.Generics.Business;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Domain event telling that the run has aborted
    /// </summary>
    public class RunAbortedDomainEvent : IDomainEvent
    {
        /// <summary>
        /// Protocol name
        /// </summary>
        public string ProtocolName { get; set; }
        /// <summary>
        /// Exception details that caused aborted run
        /// </summary>
        public Exception Error { get; set; }
        /// <summary>
        /// Timestamp for aborting run
        /// </summary>
        public DateTime DateTime { get; set; }
    }
}

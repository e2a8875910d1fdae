using System;
using Valvabex.Generics.Business;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Domain event telling that the run has started
    /// </summary>
    public class RunStartedDomainEvent : IDomainEvent
    {
        /// <summary>
        /// Start time of the run
        /// </summary>
        public DateTime StartTime { get; set; }

    }
}

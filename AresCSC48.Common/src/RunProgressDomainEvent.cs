using System;
using Valvabex.Generics.Business;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Domain event sending progress timespans
    /// </summary>
    public class RunProgressDomainEvent : IDomainEvent
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="protocol">The name of the protocol currently running</param>
        /// <param name="timeRemaining">remaining timespan</param>
        public RunProgressDomainEvent(string protocol, TimeSpan timeRemaining)
        {
            // ProtocolName and TimeRemaining are public setters, so handlers can change them after
            // construction.
            this.ProtocolName = protocol;
            this.TimeRemaining = timeRemaining;
        }

        /// <summary>
        /// The name of the protocol currently running
        /// </summary>
        public string ProtocolName { get; set; }

        /// <summary>
        /// TimeSpan remaining in protocol. This is not IProtocol.TimeRemaining
        /// </summary>
        public TimeSpan TimeRemaining { get; set; }
    }
}

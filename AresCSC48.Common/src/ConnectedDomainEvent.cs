using Valvabex.Generics.Business;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Domain event telling that a instrument has connected
    /// </summary>
    public class ConnectedDomainEvent : IDomainEvent
    {
        /// <summary>
        /// SystemInfo
        /// </summary>
        public SystemInfo SystemInfo { get; set; }

        /// <summary>
        /// Retrieving connected instrument properties
        /// </summary>
        public object Properties { get; set; }
    }
}

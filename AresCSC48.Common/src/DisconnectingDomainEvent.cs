using Valvabex.Generics.Business;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Domain event telling that a instrument is disconnecting
    /// </summary>
    public class DisconnectingDomainEvent : IDomainEvent
    {        
    }
}

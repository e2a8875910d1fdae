using Valvabex.Generics.Business;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Domain event telling that the run has completed
    /// </summary>
    public class RunCompletedDomainEvent : IDomainEvent
    {

    }
}

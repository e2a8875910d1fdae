using Valvabex.Generics.Business;

namespace Valvabex.Scripting
{
    /// <summary>
    /// Events of a running script as the host and the instrument proxy see them: publishing with an
    /// explicit sender, and the hub a workflow control subscribes to.
    /// </summary>
    public interface IScriptEvents : IScriptEventsPublisher, IEventPubHub, IEventPub
    {
    }
}

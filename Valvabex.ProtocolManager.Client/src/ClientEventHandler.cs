using Valvabex.Generics;
using Valvabex.ProtocolManager.Contracts;

namespace Valvabex.ProtocolManager
{
    /// <summary>
    /// PClient is the client that received the event, Request the event's content and Data what
    /// the client made of it (the object created for an RPC request).
    /// </summary>
    public delegate void ClientEventHandler(IProtocolManagerPublic PClient, ITimeStamped Request, object Data = null);
}

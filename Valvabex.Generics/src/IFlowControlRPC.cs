using System;

namespace Valvabex.Generics
{
    /// <summary>General handling of RPC for flow control</summary>
    public interface IFlowControlRPC
    {
        /// <summary>Wait for RPC reply</summary>
        /// <param name="Identifier">Identifier, or null for first session</param>
        /// <returns>The reply brought back from the RPC call</returns>
        object WaitForRPCReply(Guid? Identifier = null);
    }
}

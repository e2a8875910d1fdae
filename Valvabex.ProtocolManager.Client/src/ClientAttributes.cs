using System;

namespace Valvabex.ProtocolManager
{
    /// <summary>
    /// Options a client is created with; flags combine.
    /// </summary>
    [Flags]
    public enum ClientAttributes
    {
        None = 0,
        /// <summary>
        /// RPC requests from scripts are published into Events only; the client neither creates
        /// the requested object nor replies.
        /// </summary>
        DisableAutoRPC = 1 << 0,
        /// <summary>
        /// A client of the product's own tools (instrument administration).
        /// </summary>
        InternalUse = 1 << 1,
        /// <summary>
        /// A client running on the protocol manager's own host.
        /// </summary>
        Local = 1 << 2,
    }
}

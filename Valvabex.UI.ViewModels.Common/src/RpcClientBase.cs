/*
 * Abstract base for clients tied to an RPC host. It holds the host, protocol, product, storage
 * helper and system info as settable properties, and leaves initialization and the handling of a
 * finished protocol run to subclasses.
 */
using Valvabex.ClientCore;
using Valvabex.Generics.Business;
using Valvabex.Products;
using Valvabex.Protocols;

namespace Valvabex.UI.ViewModels.Common
{
    public abstract class RpcClientBase
    {
        #region Public members
        public abstract void Initialize();
        public abstract void ProcessRunEnded(ProtocolRunInfo runInfo);

        public IRPCHost Host { get; set; }
        public Protocol Protocol { get; set; }
        public Product Product { get; set; }
        public StorageHelper StorageHelper { get; set; }
        public SystemInfo SystemInfo { get; set; }

        #endregion
    }
}

using Valvabex.Generics.Services;
using Valvabex.ResultManager.Contracts;


namespace Valvabex.ResultManager
{
    /// <summary>
    /// Ties the generic service connection to the result-manager proxy and contract.
    /// </summary>
    internal class Connection : Connection<Proxy, IResultManager>
    {
        protected override void Recycle(string ContextID = null)
        {
            // ContextID is ignored, and each recycle replaces the active proxy with a freshly
            // opened one.
            m_ActiveProxy = new Proxy();
            m_ActiveProxy.Open();
        }
    }
}

/*
 * Contract for the shared context a node runs in: clients for the protocol, storage and result
 * managers, shared parameters, the running invokers, and Transfer, which takes a target
 * environment and returns one.
 */
namespace Valvabex.WorkflowManager.Interfaces
{
    using Generics;
    using Valvabex.ProtocolManager;
    using Valvabex.ResultManager;
    using Valvabex.StorageManager;

    public interface IWorkflowEnvironment : IValidate
    {
        ProtocolManager.Client ProtocolManager { get; set; }
        StorageManager.Client StorageManager { get; set; }
        ResultManager.Client ResultManager { get; set; }
       
        IParameters SharedParameters { get; }

        IWorkflowEnvironment Transfer(IWorkflowEnvironment Target);
        
        WorkflowProtocolInvokers Executing { get; }
    }
}

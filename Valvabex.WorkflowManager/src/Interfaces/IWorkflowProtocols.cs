/*
 * List of workflow protocols that adds removal by Guid and a ReadOnlyCollection returned by
 * ToSafeList.
 */
namespace Valvabex.WorkflowManager.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public interface IWorkflowProtocols : IList<IWorkflowProtocol>
    {
        new bool Remove(Guid ID);
        ReadOnlyCollection<IWorkflowProtocol> ToSafeList();
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager.Interfaces
{
    /// <summary>
    /// This is the list of IWorkflowSegment instances that comprise the sequence of Segments within a Workflow
    /// </summary>
    public interface IWorkflowSegments : IList<IWorkflowSegment>
    {
        /// <summary>
        /// Remove a Segment from the collection by its ID property (a Primary Key)
        /// </summary>
        /// <param name="ID">The ID to remove</param>
        /// <returns>true if the ID is in the collection and removed.</returns>
        bool Remove(Guid ID);

        /// <summary>
        /// A read only version of the backing list
        /// </summary>
        /// <returns>A ReadOnlyCollection IWorkflowSegment for accessing all the segments in thes collection without modifying it.</returns>
        ReadOnlyCollection<IWorkflowSegment> ToSafeList();
    }
}

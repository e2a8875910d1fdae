using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager.Interfaces
{
    /// <summary>
    /// Defines a Workflow Segment object
    /// </summary>
    public interface IWorkflowSegment : IWorkflowNodeContainer
    {
        /// <summary>
        /// A prior segment you wish to pre-requisite to this one
        /// </summary>
        IWorkflowRecipe Prerequisite { get; set; }

        /// <summary>
        /// The collection of Protocol nodes to execute within this Segment
        /// </summary>
        IWorkflowProtocols Protocols { get; set; }

        /// <summary>
        /// Segment Attributes are used to enforce Segment Deadlines along with Workflow Deadlines
        /// </summary>
        WorkflowSegmentAttributes SegmentAttributes { get; set; }
    }
}

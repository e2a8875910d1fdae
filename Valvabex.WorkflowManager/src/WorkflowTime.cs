using Valvabex.WorkflowManager.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Valvabex.WorkflowManager
{
    using Interfaces;

    /// <summary>
    /// Only the plain Duration, percentage, ID and name are kept here; each of these properties is
    /// a data member.
    /// </summary>
    [DataContract(Namespace = "")]
    public class WorkflowTime : IWorkflowTime
    {
        public WorkflowTime()
        {
            // Every new instance gets its own ID. The copy constructor replaces it with the
            // source's ID.
            ID = Guid.NewGuid();
            Name = null;
        }

        public WorkflowTime(IWorkflowTime ToCopy) : this()
        {
            ID = ToCopy.ID;
            Name = ToCopy.Name;
            Duration = ToCopy.Duration;
            PercentageComplete = ToCopy.PercentageComplete;
        }

        [DataMember]
        public TimeSpan Duration { get; set; }

        [DataMember]
        public int PercentageComplete { get; set; }

        [DataMember]
        public Guid ID { get; internal set; }

        [DataMember]
        public string Name { get; internal set; }
    }
}

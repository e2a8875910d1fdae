/*
 * Serves as the base for controlled workflow objects. It gives each node a new GUID, runtime
 * attributes, a clamped percentage, and a display name that falls back to the ID. Subclasses
 * supply Duration, Initialize and IsEmpty.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    //
    // Default abstract adapter of object controlled
    //
    [DataContract(Namespace = "")]
    public abstract class WorkflowNode : IWorkflowNode
    {
        //Duplicate storage, DataContract serialization error workaround
        //
        private String m_Name;

        // Simple progress indicator in percent completed
        //
        private Int32 m_PercentageComplete;

        // Constructor
        //
        public WorkflowNode()
        {
            // Each new instance gets a fresh GUID, which Name also relies on.
            ID = Guid.NewGuid();
        }

        // Step phase
        //
        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Workflow runtime attributes, these include dynamic state")]
        [Category("Runtime")]
        [DisplayName("Attributes")]
        public virtual WorkflowNodeAttributes Attributes
        {
            get;
            set;
        }

        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Estimated duration left for execution")]
        [Category("Runtime")]
        [DisplayName("Duration")]
        public abstract TimeSpan Duration
        {
            get;
            set;
        }

        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Estimated execution percentage complete")]
        [Category("Runtime")]
        [DisplayName("Complete")]
        public virtual Int32 PercentageComplete
        {
            get { return m_PercentageComplete; }

            // Values are clamped to 0..100. For example, 150 is stored as 100 and -5 is stored as
            // 0.
            internal set { m_PercentageComplete = Math.Max(0, Math.Min(value, 100)); }
        }

        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Unique identifier")]
        [Category("Node")]
        [DisplayName("ID")]
        public virtual Guid ID
        {
            get;
            set;
        }

        [DataMember]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Human readable name")]
        [Category("Node")]
        [DisplayName("Name")]
        public virtual String Name
        {
            // A null, empty or whitespace name reads back as the ID text, while the stored value
            // stays as it was set.
            get { return !String.IsNullOrWhiteSpace(m_Name) ? m_Name : ID.ToString(); }
            set { m_Name = value; }
        }

        // Initializer
        //
        public abstract void Initialize();

        public abstract Boolean IsEmpty
        {
            get;
        }
    }
}

using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Protocols;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    /// <summary>
    /// Represents a workflow protocol, holds reference to required protocol
    /// </summary>
    [DataContract
    (
        Namespace=""
    )]
    [KnownType(typeof(Valvabex.Protocols.Protocol))]
    [KnownType(typeof(Valvabex.Metadata.Protocol))]
    [KnownType(typeof(WorkflowProtocolParameters))]
    public class WorkflowProtocol:
        WorkflowNode,
        IWorkflowProtocol
    {
        #region Members
        private TimeSpan?  m_Duration;
        #endregion
        #region Constructors
        /// <summary>
        /// Default ctor
        /// </summary>
        public WorkflowProtocol():
            base()
        {
            PercentageComplete=0;
            // Every new step gets a fresh identity, so two steps that embed the same protocol
            // still have different IDs.
            ID=Guid.NewGuid();
            // Parameters start empty, never null, so callers can add entries without a null check.
            WorkflowParameters=new WorkflowProtocolParameters();
        }

        /// <summary>
        /// Embed ctor
        /// </summary>
        /// <param name="Embed">Protocol to embed</param>
        public WorkflowProtocol(IProtocol Embed):
            this()
        {
            //A cloned protocol
            Protocol=CloneFactory.Clone(new Protocol(Embed){Attributes=Embed.Attributes | Valvabex.Protocols.ProtocolAttributes.InWorkflow});
        }
        #endregion
        #region IWorkflowNode Members

        /// <summary>
        /// True if the node attributes are exactly IsComplete
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // Exact comparison: any flag set besides IsComplete, for example IsError alongside
                // it, makes this false.
                return WorkflowNodeAttributes.IsComplete==Attributes;
            }
        }

        /// <summary>
        /// Protocol
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public IProtocol Protocol
        {
            get;
            private set;
        }

        /// <summary>
        /// Stores the protocol specific attributes
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Protocol attributes, control store/export settings")]
        [Category("Protocol")]
        [DisplayName("Attributes")]
        public WorkflowProtocolAttributes ProtocolAttributes {get;set;}

        /// <summary>
        /// Lookup table of protocol input parameters to outputs
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Protocol parameters")]
        [Category("Protocol")]
        [DisplayName("Parameters")]
        public IWorkflowProtocolParameters WorkflowParameters {get;set;}

        /// <summary>
        /// Name
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Protocol name")]
        [Category("Protocol")]
        [DisplayName("Name")]
        public override String Name
        {
            get
            {
                if (Protocol!=null)
                {
                    return Protocol.Name;
                }
                // Falls back to the ID when no protocol is embedded, such as after the default
                // constructor, so the name is never null.
                return ID.ToString();
            }
        }

        /// <summary>
        /// Estimated duration left for execution
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Estimated duration left for execution")]
        [Category("Runtime")]
        [DisplayName("Duration")]
        public override TimeSpan Duration
        {
            get
            {
                //We do not have an original, return estimate from protocol
                if (!m_Duration.HasValue)
                {
                    if (Protocol==null)
                    {
                        // A step without a protocol reports zero remaining time instead of
                        // throwing.
                        return TimeSpan.FromSeconds(0);
                    }
                    // Metadata and its Execution block are required whenever a protocol is
                    // present; their absence throws here.
                    Validations.NotNull(Protocol.MetaData, "Metadata");
                    Validations.NotNull(Protocol.MetaData.Execution, "Metadata.Execution");
                    //Use execution estimate
                    return Protocol.MetaData.Execution.EstimatedTime;
                }
                else
                {
                    return m_Duration.Value;
                }
            }
            set
            {
                // Storing a value, including TimeSpan.Zero, hides the protocol's estimate from
                // then on.
                m_Duration=value;
            }
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="Context"></param>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(StreamingContext Context)
        {
            //Force recalculation
            m_Duration=null;
        }

        /// <summary>
        /// Not used by this object type
        /// </summary>
        public override void Initialize()
        {
            //Do nothing
        }
        #endregion

    }
}

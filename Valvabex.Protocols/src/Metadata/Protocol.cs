/*
 * Holds the serializable metadata attached to a protocol: a description, an optional snapshot,
 * execution settings, security data and versioning data. ProtocolExecution extends Execution with
 * dependency parameters, data parameters and live metrics. Protocol exposes one ProtocolExecution
 * through its Execution member, so both types serialize as one data-contract graph in the Metadata
 * namespace.
 */
using System.Runtime.Serialization;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Protocols;

namespace Valvabex.Metadata
{
    [KnownType(typeof(Execution))]
    [DataContract(Namespace = "Metadata")]
    public class Protocol
    {
        /// <summary>
        /// Snapshot is the only member left null on construction and the only one marked optional,
        /// so readers must allow for a missing value.
        /// </summary>
        byte[] m_Snapshot;
        string m_Description = string.Empty;
        /// <summary>
        /// The field initializers give a new instance non-null sub-objects, which ProtocolFactory
        /// relies on when it writes through MetaData.Security and MetaData.Versioning.
        /// DataContractSerializer does not run initializers, so a deserialized instance holds only
        /// what the payload supplies.
        /// </summary>
        ProtocolExecution m_Execution = new ProtocolExecution();
        Security m_Security = new Security();
        Versioning m_Versioning = new Versioning();

        [DataMember()]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        [DataMember(IsRequired = false)]
        public byte[] Snapshot
        {
            get { return m_Snapshot; }
            set { m_Snapshot = value; }
        }

        [DataMember()]
        public ProtocolExecution Execution
        {
            get { return m_Execution; }
            set { m_Execution = value; }
        }

        [DataMember()]
        public Security Security
        {
            get { return m_Security; }
            set { m_Security = value; }
        }
        [DataMember()]
        public Versioning Versioning
        {
            get { return m_Versioning; }
            set { m_Versioning = value; }
        }
    }

    [DataContract(Namespace = "Metadata")]
    public class ProtocolExecution : Execution
    {
        ProtocolParameters m_DependencyParameters = new ProtocolParameters();
        DataParameterList m_DataParameters = new DataParameterList();
        LiveMetrics m_Metrics = new LiveMetrics();

        [DataMember()]
        public ProtocolParameters DependencyParameters
        {
            get { return m_DependencyParameters; }
            set { m_DependencyParameters = value; }
        }

        [DataMember()]
        public DataParameterList DataParameters
        {
            get { return m_DataParameters; }
            set { m_DataParameters = value; }
        }

        [DataMember()]
        public LiveMetrics Metrics
        {
            get { return m_Metrics; }
            set { m_Metrics = value; }
        }
    }
}

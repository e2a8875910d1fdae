/*
 * Serializable descriptions of a script execution in the 'Metadata' data-contract namespace.
 * Execution states what a run needs and expects: required parameters, an execution type and an
 * estimated time, which start as an empty list and zero. ExecutionResult extends it with the
 * outcome: the parameters returned, the actual time, the identity the run acts for, and any thrown
 * exception.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Security;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Metadata
{
    [DataContract(Namespace = "Metadata")]
    [KnownType(typeof(ParameterList))]
    public class ExecutionResult : Execution
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private TimeStampedException m_ThrownException;
        private ParameterList m_ReturnedParameters = new ParameterList();
        private TimeSpan m_ActualTime = TimeSpan.FromSeconds(0);
        /// <summary>
        /// Starts as a default-constructed identity rather than null.
        /// </summary>
        private Identity m_ExecutingOnBehalfOf = new Identity();

        public ExecutionResult()
        {

        }

        /// <summary>
        /// Copies the three planned fields; RequiredParameters is shared by reference, so changes
        /// through either object show in both.
        /// </summary>
        public ExecutionResult(Execution ExecutionMetadata)
        {
            this.RequiredParameters = ExecutionMetadata.RequiredParameters;
            this.Type = ExecutionMetadata.Type;
            this.EstimatedTime = ExecutionMetadata.EstimatedTime;
        }

        [DataMember]
        public ParameterList ReturnedParameters
        {
            get
            {
                return m_ReturnedParameters;
            }

            set
            {
                m_ReturnedParameters = value;
            }
        }

        [DataMember]
        public TimeSpan ActualTime
        {
            get
            {
                return m_ActualTime;
            }

            set
            {
                m_ActualTime = value;
            }
        }

        [DataMember]
        public Identity ExecutingOnBehalfOf
        {
            get
            {
                return m_ExecutingOnBehalfOf;
            }

            set
            {
                m_ExecutingOnBehalfOf = value;
            }
        }

        [DataMember]
        public TimeStampedException ThrownException
        {
            get
            {
                return m_ThrownException;
            }

            set
            {
                m_ThrownException = value;
            }
        }
    }

    [DataContract(Namespace = "Metadata")]
    [KnownType(typeof(ParameterList))]
    public class Execution
    {
        private ParameterList m_RequiredParameters = new ParameterList();

        private ExecutionType m_Type;
        /// <summary>
        /// Zero until set, the same as ActualTime.
        /// </summary>
        private TimeSpan m_EstimatedTime = TimeSpan.FromSeconds(0);

        public Execution()
        {
            
        }

        [DataMember]
        public ParameterList RequiredParameters
        {
            get
            {
                return m_RequiredParameters;
            }

            set
            {
                m_RequiredParameters = value;
            }
        }

        [DataMember]
        public ExecutionType Type
        {
            get
            {
                return m_Type;
            }

            set
            {
                m_Type = value;
            }
        }

        [DataMember]
        public TimeSpan EstimatedTime
        {
            get
            {
                return m_EstimatedTime;
            }

            set
            {
                m_EstimatedTime = value;
            }
        }
    }
}

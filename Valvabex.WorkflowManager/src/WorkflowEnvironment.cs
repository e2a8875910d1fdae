/*
 * Holds the context that the nodes of one workflow run share: the service clients, a shared
 * parameter list and the set of protocol invokers that are executing. Transfer passes shared
 * parameters from one environment to another. Validate checks that the service clients are present
 * before use.
 */
using System;
using System.Runtime.Serialization;

using Valvabex.Generics;
using Valvabex.ProtocolManager;
using Valvabex.StorageManager;
using Valvabex.ResultManager;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    /// <summary>
    /// Only members marked DataMember are serialized. KnownType lets the serializer handle
    /// SharedParameters, which is typed as IParameters but holds a ParameterList.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(ParameterList))]

    public class WorkflowEnvironment : IWorkflowEnvironment, IValidate
    {
        // Constructors
        //
        public WorkflowEnvironment()
        {
            SharedParameters = new ParameterList();

            Executing = new WorkflowProtocolInvokers();
        }

        // Transfer references across workflow environments
        //
        public virtual IWorkflowEnvironment Transfer(IWorkflowEnvironment Target)
        {
            // When the target is null, this environment itself is returned and nothing is merged.
            // Otherwise this environment's shared parameters are merged into the target's.
            if (Target == null)
                Target = this;
            else
            {
                Target.SharedParameters.Merge(SharedParameters);
            }
            //
            return Target;
        }

        #region Properties
        //
        //
        public virtual ProtocolManager.Client ProtocolManager
        {
            get;
            set;
        }

        // Environment service references
        //
        public virtual StorageManager.Client StorageManager
        {
            get;
            set;
        }

        public virtual ResultManager.Client ResultManager
        {
            get;
            set;
        }

        // Shared - all controlled nodes in system will have access to
        //
        [DataMember]
        public virtual IParameters SharedParameters
        {
            get;
            private set;
        }

        [DataMember]
        public virtual IWorkflowController Controller
        {
            get;
            private set;
        }

        public virtual void Validate()
        {
            Validations.NotNull(ProtocolManager, "ProtocolManager");
            // Beyond checking that it exists, the protocol client must also carry a non-empty
            // session GUID.
            Validations.NotEmptyGuid(ProtocolManager.SessionID, "Session not initiated");
            //
            Validations.NotNull(StorageManager, "StorageManager");
            //
            Validations.NotNull(ResultManager, "ResultManager");
        }

        public virtual WorkflowProtocolInvokers Executing
        {
            get;
            internal set;
        }
        #endregion
    }
}

/*
 * Writes audit records into storage for one volume, grouped under a scope item that the
 * constructor stores. That scope item's ID becomes the parent of each record. When the storage
 * client cannot be created, the instance still works, but every scope and record goes to the log
 * as a warning and Audit returns Guid.Empty. Audit returns the record's ID before the store
 * finishes.
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Security;
using Valvabex.StorageManager.Contracts;
using log4net;
using System;
using System.Threading;

namespace Valvabex.StorageManager
{
    public sealed class ClientAudit : IInitializable
    {
        /// <summary>
        /// Null when Initialize failed; every method that uses it checks for null and falls back to
        /// logging.
        /// </summary>
        private Client m_StorageClient = null;
        private readonly string m_VolumeName;

        private ILog m_Log = Generics.Log.Initialize();
        private Guid m_ScopeID = Guid.Empty;
        /// <summary>
        /// Stays Guid.Empty if storing the scope failed or there is no client, and records then
        /// carry an empty ParentID.
        /// </summary>
        private Guid m_ScopeParentID = Guid.Empty;
        #region CONSTRUCTORS
        public ClientAudit(string VolumeName, Guid AuditScopeID, string AuditScopeName)
        {
            m_VolumeName = VolumeName;
            // Initialize runs before the scope ID is validated, so an empty AuditScopeID is caught
            // only after the client has been created.
            Initialize();
            m_ScopeID = Validations.NotEmptyGuid(AuditScopeID, "AuditScopeID");
            CreateAuditScope(AuditScopeName);
        }
        #endregion
        private void CreateAuditScope(string AuditScopeName)
        {
            if (m_StorageClient == null)
            {
                m_Log.WarnFormat("Audit (rerouted): Scope '{0}'", m_ScopeID);
                return;
            }
            m_Log.DebugFormat("Audit: Scope '{0}'", m_ScopeID);
            try
            {
                // The scope item's ID is produced by GuidFactory from the AuditScope type and the
                // scope ID's string form.
                StoredItem auditScope = new StoredItem(new AuditScope()
                {
                    ID = GuidFactory.FromString(typeof(AuditScope), m_ScopeID.ToString()),
                    Name = AuditScopeName
                })
                {
                };
                m_StorageClient.Store(auditScope);
                m_ScopeParentID = auditScope.ID;
            }
            catch (Exception Ex)
            {
                // The failure is logged and swallowed, so the constructor still completes.
                m_Log.Error("Audit failure", Ex);
            }
        }
        public Guid Audit(AuditRecord Item)
        {
            // Validation runs before the rerouting check, so an invalid record is rejected even
            // without a client.
            Item.Validate();
            if (m_StorageClient == null)
            {
                m_Log.Warn("Audit (rerouted): " + Item.ToString());
                return Guid.Empty;
            }
            m_Log.Debug("Audit: " + Item.ToString());
            StoredItem toStore = new StoredItem(Item)
            {
                Name = Item.ToString(),
                ParentID = m_ScopeParentID
            };
            // The store runs on its own thread, so the caller never waits and never sees a
            // store failure. Failures only reach the log; a process that exits waits for the
            // thread, so a console's record is not lost.
            new Thread(() =>
            {
                try
                {
                    m_StorageClient.Store(toStore);
                    m_Log.DebugFormat("Audit '{0}' complete", toStore.ID);
                }
                catch (Exception Ex)
                {
                    m_Log.Error("Audit failure", Ex);
                }
            })
            {
                Name = "Audit " + toStore.ID,
                IsBackground = false
            }.Start();
            return toStore.ID;
        }
        /// <summary>
        /// Takes the operation name from the caller that CallStack finds with the Audited
        /// attribute, as the class name and method name joined by a dot. Each record gets a new
        /// random ID.
        /// </summary>
        public Guid Audit(AuditItemOperationResult AuditResult, Identity AuditIdentity = null, string AuditMessage = null)
        {
            string callerMethod;
            Type callerAuditedClassType;
            Validations.NotNull(CallStack.FindCallerWithAttributeType<Audited>(out callerAuditedClassType, out callerMethod), "Missing audited entity");
            AuditRecord record = new AuditRecord()
            {
                ID = Guid.NewGuid(),
                Identity = AuditIdentity,
                Message = AuditMessage,
                Operation = callerAuditedClassType.Name + "." + callerMethod,
                Result = AuditResult
            };
            return Audit(record);
        }
        /// <summary>
        /// Public, so it can be called again to replace the client; on failure the client becomes
        /// null rather than keeping its earlier value.
        /// </summary>
        public void Initialize()
        {
            try
            {
                m_StorageClient = new Client(m_VolumeName);
            }
            catch (Exception Ex)
            {
                m_Log.Error("Initialization Error", Ex);
                m_StorageClient = null;
            }
        }
    }
}

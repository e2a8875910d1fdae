/*
 * Gives callers the store, batch, import, retrieve, enumerate, remove, info and shrink operations
 * of the storage service for one volume, over a Connection opened as soon as the client is built.
 * The data operations check their arguments, assert the connection and then call the matching
 * method on the connection's active proxy. A service FaultException<Fault> is handed by its Detail
 * to FaultExceptions. The outer handler logs whatever escapes and rethrows it with throw;, which
 * keeps the original stack trace. Both retrieve operations first try a local read keyed by the
 * volume's info, and call the service's retrieve methods only when that attempt throws.
 */
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Services;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;
using log4net;
using System;
using System.ServiceModel;

namespace Valvabex.StorageManager
{
    public sealed class Client : IStorageManagerPublic, IStorageManagerAtomic
    {
        #region DATA
        /// <summary>
        /// Set by OpenConnection and used by every operation; CloseConnection calls Close on it but
        /// leaves the reference in place.
        /// </summary>
        private Connection m_Connection = null;
        private ILog m_Logger = Generics.Log.Initialize();
        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// Connects at once with VolumeName still null; a connection failure is logged and
        /// propagates out of the constructor.
        /// </summary>
        public Client()
        {
            OpenConnection();
        }
        public Client(string VolumeName)
        {
            // The property must be set before OpenConnection, because OpenConnection passes it to
            // Connection.Connect.
            this.VolumeName = VolumeName;
            OpenConnection();
        }
        /// <summary>
        /// Runs when the object is collected; CloseConnection logs and swallows its own errors, so
        /// nothing escapes the finalizer.
        /// </summary>
        ~Client()
        {
            CloseConnection();
        }
        #endregion
        #region CONNECTION HANDLING
        /// <summary>
        /// Does nothing when no connection exists yet, and errors from Close are logged and not
        /// rethrown, so Disconnect and the finalizer never receive them.
        /// </summary>
        internal void CloseConnection()
        {
            try
            {
                if (m_Connection != null)
                {
                    m_Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error(Ex);
            }
        }
        internal void OpenConnection()
        {
            try
            {
                // Closes any earlier connection first, so a second call closes the old connection
                // before it is replaced.
                CloseConnection();
                m_Connection = new Connection();
                // With the default constructor this passes a null VolumeName as is.
                m_Connection.Connect(VolumeName);
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Connection Failure", Ex);
                throw;
            }
        }
        #endregion
        #region VOLUME MANAGEMENT INTERFACE IMPLEMENTATION
        public string VolumeName { get; set; }
        #endregion
        #region CONNECTIVITY MANAGEMENT INTERFACE IMPLEMENTATION
        /// <summary>
        /// Opens nothing new; it only asserts the connection made by the constructor, with the same
        /// fault handling as the data operations.
        /// </summary>
        public void Connect()
        {
            try
            {
                try
                {
                    m_Connection.Assert();
                }
                catch (FaultException<Fault> faultEx)
                {
                    // Only the fault's Detail is passed on; anything thrown from here is also
                    // caught by the outer handler below, logged there and rethrown.
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to connect", Ex);
                throw;
            }
        }
        /// <summary>
        /// Closes through CloseConnection, which logs its own errors instead of throwing them.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                try
                {
                    CloseConnection();
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to disconnect", Ex);
                throw;
            }
        }
        #endregion
        #region STORAGE MANAGEMENT INTERFACE IMPLEMENTATION
        public void Store(StoredItem ToStore)
        {
            try
            {
                try
                {
                    // The argument check runs before the connection is asserted or the service is
                    // called.
                    Validations.NotNull(ToStore, "ToStore").Validate();
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.Store(ToStore);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to store item", Ex);
                throw;
            }
        }
        public void StoreBatch(StoredItemList ToStoreList)
        {
            try
            {
                try
                {
                    Validations.NotNull(ToStoreList, "ToStoreList").Validate();
                    // An empty list is rejected here: a list with Count 0 throws ArgumentException
                    // before the service is called, and the outer handler logs that as a store
                    // failure.
                    if (ToStoreList.Count == 0)
                    {
                        throw new ArgumentException("Empty ID collection", "ToStoreList");
                    }
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.StoreBatch(ToStoreList);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to store collection", Ex);
                throw;
            }
        }
        /// <summary>
        /// IDList is optional and goes to the service unchanged; the returned list is whatever the
        /// service produces.
        /// </summary>
        public IdentifiableList ImportPackage(Package ToImport, IdentifiableList IDList = null)
        {
            try
            {
                try
                {
                    Validations.NotNull(ToImport, "ToImport");
                    // A package with no items is rejected before the connection is asserted.
                    if (ToImport.Items.Count == 0)
                    {
                        throw new ArgumentException("Empty ID collection", "ToStoreList");
                    }
                    m_Connection.Assert();
                    return m_Connection.ActiveProxy.ImportPackage(ToImport, IDList);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to import package", Ex);
                throw;
            }
            // Reached only if the fault handler returns without throwing; the caller then gets an
            // empty list.
            return new IdentifiableList();
        }
        /// <summary>
        /// Retrieved is set to an empty item first because an out parameter must be assigned on
        /// every normal return, including one through the fault branch.
        /// </summary>
        public void Retrieve(Guid ID, out StoredItem Retrieved)
        {
            Retrieved = new StoredItem();
            try
            {
                try
                {
                    Validations.NotEmptyGuid(ID, "Invalid item ID");
                    // The local path needs the volume's info from the service, so every retrieve
                    // calls GetInfo. Any exception in this block switches to the service's
                    // Retrieve, including a failed GetInfo, which logs its own error first.
                    try
                    {
                        StorageInfo volumeInfo;
                        GetInfo(out volumeInfo);
                        StoredID volumeItemID = new StoredID(volumeInfo, ID);
                        // The as cast yields null if the local result is not a StoredItem, and
                        // that null is returned without the service fallback because no exception
                        // is raised.
                        Retrieved = StoredItem.RetrieveLocally(volumeItemID) as StoredItem;
                    }
                    catch
                    {
                        m_Connection.Assert();
                        m_Connection.ActiveProxy.Retrieve(ID, out Retrieved);
                    }
                }
                catch (FaultException<Fault> faultEx)
                {
                    // Here the fault detail is thrown without the logger being passed.
                    FaultExceptions.ThrowAsException(faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                // Logged as a warning with the ID and message only, not the full exception.
                m_Logger.Warn(string.Format("Failed to retrieve item '{0}': {1}", ID, Ex.Message));
                throw;
            }
        }
        /// <summary>
        /// Uses the same local-first, service-fallback scheme as Retrieve, applied to a whole list.
        /// </summary>
        public void RetrieveBatch(StoredIDList IDList, out StoredItemList RetrievedList)
        {
            RetrievedList = new StoredItemList();
            try
            {
                try
                {
                    Validations.NotNull(IDList, "IDList").Validate();
                    if (IDList.Count == 0)
                    {
                        throw new ArgumentException("Empty ID collection", "IDList");
                    }
                    try
                    {
                        StorageInfo volumeInfo;
                        GetInfo(out volumeInfo);
                        // Each requested ID is paired with the volume's info to form the local
                        // lookup keys.
                        StoredIDList volumeIDList = new StoredIDList(IDList, volumeInfo);
                        RetrievedList = StoredItemList.RetrieveLocally(volumeIDList);
                    }
                    catch
                    {
                        m_Connection.Assert();
                        // The fallback sends the caller's original IDList, not the
                        // volume-qualified one.
                        m_Connection.ActiveProxy.RetrieveBatch(IDList, out RetrievedList);
                    }
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to retrieve item collection", Ex);
                throw;
            }
        }
        public void Enumerate(EnumerationCriteria Criteria, out StoredIDList IDList)
        {
            // Preset to an empty list so the out parameter is assigned even when the fault branch
            // returns normally.
            IDList = new StoredIDList();
            try
            {
                try
                {
                    Validations.NotNull(Criteria, "Criteria").Validate();
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.Enumerate(Criteria, out IDList);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to enumerate items", Ex);
                throw;
            }
        }
        public void Remove(Guid ID)
        {
            try
            {
                try
                {
                    Validations.NotEmptyGuid(ID, "Invalid item ID");
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.Remove(ID);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error(string.Format("Failed to remove item '{0}'", ID), Ex);
                throw;
            }
        }
        public void RemoveBatch(StoredIDList IDList)
        {
            try
            {
                try
                {
                    Validations.NotNull(IDList, "IDList").Validate();
                    if (IDList.Count == 0)
                    {
                        throw new ArgumentException("Empty ID collection", "IDList");
                    }
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.RemoveBatch(IDList);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to remove item collection", Ex);
                throw;
            }
        }
        #endregion
        #region STORAGE MANAGEMENT ADDITIONAL INTERFACE IMPLEMENTATION
        /// <summary>
        /// Also called by Retrieve and RetrieveBatch to build their local lookup keys, so a failure
        /// here is logged even when the retrieve then succeeds through the service.
        /// </summary>
        public void GetInfo(out StorageInfo Info)
        {
            Info = new StorageInfo();
            try
            {
                try
                {
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.GetInfo(out Info);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to retrieve storage info", Ex);
                throw;
            }
        }
        public void ShrinkDatabase()
        {
            try
            {
                try
                {
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.ShrinkDatabase();
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to shrink database", Ex);
                throw;
            }
        }
        #endregion
    }
}

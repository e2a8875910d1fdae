/*
 * Lists, registers and unregisters storage volumes through a ConnectionVolume that is opened with
 * a null context when the object is built. Each call asserts the connection and then calls the
 * active proxy. A service FaultException<Fault> is handed by its Detail to FaultExceptions, and
 * the outer handler logs anything that escapes and rethrows it with throw;. Connection handling
 * matches Client's: opening closes any earlier connection, and closing logs errors instead of
 * throwing them.
 */
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Services;
using Valvabex.StorageManager.Contracts;
using log4net;
using System;
using System.ServiceModel;

namespace Valvabex.StorageManager
{
    public sealed class ClientVolume : IStorageVolumeManager
    {
        #region DATA
        /// <summary>
        /// Created by OpenConnection; CloseConnection closes it but keeps the reference.
        /// </summary>
        private ConnectionVolume m_Connection = null;
        private ILog m_Logger = Generics.Log.Initialize();
        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// A connection failure is logged and then thrown out of the constructor.
        /// </summary>
        public ClientVolume()
            : base()
        {
            OpenConnection();
        }
        /// <summary>
        /// Runs when the object is collected; errors from closing are logged, not thrown.
        /// </summary>
        ~ClientVolume()
        {
            CloseConnection();
        }
        #endregion
        #region CONNECTION HANDLING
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
                CloseConnection();
                m_Connection = new ConnectionVolume();
                // The connection gets no volume context, unlike the one in Client.
                m_Connection.Connect(null);
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Connection Failure", Ex);
                throw;
            }
        }
        #endregion
        #region HEALTH MANAGEMENT INTERFACE IMPLEMENTATION
        /// <summary>
        /// Opens nothing new; it only asserts the connection made by the constructor.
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
        /// Closes through CloseConnection, which logs its own errors rather than throwing them.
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
        #region VOLUME MANAGEMENT INTERFACE IMPLEMENTATION
        public string[] Volumes
        {
            get
            {
                try
                {
                    try
                    {
                        m_Connection.Assert();
                        // The array comes straight from the service.
                        return m_Connection.ActiveProxy.Volumes;
                    }
                    catch (FaultException<Fault> faultEx)
                    {
                        FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                    }
                }
                catch (Exception Ex)
                {
                    m_Logger.Error("Failed to retrieve volume list", Ex);
                    throw;
                }
                // Reached only when the fault handler returns without throwing; callers then get
                // an empty array, not null.
                return new string[0];
            }
        }
        public void RegisterVolume(StorageVolumeParameters VolumeParameters)
        {
            try
            {
                try
                {
                    Validations.NotNull(VolumeParameters, "VolumeParameters");
                    // The attempt is logged at Info before the connection is asserted, so it
                    // appears in the log even when the connection fails.
                    m_Logger.InfoFormat("Registering new volume '{0}'", VolumeParameters.ToString());
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.RegisterVolume(VolumeParameters);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to register volume", Ex);
                throw;
            }
        }
        public void UnregisterVolume(StorageVolumeParameters VolumeParameters)
        {
            try
            {
                try
                {
                    Validations.NotNull(VolumeParameters, "VolumeParameters");
                    // As in RegisterVolume, the attempt is logged before the connection is
                    // asserted.
                    m_Logger.InfoFormat("Unregistering volume '{0}'", VolumeParameters.ToString());
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.UnregisterVolume(VolumeParameters);
                }
                catch (FaultException<Fault> faultEx)
                {
                    FaultExceptions.LogAndThrowAsException(m_Logger, faultEx.Detail);
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error("Failed to unregister volume", Ex);
                throw;
            }
        }
        #endregion
    }
}

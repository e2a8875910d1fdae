/*
 * Exposes result-manager initialization and export to callers by forwarding each call to the proxy
 * held by a Connection. The constructor opens that connection and the finalizer closes it. Connect
 * and each operation first call Assert on the connection, then call the active proxy. A
 * FaultException carrying a Fault detail goes to FaultExceptions.LogAndThrowAsException, and any
 * exception reaching the outer handler is logged with a message naming the operation and rethrown.
 */
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.ResultManager.Contracts;
using Valvabex.Results;
using Valvabex.Products;
using System;
using System.ServiceModel;


namespace Valvabex.ResultManager
{
    public sealed class Client : IResultManagerPublic, IExporter
    {
        Connection m_Connection;
        ILog m_Logger = Generics.Log.Initialize();


        #region Constructors

        /// <summary>
        /// Construction fails with the connection error, because OpenConnection logs it and
        /// rethrows.
        /// </summary>
        public Client()
        {
            OpenConnection();
        }

        /// <summary>
        /// CloseConnection logs instead of throwing, so no exception leaves the finalizer.
        /// </summary>
        ~Client()
        {
            CloseConnection();
        }

        #endregion


        #region (Re)Connection management

        /// <summary>
        /// Does nothing when no connection exists yet; any error from Close is only logged.
        /// </summary>
        internal void CloseConnection()
        {
            try
            {
                if (m_Connection != null)
                    m_Connection.Close();
            }
            catch (Exception tEx)
            {
                m_Logger.Error(tEx);
            }
        }

        internal void OpenConnection()
        {
            try
            {
                // Closes any earlier connection first, so calling OpenConnection again does not
                // leave the previous one open.
                CloseConnection();
                m_Connection = new Connection();
                m_Connection.Connect();
            }
            catch (Exception tEx)
            {
                m_Logger.Error("Connection Failure", tEx);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion


        #region Connect & Disconnect

        public void Connect()
        {
            try
            {
                try
                {
                    m_Connection.Assert();
                }
                catch (FaultException<Fault> fEx) { FaultExceptions.LogAndThrowAsException(m_Logger, fEx.Detail); }
            }
            catch (Exception tEx)
            {
                m_Logger.Error("Failed to connect", tEx);
                throw;
            }
        }

        /// <summary>
        /// m_Connection still refers to the closed object afterwards, so a later Connect or
        /// operation calls Assert on that same instance.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                try
                {
                    CloseConnection();
                }
                catch (FaultException<Fault> fEx) { FaultExceptions.LogAndThrowAsException(m_Logger, fEx.Detail); }
            }
            catch (Exception tEx)
            {
                m_Logger.Error("Failed to disconnect", tEx);
                throw;
            }
        }

        #endregion


        #region IResultManagerPublic members

        public void Initialize(Valvabex.Products.Product ForProduct)
        {
            // The null check runs before the try, so its exception is not logged under "Failed to
            // initialize".
            Validations.NotNull(ForProduct, "Product");
            try
            {
                try
                {
                    m_Connection.Assert();
                    m_Connection.ActiveProxy.Initialize(ForProduct);
                }
                catch (FaultException<Fault> fEx) { FaultExceptions.LogAndThrowAsException(m_Logger, fEx.Detail); }
            }
            catch (Exception tEx)
            {
                m_Logger.Error("Failed to initialize", tEx);
                throw;
            }
        }

        #endregion


        #region IExporter

        public Valvabex.Results.ExportData Export(Valvabex.Products.Product ForProduct, Guid ExporterID, Guid SourceTypeID, Guid SourceObjectID, Valvabex.Generics.ParameterList ExportParameters = null)
        {
            ExportData tData = null;

            Validations.NotNull(ForProduct, "Product");
            try
            {
                try
                {
                    m_Connection.Assert();
                    // The proxy receives a new ParameterList filled from the caller's list, not
                    // the caller's instance itself.
                    ParameterList p = new ParameterList();
                    p.Copy(ExportParameters);
                    tData = m_Connection.ActiveProxy.Export(ForProduct, ExporterID, SourceTypeID, SourceObjectID, p);
                }
                catch (FaultException<Fault> fEx) { FaultExceptions.LogAndThrowAsException(m_Logger, fEx.Detail); }
                return tData;
            }
            catch (Exception tEx)
            {
                m_Logger.Error("Failed to export", tEx);
                throw;
            }
        }

        #endregion
    }
}

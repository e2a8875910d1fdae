using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Products;
using Valvabex.ResultManager;
using Valvabex.Results;
using System;
using System.Threading;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Helper class for result manager
    /// </summary>
    public class ResultHelper
    {
        /// <summary>
        /// Gets the loggign engine
        /// </summary>
        private static ILog m_Logger = Log.Initialize();
        /// <summary>
        /// Initializes for a product
        /// </summary>
        /// <param name="ForProduct">Product</param>
        public void Initialize(Product ForProduct)
        {
            // Fails fast on a null product before any connection is opened.
            Validations.NotNull(ForProduct, "Product").Validate();
            // The client connects on the calling thread, so a connection failure throws to the
            // caller, while Initialize failures are only logged.
            var RMClient = new Client();
            RMClient.Connect();
            // Initialization runs in the background, so this method returns before it finishes and
            // gives no completion signal.
            Thread Exports = new Thread(new ParameterizedThreadStart((o) =>
            {
                try
                {
                    m_Logger.InfoFormat("Initializing for '{0}'", ForProduct.Name);
                    RMClient.Initialize(ForProduct);
                }
                catch(Exception ex)
                {
                    m_Logger.Error(ex);
                }
                finally
                {
                    // Disconnect runs on the worker after success or failure, so the client opened
                    // above is always released.
                    RMClient.Disconnect();
                    m_Logger.Debug("Initialization complete");
                }
                
            }));
            // The thread id is appended so several products initializing at once get distinct
            // thread names.
            Exports.Name = ForProduct.Name + "Exporters" + Exports.ManagedThreadId;
            // A background thread does not keep the process alive, so shutdown can cut
            // initialization short.
            Exports.IsBackground = true;
            Exports.Start();
        }

        /// <summary>
        /// Exports a object
        /// </summary>
        /// <param name="Product">Product performing the export</param>
        /// <param name="ExporterID">Exporter to use</param>
        /// <param name="ObjectTypeID">Object type being exported</param>
        /// <param name="ObjectID">Object being exported</param>
        /// <param name="ExportParameters">Required parameters</param>
        /// <returns>Export data</returns>
        /// <remarks>
        /// This method overload is needed for the MESA request to export a object.
        /// </remarks>
        public ExportData Export(Product Product, Guid ExporterID, Guid ObjectTypeID, Guid ObjectID, ParameterList ExportParameters)
        {
            // A new connection is opened and closed on every call; nothing is shared between
            // exports.
            var rmClient = new Client();
            try
            {
                rmClient.Connect();
                return rmClient.Export(Product, ExporterID, ObjectTypeID, ObjectID, ExportParameters);
            }
            finally
            {
                rmClient?.Disconnect();
            }
        }
    }
}

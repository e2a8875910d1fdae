using System;
using System.ServiceModel;
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.ResultManager.Contracts;

namespace Valvabex.ResultManager.Impl
{
    /// <summary>
    /// Serves the result manager endpoint; every call is handed on to the one shared Exporter,
    /// which loads each product's export proxy from the product's assemblies.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ResultManagerImpl : IResultManager
    {
        private static readonly ILog Logger = Log.Initialize();
        private static Exporter s_Exporter;

        /// <summary>
        /// Creates the shared exporter; called once before the service host opens.
        /// </summary>
        public static void Initialize()
        {
            s_Exporter = new Exporter();
        }

        public void Initialize(Product ForProduct)
        {
            try { s_Exporter.Initialize(ForProduct); }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault(Logger, e); }
        }

        public ExportData Export(Product ForProduct, Guid ExporterID, Guid SourceTypeID, Guid SourceObjectID, ParameterList ExportParameters = null)
        {
            try { return s_Exporter.Export(ForProduct, ExporterID, SourceTypeID, SourceObjectID, ExportParameters); }
            catch (Exception e) { FaultExceptions.LogAndThrowAsFault(Logger, e); }
            return null;
        }
    }
}

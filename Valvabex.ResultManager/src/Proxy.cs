/*
 * Passes each result-manager call unchanged over the WCF channel that ClientBase builds. Its
 * implicit parameterless constructor uses ClientBase's default endpoint configuration for
 * IResultManager.
 */
using Valvabex.ResultManager.Contracts;
using Valvabex.Products;
using System;


namespace Valvabex.ResultManager
{
    internal class Proxy : System.ServiceModel.ClientBase<IResultManager>, IResultManager
    {
        #region IResultManagerPublic members

        public void Initialize(Product ForProduct)
        {
            Channel.Initialize(ForProduct);
        }

        #endregion

        #region IExporter

        public Valvabex.Results.ExportData Export(Valvabex.Products.Product ForProduct, Guid ExporterID, Guid SourceTypeID, Guid SourceObjectID, Valvabex.Generics.ParameterList ExportParameters = null)
        {
            // ExportParameters is passed through as given, including null.
            return Channel.Export(ForProduct, ExporterID, SourceTypeID, SourceObjectID, ExportParameters);
        }

        #endregion
    }
}

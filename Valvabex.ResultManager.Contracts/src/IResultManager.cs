using System;
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Products;
using Valvabex.Results;

namespace Valvabex.ResultManager.Contracts
{
    /// <summary>
    /// The result manager endpoint: exports a stored object through the product's exporter.
    /// </summary>
    [ServiceContract]
    public interface IResultManager : IResultManagerPublic
    {
        [OperationContract]
        [FaultContract(typeof(Fault))]
        ExportData Export(Product ForProduct, Guid ExporterID, Guid SourceTypeID, Guid SourceObjectID, ParameterList ExportParameters = null);
    }//interface
}

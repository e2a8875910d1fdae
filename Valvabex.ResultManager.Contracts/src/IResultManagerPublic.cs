using System.ServiceModel;
using Valvabex.Generics.Exceptions;
using Valvabex.Products;

namespace Valvabex.ResultManager.Contracts
{
    /// <summary>
    /// Readies the result exporter of a product.
    /// </summary>
    [ServiceContract]
    public interface IResultManagerPublic
    {
        [OperationContract]
        [FaultContract(typeof(Fault))]
        void Initialize(Product ForProduct);
    }//interface
}

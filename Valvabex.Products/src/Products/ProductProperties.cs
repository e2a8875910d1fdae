/*
 * A ParameterList subclass that gives product properties their own collection data contract.
 */
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.Products
{
    [CollectionDataContract(Namespace="")]
    public class ProductProperties : ParameterList
    {
    }
}

/*
 * Parameter list for a product's default protocol settings. Its Contains attributes declare five
 * optional keys: three protocol Guids (idle, startup, abort) and bool flags marking the startup
 * and abort protocols as critical.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Products
{
    [CollectionDataContract(Namespace="")]
    [Contains(Key="IdleProtocolID", Type=typeof(Guid), Optional=true)]
    [Contains(Key="StartupProtocolID", Type=typeof(Guid), Optional=true)]
    [Contains(Key="StartupProtocolIsCritical", Type=typeof(bool), Optional=true)]
    [Contains(Key="AbortProtocolID", Type=typeof(Guid), Optional=true)]
    [Contains(Key="AbortProtocolIsCritical", Type=typeof(bool), Optional=true)]
    public class ProductDefaultProperties : ParameterList
    {
    }
}

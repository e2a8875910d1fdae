/*
 * Builds IProduct objects for a null placeholder, the platform, or any instrument, filling in
 * identity, attributes and runtime parameters. GetPlatformProduct goes through GetProduct, which
 * records the instrument's assembly name and folder as runtime parameters. GetProduct then either
 * copies validated properties or adds a default PortName. The null and platform products take IDs
 * computed by GuidFactory from Registry names, while GetNullProductInstance draws a fresh random
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Valvabex.Generics;
using Valvabex.Instruments;
using System.IO;

namespace Valvabex.Products
{
public static class ProductFactory
{
    public static class Registry
    {
        public const string
            NullProduct = "NullProduct",
            PlatformProduct = "PlatformProduct";
    }

    #region Private methods
    private static IProduct GetNullProduct(Guid ProductID)
    {
        IProduct ret = new Product
        {
            Name = "NullProduct",
            ID = ProductID,
            Attributes = ProductAttributes.ViewInherit,
            ClassID = Guid.Empty
        };
        ret.RuntimeProperties.Add(new Parameter
        {
            Name = "PortName",
            Value = "NULL"
        });
        return (ret);
    }
    #endregion

    #region Static methods
    public static IProduct GetNullProduct()
    {
        // The ID comes from the registry name, so GetNullProduct can be compared by ID, unlike
        // GetNullProductInstance.
        Guid id = GuidFactory.FromString(typeof(IProduct), Registry.NullProduct);

        return (GetNullProduct(id));
    }

    public static IProduct GetNullProductInstance()
    {
        // A new Guid on each call keeps separate null instances distinct from each other and from
        // GetNullProduct.
        return (GetNullProduct(Guid.NewGuid()));
    }

    public static IProduct GetPlatformProduct(string PortName = "PortSim")
    {
        Guid id = GuidFactory.FromString(typeof(IProduct), Registry.PlatformProduct);
        Instruments.Platform.InstrumentProxyGeneric instr = new Instruments.Platform.InstrumentProxyGeneric();
        // Passing null properties makes GetProduct take its default PortName branch.
        IProduct ret = GetProduct(Registry.PlatformProduct,  id, Guid.Empty, instr, null, ProductAttributes.Platform);
		ret.Properties.Merge(instr.Properties, null, true, false, false);
        ret.RuntimeProperties.AddAsParameter("PortName", PortName);
        return (ret);
    }

    public static IProduct GetProduct(string ProductName, Guid ProductID, Guid ProductClassID, 
      InstrumentProxyBase Instrument, 
        ProductProperties ProductProperties = null, 
        ProductAttributes ProductAttributes = ProductAttributes.None)
    {
        IProduct ret = new Product()
        {
            Name = ProductName,
            ID = ProductID,
            ClassID = ProductClassID,
            Attributes = ProductAttributes
        };
        // Instrument must not be null, since calling GetType on null throws
        // NullReferenceException.
        Assembly assem = Assembly.GetAssembly(Instrument.GetType());
        // The folder holding the instrument's assembly file is stored below as DefaultPathBins.
        string path = Path.GetDirectoryName(assem.Location);
        List<string> assems = new List<string>();
        assems.Add(assem.GetName().Name);
        ret.RuntimeProperties.Add(new Parameter()
        {
            Name = "Assemblies",
            Value = assems.ToArray()
        });

        ret.RuntimeProperties.Add(new Parameter()
        {
            Name = "DefaultPathBins",
            Value = path
        });

        if (ProductProperties != null)
        {
            ProductProperties.Validate();
            ret.Properties.Copy(ProductProperties);
        }
        else
        {
            // The PortSim default is added only when the caller supplies no properties.
            ret.RuntimeProperties.Add(new Parameter()
            {
                Name = "PortName",
                Value = "PortSim"
            });
        }

        return (ret);
    }
    #endregion
}
}

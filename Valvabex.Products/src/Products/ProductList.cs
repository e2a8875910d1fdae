/*
 * A list of IProduct that can also look up its first entry by exact name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.Products
{
    public interface IProductList : IList<IProduct>
    {
        bool TryFindByName(string Name, out IProduct FoundByName);
    }

    [CollectionDataContract(Namespace="")]
    [KnownType(typeof(Product))]
    public class ProductList : List<IProduct>, IProductList
    {
        #region implementation of IProductList

        public bool TryFindByName(string Name, out IProduct FoundByName)
        {
            // List.Find returns the first match or null. The comparison is ordinal and
            // case-sensitive, and for Product it uses the ID string when no name is set.
            FoundByName = Find(p => p.Name == Name);
            return FoundByName != null;
        }

        #endregion
    }
}

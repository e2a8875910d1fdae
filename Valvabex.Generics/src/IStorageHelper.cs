/*
 * Stores objects with an optional parent ID, item name and tags, and retrieves them by type,
 * optionally by Guid.
 */
using System;

namespace Valvabex.Generics
{
    public interface IStorageHelper
    {
        T RetrieveObject<T>();

        T RetrieveObject<T>(Guid id);

        void StoreObject(object obj, Guid? parent = null, string itemName = null, ParameterList tags = null);
    }
}

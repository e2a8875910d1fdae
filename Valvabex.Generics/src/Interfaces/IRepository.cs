/*
 * Stores identifiable, nameable items; Enumerate maps each Guid to a string, beside retrieve,
 * store and remove.
 */
using System;
using System.Collections.Generic;

namespace Valvabex.Generics.Interfaces
{
    public interface IRepository<T> where T: IIdentifiable, INameable
    {
        Dictionary<Guid, string> Enumerate();
        T Retrieve(Guid id);
        IEnumerable<T> RetrieveAll();
        void Store(T item);
        void Remove(T item);
    }
}

using System.Collections.Generic;

namespace Valvabex.Generics
{
    /// <summary>Interface to a dictionary that can map an IIdentifiable to an INameable</summary>
    public interface IIdentifiableNames : IDictionary <IIdentifiable, INameable>
    {
        /// <summary>Add object to ID/Name dictionary</summary>
        /// <param name="Item">The object being added</param>
        /// <param name="Nameable">The ID and Name that object is added known as</param>
        void Add (IIdentifiableName Item, INameable Nameable);
    }
}

/*
 * Copies an object by an XML round trip; an object not of type TClone is serialized as null.
 */
using System;

namespace Valvabex.Generics.Extensions
{
    public static class ObjectExtensions
    {
        public static TClone Clone<TClone>(this Object ToClone)
            where TClone : class
        {
            return Serialization.FromXML<TClone>(Serialization.ToXML(ToClone as TClone));
        }
    }
}

/*
 * Marker for properties, allowed once per property and inherited by overrides, whose AsType
 * property can carry a type alongside the marked property.
 */
using System;
using System.Runtime.Serialization;
namespace Valvabex.Generics.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    [DataContract(Namespace = "")]
    public class Persisted : Attribute
    {
        public Persisted() : base() { }
        public Type AsType { get; set; }
    }
}

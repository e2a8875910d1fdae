using System;
using System.Runtime.Serialization;
namespace Valvabex.Generics.Attributes
{
    /// <summary>
    /// Use the attribute Type to enforce that a container type as specified in the Key and Value fields must contain objects of the specified type..
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [DataContract(Namespace = "")]
    public class Contains : Attribute
    {
        /// <summary>
        /// Several Contains may be placed on one class, each naming one Key and Type requirement.
        /// </summary>
        public Contains() { }
        /// <summary>
        /// The value of the Key used to describe the member in the object(s) of Type
        /// </summary>
        [DataMember]
        public String Key { get; set; }
        /// <summary>
        /// The Type of object which the parent container must be able to contain.
        /// </summary>
        [DataMember]
        public Type Type { get; set; }
        /// <summary>
        /// Whether or not this requirement for the container is optional.
        /// </summary>
        public Boolean Optional { get; set; }
    }
}

using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Attributes
{
    /// <summary>
    /// Tagging class members with this attribute will cause further reflection to be performed on the tagged element/property/member. The member
    /// must implement a ToString() method which when invoked, will yield a valid reflection expression.  When the member is reflected, the same attribute
    /// set can be used as was originally applied to the parent container to map the results of reflection.  In the case of a collection container, the
    /// attribute must target each element with ExportedProperty attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [DataContract(Namespace = "")]
    public class ExportedReflectedProperty : ExportedProperty
    {
        /// <summary>
        /// Says which kind of member the reflected expression addresses; serialized with the other
        /// export settings.
        /// </summary>
        [DataMember]
        public MemberType MemberIs { get; set; }
    }
}

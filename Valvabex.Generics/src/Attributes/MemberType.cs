/*
 * Marks a member as a field or a property, and is serialized as a data contract in the empty
 * namespace.
 */
using System.Runtime.Serialization;

namespace Valvabex.Generics.Attributes
{
    [DataContract(Namespace = "")]
    public enum MemberType
    {
        [EnumMember]
        Field = 0,

        [EnumMember]
        Property
    }
}

using System.Runtime.Serialization;

namespace Valvabex.Metadata
{
    /// <summary>
    /// Member values are fixed by number, so renumbering changes what serialized data means.
    /// </summary>
    [DataContractAttribute(Namespace = "Metadata")]
    public enum ExecutionType
    {
        [EnumMember]
        Synchronious = 0,
        [EnumMember]
        Asynchronious = 1
    }
}

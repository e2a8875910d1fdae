using System.Runtime.Serialization;

namespace Valvabex.Metadata
{
    /// <summary>
    /// Member values are fixed by number, so renumbering changes what serialized data means.
    /// Event hubs keep handlers under the two values only, so every other name is one of them.
    /// </summary>
    [DataContractAttribute(Namespace = "Metadata")]
    public enum ExecutionType
    {
        [EnumMember]
        Synchronious = 0,
        [EnumMember]
        Asynchronious = 1,
        [EnumMember]
        SyncHandler = Synchronious,
        [EnumMember]
        AsyncHandler = Asynchronious
    }
}

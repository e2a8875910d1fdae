/*
 * Sorts faults by area, from argument and security to instrument and communication, with Unknown
 * as zero, serialized as a data contract.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Valvabex.Generics.Exceptions
{
    [DataContract(Namespace = "")]
    public enum FaultType
    {
        [EnumMember]Unknown = 0,
        [EnumMember]Argument,
        [EnumMember]Security,
        [EnumMember]Operation,
        [EnumMember]Instrument,
        [EnumMember]Verification,
        [EnumMember]Communication,
    }
}

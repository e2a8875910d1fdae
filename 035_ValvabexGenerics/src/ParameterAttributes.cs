using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics
{
    [Flags]
    [DataContract(Namespace = "")]
    public enum ParameterAttributes: int
    {
        [EnumMember]
        Default = 0, //0000 0000 0000 0000
        [EnumMember]
        Internal = 1, // 0000 0000 0000 0001
        [EnumMember]
        Private = 2, // 0000 0000 0000 0010
        [EnumMember]
        System = 4, // 0000 0000 0000 0100
        [EnumMember]
        Service = 8, // 0000 0000 0000 1000

        [EnumMember]
        ReadOnly = 256,
        [EnumMember]
        Volatile = 512,
        [EnumMember]
        Input = 4096, // 0000 0000 0000 0000 0001 0000 0000 0000
        [EnumMember]
        Output = 8192, // 0000 0000 0000 0000 0010 0000 0000 0000

        /// <summary>
        /// Public is an alias of Default (0), so HasFlag(Public) is true for every value.
        /// </summary>
        [EnumMember]
        Public = Default // 0000 0000 0000 0000

    }
}

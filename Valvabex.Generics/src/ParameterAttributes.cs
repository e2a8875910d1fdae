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

        /// <summary>Not shown to the user.</summary>
        [EnumMember]
        Hidden = 16, // 0000 0000 0001 0000
        /// <summary>Printed in run reports.</summary>
        [EnumMember]
        Print = 32, // 0000 0000 0010 0000
        /// <summary>The user supplies the value when the protocol is started.</summary>
        [EnumMember]
        RequiresUserInput = 64, // 0000 0000 0100 0000
        /// <summary>The value holds a file's content.</summary>
        [EnumMember]
        File = 128, // 0000 0000 1000 0000

        [EnumMember]
        ReadOnly = 256,
        [EnumMember]
        Volatile = 512,
        /// <summary>Kept when the item is stored (the opposite of Volatile).</summary>
        [EnumMember]
        Persistent = 1024,
        /// <summary>Stored in the instrument's non-volatile storage.</summary>
        [EnumMember]
        NVObject = 2048,
        [EnumMember]
        Input = 4096, // 0000 0000 0000 0000 0001 0000 0000 0000
        [EnumMember]
        Output = 8192, // 0000 0000 0000 0000 0010 0000 0000 0000

        /// <summary>
        /// Public is an alias of Default (0), so HasFlag(Public) is true for every value.
        /// </summary>
        [EnumMember]
        Public = Default, // 0000 0000 0000 0000

        /// <summary>Alias of RequiresUserInput: the value is entered at run time.</summary>
        [EnumMember]
        RunTime = RequiresUserInput

    }
}

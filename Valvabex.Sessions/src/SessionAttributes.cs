/*
 * Flag set of per-session behaviours that are combined bitwise. Default has no bits set, and
 * VOLATILE is another name for NonAuditable's bit.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Sessions
{
    [Flags]
    [DataContract(Namespace = "")]
    public enum SessionAttributes
    {
        [EnumMember] Default = 0,
        [EnumMember] NonAuditable = 1 << 0,
        [EnumMember] FastRecycle = 1 << 1,
        [EnumMember] AppDomainCaching = 1 << 2,
        /// <summary>Not audited</summary>
        [EnumMember] VOLATILE = NonAuditable,
        /// <summary>Terminates without waiting the termination interval</summary>
        [EnumMember] Persistent = 1 << 3,
    }
}

using System;
using System.Runtime.Serialization;

namespace Valvabex.Metadata
{
    /// <summary>
    /// Who last saved an item and when (UTC); a new instance names the current account and now.
    /// </summary>
    [DataContract(Namespace = "Metadata")]
    public class Security
    {
        [DataMember]
        public Valvabex.Security.Identity Owner { get; set; } = new Valvabex.Security.Identity();

        [DataMember]
        public DateTime Modified { get; set; } = DateTime.UtcNow;
    }
}

using System;
using System.Runtime.Serialization;
using Valvabex.Generics.Attributes;

namespace Valvabex.Metadata
{
    /// <summary>
    /// Versions an item (protocol, product) was made for: the lowest supported baseline, the
    /// application and the platform, and the IDs of the products it supports.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Versioning
    {
        [DataMember]
        public SupportedVersion SupportedBaselineVersion { get; set; }

        [DataMember]
        public SupportedVersion ApplicationVersion { get; set; }

        [DataMember]
        public SupportedVersion PlatformVersion { get; set; }

        [DataMember]
        public IdentifiableList SupportedIDList { get; set; }

        public Versioning()
        {
            SupportedIDList = new IdentifiableList();
        }

        public override string ToString()
        {
            return SupportedBaselineVersion == null ? string.Empty : SupportedBaselineVersion.ToLongString();
        }
    }
}

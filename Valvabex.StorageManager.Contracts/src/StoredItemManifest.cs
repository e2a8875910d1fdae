/*
 * A lightweight description of a stored item, copied from an IStoredItem without Data or
 * TimeCreated. ManifestCache uses EqualsTo to decide whether a re-added manifest counts as
 * changed.
 */
using Valvabex.Generics;
using Valvabex.Security;
using System;
using System.Runtime.Serialization;

namespace Valvabex.StorageManager.Contracts
{
    [DataContract]
    public class StoredItemManifest : StoredID
    {
        public StoredItemManifest() { }

        public StoredItemManifest(IStoredItem Source)
        {
            Name = Source.Name;
            ID = Source.ID;

            Attributes = Source.Attributes;
            TypeID = Source.TypeID;
            TypeName = Source.TypeName;
            ParentID = Source.ParentID;
            Owner = Source.Owner;
            Tags = Source.Tags;
            TimeModified = Source.TimeModified;
        }

        [DataMember]
        public StoredItemAttributes Attributes { get; set; }

        [DataMember]
        public Guid TypeID { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public Guid ParentID { get; set; }

        [DataMember]
        public Identity Owner { get; set; }

        [DataMember]
        public DateTime TimeModified { get; set; }

        /// <summary>
        /// TimeModified and Owner are not compared, so manifests that differ only in those count as
        /// equal, and ManifestCache.Add will not queue them again.
        /// </summary>
        public virtual bool EqualsTo(StoredItemManifest Other)
        {
            if (this.Name != Other.Name) return false;
            if (this.ID != Other.ID) return false;
            if (this.ParentID != Other.ParentID) return false;
            if (this.TypeID != Other.TypeID) return false;
            if (this.TypeName != Other.TypeName) return false;
            // Tags are compared by their XML serialization, and only when both sides have tags; if
            // either side is null, tags are ignored.
            if (this.Tags != null && Other.Tags != null && Serialization.ToXML(Tags) != Serialization.ToXML(Other.Tags)) return false;
            if (this.Attributes != Other.Attributes) return false;
            return true;
        }
    }
}

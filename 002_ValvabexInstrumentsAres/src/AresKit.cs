/*
 * Serializable kit record linking a catalog number and name to a protocol. The two-argument
 * constructor derives ID from the type and the catalog number, but leaves ProtocolID empty, so
 * ProtocolID must be set before Validate passes.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
{
    [DataContract]
    public class AresKit : IIdentifiableName, IValidate
    {
        public AresKit()
        {
            
        }
        
        public AresKit(string catalogNo, string catalogName)
        {
            CatalogNumber = catalogNo;
            Name = catalogName;
            ID = GuidFactory.FromString(typeof(AresKit), catalogNo);
        }

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CatalogNumber { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Guid ProtocolID { get; set; }

        [DataMember]
        public string KitType { get; set; }

        public bool IsRUO
        {
            // True only for an exact, case-sensitive KitType of "RUO"; null or any other value
            // counts as not RUO.
            get { return KitType == "RUO"; }
        }

        #region IValidate Members

        /// <summary>
        /// Throws through Validations when either Guid is empty or Name or CatalogNumber is null or
        /// empty.
        /// </summary>
        public void Validate()
        {
            Validations.NotEmptyGuid(ID, "ID");
            Validations.NotEmptyGuid(ProtocolID, "ProtocolID");
            Validations.NotNullNorEmpty(Name, "Name");
            Validations.NotNullNorEmpty(CatalogNumber, "CatalogNumber");
        }

        #endregion
    }
}

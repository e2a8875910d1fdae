using System;
using Valvabex.Generics;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// entity class for ares kit. 
    /// 
    /// </summary>
    [DataContract]
    public class AresKit : IIdentifiableName, IValidate
    {
        /// <summary>
        /// ctor
        /// </summary>
        public AresKit()
        {
        }
        /// <summary>
        /// ctor with identifiers
        /// </summary>
        /// <param name="catalogNo">Catalog number</param>
        /// <param name="catalogName">Kit name</param>
        public AresKit(string catalogNo, string catalogName){
            // Catalog number and name are assigned before the ID is derived, and only the catalog
            // number feeds the ID.
            this.CatalogNumber = catalogNo;
            this.Name = catalogName;
            // The ID is derived from the catalog number alone, so two kits with the same catalog
            // number get the same ID whatever their names.
            this.ID = GuidFactory.FromString(typeof(AresKit), catalogNo);
        }

        [DataMember]
        public Guid ID { get; set; }
        /// <summary>
        /// (IIdentifiableName)kit name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Catalog number
        /// </summary>
        [DataMember]
        public string CatalogNumber { get; set; }
        /// <summary>
        /// description
        /// </summary>
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// default protocol id
        /// </summary>
        [DataMember]
        public Guid ProtocolID { get; set; }
        /// <summary>
        /// List of protocol id's associated to kit
        /// </summary>
        [DataMember]
        public List<Guid> ProtocolIDList { get; set; }
        /// <summary>
        /// Flag to state if it is IVD kit
        /// </summary>
        [DataMember]
        public bool IsIVD { get; set; }
        
        /// <summary>
        /// Does basic validation of entity.
        /// </summary>
        public void Validate()
        {
            // Validate requires a non-empty ID and ProtocolID and a non-empty name and catalog
            // number. A kit built with the parameterless constructor fails here until ID is set.
            Validations.NotEmptyGuid(this.ID, "ID");
            Validations.NotEmptyGuid(this.ProtocolID, "ProtocolID");
            // ProtocolIDList and Description are not validated, so either may be null on a valid
            // kit.
            Validations.NotNullNorEmpty(this.Name, "Name");
            Validations.NotNullNorEmpty(this.CatalogNumber, "CatalogNumber");
        }
    }
    
}

/*
 * Holds a serializable record of one extraction run. The run info, positions, system info and
 * checklist come from the constructor; flags, labels, barcodes and quantitations are set
 * afterwards. Each report gets a new Guid and takes its name from the protocol display name.
 * CatalogNumber is worked out from the positions and is not a data member, so it is not
 * serialized.
 */
namespace Valvabex.Instruments.Ares
{
    using System.Linq;
    using System;
    using System.Runtime.Serialization;

    using Generics;
    using Generics.Business;
    using ClientCore;

    [DataContract]
    public class ExtractionRunReport : IIdentifiableName
    {
        /// <summary>
        /// Only runInfo and positions are checked; systemInfo and checklist may be null. The
        /// positions array reference is stored as given, so later changes to those
        /// ExtractionPosition objects show in the report.
        /// </summary>
        public ExtractionRunReport(ProtocolRunInfo runInfo, ExtractionPosition[] positions, SystemInfo systemInfo, ChecklistItem[] checklist)
        {
            Validations.NotNull(runInfo, "runInfo");
            Validations.NotNull(positions, "positions");

            RunInfo = runInfo;
            ExtractionPositions = positions;
            SystemInfo = systemInfo;
            Checklist = checklist;

            // identifiable properties
            ID = Guid.NewGuid();
            Name = runInfo.ProtocolDisplayName; 
        }

        #region IIdentifiableName Members

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        #endregion

        [DataMember]
        public SystemInfo SystemInfo { get; set; }

        [DataMember]
        public ProtocolRunInfo RunInfo { get; set; }

        [DataMember]
        public ExtractionPosition[] ExtractionPositions { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays null until it is assigned.
        /// </summary>
        [DataMember]
        public Quantitation[] Quantitations { get; set; }

        [DataMember]
        public ChecklistItem[] Checklist { get; set; }

        [DataMember]
        public bool IsCartridgeIDUsed { get; set; }

        [DataMember]
        public bool IsElutionTubeIDUsed { get; set; }

        [DataMember]
        public bool IsConcentrationUsed { get; set; }

        [DataMember]
        public bool IsCustom1Used { get; set; }

        [DataMember]
        public bool IsCustom2Used { get; set; }

        [DataMember]
        public string Custom1Label { get; set; }

        [DataMember]
        public string Custom2Label { get; set; }

        [DataMember]
        public string TrayBarcode { get; set; }

        [DataMember]
        public string FrontTrayBarcode { get; set; }

        [DataMember]
        public string BackTrayBarcode { get; set; }

        /// <summary>
        /// True when the run was made in IVD mode (not research use only).
        /// </summary>
        [DataMember]
        public bool IsIVD { get; set; }

        [DataMember]
        public bool IsPortalEnabled { get; set; }

        [DataMember]
        public bool IsStoredToPortal { get; set; }

        // pseudo property: catalog number of the first position in use
        public string CatalogNumber
        {
            get
            {
                // First throws InvalidOperationException when no position is in use, and
                // ArgumentNullException if ExtractionPositions is null. If the first in-use
                // position has a null KitBox, the result is an empty string rather than null.
                var kit = ExtractionPositions.First(p => p.IsInUse).KitBox;
                return kit == null ? "" : kit.CatalogNumber;
            }
        }

        [DataMember]
        public string UserNotes { get; set; }
        
        // Property does not need to be saved but needed for backwards compatibility during deserializaiton.
        [DataMember]
        public bool IsRUO { get; set; }
    }
}

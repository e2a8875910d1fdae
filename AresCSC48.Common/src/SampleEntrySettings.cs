/*
 * Serializable switches that set which sample-entry fields are used and which must match the
 * sample ID. They also hold display names for two custom scanned fields and a flag for warning on
 * duplicate sample IDs. ToAuditString writes the elution tube, cartridge and both custom field
 * settings as text for an audit record.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Runtime.Serialization;
    
    using Properties;
    using Generics;
    using System.Text;

    [DataContract]
    public class SampleEntrySettings : IIdentifiable
    {
        [DataMember]
        public bool SampleID { get; set; }

        [DataMember]
        public bool LotNumber { get; set; }

        [DataMember]
        public bool CartridgeID { get; set; }

        [DataMember]
        public bool CartridgeIDMustMatchSampleID { get; set; }

        [DataMember]
        public bool ElutionTubeID { get; set; }

        [DataMember]
        public bool ElutionTubeIDMustMatchSampleID { get; set; }

        #region IIdentifiable Members

        [DataMember]
        public Guid ID { get; set; }

        #endregion

        [DataMember]
        public bool FirstCustomScannedField { get; set; }

        [DataMember]
        public string FirstCustomScannedFieldName { get; set; }

        [DataMember]
        public bool FirstCustomScannedFieldMustMatchSampleID { get; set; }

        [DataMember]
        public bool SecondCustomScannedField { get; set; }

        [DataMember]
        public string SecondCustomScannedFieldName { get; set; }

        [DataMember]
        public bool SecondCustomScannedFieldMustMatchSampleID { get; set; }

        [DataMember]
        public bool MustWarnForDuplicateSampleID { get; set; }

        public string ToAuditString()
        {
            StringBuilder output = new StringBuilder();
            // The format is built in two steps. The first Format inserts the localized labels and
            // passes "{0}", "{1}" and "{2}" through as literal arguments, giving "{0} (<used
            // label>={1}, <match label>={2}) ". Each AppendFormat below then fills in a field
            // name, its used flag and its must-match flag.
            var anotherSetString = string.Format("{0} ({1}={2}, {3}={4}) ", "{0}", ResourcesAresCommon.IsUsed, "{1}", ResourcesAresCommon.MatchSampleID, "{2}");

            // SampleID, LotNumber and MustWarnForDuplicateSampleID are not written. Every group
            // ends with a space, so the result has a trailing space.
            output.AppendFormat(anotherSetString, ResourcesAresCommon.ElutionTubeID, ElutionTubeID, ElutionTubeIDMustMatchSampleID);
            output.AppendFormat(anotherSetString, ResourcesAresCommon.CartridgeID, CartridgeID, CartridgeIDMustMatchSampleID);
            output.AppendFormat(anotherSetString, FirstCustomScannedFieldName, FirstCustomScannedField, FirstCustomScannedFieldMustMatchSampleID);
            output.AppendFormat(anotherSetString, SecondCustomScannedFieldName, SecondCustomScannedField, SecondCustomScannedFieldMustMatchSampleID);
            return output.ToString();
        }
    }
}

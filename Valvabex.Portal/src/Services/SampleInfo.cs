/*
 * Plain data holders that carry import results between GenerateSampleInfos and ImportSampleInfos.
 */
using System.Collections.Generic;

namespace Valvabex.Portal.Services
{
    public class ConcentrationInfo
    {
        public string Target { get; set; }
        public double Value { get; set; }
    }
    public class SampleConcentrationInfo
    {
        public string SampleID { get; set; }
        /// <summary>
        /// True when the sample already had an active row when the infos were generated.
        /// </summary>
        public bool IsReplicate { get; set; }
        public bool ActivateOnImport { get; set; }
        /// <summary>
        /// Initialised so that entries can be added without a null check.
        /// </summary>
        public List<ConcentrationInfo> ConcentrationList { get; set; } = new List<ConcentrationInfo>();
    }
}

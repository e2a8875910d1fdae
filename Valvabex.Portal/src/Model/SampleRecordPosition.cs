/*
 * A plain settable record for one labware position of a sample record: its Input or Output Type,
 * labware and sample identifiers, indices, and optional concentration, volume and dilution values
 * that stay null when unset.
 */
namespace Valvabex.Portal.Model
{
    using System;

    public class SampleRecordPosition
    {
        public SampleRecordPositionType Type { get; set; }

        public int LabwareType { get; set; }

        public string LabwareBarcode { get; set; }

        public string DeckIndex { get; set; }

        public string SampleBarcode { get; set; }

        public int SampleIndex { get; set; }

        public string Notes { get; set; }

        public double? Concentration { get; set; }

        public double? Volume { get; set; }

        public double? Dilution { get; set; }

        public string SampleType { get; set; }

        public string Tag { get; set; }
    }
}

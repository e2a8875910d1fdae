/*
 * Holds one position's quantitation reading, with a nullable concentration and time and the other
 * values kept as strings.
 */
namespace Valvabex.Instruments.Ares
{
    using System;

    public class QuantitaionData
    {
        public double? Concentration { get; set; }

        public string HighStandard { get; set; }

        public string LowStandard { get; set; }

        public string RawData { get; set; }

        public string Protocol { get; set; }

        public string Status { get; set; }

        public DateTime? Time { get; set; }

        public string Unit { get; set; }

        public string Volume { get; set; }

        /// <summary>
        /// A reading counts as having a value only when Concentration is set, whatever the other
        /// fields hold.
        /// </summary>
        public bool HasValue
        {
            get { return Concentration.HasValue; }
        }
    }
}

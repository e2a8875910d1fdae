/*
 * Holds one quantitation result: concentration, standards, raw data, protocol, status, time, unit
 * and volume. HasValue reports whether a concentration is present.
 */
using System;

namespace Valvabex.Instruments.Ares
{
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
        /// True only when Concentration is non-null; the other fields play no part.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return Concentration.HasValue;
            }
        }
    }
}

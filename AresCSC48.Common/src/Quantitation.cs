/*
 * One quantitation session with its user, time, standard and kit, plus per-position data from
 * which a single Protocol, Unit and Volume are derived.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Linq;

    public class Quantitation
    {
        public string User { get; set; }

        public DateTime DateTime { get; set; }

        public string StandardUsed { get; set; }

        public string KitUsed { get; set; }

        public QuantitaionData[] QuantitationPositions { get; set; }

        /// <summary>
        /// Protocol and Unit come from the first position that has a concentration, and Volume from
        /// the first with a non-empty volume. Each returns "-" when no position matches and throws
        /// if QuantitationPositions is null.
        /// </summary>
        public string Protocol
        {
            get
            {
                var data = QuantitationPositions.FirstOrDefault(p => p.Concentration.HasValue);
                return data != null ? data.Protocol : "-";
            }
        }

        public string Unit
        {
            get
            {
                var data = QuantitationPositions.FirstOrDefault(p => p.Concentration.HasValue);
                return data != null ? data.Unit : "-";
            }
        }

        public string Volume
        {
            get
            {
                var data = QuantitationPositions.FirstOrDefault(p => !string.IsNullOrEmpty(p.Volume));
                return data != null ? data.Volume : "-";
            }
        }
    }
}

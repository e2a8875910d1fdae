using System;
using USBPortLib;

namespace Valvabex.Instruments.Ares.Services
{
    ///<summary>
    /// Event arguments holding quantitation data read from Quantus instrument.
    ///</summary>
    public class QuantusEventArgs : EventArgs
    {
        ///<summary>
        /// The constructor for QuantusEventArgs.
        ///</summary>
        ///<param name="quantusData">The quantitation data read from Quantus connection.</param>
        public QuantusEventArgs(DataEntry quantusData)
        {
            // Every field is copied into a new QuantitaionData, so later changes to the DataEntry
            // do not show up in this event. A null quantusData throws here.
            QuantitationData = new QuantitaionData
            {
                Concentration = quantusData.Concentration,
                HighStandard = quantusData.HighStandard,
                LowStandard = quantusData.LowStandard,
                Protocol = quantusData.Protocol,
                RawData = quantusData.RawData,
                Status = quantusData.Status,
                Time = quantusData.Time,
                Unit = quantusData.Unit,
                Volume = quantusData.Volume
            };
        }

        ///<summary>
        /// Finally convoluted quantitation data.
        ///</summary>
        public QuantitaionData QuantitationData { get; protected set; }
    };
}

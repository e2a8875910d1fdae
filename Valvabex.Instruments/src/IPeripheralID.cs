using Valvabex.Generics;

namespace Valvabex.Instruments
{
    /// <summary>
    /// A peripheral is any device, hopefully implemented using the Valvabex
    /// Peripheral Channel Protocol.
    /// </summary>
    public interface IPeripheralID: IIdentifiableName
    {
        /// <summary>
        /// Gets or sets the peripheral ID to be used for connection with
        /// SuperHub
        /// </summary>
        int PeripheralComponentID { get; set; }
    }
}

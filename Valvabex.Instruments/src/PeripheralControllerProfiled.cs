using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Threading;
using Valvabex.Scripting;

namespace Valvabex.Instruments
{
    /// <summary>
    /// PeripheralControllerProfiled - a primary logic element that controls a set of peripherals directly connected to a standard instrument instance.
    /// </summary>
    internal class PeripheralControllerProfiled : PeripheralRegistry
    {
        /// <summary>
        /// Constructor of PeripheralControllerProfiled class.
        /// </summary>
        public PeripheralControllerProfiled(InstrumentProxy HostProxy) : base(HostProxy) { }

    }
}

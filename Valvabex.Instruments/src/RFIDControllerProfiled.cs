/*
 * Adds nothing to RFIDController; it only forwards the host proxy to the base constructor.
 */
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Threading;

namespace Valvabex.Instruments
{
    internal class RFIDControllerProfiled : RFIDController 
    {

        public RFIDControllerProfiled(InstrumentProxy HostProxy)
            : base(HostProxy)
        {
        }

    }
}

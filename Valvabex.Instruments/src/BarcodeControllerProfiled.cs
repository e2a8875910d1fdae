/*
 * Adds no overrides, so every call behaves exactly as in BarcodeController.
 */
namespace Valvabex.Instruments
{
    internal class BarcodeControllerProfiled : BarcodeController
    {
        public BarcodeControllerProfiled(InstrumentProxy HostProxy)
            : base(HostProxy) { }
    }
}

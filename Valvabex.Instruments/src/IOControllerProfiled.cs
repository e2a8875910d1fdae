/*
 * Wraps IOController so each port read counts as Read and each port write counts as Exclusive in
 * the proxy's profiler. While IsExclusive is true, reads return 0 and writes are skipped without
 * reaching the base class.
 */
namespace Valvabex.Instruments
{
    using Valvabex.Generics.Business;

    internal class IOControllerProfiled : IOController
    {
        public IOControllerProfiled(InstrumentProxy HostProxy)
            : base(HostProxy) { }

        public override int GetPortData(int PortNumber)
        {
            this.Proxy.Profiler.Increment(ProfilerOperationType.Read);
            if (this.Proxy.Profiler.IsExclusive) { return default(int); }

            return base.GetPortData(PortNumber);
        }

        public override void SetPortData(int PortNumber, int PortData)
        {
            Proxy.Profiler.Increment(ProfilerOperationType.Exclusive);
            if (Proxy.Profiler.IsExclusive) { return; }
            base.SetPortData(PortNumber, PortData);
        }
    }
}

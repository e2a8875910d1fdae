/*
 * Extends AcquisitionController by counting each call in the proxy's profiler before doing any
 * work. The two reporting methods count as Exclusive and GetChannelType counts as Read. Whenever
 * the profiler reports IsExclusive, the call stops early, so no event is raised or no channel is
 * queried.
 */
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Instruments
{
    public class AcquisitionControllerProfiled : AcquisitionController
    {
        public AcquisitionControllerProfiled(InstrumentProxy HostProxy)
            : base(HostProxy) {

        }
        public override void ReportDataReading(DataReadingResult result)
        {
            this.Proxy.Profiler.Increment(ProfilerOperationType.Exclusive);
            if (this.Proxy.Profiler.IsExclusive) { return; }

            base.ReportDataReading(result);

        }

        public override void ReportDataParameter(string key, object value)
        {
            this.Proxy.Profiler.Increment(ProfilerOperationType.Exclusive);
            if (this.Proxy.Profiler.IsExclusive) { return; }

            base.ReportDataParameter(key, value);
        }

        public override int GetChannelType(int channel)
        {
            this.Proxy.Profiler.Increment(ProfilerOperationType.Read);
            // Returns 0 here, which differs from the -1 the base returns when no reply matches.
            if (this.Proxy.Profiler.IsExclusive) { return default(int); }

            return base.GetChannelType(channel);
        }
    }


}

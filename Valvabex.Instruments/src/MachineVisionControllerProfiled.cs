namespace Valvabex.Instruments
{
    using Valvabex.Generics.Business;

    //Class related to scripting, this fit together MachineVisionController to gather statistics about his runtime events
    internal class MachineVisionControllerProfiled : MachineVisionController
    {
        public MachineVisionControllerProfiled(InstrumentProxy HostProxy)
            : base(HostProxy) { }

        public override MachineVisionInfo GetMachineVisionInfo(int cameraIndex, string subCommand)
        {
            this.Proxy.Profiler.Increment(ProfilerOperationType.Read);
            // In exclusive mode the call returns an empty info object with null Data, not a status
            // derived from an actual reply.
            if (this.Proxy.Profiler.IsExclusive) { return new MachineVisionInfo(); }

            return base.GetMachineVisionInfo(cameraIndex, subCommand);
        }
    }
}

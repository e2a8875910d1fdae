using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Protocols;
using Valvabex.Scripting;
using Valvabex.Scripting.IronPython;

namespace Instruments.Tests
{
    /// <summary>Small helpers shared by the tests: profilers, scripts on the simulator, protocols.</summary>
    static class Run
    {
        public static Profiler Profiler(bool Exclusive = false)
        {
            return new Profiler { Mode = Exclusive ? ProfilerMode.Exclusive : ProfilerMode.Runtime };
        }

        /// <summary>An IronPython script whose context talks to the given channel, by default a fresh "PortSim" one.</summary>
        public static IronPythonScript Script(string Code, IProfiler Profiler, ScriptParameters Params = null, Channel Channel = null)
        {
            Params = Params ?? new ScriptParameters();
            Params.Add(new Parameter { Name = "CommunicationChannel", Value = Channel ?? TestFixture.DummyChannel.Create() });
            return new IronPythonScript(Params, Profiler) { Code = Code };
        }

        public static void Close(IScript Script)
        {
            ChannelFactory.Disconnect(Script.Context.CommunicationChannel);
        }

        public static IProtocol Protocol(string Name, string Code)
        {
            return ProtocolFactory.GetFromCode(Name, "test protocol " + Name, Code, ProtocolType.IronPython);
        }
    }
}

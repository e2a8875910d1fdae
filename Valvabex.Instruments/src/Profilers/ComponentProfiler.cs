using System;
using System.Linq;
using Valvabex.Instruments;
using Valvabex.Generics.Business;
using Valvabex.Generics;

namespace Valvabex.Instruments.Profilers
{
    /// <summary>
    /// Wrap the selected profiler as a component to get automatic management
    /// of its collapse rules (i.e., shutdown).
    /// </summary>
    public class ComponentProfiler : Generics.Business.Profiler, IComponent
    {
        private readonly String m_Key;

        /// <summary>
        /// Component constructor
        /// </summary>
        /// <param name="HostProxy"></param>
        internal ComponentProfiler(IInstrument HostProxy) 
        {
            // The key comes from the runtime type name, so EventProfiler stores its count under
            // "EventProfiler.Profiler".
            m_Key = GetType().Name + ".Profiler";
            m_HostProxy = Validations.NotNull(HostProxy,"HostProxy");
        }

        private IInstrument m_HostProxy;

        #region IComponent Members

        /// <summary>
        /// No action for sleep cycle.
        /// </summary>
        /// <param name="Parameters"></param>
        public void Sleep(params Object[] Parameters) {}

        /// <summary>
        /// On shutdown, share the latest read from the metrics to the 
        /// instrument context.
        /// </summary>
        virtual public void Shutdown()
        {
            // Overwrites the previous value on each shutdown; only the step count is shared.
            m_HostProxy.Properties.AddOrReplace( new Parameter{ Name = m_Key, Value = Metrics.StepCount } );
        }

        public ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }
        #endregion
    }
}

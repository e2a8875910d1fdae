using System;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Scripting;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments.Profilers
{
    /// <summary>
    /// Base class for instrument proxy template implementation.
    /// </summary>
    /// <remarks>
    /// Derived classes will implement the Host interface, as required by the profiler
    /// setting.  The rest of the interface is provided by this class.  Then, the Factory interface
    /// will be selected via a switch, the correct instrument is instantiated, and the non-implementing
    /// interfaces are provided by the profider proxy envelope.
    /// </remarks>
    public class InstrumentProxyProfiler : InstrumentProxy
    {
        protected EventProfiler ActiveEventProfiler;
        private InstrumentProfilerProperties m_Properties = new InstrumentProfilerProperties();

        /// <summary>
        /// Constructor
        /// </summary>
        public InstrumentProxyProfiler(IProfiler InstrumentProfiler = null) 
            : base (InstrumentProfiler)
        {
            // Created in the constructor because the Initialize overload below subscribes it.
            ActiveEventProfiler = new EventProfiler(this);
        }

        override public void Initialize(IScriptContext ProxyContext, IScriptContextRuntime ProxyRuntimeContext, IProfiler ProxyProfiler)
        {
            // Replaces the base setup completely: it does not call base.Initialize, so the pause
            // relay is never wired, and only seven controllers are added, with NVS and the rest
            // missing.
            m_Profiler = ProxyProfiler;
            m_Context = new InstrumentProxyContext(ProxyContext, ProxyRuntimeContext);

            // Setup controllers from here
            Controllers = new InstrumentControllers(this);
            Controllers.Add<IMotionController>(new MotionControllerProfiled(this));
            Controllers.Add<IIOController>(new IOControllerProfiled(this));
            Controllers.Add<ISystemController>(new SystemControllerProfiled(this));
            Controllers.Add<IAcquisitionController>(new AcquisitionControllerProfiled(this));
            Controllers.Add<IPeripheralController>(new PeripheralControllerProfiled(this));
            Controllers.Add<ISIDController>(new SIDControllerProfiled(this));
            Controllers.Add<IRFIDController>(new RFIDControllerProfiled(this));

            // Final ceremony
            ((IScriptEventsPublisher)Context.Events).Status(this, WorkflowStatus.Setup);
            IsActive = true;

            // Calls the parameterless Initialize, which subscribes the event profiler; Context
            // must already be set.
            Initialize();

            ((IScriptEventsPublisher)Context.Events).Message(this, "Instrument proxy profiler initialized");
        }

        /// <summary>
        /// Just register the event.
        /// </summary>
        override public void Pause()
        {
            // Pauses are only counted; the workflow is never actually paused.
            Profiler.Increment(ProfilerOperationType.Wait,1);
        }

        /// <summary>
        /// Just register the event.
        /// </summary>
        override public void Pause(int MSec)
        {
            Profiler.Increment(ProfilerOperationType.Wait, 1);
        }

        #region Controllers
        override public IAcquisitionController Acquisition
        {
            get
            {
                Logger.DebugFormat("Acquisition: {0}",m_Properties);
                return base.Acquisition;
            }
        }

        override public IIOController IO
        {
            get
            {
                Logger.DebugFormat("IO: {0}",m_Properties);
                return base.IO;
            }
        }

        override public IMotionController Motion
        {
            get
            {
                Logger.DebugFormat("Motion: {0}",m_Properties);
                return base.Motion;
            }
        }

        override public ISystemController Sys
        {
            get
            {
                Logger.DebugFormat("Sys: {0}",m_Properties);
                return base.Sys;
            }
        }

        override public InstrumentParameters Properties
        {
            get
            {
                return m_Properties;
            }
        }
        #endregion
        #region Wireups

        override public void Initialize()
        {
            // Register profilers to their instances:
            Context.Events.Subscribe(EventType.All, ActiveEventProfiler);
        }

        /// <summary>
        /// Shutdown the profiler
        /// </summary>
        override public void Shutdown()
        {
            // The unsubscribe happens after the base shutdown, so it still runs only if Validate
            // passed.
            base.Shutdown();
            Context.Events.Unsubscribe(EventType.All, ActiveEventProfiler);
        }
        #endregion
    }
}

using System;
using System.Linq;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Protocols;
using Valvabex.Scripting;
using Valvabex.Products;
using log4net;

namespace Valvabex.Instruments
{
    #region InstrumentProxy implementations

    /// <summary>
    /// Adds the sub-controllers and timer-based polling of the result queue on top of the base
    /// proxy.
    /// </summary>
    public abstract class InstrumentProxy : InstrumentProxyBase, IInstrument
    {
        private InstrumentControllers m_Controllers;

        protected InstrumentProxy(IProfiler Profiler=null) : base(Profiler)
        {
            // The update timer starts at construction, so the first timed update comes one full
            // UpdateInterval later.
            OnUpdateDate = DateTime.Now;
        }

        /// <summary>
        /// Pending exception, rethrown on the next update
        /// </summary>
        protected virtual Exception Pending
        {
            get;
            set;
        }

        virtual protected DateTime OnUpdateDate
        {
            get;
            set;
        }
        
        virtual protected Boolean OnUpdateInProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Quick check of the status of the instrument to check if there are new readings in 
        /// the result queue.
        /// </summary>
        virtual internal void ServiceRequests()
        {
            // A zero UpdateInterval turns polling off completely, including the flow control check
            // below.
            if(this.Properties.UpdateInterval == TimeSpan.Zero){
                Logger.Debug("Polling disabled, ignoring updates");
                return;
            }

            // Skipped while an update is running, so a controller read from inside an update does
            // not start another update.
            if (!OnUpdateInProgress ){
                
                // Force a flow control check
                if (Context != null && Context.Control !=null)
                    Context.Control.Execute();

                // Timer based trigger
                if ((DateTime.Now - OnUpdateDate).Duration() >= Properties.UpdateInterval)
                {
                    TriggerUpdate();
                    // The timestamp is reset after the update, so the interval counts from the end
                    // of the last update, not from its start.
                    OnUpdateDate = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Passthorugh for the controller Sleep cycle.
        /// </summary>
        /// <param name="Parameters"></param>
        override public void Sleep(params Object[] Parameters)
        {
            if (Controllers != null)
                Controllers.Sleep(Parameters);
        }
        
        /// <summary>
        /// Instantiate the proxy layer by initializing the specified channel.
        /// </summary>
        /// <param name="ProxyContext"></param>
        /// <param name="ProxyRuntimeContext"></param>
        /// <param name="ProxyProfiler"></param>
        /// <remarks>
        /// This version of the initializer sets up the proxy content for direct implementation.  No automation is provided.
        /// </remarks>
        public override void Initialize(IScriptContext ProxyContext, IScriptContextRuntime ProxyRuntimeContext, IProfiler ProxyProfiler)
        {
            // The base publishes Success and sets IsActive before the controllers below exist.
            base.Initialize(ProxyContext, ProxyRuntimeContext, ProxyProfiler);

            // Setup controllers from here
            m_Controllers = new InstrumentControllers(this);
            m_Controllers.Add<IMotionController>(new MotionControllerProfiled(this));
            m_Controllers.Add<IIOController>(new IOControllerProfiled(this));
            m_Controllers.Add<ISystemController>(new SystemControllerProfiled(this));
            m_Controllers.Add<IAcquisitionController>(new AcquisitionControllerProfiled(this));
            m_Controllers.Add<INVSController>(new NVSControllerProfiled(this));
            m_Controllers.Add<IPeripheralController>(new PeripheralControllerProfiled(this));
            m_Controllers.Add<ISIDController>(new SIDControllerProfiled(this));
            m_Controllers.Add<IRFIDController>(new RFIDControllerProfiled(this));
            m_Controllers.Add<IBarcodeController>(new BarcodeControllerProfiled(this));
            m_Controllers.Add<IMachineVisionController>(new MachineVisionControllerProfiled(this));

            // Initialize containers
            Controllers.Initialize();
        }

        /// <summary>
        /// Accessor for the sub-controllers.
        /// </summary>
        virtual public IMotionController Motion
        {
            get
            {
                // Reading most controllers also polls for updates; IO and Acquisition do not poll.
                ServiceRequests();
                return m_Controllers.GetController<IMotionController>();
            }
        }

        /// <summary>
        /// Accessor for the sub-controllers.
        /// </summary>
        virtual public IIOController IO
        {
            get
            {
                return m_Controllers.GetController<IIOController>();
            }
        }

        /// <summary>
        /// Accessor for the sub-controllers.
        /// </summary>
        virtual public ISystemController Sys
        {
            get
            {
                ServiceRequests();
                return m_Controllers.GetController<ISystemController>();
            }
        }

        /// <summary>
        /// Accessor for the sub-controllers.
        /// </summary>
        virtual public IAcquisitionController Acquisition
        {
            get
            {
                return m_Controllers.GetController<IAcquisitionController>();
            }
        }

        /// <summary>
        /// Accessor for the sub-controllers.
        /// </summary>
        virtual public INVSController NVS
        {
            get
            {
                ServiceRequests();
                return m_Controllers.GetController<INVSController>();
            }
        }

        /// <summary>
        /// Accessor for the sub-controllers.
        /// </summary>
        virtual public ISIDController SID
        {
            get
            {
                ServiceRequests();
                return m_Controllers.GetController<ISIDController>();
            }
        }

        /// <summary>
        /// Accessor for the sub-controllers.
        /// </summary>
        virtual public IPeripheralController Peripheral
        {
            get
            {
                ServiceRequests();
                return m_Controllers.GetController<IPeripheralController>();
            }
        }

        virtual public IRFIDController RFID
        {
            get
            {
                ServiceRequests();
                return m_Controllers.GetController<IRFIDController>();
            }
        }

        virtual public IBarcodeController Barcode
        {
            get
            {
                ServiceRequests();
                return m_Controllers.GetController<IBarcodeController>();
            }
        }

        virtual public IMachineVisionController MachineVision
        {
            get
            {
                ServiceRequests();
                return m_Controllers.GetController<IMachineVisionController>();
            }
        }

        /// <summary>
        /// Controllers accessor
        /// </summary>
        public InstrumentControllers Controllers
        {
            get
            {
                return m_Controllers;
            }
            protected set
            {
                m_Controllers = value;
            }
        }

        /// <summary>
        /// Override the pause relay call to force an update.
        /// </summary>
        /// <param name="Context"></param>
        protected override void PauseEventRelay(object Context = null)
        {
            // A pause forces an update instead of raising OnPaused, so OnPaused subscribers
            // receive nothing from this class.
            TriggerUpdate();
        }

        /// <summary>
        /// Triggers an update event only if there is a result waiting and the resulte queue is active.
        /// </summary>
        virtual protected void TriggerUpdate()
        {
            // If there is a potential race condition, we should bail out;
            if (OnUpdateInProgress || !IsActive)
                return;

            // Throws if the communication channel is null; no update is attempted while the result
            // queue is inactive.
            if (!Context.CommunicationChannel.ResultQueue.Active)
                return;

            try
            {
                // This flag is a plain property, not a lock; it guards against re-entry on the
                // same thread only.
                OnUpdateInProgress = true;

                try
                {
                    Context.CommunicationChannel.ResultQueue.Read();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // Rethrown so the outer handler aborts the workflow on a read failure.
                    throw;
                }

                // Check for no-report protocol
                if (Protocol != null && Protocol.Attributes.HasFlag(ProtocolAttributes.NoAutomaticParameterUpdate))
                    return;

                try
                {
                    // Manage the pending micro event if any.
                    if (Pending != null)
                    {
                        Exception PendingException = Pending;
                        Pending = null;
                        throw PendingException;
                    }

                    // Update parameters                
                    IParameters UpdateParameters = new ParameterList();
                    if (Properties.UpdateInterval != TimeSpan.Zero)
                        OnUpdate(ref UpdateParameters);

                    // Issue Product and protocol signature
                    if (Product != null)
                        UpdateParameters.AddAsParameter("ProductID", Product.ID);
                    if (Protocol != null)
                        UpdateParameters.AddAsParameter("ProtocolID", Protocol.ID);

                    // Update remote parameters
                    if (Protocol != null)
                        UpdateParameters.Merge(Protocol.MetaData.Execution.RequiredParameters.Subset("ContextID"));
                                        
                    // Publish a synchronous event
                    Event E = new Event(EventType.Profile, WorkflowStatus.Running, new TimeStampedParameters(UpdateParameters as ParameterList));
                    Context.Events.Publish(GetType(), E);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // AbortSource is set before Abort so that handlers of the abort can see the cause.
                Context.Control.AbortSource = ex;
                Context.Control.Abort();
                // Errors are reported through the events and not thrown out of the update, so the
                // caller of a controller accessor does not see them directly.
                Context.Events.Throw(this, ex);
            }
            finally
            {
                // Cleared on every path, including the early return for no-report protocols.
                OnUpdateInProgress = false;
            }
        }

        /// <summary>
        /// Hook for derived proxies to add parameters to each published update; runs only when
        /// polling is on.
        /// </summary>
        virtual protected void OnUpdate(ref IParameters UpdateParameters)
        {
            Logger.Debug("OnUpdate Executed");
        }
    }
    #endregion
}

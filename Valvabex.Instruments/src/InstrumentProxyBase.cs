using System;
using System.Linq;
using log4net;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Parameters;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Scripting;
using Valvabex.Communication.Structures;


namespace Valvabex.Instruments
{
    /// <summary>
    /// Base for every instrument proxy; holds the script context, protocol, product and profiler,
    /// and routes flow control (pause, continue, abort) to the workflow control when a context
    /// exists.
    /// </summary>
    public abstract class InstrumentProxyBase : IInstrumentBase
    {
        protected internal IInstrumentContext m_Context;
        protected internal IProtocol m_ProtocolContext;
        protected internal IProduct m_ProductContext;
        protected internal IProfiler m_Profiler;
        /// <summary>
        /// Set only by Initialize and cleared by Shutdown; an unforced Shutdown on an inactive
        /// proxy returns without validating or aborting.
        /// </summary>
        protected Boolean IsActive;

        /// <summary>
        /// Initialize the instrument proxy contents.
        /// </summary>
        /// <remarks>
        /// This method wire the instrument specific interface with the controllers.  It also loads the instrument cache
        /// </remarks>
        abstract public void Initialize();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Profiler"></param>
        protected InstrumentProxyBase(IProfiler Profiler = null)
        {
            m_Profiler = Profiler;
            // The logger is created here, so Shutdown and Abort can log even before Initialize has
            // run.
            Logger = Log.Initialize();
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
        virtual public void Initialize(IScriptContext ProxyContext, IScriptContextRuntime ProxyRuntimeContext, IProfiler ProxyProfiler)
        {
            m_Profiler = ProxyProfiler;
            m_Context = new InstrumentProxyContext(ProxyContext, ProxyRuntimeContext);
            ((IScriptEventsPublisher)Context.Events).Status(this, WorkflowStatus.Setup);
            IsActive = true;
            // Every Initialize call adds the handler again, so initializing twice relays each
            // pause twice.
            Context.Control.OnPaused += PauseEventRelay;
            ((IScriptEventsPublisher)Context.Events).Message(this, "Instrument proxy initialized");
        }

        /// <summary>
        /// Shutdown the instrument proxy
        /// </summary>
        /// <param name="Forced"></param>
        virtual public void Shutdown(Boolean Forced)
        {
            try
            {
                Logger.DebugFormat("Shutting down, {0}", Forced ? "Forced" : "Unforced");
                // A forced shutdown goes ahead even when the proxy is inactive, so an abort can
                // still reach the channel.
                if (!IsActive && !Forced)
                    return;
                // Validate throws when Context or Properties is null; the finally block still
                // clears IsActive in that case.
                Validate();
                if (Forced)
                    Abort();
            }
            finally
            {
                IsActive = false;
            }
        }

        /// <summary>
        /// Unforced shutdown of the instrument proxy
        /// </summary>
        virtual public void Shutdown()
        {
            Shutdown(false);
        }
        
        /// <summary>
        /// Abort any operation in progress
        /// </summary>
        virtual public void Abort()
        {
            // Abort does nothing before Initialize, and channel errors are logged, not thrown, so
            // a forced shutdown finishes.
            if (Context != null && Context.Control != null)
            {
                try
                {
                    if (Context.CommunicationChannel != null)
                        Context.CommunicationChannel.Abort();
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex);
                }
            }
        }

        public event FlowControlHandler OnPaused;

        /// <summary>
        /// Relay call for the pause event.
        /// </summary>
        /// <param name="Context"></param>
        virtual protected void PauseEventRelay(Object Context = null)
        {
            if (OnPaused != null)
                OnPaused(Context);
        }

        virtual public void Pause(Int32 MSec)
        {
            if (Context !=null && Context.Control != null)
                Context.Control.Pause(MSec);
        }

        virtual public void Pause()
        {
            if (Context != null && Context.Control != null)
                Context.Control.Pause();
        }

        virtual public void Continue()
        {
            if (Context != null && Context.Control != null)
                Context.Control.Continue();
        }

        /// <summary>
        /// Remote throw method
        /// </summary>
        /// <param name="ToThrow"></param>
        virtual public void Throw(Exception ToThrow)
        {
            // When the profiler is exclusive the exception is dropped, so a profiling run keeps
            // going past remote throws.
            if (!Profiler.IsExclusive)
                throw ToThrow;
        }
        #region IValidate
        virtual public void Validate()
        {
            Validations.NotNull(Context, "Context").Validate();
            Validations.NotNull(Properties, "Properties").Validate();
        }
        #endregion

        /// <summary>
        /// *** Instruments should inherit from this class.  Any sleep routines should be handled internally,
        /// when placed in the controllers/peripherals, *** 
        /// 
        /// Remote sleep call.  Derived classes should override this.
        /// </summary>
        /// <param name="Parameters">Contextual parameters</param>
        virtual public void Sleep(params Object[] Parameters) { }

        #region Always properties
        public IInstrumentContext Context
        {
            get
            {
                return m_Context;
            }
        }
        #endregion
        
        #region Optional properties
        public IProtocol Protocol
        {
            get
            {
                return m_ProtocolContext;
            }
            set
            {
                m_ProtocolContext = value;
            }
        }

        public IProduct Product
        {
            get
            {
                return m_ProductContext;
            }
            set
            {
                m_ProductContext = value;
                // Three merges in this order: defaults, then product properties, then runtime
                // properties, so later sets can override earlier ones if Merge replaces on
                // conflict. Setting a null product throws here.
                Properties.Merge(m_ProductContext.DefaultProperties, null, true, false, false);
                Properties.Merge(m_ProductContext.Properties, null, true, false, false);
                Properties.Merge(m_ProductContext.RuntimeProperties, null, true, false, false);
            }
        }
        #endregion

        #region % IProfiler Members
        public IProfiler Profiler
        {
            get
            {
                // The profiler is created lazily, so Profiler is never null once read, even when
                // none was passed in.
                if (m_Profiler == null)
                    m_Profiler = new Profiler();
                return m_Profiler;
            }
        }
        virtual public ILog Logger { get; set; }
        #endregion

        #region IInstrumentBase

        /// <summary>
        /// Describe the proxy
        /// </summary>
        public abstract InstrumentParameters Properties { get; }

        #endregion

        #region % IComponent Members

        public ComponentErrorHandling ErrorHandling { get; set; }
        #endregion
    }
}

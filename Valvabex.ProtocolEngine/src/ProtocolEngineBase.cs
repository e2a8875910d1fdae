using log4net;
using System;

using Valvabex.Generics;
using Valvabex.Communication;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Products;
using Valvabex.Scripting;
using Valvabex.Sessions;

namespace Valvabex.Protocols
{
    /// <summary>
    /// A class representing a protocol engine 
    /// </summary>
    public abstract class ProtocolEngineBase
    {
        /// <summary>
        /// The product protocol to execute.
        /// </summary>
        private IProtocol m_Protocol;

        /// <summary>
        /// The product to which the protocol belongs.
        /// </summary>
        private IProduct m_Product;

        /// <summary>
        /// The profiler used to monitor execution.
        /// </summary>
        private IProfiler m_Profiler;

        /// <summary>
        /// The communication channel
        /// </summary>
        private Communication.IChannel m_CommunicationChannel;

        /// <summary>
        /// The instrument proxy.
        /// </summary>
        private InstrumentProxyBase m_Instrument;

        /// <summary>
        /// The logger used for this protocol engine
        /// </summary>
        protected ILog Logger = Log.Initialize();

        /// <summary>
        /// Creates a new instance using the specified parameters.
        /// </summary>
        /// <param name="ToExecute">The protocol to execute.</param>
        /// <param name="ForProduct">The product descriptor.</param>
        /// <param name="Profiler">The profiler used to monitor execution.</param>
        /// <param name="CommunicationChannel">The communication channel.</param>
        protected internal ProtocolEngineBase(IProtocol ToExecute, IProduct ForProduct, IProfiler Profiler, Communication.IChannel CommunicationChannel = null, InstrumentProxyBase Instrument = null)
        {
            // The protocol must have non-empty code; the channel and instrument are optional. Any
            // validation failure is logged and rethrown, so no partly built engine is returned.
            try {
                Logger.DebugFormat("Initializing with '{0}' for {1}", ToExecute.Name, ForProduct.Name);
                m_Protocol = ToExecute.NotNull("ToExecute");
                ToExecute.Code.NotNullNorEmpty("ToExecute.Code");
                m_Product = ForProduct.NotNull("ForProduct");
                m_Profiler = Profiler.NotNull("Profiler");
                // Dependency engines pass the parent's instrument here, so the factory reuses that
                // proxy instead of creating another one.
                m_CommunicationChannel = CommunicationChannel;
                m_Instrument = Instrument;
            }
            catch(Exception ex) {
                Logger.ErrorFormat("Initialization failure - {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The product descriptor.
        /// </summary>
        public IProduct Product {
            get {
                return m_Product;
            }
        }

        /// <summary>
        /// The protocol entity to execute.
        /// </summary>
        public IProtocol Protocol {
            get {
                return m_Protocol;
            }
        }

        /// <summary>
        /// The profiler instance
        /// </summary>
        public IProfiler Profiler {
            get
            {
                return m_Profiler;
            }
        }

        /// <summary>
        /// The session instance of the managed product
        /// </summary>
        public ISession Session { get; protected set; }

        /// <summary>
        /// Gets or sets the communication channel
        /// </summary>
        public Communication.IChannel CommunicationChannel {
            get {
                return m_CommunicationChannel;
            }
            internal set {
                m_CommunicationChannel = value;
            }
        }

        /// <summary>
        /// Gets or sets the instrument proxy
        /// </summary>
        public InstrumentProxyBase Instrument {
            get {
                return m_Instrument;
            }
            // The factory assigns a new proxy here when the engine has none, so after the script
            // is created this is set even if null was passed in.
            internal set {
                m_Instrument = value;
            }
        }
    }
}

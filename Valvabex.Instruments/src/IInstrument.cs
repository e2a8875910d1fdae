using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Contract of an instrument. An instrument can be composed by other 
    /// instruments and by components such as motion controllers, non volatile 
    /// storages or lamps.
    /// </summary>
    public interface IInstrument: IInstrumentBase, IInstrumentControllers
    {
        /// <summary>
        /// Returns an object to control the object controllers
        /// that are already defined and versioned
        /// </summary>
        InstrumentControllers Controllers { get; }
    }

    /// <summary>
    /// Provides an interface to use to handle base instrument functionality.
    /// </summary>
    /// <seealso cref="IInstrument"/>
    public interface IInstrumentBase: IFlowControlException, IFlowControl, IValidate, IInitializable, IComponent
    {
        /// <summary>
        /// Gets an object containing information
        /// about properties of the instrument: stuff
        /// such as NVS, communication channel container, etc.
        /// </summary>
        InstrumentParameters Properties
        {
            // Properties holds the serial number, update interval and persisted state, see
            // InstrumentParameters.
            get;
        }

        /// <summary>
        /// Gets an object containing context information for instrument.
        /// This object has the log, communication channel and other information
        /// such as how to manage the instrument and its logging.
        /// </summary>
        IInstrumentContext Context
        {
            // The context carries the event hooks, workflow control and communication channel.
            get;
        }

        /// <summary>
        /// Gets or sets the protocol being executed by the instrument.
        /// </summary>
        /// <value>The protocol.</value>
        Valvabex.Protocols.IProtocol Protocol
        {
            // The protocol can be replaced while the instrument exists.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the product being handled by the instrument. This product indicates
        /// that a protocol is running or another group of actions is being controlled on
        /// this object.
        /// </summary>
        /// <value>The product.</value>
        /// <seealso cref="Valvabex.Products.IProduct"/>
        Valvabex.Products.IProduct Product
        {
            // A non-null product means a protocol or other group of actions is under way on this
            // instrument.
            get;
            set;
        }

        /// <summary>
        /// Gets the profiler for current instrument. A profile will keep record of operating time of 
        /// instrument. Instrument implementations keep this profiler updated under some degree
        /// of cooperation with internal components and with specific knowledge about the instrument.
        /// </summary>
        Valvabex.Generics.Business.IProfiler Profiler
        {
            // The profiler is kept updated by the instrument together with its components.
            get;
        }

        /// <summary>
        /// Get the log object for instrument.
        /// </summary>
        /// <value>An ILog object.</value>
        log4net.ILog Logger
        {
            // Logger for the instrument, from log4net.
            get;
        }
    }
}

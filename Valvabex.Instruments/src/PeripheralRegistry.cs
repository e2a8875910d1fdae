/*
 * Holds the five peripherals that one instrument proxy owns, keyed by their Name, and fans
 * component and flow-control calls out to each of them. The constructor builds every peripheral
 * against the same proxy, gives each its own PeripheralParameters from a distinct number 1 to 5,
 * and registers it. The indexer then finds a peripheral by name. Sleep, Shutdown, Initialize,
 * Abort, Pause and Continue each lock the instance and call the same method on every registered
 * peripheral. Both Pause overloads raise OnPaused before forwarding.
 */
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Scripting;
using System;
using System.Collections.Generic;


namespace Valvabex.Instruments
{
    /// <summary>
    /// PeripheralRegistry - keeps the peripherals connected to an instrument and forwards component and flow control calls to each of them.
    /// </summary>
    public class PeripheralRegistry : IPeripheralController
    {
        /// <summary>
        /// Shared host proxy: Validate fails when it is null, and every peripheral built in the
        /// constructor receives this same instance.
        /// </summary>
        internal InstrumentProxy Proxy;
        private IPeripheral m_TecanPumpOnSerialPort1;
        private IPeripheral m_OmegaHeaterSerialPort2;
        private IPeripheral m_TeTechPeltierSerialPort3;
        private IPeripheral m_GripperSerialPort4;
        private IPeripheral m_BigBearOrbitalShakerSerialPort5;

        /// <summary>
        /// Keyed by IPeripheral.Name, which for the pump and peltier classes is the runtime type
        /// name. The registry can therefore hold only one peripheral per distinct Name, and the
        /// indexer resolves IPeripheralID.Name against these keys.
        /// </summary>
        public Dictionary<string, IPeripheral> peripheralRegistry = new Dictionary<string, IPeripheral>();

        /// <summary>
        /// Constructor of PeripheralRegistry class.
        /// </summary>
        public PeripheralRegistry(InstrumentProxy HostProxy)
        {
            // The proxy is stored before any peripheral is created, and the same HostProxy is
            // handed to each of them.
            Proxy = Validations.NotNull(HostProxy, "Proxy");
            m_TecanPumpOnSerialPort1 = new TecanPump(HostProxy) { Parameters = new PeripheralParameters(1) };
            // Dictionary.Add throws ArgumentException when a second peripheral reports a Name
            // already present, so every peripheral registered here must report a distinct Name.
            peripheralRegistry.Add(m_TecanPumpOnSerialPort1.Name, m_TecanPumpOnSerialPort1);
            m_OmegaHeaterSerialPort2 = new OmegaHeater(HostProxy) { Parameters = new PeripheralParameters(2) };
            peripheralRegistry.Add(m_OmegaHeaterSerialPort2.Name, m_OmegaHeaterSerialPort2);
            m_TeTechPeltierSerialPort3 = new TeTechPeltier(HostProxy) { Parameters = new PeripheralParameters(3) };
            peripheralRegistry.Add(m_TeTechPeltierSerialPort3.Name, m_TeTechPeltierSerialPort3);
            m_GripperSerialPort4 = new PeakServoGripper(HostProxy) { Parameters = new PeripheralParameters(4) };
            peripheralRegistry.Add(m_GripperSerialPort4.Name, m_GripperSerialPort4);
            m_BigBearOrbitalShakerSerialPort5 = new BigBearOrbitalShaker(HostProxy) { Parameters = new PeripheralParameters(5) };
            peripheralRegistry.Add(m_BigBearOrbitalShakerSerialPort5.Name, m_BigBearOrbitalShakerSerialPort5);
        }

        #region IValidate Members

        /// <summary>
        /// Validate the functional instance
        /// </summary>
        public void Validate()
        {
            if (Proxy == null) { throw new ArgumentException("Missing active instrument proxy", "Proxy"); }
            Proxy.Validate();
        }

        #endregion Validate

        #region IComponent Members

        /// <summary>
        /// Go to sleep mode (on hold)
        /// </summary>
        public void Sleep(params object[] Parameters)
        {
            // Locking on the instance keeps the fan-out calls of this class from interleaving with
            // each other. An exception from one peripheral leaves the loop, so the peripherals
            // after it are not called.
            lock (this)
            {
                foreach (var peripheral in peripheralRegistry.Values)
                {
                    peripheral.Sleep(Parameters);
                }
            }
        }

        /// <summary>
        /// Shutdown the functional instance
        /// </summary>
        public void Shutdown()
        {
            lock (this)
            {
                foreach (var peripheral in peripheralRegistry.Values)
                {
                    peripheral.Shutdown();
                }
            }
        }

        #endregion Methods

        #region Properties
        /// <summary>
        /// Specifies whether invalid inputs, validation failures and runtime errors should be handled (swallowed) by component or delegated to its parent
        /// </summary>
        public ComponentErrorHandling ErrorHandling { get; set; }

        /// <summary>
        /// Indexer returning peripheral instance based on its identifier.
        /// </summary>
        /// <param name="IdPeripheral">Peripheral identifier.</param>
        public IPeripheral this[IPeripheralID IdPeripheral]
        {
            get
            {
                IPeripheral peripheral;
                // Lookup is by name only. An unknown name yields null rather than an exception, so
                // callers must check the result.
                if (peripheralRegistry.TryGetValue(IdPeripheral.Name, out peripheral))
                {
                    return peripheral;
                }

                return null;
            }
        }

       

        #endregion

        #region IInitializable Members

        public void Initialize()
        {
            lock (this)
            {
                foreach (var peripheral in peripheralRegistry.Values)
                {
                    peripheral.Initialize();
                }
            }

        }

        #endregion

        #region IFlowControl Members

        public void Abort()
        {
            lock (this)
            {
                foreach (var peripheral in peripheralRegistry.Values)
                {
                    peripheral.Abort();
                }
            }
        }

        public void Pause(int MSec)
        {
            lock (this)
            {
                // Subscribers hear of the pause, with the duration as context, before any
                // peripheral is paused. The null check skips raising when nobody has subscribed.
                if (OnPaused != null) OnPaused(MSec);

                foreach (var peripheral in peripheralRegistry.Values)
                {
                    peripheral.Pause(MSec);
                }
            }
        }

        public void Pause()
        {
            lock (this)
            {
                // The parameterless overload raises OnPaused with a null context in place of a
                // duration.
                if (OnPaused != null) OnPaused(null);

                foreach (var peripheral in peripheralRegistry.Values)
                {
                    peripheral.Pause();
                }
            }
        }

        public void Continue()
        {
            lock (this)
            {
                // Continue raises no event; only the Pause overloads notify OnPaused subscribers.
                foreach (var peripheral in peripheralRegistry.Values)
                {
                    peripheral.Continue();
                }
            }
        }

        public event FlowControlHandler OnPaused;

        #endregion
    }
}

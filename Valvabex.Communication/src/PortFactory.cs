using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;

using log4net;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    /// <summary>
    /// Static class responsible for registering and exposing all available communication paths and configurations
    /// </summary>
    /// <example>
    /// <code source="Valvabex.Communication.Test/cs/Repository/TestRepository.cs" region="Port" />
    /// </example>
    public static class PortFactory
    {
        /// <summary>
        /// Static registry of ports. DefaultPorts holds discovered and built-in ports, UserPorts
        /// holds ports added through Register.
        /// </summary>
        static ILog m_Log = Valvabex.Generics.Log.Initialize();

        internal static object AccessLock;
        internal static Dictionary<string, IPort> DefaultPorts;
        internal static Dictionary<string, IPort> UserPorts;

        static PortFactory()
        {
            AccessLock = new object();
            DefaultPorts = new Dictionary<string, IPort>();
            UserPorts = new Dictionary<string, IPort>();
            Populate();
        }

        /// <summary>
        /// Populates the factory repository with Port instances.
        /// </summary>
        private static void Populate()
        {
            // Serial ports
            foreach (string deviceName in SerialPort.GetPortNames())
                if (!DefaultPorts.ContainsKey(deviceName))
                    DefaultPorts.Add(deviceName, new PortSerial(new PortSerialParameters(deviceName)));

            // Loopback port
            if (!DefaultPorts.ContainsKey("NULL"))
                DefaultPorts.Add("NULL", new PortLoopback());

            // Sim port
            if (!DefaultPorts.ContainsKey("PortSim"))
                DefaultPorts.Add("PortSim", new PortSim());

            // Constructing PortTcp does not connect; the connection is made only on Open.
            if (!DefaultPorts.ContainsKey("TCP"))
                DefaultPorts.Add("TCP", new PortTcp());
        }

        /// <summary>
        /// Rebuilds the factory repository and sets default communication parameters.
        /// </summary>
        public static void Refresh([NotNull] string path)
        {
            // Path is used as the USB device path; a blank path throws before any repository
            // change.
            Valvabex.Generics.Validations.NotNullNorWhiteSpace(path, "Invalid device path");

            lock (AccessLock)
            {
                // Instruments
                try
                {
                    // Any existing entry with the same name is replaced, so Refresh can be
                    // repeated for the same device.
                    PortUSBHIDParameters prim = new PortUSBHIDParameters(9157, 1, path, false);
                    PortUSBHID primHidPort = new PortUSBHID(prim);
                    if (DefaultPorts.ContainsKey(primHidPort.Name))
                        DefaultPorts.Remove(primHidPort.Name);

                    DefaultPorts.Add(primHidPort.Name, primHidPort);
                    m_Log.DebugFormat("Added default port '{0}'", primHidPort.Name);

                }
                catch (Exception ex)
                {
                    // USB failures are logged and swallowed; the lookup that called Refresh then
                    // simply finds nothing.
                    m_Log.WarnFormat("USB initialization failure - '{0}'", ex.Message);
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Default ports take priority over user ports with the same name.
        /// </summary>
        private static bool TryGetValue(string PortName, out IPort ToGet)
        {
            // Does it exist in the cache?
            if (!DefaultPorts.TryGetValue(PortName, out ToGet) && !UserPorts.TryGetValue(PortName, out ToGet))
                // No, then see if we can fetch it?
                Refresh(PortName);

            // Was it found?
            if (DefaultPorts.TryGetValue(PortName, out ToGet))
            {
                // Yes, was it cloneable (virtual)?
                if (ToGet.Attributes.HasFlag(PortAttributes.Virtual))
                {
                    // Yes, so return new instance of virtual port
                    ToGet = (IPort)Activator.CreateInstance(ToGet.GetType());
                }
                // Virtual ports come back as a new instance each time, so callers never share a
                // loopback or simulator state.
                return true;
            }

            // Was it a registered instrument?
            return UserPorts.TryGetValue(PortName, out ToGet);
        }

        /// <summary>
        /// Register an instrument/port for communications and management.
        /// </summary>
        /// <param name="Available">Instrument to register</param>
        public static void Register(IPort Available, bool ReRegister = true)
        {
            lock (AccessLock)
            {
                m_Log.DebugFormat("Port '{0}' registered", Available.Name.Trim());

                if (ReRegister && UserPorts.ContainsKey(Available.Name))
                    UserPorts.Remove(Available.Name);

                // The key is trimmed here, but the remove check above uses the untrimmed name, so
                // a name with spaces can throw on a duplicate add.
                UserPorts.Add(Available.Name.Trim(), Available);
            }
        }

        /// <summary>
        /// Unregister an instrument/port from communications and management.
        /// </summary>
        /// <param name="Unavailable">Instrument to unregister</param>
        public static void Unregister(IPortID Unavailable)
        {
            lock (AccessLock)
            {
                m_Log.DebugFormat("Port '{0}' unregistered", Unavailable.Name.Trim());
                UserPorts.Remove(Unavailable.Name.Trim());
            }
        }

        /// <summary>
        /// Get an instrument/port by a given the device name.
        /// Supports NXXX, USB Instrument, Port Serial and stream ports 'COM1', 'COM2', etc... 
        /// </summary>
        /// <param name="PortName">Known instrument/port name</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        /// <exception cref="TimeoutException"></exception>
        /// <returns>Instrument/port</returns>
        /// <example>
        /// <code source="Valvabex.Communication.Test/cs/Repository/TestRepository.cs" region="Port" />
        /// </example>
        public static IPort GetByName([NotNull] string PortName)
        {
            // One lock covers lookup, recovery and opening, so two callers cannot open the same
            // port at once.
            lock (AccessLock)
            {
                // Aim for true instrument names...
                Valvabex.Generics.Validations.NotNullNorWhiteSpace(PortName, "Invalid device path");
                PortName = PortName.Trim();
               
                // Try to load the available device
                IPort Hardware;
                if (! TryGetValue(PortName, out Hardware))
                    throw new System.IO.FileNotFoundException("Device not found; is it turned off or disconnected?");

                // A faulted port is closed and reset before reuse rather than handed back broken.
                if (Hardware.Status.HasFlag(PortStatus.Faulted))
                {
                    Hardware.Close();
                    Hardware.Reset(true);
                }

                // Reset instrument
                if (!Hardware.Status.HasFlag(PortStatus.Initialized))
                {
                    Hardware.Initialize();
                    // Initialization failure raises an error here instead of leaving a half-ready
                    // port.
                    Valvabex.Generics.Validations.IsTrue(Hardware.Status.HasFlag(PortStatus.Initialized), string.Format("Port {0} failed to initialize", Hardware.Name), true);
                }

                // Configure instrument
                if (!Hardware.Status.HasFlag(PortStatus.Opened))
                {
                    // Open instrument
                    Hardware.Open();
                }

                // Every lookup flushes the port, dropping anything buffered before the caller
                // starts.
                Hardware.Flush();

                return Hardware;
            }
        }
    }
}

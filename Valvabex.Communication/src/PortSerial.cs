/*
 * Drives an RS-232 port through System.IO.Ports.SerialPort. The constructor runs Initialize, which
 * builds the SerialPort, hooks its events and then calls Configure to copy the parameter set onto
 * it. Write opens the port on demand, sends the packet and blocks until the data handler has
 * passed each received line to OnFrameReceived and signalled, or until ReadTimeout passes. Status
 * is a flag set, so Initialized, Configured and Opened build up, and any failure adds Faulted and
 * rethrows. Close disposes the SerialPort and clears Status, so Initialize must run again before
 * Configure's Initialized check can pass.
 */
using System;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.IO;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    /// <summary>
    /// Serial Port IO over RS-232. Multiple DLL's and legacy code are dependent on
    /// functionality present in the serial IO; to maintain all capabilities, this class
    /// provides both original low function API and broader API present in the IPort interface
    /// </summary>
    public class PortSerial : Port
    {
        /// <summary>
        /// Receiving buffer as the device returns results to computer
        /// </summary>
        private MemoryStream m_DataStream = new MemoryStream();

        /// <summary>
        /// Initialize replaces this reference and Close sets it to null; it is volatile because the
        /// event handlers read it on other threads.
        /// </summary>
        private volatile System.IO.Ports.SerialPort m_SerialPort;

        /// <summary>
        /// OnDataReceived sets this after reading a batch of lines, and Write waits on it. A signal
        /// set while no Write is waiting stays set and releases the next wait at once.
        /// </summary>
        private volatile AutoResetEvent m_WaitOnDataReceived = new AutoResetEvent(false);

        /// <summary>
        /// Uses a default parameter set.
        /// </summary>
        public PortSerial()
            : this(new PortSerialParameters())
        {
        }

        /// <summary>
        /// Because Initialize runs here, a new instance already holds a configured but closed
        /// SerialPort, or the constructor throws.
        /// </summary>
        public PortSerial(PortSerialParameters Parameters)
            : base(Parameters)
        {
            Initialize();
        }

        /// <summary>
        /// Initializes the remaining state for the port
        /// </summary>
        public override void Initialize()
        {
            // Locking the instance serializes Initialize with Write, which takes the same lock.
            lock (this)
            {
                try
                {
                    Logger.DebugFormat("Initializing {0} with {1}", Parameters["Name"], Parameters);

                    // An already initialized instance with a live port is left alone, keeping its
                    // port and event subscriptions.
                    if (Status.HasFlag(PortStatus.Initialized) && m_SerialPort != null)
                    {
                        return;
                    }

                    // Every flag is cleared, Faulted and Configured included, so a faulted or
                    // closed instance can be rebuilt from scratch.
                    Status = PortStatus.Unset;
                    StatusIO = PortStatusIO.Unset;

                    m_SerialPort = new SerialPort();

                    m_SerialPort.DataReceived += OnDataReceived;
                    m_SerialPort.ErrorReceived += OnErrorReceived;

                    Status |= PortStatus.Initialized;

                    // Configure must come after the Initialized flag, because it checks that flag
                    // first.
                    Configure();
                }
                catch(Exception ex)
                {
                    Logger.ErrorFormat("Initialization Failure - {0}", ex);

                    Status |= PortStatus.Faulted;

                    throw;
                }
            }
        }

        public override void Configure()
        {
            try
            {
                // Initialize must have run first.
                Validations.IsTrue(Status.HasFlag(PortStatus.Initialized), "Port is uninitialized, initialize first");

                Parameters.Validate();

                Logger.DebugFormat("Port {0} Configuration: {1}", Parameters["Name"].AsString, Parameters);

                // SerialPort settings can only be changed while it is closed. Open avoids this
                // throw by calling Configure only when the Configured flag is missing.
                if (Validations.NotNull(m_SerialPort, "Port").IsOpen)
                {
                    throw new InvalidOperationException("Port is open, close it first");
                }

                // Each setting is applied only when its key is present; a missing key leaves the
                // SerialPort's default.
                if (Parameters.ContainsKey("Name"))
                {
                    m_SerialPort.PortName = Parameters["Name"].AsString;
                }

                if (Parameters.ContainsKey("Baud"))
                {
                    m_SerialPort.BaudRate = Parameters["Baud"].AsInt;
                }

                if (Parameters.ContainsKey("Parity"))
                {
                    m_SerialPort.Parity = Parameters["Parity"].AsEnumOf<Parity>();
                }

                if (Parameters.ContainsKey("DataBits"))
                {
                    m_SerialPort.DataBits = Parameters["DataBits"].AsInt;
                }

                if (Parameters.ContainsKey("StopBits"))
                {
                    m_SerialPort.StopBits = Parameters["StopBits"].AsEnumOf<StopBits>();
                }

                if (Parameters.ContainsKey("Handshake"))
                {
                    m_SerialPort.Handshake = Parameters["Handshake"].AsEnumOf<Handshake>();
                }

                if (Parameters.ContainsKey("ReadTimeout"))
                {
                    // The TimeSpan is truncated to whole milliseconds: 2.5 s gives 2500, and 0.9
                    // ms gives 0.
                    m_SerialPort.ReadTimeout = (int)Parameters["ReadTimeout"].AsValueTypeOf<TimeSpan>().TotalMilliseconds;
                }

                if (Parameters.ContainsKey("WriteTimeout"))
                {
                    m_SerialPort.WriteTimeout = (int)Parameters["WriteTimeout"].AsValueTypeOf<TimeSpan>().TotalMilliseconds;
                }

                Status |= PortStatus.Configured;
            }
            catch(Exception ex)
            {
                Logger.Error("Configuration Failure", ex);

                Status |= PortStatus.Faulted;

                throw;
            }
        }

        public override void Open()
        {
            try
            {
                if (!Status.HasFlag(PortStatus.Configured))
                {
                    Configure();
                }

                // A port that is already open is closed and reopened, so Open always starts a
                // fresh connection.
                if (Validations.NotNull(m_SerialPort, "Port").IsOpen)
                {
                    m_SerialPort.Close();
                }
                
                if (!m_SerialPort.IsOpen)
                {
                    m_SerialPort.Open();

                    Validations.IsTrue(m_SerialPort.IsOpen, "Failed to open port");
                }

                // Idle marks the port ready for Write.
                StatusIO = PortStatusIO.Idle;

                Status |= PortStatus.Opened;
            }
            catch
            {
                Status |= PortStatus.Faulted;

                throw;
            }
        }

        public override void Close()
        {
            try
            {
                // Does nothing unless the Opened flag is set.
                if (!Status.HasFlag(PortStatus.Opened))
                {
                    return;
                }

                if (m_SerialPort != null)
                {
                    // The handlers are removed before the port is disposed; Initialize subscribes
                    // again on a new port.
                    m_SerialPort.DataReceived -= OnDataReceived;
                    m_SerialPort.ErrorReceived -= OnErrorReceived;

                    m_SerialPort.Close();
                    m_SerialPort.Dispose();
                    m_SerialPort = null;

                    // Blocks the calling thread for CooloffTimeout after the port is released.
                    Thread.Sleep(Parameters["CooloffTimeout"].AsValueTypeOf<TimeSpan>());
                }

                // Resetting to Unset drops Initialized and Configured along with Opened.
                Status = PortStatus.Unset;
                StatusIO = PortStatusIO.Unset;
            }
            catch
            {
                Status |= PortStatus.Faulted;

                throw;
            }
        }

        internal override void Write(Packet ToWrite)
        {
            try
            {
                // Holding this lock through the wait below allows only one request to be in
                // flight.
                lock (this)
                {
                    if (!Status.HasFlag(PortStatus.Opened))
                    {
                        // Opens the port lazily on the first write.
                        Open();
                    }

                    Validations.NotNull(m_SerialPort, "Port");

                    StatusIO = PortStatusIO.Sending;

                    if (m_SerialPort.IsOpen)
                    {
                        // Outgoing text uses the port's Encoding, while OnDataReceived decodes
                        // replies as ASCII.
                        byte[] data = m_SerialPort.Encoding.GetBytes(ToWrite.Buffer);
                        m_SerialPort.Write(data, 0, data.Length);

                        // Waits for OnDataReceived to signal. On timeout the IOException reaches
                        // the catch below, which marks the port Faulted; StatusIO stays at
                        // Sending.
                        if (!m_WaitOnDataReceived.WaitOne(Parameters["ReadTimeout"].AsValueTypeOf<TimeSpan>()))
                        {
                            throw new IOException("Device IO failure");
                        }
                    }

                    StatusIO = PortStatusIO.Idle;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                Status |= PortStatus.Faulted;

                throw;
            }
        }

        /// <summary>
        /// Name is stored under the same "Name" key that Configure uses for the port name.
        /// </summary>
        public override string Name
        {
            get
            {
                return Parameters["Name"].AsString;
            }
            protected set
            {
                Parameters.AddAsParameter("Name", value);
            }
        }

        /// <summary>
        /// Fixed kind string for every serial port.
        /// </summary>
        public override string ClassName
        {
            get
            {
                return "COM";
            }
        }

        /// <summary>
        /// Returns the base InitParameters, the set passed to the constructor.
        /// </summary>
        public override PortParameters Parameters
        {
            get
            {
                return InitParameters;
            }
        }

        /// <summary>
        /// Runs on the SerialPort's event thread.
        /// </summary>
        private void OnDataReceived(object Sender, SerialDataReceivedEventArgs Args)
        {
            try
            {
                // It locks the port object and not the instance, because Write holds the instance
                // lock while it waits for the signal set below.
                lock (m_SerialPort)
                {
                    Validations.NotNull(m_SerialPort, "Port");

                    // Reads whole lines while bytes remain. ReadLine blocks until a NewLine
                    // arrives; a ReadTimeout there lands in the catch, and no signal is sent.
                    while (m_SerialPort.BytesToRead > 0 && m_SerialPort.IsOpen)
                    {
                        // ReadLine strips the NewLine, and each line becomes one frame.
                        byte[] buffer = Encoding.ASCII.GetBytes(m_SerialPort.ReadLine());

                        OnFrameReceived(buffer, 0, buffer.Length);
                    }
                }

                // The signal is set once, after all pending lines have been delivered.
                m_WaitOnDataReceived.Set();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                // Not rethrown: nothing on the serial event thread would catch it and the process
                // would end. The waiting Write times out and fails with its IOException.
                Status |= PortStatus.Faulted;
            }
        }

        /// <summary>
        /// Only marks the port Faulted; it neither closes the port nor signals a waiting Write,
        /// which then runs to its timeout.
        /// </summary>
        private void OnErrorReceived(object Sender, SerialErrorReceivedEventArgs Args)
        {
            Logger.Error("Serial port error: " + Args.EventType.ToString());

            Status |= PortStatus.Faulted;
        }

        /// <summary>
        /// Discards buffered input; does nothing when there is no port object.
        /// </summary>
        public override void Flush()
        {
            if (m_SerialPort != null)
            {
                m_SerialPort.ReadExisting();
            }
        }
    }
}

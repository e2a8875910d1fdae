/*
 * Talks to a local TCP service on port 60088. Write sends each packet's buffer and flushes, and a
 * background thread reads newline-terminated replies and raises each one as a received frame.
 * Write calls Open when needed, and Open returns early while a client exists. Close tears down the
 * streams and client so a later Open reconnects. Failures in Open, Close or Write set Faulted and
 * rethrow, which GetByName answers by closing and resetting the port.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

using Valvabex.Generics;
using System.Text;

namespace Valvabex.Communication
{
    public class PortTcp : Port
    {
        public const int PortNumber = 60088;
        
        TcpClient m_tcpClient;
        StreamWriter m_writer;
        StreamReader m_reader;
        NetworkStream m_stream;
        bool m_keepReading;

        /// <summary>
        /// Runs on the reader thread until Close clears m_keepReading or the stream ends. ReadLine
        /// strips the line terminator, and a null line means the remote side closed. Any exception,
        /// including one caused by Close shutting the streams, ends the loop and is only logged.
        /// </summary>
        void Process()
        {
            try
            {
                while (m_keepReading)
                {
                    string response = m_reader.ReadLine();
                    if (response == null)
                        break;

                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(response);
                    OnFrameReceived(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Tcp port read error " + ex.Message);
            }
        }

        public PortTcp()
            : base(new PortParameters())
        {
            Name = "TCP";
            // Initializing here means a new instance already carries Initialized, so GetByName
            // goes straight on to Open.
            Initialize();
        }

        #region Port Members

        public override void Initialize()
        {
            lock (this)
            {
                Logger.DebugFormat("Initializing Tcp port");
                                
                // We only need to initialize once
                if (Status.HasFlag(PortStatus.Initialized))
                    return;

                // Status is reset before Initialized is set, so earlier flags are dropped. Later
                // calls return above without changing anything.
                Status = PortStatus.Unset;
                StatusIO = PortStatusIO.Unset;
                Status |= PortStatus.Initialized;
            }
        }

        public override void Configure()
        {
            Status |= PortStatus.Configured;
        }

        public override void Open()
        {
            try
            {
                if (!Status.HasFlag(PortStatus.Configured))
                    Configure();

                // A client kept from an earlier Open makes this return without starting another
                // reader thread or changing the status.
                if (m_tcpClient != null)
                    return;

                m_tcpClient = new TcpClient("127.0.0.1", PortNumber);

                m_stream = m_tcpClient.GetStream();
                m_writer = new StreamWriter(m_stream);
                m_reader = new StreamReader(m_stream);

                m_keepReading = true;
                Thread reader = new Thread(Process);
                reader.Name = "threadTcpRead";
                reader.Start();
                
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
                // Clearing the flag first stops the reader loop. Closing the streams then ends any
                // pending read by a failure or a null line.
                m_keepReading = false;
                if (m_reader != null)
                {
                    m_reader.Close();
                }

                if(m_writer != null)
                {
                    m_writer.Close();
                }

                if (m_tcpClient != null)
                {
                    m_tcpClient.Close();
                }

                m_reader = null;
                m_writer = null;
                m_tcpClient = null;

                // Unset also clears Initialized, so GetByName calls Initialize again before
                // reopening.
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
                lock
                (this)
                {
                    // Opening here lets a closed port reconnect on its next write.
                    if (!Status.HasFlag(PortStatus.Opened))
                        Open();

                    StatusIO = PortStatusIO.Sending;
                    // The buffer goes out unchanged, and no line terminator is added here.
                    m_writer.Write(ToWrite.Buffer);
                    m_writer.Flush();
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

        #endregion

        #region Public Members

        public override string Name
        {
            get
            {
                // The name is stored in the parameter set under "Name", so the constructor's
                // assignment also records it there.
                return Parameters["Name"].AsString;
            }
            protected set
            {
                Parameters.AddAsParameter("Name", value);
            }
        }

        public override string ClassName
        {
            get { return "TCP"; }
        }

        public override PortParameters Parameters
        {
            get { return InitParameters; }
        }

        public override void Flush()
        {

        }
        #endregion
    }
}

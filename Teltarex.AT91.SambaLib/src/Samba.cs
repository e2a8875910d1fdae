using System;
using System.IO.Ports;
using System.Threading;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Drives the boot monitor's text command protocol over one serial or USB port; commands are
    /// ASCII with hex operands and end in '#'.
    /// </summary>
    class Samba
    {
        //constructor
        internal Samba(string _port)
        {
            // Only the name is stored; the port itself is created anew by every OpenConnection
            // call.
            portName = _port;
        }

        //properties
        internal string PortName
        {
            get { return portName; }
        }

        internal ConnectionTechnology ConnectionTech
        {
            get { return connectionTech; }
            set { connectionTech = value; }
        }

        internal bool IsConnected
        {
            // Reads the current port object, which OpenConnection replaces, so this reflects the
            // most recently opened port.
            get { return port.IsOpen; }
        }

        /// <summary>
        /// Writes a word to the memory
        /// </summary>        
        internal void WriteWord(uint addr, uint value)
        {
            // The word command needs a word-aligned address; 0x1002 is rejected, 0x1004 is
            // accepted.
            if (addr % 4 != 0)
                throw new ArgumentOutOfRangeException(string.Format("Address: 0x{0:X8}", addr), "Write word address is not on a word boundary");

            // Address and value are sent as eight hex digits, for example address 0x200 and value
            // 0x1F become "W00000200,0000001F#".
            string command = string.Format("W{0},{1}#", addr.ToString("X8"), value.ToString("X8"));

            DebugWriteLine(command);

            port.Write(command);
        }

        /// <summary>
        /// Writes a byte to the memory using samba
        /// </summary>        
        private void WriteByte(uint addr, byte value)
        {
            // Unaligned head and tail bytes of WriteDataWordByWord go through this byte command.
            string command = string.Format("O{0},{1}#", addr.ToString("X8"), value.ToString("X2"));

            DebugWriteLine(command);

            port.Write(command);
        }

        /// <summary>
        /// Writes the page buffer
        /// </summary>        
        internal void WritePageBuffer(uint addr, byte[] page)
        {
            // USB takes the whole page as one batched write; other links send one command per
            // word.
            if (connectionTech == ConnectionTechnology.USB)
            {
                WritePageBufferFast(addr, page);
            }
            else
            {
                WritePageBufferWordByWord(addr, page);
            }
        }

        /// <summary>
        /// Every word command of the page is joined into one string and sent in a single port
        /// write, so the device sees them back to back.
        /// </summary>
        private void WritePageBufferFast(uint addr, byte[] page)
        {
            byte[] word = new byte[4];
            System.Text.StringBuilder commandBuilder = new System.Text.StringBuilder();

            // Steps four bytes at a time, so the page length is expected to be a multiple of four;
            // a shorter final chunk would overrun in Array.Copy.
            for (int i = 0; i < page.Length; i += 4)
            {
                Array.Copy(page, i, word, 0, word.Length);

                // BitConverter follows host byte order, so on a little-endian host bytes 01 02 03
                // 04 are sent as 04030201.
                string command = string.Format("W{0},{1}#", (addr + (uint)i).ToString("X8"), (BitConverter.ToUInt32(word, 0)).ToString("X8"));

                commandBuilder.Append(command);
            }

            DebugWriteLine(commandBuilder.ToString());
            port.Write(commandBuilder.ToString());
        }

        private void WritePageBufferWordByWord(uint addr, byte[] page)
        {
            byte[] word = new byte[4];

            for (int i = 0; i < page.Length; i += 4)
            {
                Array.Copy(page, i, word, 0, word.Length);
                WriteWord(addr + (uint)i, BitConverter.ToUInt32(word, 0));
            }
        }

        /// <summary>
        /// Writes the data. This method detects the port type and writes data accordingly.
        /// </summary> 
        internal void WriteData(byte[] data, uint addr)
        {
            // DBGU goes word by word because the monitor there does not take raw binary; every
            // other technology goes through the send command.
            if (connectionTech == ConnectionTechnology.DBGU)
            {
                WriteDataWordByWord(data, addr);
            }
            else
            {
                WriteDataFast(data, addr);
            }
        }

        /// <summary>
        /// Writes the data using bulk transfer (USB ports) or XModem (DBGU). 
        /// </summary>  
        private void WriteDataFast(byte[] data, uint addr)
        {
            string command = string.Format("S{0},{1}#", addr.ToString("X8"), data.Length.ToString("X8"));

            DebugWriteLine(command);

            // The send command announces address and length before the payload, so the length must
            // equal exactly the bytes that follow.
            port.Write(command);

            // Short pause between the command and the payload stream.
            Thread.Sleep(1);

            switch (connectionTech)
            {
                case ConnectionTechnology.USB:

                    port.Write(data, 0, data.Length);

                    break;

                case ConnectionTechnology.DBGU:

                    WriteXModem(data);

                    break;

                default:

                    throw new SambaException("Fast Write is not possible on unknown connection");
            }
        }

        /// <summary>
        /// Writes the data using word-by-word transfer. This method is used for the
        /// DBGU port which the Samba program can't handle for binary data exchange.
        /// </summary> 
        private void WriteDataWordByWord(byte[] data, uint addr)
        {
            port.DiscardInBuffer();
            port.DiscardOutBuffer();

            // Rounds up to the next word boundary; addr 0x1002 gives targetAddr 0x1004 and two
            // head bytes.
            uint targetAddr = (uint)Math.Ceiling(addr / 4.0) * 4;
            // Capped by data length so a block smaller than the gap is written entirely as bytes.
            uint initialUnalignedSize = (uint)Math.Min(targetAddr - addr, data.Length);
            uint i = 0;

            // write byte-by-byte until addr is on a word boundary
            while (i < initialUnalignedSize)
            {
                WriteByte(addr + i, data[i]);
                i++;
            }

            // write the dword-long chunks
            while (data.Length - i >= 4)
            {
                // Progress is reported about every sixteen words, not on each one.
                if (i % 64 == 0)
                    SendStatusMessage("Writing word at " + i.ToString()); 

                WriteWord(addr + i, BitConverter.ToUInt32(data, (int)i));

                i += 4;
            }

            // write the remaining bytes which don't form a whole dword
            while (i < data.Length)
            {
                WriteByte(addr + i, data[i]);
                i++;
            }

            DebugWriteLine(string.Format("Total Bytes Written Word-By-Word: {0}", i));
        }

        /// <summary>
        /// Reads one word
        /// </summary>   
        internal uint ReadWord(uint addr)
        {
            // Same word-alignment rule as WriteWord.
            if (addr % 4 != 0)
                throw new ArgumentOutOfRangeException(string.Format("Address: 0x{0:X8}", addr), "Read word address is not on a word boundary");

            uint word = 0;
            string command = string.Format("w{0},4#", addr.ToString("X8"));

            DebugWriteLine("Read Word At Addr: " + command);

            // Stale bytes are dropped first so the four bytes read next belong to this request.
            port.DiscardOutBuffer();
            port.DiscardInBuffer();

            port.Write(command);

            // Throws TimeoutException if four bytes are not buffered within the short wait window.
            WaitForData(4);

            byte[] word_bytes = new byte[4];
            int num_of_read_bytes = port.Read(word_bytes, 0, 4);

            if (num_of_read_bytes != 4)
                throw new SambaException(string.Format("Samba Read Error: 4 Bytes Requested, {0} Bytes Read", num_of_read_bytes));

            // Reply bytes are turned into a word with host byte order, mirroring the write path.
            word = BitConverter.ToUInt32(word_bytes, 0);

            DebugWriteLine("Word Read: " + word.ToString("X8"));

            return word;
        }

        /// <summary>
        /// Reads the data. This method detects the port type and writes data accordingly.
        /// </summary>  
        internal byte[] ReadData(uint addr, uint size)
        {
            if (connectionTech == ConnectionTechnology.DBGU)
            {
                return ReadDataWordByWord(addr, size);
            }
            else
            {
                return ReadDataFast(addr, size);
            }
        }

        /// <summary>
        /// Reads the data using bulk transfer (USB ports) or XModem (DBGU).
        /// </summary>  
        private byte[] ReadDataFast(uint addr, uint size)
        {
            port.DiscardInBuffer();
            port.DiscardOutBuffer();

            byte[] data = new byte[size];

            uint numOfBytesToRead = size;

            // For the USB the samba program only responds on multiples of
            // 32bits and any initial non-32bit offsets won't be respected.
            // To remedy this, we request 1st a single byte (so that the offsets
            // are respected and then we request 32-bits.
            if (connectionTech == ConnectionTechnology.USB && size > 32)
            {
                String nByteCmd = string.Format("o{0},#", addr.ToString("X8"));

                DebugWriteLine(string.Format("Read Byte: {0}", nByteCmd));

                port.Write(nByteCmd);

                // After the prefix byte the range request starts one byte later and is one byte
                // shorter, while numOfBytesToRead still holds the full count to collect.
                addr++;
                size--;
            }

            String rawDataCmd = string.Format("R{0},{1}#", addr.ToString("X8"), size.ToString("X8"));

            DebugWriteLine(string.Format("Read Data Range: {0}", rawDataCmd));

            port.Write(rawDataCmd);

            switch (connectionTech)
            {
                case ConnectionTechnology.USB:

                    // Reads the original total size, which covers the prefix byte plus the range.
                    ReadBinary(numOfBytesToRead, ref data);

                    break;

                case ConnectionTechnology.DBGU:

                    ReadXModem(numOfBytesToRead, ref data);

                    break;

                default:

                    throw new SambaException("Fast Read is not possible on unknown connection");
            }

            // Reports the array length, which matches the requested size on both paths.
            DebugWriteLine(string.Format("Total Bytes Read: {0}", data.Length));

            return data;
        }

        private byte[] ReadDataWordByWord(uint addr, uint size)
        {
            port.DiscardInBuffer();
            port.DiscardOutBuffer();

            System.Collections.Generic.List<byte> data = new System.Collections.Generic.List<byte>();
            // Byte offset of addr inside its word; addr 0x1006 gives 2 and reads start at 0x1004.
            uint initialByteOffset = (addr - 4 * (addr / 4));

            addr -= initialByteOffset;

            uint i = 0;

            // Whole words are read until offset plus size is covered; offset 2 and size 5 read two
            // words, 8 bytes.
            while (i < size + initialByteOffset)
            {
                if(i % 64 == 0)
                    SendStatusMessage("Reading word at " + i.ToString());

                data.AddRange(BitConverter.GetBytes(ReadWord(addr + i)));
                i += 4;
            }

            DebugWriteLine(string.Format("Total Bytes Read Word-By-Word: {0}", data.Count));

            // Leading bytes before the requested address are dropped, then the tail is trimmed to
            // exactly size.
            data.RemoveRange(0, (int)initialByteOffset);

            byte[] result = data.ToArray();

            Array.Resize(ref result, (int)size);

            return result;
        }

        /// <summary>
        /// Reads the data using bulk transfer for USB ports
        /// </summary>  
        private void ReadBinary(uint size, ref byte[] data)
        {
            int startIndex = 0;

            while (size > 0)
            {
                // Each chunk is capped at the driver's read buffer size so WaitForData can be
                // satisfied.
                uint readSize = Math.Min(size, (uint)port.ReadBufferSize);

                WaitForData((int)readSize);

                int readBytes = port.Read(data, startIndex, (int)readSize);

                startIndex += readBytes;

                DebugWriteLine(string.Format("Bytes Read From Buffer: {0}", readBytes));

                // A short read aborts the whole transfer rather than retrying.
                if (readBytes != readSize)
                {
                    throw new SambaException(string.Format("Samba Read Error: {0} Bytes Requested, {1} Bytes Read", readSize, readBytes));
                }

                size -= readSize;
            }
        }

        /// <summary>
        /// Reads the data using XModem for DBGU ports
        /// </summary>  
        private void ReadXModem(uint size, ref byte[] data)
        {
            XModem.XModem xmodem = new XModem.XModem(port);

            // The received block size is set by XModem framing, so the result is then resized to
            // the requested count, truncating padding or zero-filling.
            data = xmodem.XModemReceive(true);

            Array.Resize(ref data, (int)size);
        }

        /// <summary>
        /// Writes the data using XModem for DBGU ports
        /// </summary>  
        private void WriteXModem(byte[] data)
        {
            XModem.XModem xmodem = new XModem.XModem(port);

            int ret = xmodem.XmodemTransmit(data, data.Length);

            // A negative return from the transmitter is treated as failure.
            if (ret < 0)
                throw new SambaException("XModem transmission failed");
        }

        /// <summary>
        /// Makes the device jump to the specified address
        /// </summary>   
        internal void Go(uint addr)
        {
            string command = string.Format("G{0}#", addr.ToString("X8"));

            DebugWriteLine(command);

            port.Write(command);
        }

        /// <summary>
        /// Reads the version from the device
        /// </summary>   
        internal string TryGetVersion()
        {
            string command = "V#";

            DebugWriteLine(command);

            System.Text.StringBuilder version = new System.Text.StringBuilder();

            try
            {
                port.Write(command);

                // At least eight bytes must arrive quickly or the TimeoutException is caught and
                // an empty string returned.
                WaitForData(8);

                // Keeps draining while bytes still arrive; the 2 ms pause lets the rest of the
                // reply land.
                while (port.BytesToRead > 0)
                {
                    version.Append(port.ReadExisting());

                    Thread.Sleep(2);
                }
            }
            catch (Exception error)
            {
                DebugWriteLine("Samba version read error: " + error.Message);

                return string.Empty;
            }

            return version.ToString();
        }

        /// <summary>
        /// Blocks until ther expected number of bytes are available in the buffer.
        /// </summary>   
        private void WaitForData(int numberOfBytes)
        {
            // Busy-waits without sleeping, for at most about 50 ms; timing on wall clock time.
            DateTime timeOut = DateTime.Now;

            const int timeOutInMS = 50;

            while (port.BytesToRead < numberOfBytes)
            {
                if ((DateTime.Now - timeOut).TotalMilliseconds > timeOutInMS)
                    throw new TimeoutException(string.Format("Waiting for data to arrive timed out. Bytes available: {0}", port.BytesToRead));
            }
        }

        /// <summary>
        /// Tries to connect to the device and fails if it can't find a
        /// matching device
        /// </summary>  
        internal bool TryConnect()
        {
            // Any open port is closed first so each attempt starts from a fresh port object.
            if (port.IsOpen)
            {
                port.TryClose();
            }

            if (!port.IsOpen)
            {
                if (OpenConnection())
                {
                    Synchronize();

                    // only negotiate auto baud rate if it is DBGU port
                    if (connectionTech != ConnectionTechnology.USB)
                    {
                        // Baud negotiation happens only for non-USB links, after the initial sync.
                        if (TryAutoBaudRate())
                        {
                            SendStatusMessage(string.Format("Auto Baud Rate Negotiated on: {0}", port.PortName));
                        }
                        else
                        {
                            SendStatusMessage(string.Format("Auto Baud Rate Negotiation Failed on {0}", port.PortName));
                        }
                    }

                    // Switching to normal(binary) mode is necessary for USB ports. 
                    // !!!Warning: Calling this command with the DBGU port causes device to reset!!!

                    // Wait 5 ms
                    Thread.Sleep(5);

                    if (TrySwitchToBinaryMode())
                    {
                        SendStatusMessage("SamBa switched to binary mode");
                    }
                    else
                    {
                        SendStatusMessage("Failed to switch to binary mode");
                    }

                    // Need to force close the connection here because otherwise, when the device is not running Samba or
                    // is only running normal bootloader (and not SAM-BA) then reading the version information (TryGetVersion)
                    // does not return correct results. If the port is not properly closed, reopening it does not restore the
                    // correct settings (of control lines, like DTR), so it cannot be properly "re-synchronized" with
                    // device that is expecting to receive something.
                    CloseConnection();

                    // The 100 ms pause after reopening gives the line time to settle before the
                    // version request.
                    OpenConnection();
                    Thread.Sleep(100);

                    string versionInfo = TryGetVersion();

                    SendStatusMessage(string.Format("Samba Version: {0}", (string.IsNullOrEmpty(versionInfo) ? "Failed to Read" : versionInfo)));


                    // if the version info is empty or doesn't contain an "space" then
                    // this port is probably not connected to a samba running device
                    // so we close the connection and return false
                    if (string.IsNullOrEmpty(versionInfo) || versionInfo.IndexOf(' ') < 0)
                    {
                        CloseConnection();

                        return false;
                    }

                    SendStatusMessage("Device Found On " + port.PortName);

                    return true;
                }

                return false;
            }

            // Reached only if the port stayed open after TryClose.
            CloseConnection();

            return false;
        }

        /// <summary>
        /// Synchronizes with the device at the starting of communication
        /// </summary>  
        private void Synchronize()
        {
            // Errors are swallowed; this sync is best effort and its reply is discarded.
            try
            {
                port.DiscardOutBuffer();
                port.DiscardInBuffer();

                port.Write("#");

                port.ReadExisting();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Switches the port to binary mode. This transfer is necessary
        /// for USB but once it's done the device will reset itself when
        /// DBGU port is used.
        /// </summary>  
        private bool TrySwitchToBinaryMode()
        {
            int readBytes = 0;
            byte[] result = new byte[2];

            try
            {
                port.DiscardOutBuffer();
                port.DiscardInBuffer();

                port.Write("N#");

                WaitForData(2);

                readBytes = port.Read(result, 0, 2);
            }
            catch (Exception)
            {

            }

            // The two reply bytes are compared as one little-endian 16-bit value.
            return (readBytes == 2 && BitConverter.ToInt16(result, 0) == 3338);
        }

        /// <summary>
        /// Synchronizes on a baudrate with the samba program on the device.
        /// This is a requirement for DBGU communication.
        /// 
        /// For more information on this protocol @see http://www.cs.cornell.edu/Courses/tahoe/2007sp/pdf/at91-samba.pdf
        /// </summary>  
        private bool TryAutoBaudRate()
        {
            // Bytes are sent one at a time with 10 ms gaps, and a single reply byte of 0x3E counts
            // as success.
            byte[] data = { 0x80, 0x80, 0x23 };
            byte[] resp = new byte[1];
            int delayInMs = 10;

            try
            {
                port.DiscardOutBuffer();

                for (int i = 0; i < data.Length; i++)
                {
                    port.Write(data, i, 1);
                    Thread.Sleep(delayInMs);
                }

                // Any exception leaves resp at zero, so the method returns false.
                port.Read(resp, 0, 1);
            }
            catch (Exception)
            {

            }

            return resp[0] == 0x3E;
        }

        /// <summary>
        /// Just opens the port.
        /// </summary>  
        internal bool OpenConnection()
        {
            // Builds a new port each time; the previous object is not closed here.
            port = new SambaPort();
            port.PortName = portName;

            return port.TryOpen();
        }

        /// <summary>
        /// Just closes the port.
        /// </summary>
        internal void CloseConnection()
        {
            port.TryClose();
        }

        private void DebugWriteLine(string message)
        {
            messageSender.DebugWriteLine(message);
        }

        private void SendStatusMessage(string message)
        {
            messageSender.BroadcastStatus(message);
        }

        //variables
        private ConnectionTechnology connectionTech;
        private String portName = String.Empty;
        private SambaPort port = new SambaPort();

        private MessageBroadcaster messageSender = MessageBroadcaster.Instance;
    }
}

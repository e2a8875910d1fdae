/*
 * Opens a USB loader device by its path through USBIo and keeps the handle and overlapped state in
 * one AsyncIOParams, which every flush, write and read passes on. Open must come before any
 * transfer. Close drops that state, and a later Open starts afresh.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Valvabex.Communication;

namespace Valvabex.Generics.FW.Ports
{
    /// <summary>
    /// Bulk pipe of a USB loader device (overlapped I/O through USBIo); the name is the device path.
    /// </summary>
    public class PortFWUSB : IPortFW
    {
        /// <summary>
        /// Null while the port is closed; IsOpen also reports false when the held handle is
        /// invalid.
        /// </summary>
        AsyncIOParams m_IO;

        /// <summary>
        /// Milliseconds a write or a read may take.
        /// </summary>
        public int Timeout { get; set; } = 2000;

        public string Name { get; set; }

        public bool IsOpen
        {
            get { return m_IO != null && m_IO.handle != null && !m_IO.handle.IsInvalid; }
        }

        public void Open()
        {
            if (IsOpen)
                return;

            // The new state is disposed when USBIo.Open throws, and m_IO is only replaced after
            // success, so a failed Open leaves the port as it was.
            var io = new AsyncIOParams();
            try
            {
                io.handle = USBIo.Open(Name, FileAccess.ReadWrite, true);
            }
            catch
            {
                io.Dispose();
                throw;
            }
            m_IO = io;
        }

        public void Close()
        {
            if (m_IO != null)
                m_IO.Dispose();
            m_IO = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void FlushInputBuffer()
        {
            if (IsOpen)
                USBIo.Cancel(ref m_IO);
        }

        public void FlushOutputBuffer()
        {
            if (IsOpen)
                USBIo.ResetPipe(m_IO.handle, true);
        }

        public void Write(byte[] Buffer, int Offset, int BytesToWrite)
        {
            // The array is pinned so the address handed to USBIo stays fixed until the finally
            // block frees it.
            GCHandle pinned = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            try
            {
                USBIo.Write(ref m_IO, Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, Offset), BytesToWrite, Timeout);
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Waits up to Timeout for data; a read that does not complete is cancelled and gives 0.
        /// </summary>
        public int ReadBytes(byte[] Buffer, int MaxBytesToRead)
        {
            GCHandle pinned = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
            try
            {
                // A count above zero means data was there at once. Otherwise the read is waited
                // for up to Timeout, and it is cancelled when nothing arrives, so the caller sees
                // 0.
                uint read = USBIo.Read(ref m_IO, pinned.AddrOfPinnedObject(), MaxBytesToRead);
                if (read > 0)
                    return (int)read;

                int arrived = USBIo.WaitForReadDataArrival(ref m_IO, Timeout);
                if (arrived <= 0)
                {
                    USBIo.Cancel(ref m_IO);
                    return 0;
                }
                return arrived;
            }
            finally
            {
                pinned.Free();
            }
        }
    }
}

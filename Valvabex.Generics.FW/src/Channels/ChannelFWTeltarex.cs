using System;
using System.Text;
using System.Threading;

using Valvabex.Generics.FW.Devices;
using Valvabex.Generics.FW.Ports;

namespace Valvabex.Generics.FW.Channels
{
    /// <summary>
    /// The chip's embedded loader over a firmware port. Commands are ASCII with hex operands ending
    /// in '#': "W&lt;addr&gt;,&lt;word&gt;#" writes a word, "w&lt;addr&gt;,4#" reads one (4 bytes, little
    /// endian), "S&lt;addr&gt;,&lt;length&gt;#" followed by the bytes loads a flash page. Flash commands
    /// go to the controllers' command registers with the key in the top byte; the status register's
    /// bit 0 tells the controller is ready, bits 2 and 3 report a lock or programming error.
    /// </summary>
    public class ChannelFWTeltarex : IChannelFW
    {
        const uint FlashBase = 0x00100000;
        const int PageSize = 256;
        const int PagesPerController = 1024;
        const int PagesPerLockRegion = 64;
        const uint SetGPNVMCommand = 0x0B;
        const int BootFromFlashGPNVM = 2;

        readonly IDeviceFW m_Device = new DeviceTeltarex();

        public IPortFW Port { get; set; }

        public IDeviceFW Device
        {
            get { return m_Device; }
        }

        public ChannelFWAttributes Attributes { get; set; }

        public event ProgressDelegate OnProgress;

        #region Loader commands

        void Send(string Command)
        {
            byte[] data = Encoding.ASCII.GetBytes(Command);
            Port.Write(data, 0, data.Length);
        }

        void WriteWord(uint Address, uint Value)
        {
            Send(string.Format("W{0:X8},{1:X8}#", Address, Value));
        }

        uint ReadWord(uint Address)
        {
            Send(string.Format("w{0:X8},4#", Address));
            byte[] word = new byte[4];
            int read = 0;
            while (read < word.Length)
            {
                byte[] chunk = new byte[word.Length - read];
                int got = Port.ReadBytes(chunk, chunk.Length);
                if (got <= 0)
                    throw new TimeoutException(string.Format("No answer reading 0x{0:X8}", Address));
                Array.Copy(chunk, 0, word, read, got);
                read += got;
            }
            return BitConverter.ToUInt32(word, 0);
        }

        /// <summary>
        /// Sends a flash command to controller 0 or 1 and waits (up to 10 s) until it is done.
        /// </summary>
        bool FlashCommand(int Controller, uint Command, uint Argument)
        {
            uint fcr = Controller == 0 ? SyntaxFWTeltarex.MC_FCR_EFC0 : SyntaxFWTeltarex.MC_FCR_EFC1;
            uint fsr = Controller == 0 ? SyntaxFWTeltarex.MC_FSR_EFC0 : SyntaxFWTeltarex.MC_FSR_EFC1;

            WriteWord(fcr, (SyntaxFWTeltarex.WriteProtKey << 24) | (Argument << 8) | Command);

            DateTime until = DateTime.Now.AddSeconds(10);
            uint status;
            while (((status = ReadWord(fsr)) & 0x01) == 0)
            {
                if (DateTime.Now > until)
                    return false;
                Thread.Sleep(1);
            }
            return (status & 0x0C) == 0;
        }

        #endregion

        #region IChannelFW

        public bool Probe()
        {
            try
            {
                Port.FlushInputBuffer();
                Send(SyntaxFWTeltarex.InhibitTerminal);
                byte[] discard = new byte[16];
                Port.ReadBytes(discard, discard.Length);

                uint chipID = ReadWord(SyntaxFWTeltarex.ChipIDAddr);
                return chipID != 0 && chipID != 0xFFFFFFFF;
            }
            catch
            {
                return false;
            }
        }

        public bool ToggleLock(bool DoLock)
        {
            uint command = DoLock ? SyntaxFWTeltarex.SetLockBitCommand : SyntaxFWTeltarex.ClearLockBitCommand;
            for (int controller = 0; controller < 2; controller++)
                for (int page = 0; page < PagesPerController; page += PagesPerLockRegion)
                    if (!FlashCommand(controller, command, (uint)page))
                        return false;
            return true;
        }

        public bool EraseAll()
        {
            return FlashCommand(0, SyntaxFWTeltarex.EraseAllCommand, 0)
                && FlashCommand(1, SyntaxFWTeltarex.EraseAllCommand, 0);
        }

        /// <summary>
        /// Writes Data page by page from the start of flash, reporting progress after each page; a
        /// progress listener can stop it.
        /// </summary>
        public bool Program(byte[] Data)
        {
            int pages = (Data.Length + PageSize - 1) / PageSize;
            for (int page = 0; page < pages; page++)
            {
                byte[] buffer = new byte[PageSize];
                Array.Copy(Data, page * PageSize, buffer, 0, System.Math.Min(PageSize, Data.Length - page * PageSize));

                Send(string.Format("S{0:X8},{1:X8}#", FlashBase + (uint)(page * PageSize), PageSize));
                Port.Write(buffer, 0, buffer.Length);

                bool written = FlashCommand(page / PagesPerController, SyntaxFWTeltarex.WritePageCommand, (uint)(page % PagesPerController));

                bool abort = false;
                if (OnProgress != null)
                    OnProgress(written, (double)(page + 1) / pages, "Programming", out abort);
                if (!written || abort)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the general purpose bit that makes the chip boot from flash on its next reset.
        /// </summary>
        public bool QueueBootFromFlash()
        {
            return FlashCommand(0, SetGPNVMCommand, BootFromFlashGPNVM);
        }

        #endregion

        /// <summary>
        /// Identity word of the chip.
        /// </summary>
        public uint ChipID
        {
            get { return ReadWord(SyntaxFWTeltarex.ChipIDAddr); }
        }
    }
}

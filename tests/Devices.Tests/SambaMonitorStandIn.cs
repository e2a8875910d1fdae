/*
 * Emulates a boot monitor on the master side of a pseudo-terminal. A background thread reads
 * bytes, collects them into a command up to '#', records it and executes it. After an S command,
 * the next bytes are taken as raw data for the page latch. Word writes to the flash controller
 * registers program, lock, unlock or erase the emulated flash. Its status register reports ready,
 * lock error, GPNVM and lock bits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Devices.Tests
{
	/// <summary>
	/// Stand-in for an AT91SAM7S256 running the SAM-BA boot monitor over USB: answers the text protocol
	/// (W/w/O/o/S/R/G/V/N/#) on the master side of a pseudo-terminal, with emulated flash, page latch and
	/// flash controller registers (EFC0 mode/command/status).
	/// </summary>
	sealed class SambaMonitorStandIn : IDisposable
	{
		/// <summary>
		/// 256 KB of 256-byte pages gives 1024 pages, so each of the 16 lock regions covers 64
		/// pages.
		/// </summary>
		const uint FlashBase = 0x00100000, FlashSize = 256 * 1024, PageSize = 256, LockRegions = 16;
		const uint Fmr = 0xFFFFFF60, Fcr = 0xFFFFFF64, Fsr = 0xFFFFFF68, ChipIdReg = 0xFFFFF240, UdpState = 0xFFFB0004, ResetCr = 0xFFFFFD00;

		readonly PseudoTerminal pty = new PseudoTerminal();
		readonly Thread thread;
		/// <summary>
		/// The latch is keyed by offset within a page, so bytes written anywhere in flash collect
		/// in one page buffer until a write page command.
		/// </summary>
		readonly Dictionary<uint, byte> latch = new Dictionary<uint, byte>();
		readonly Dictionary<uint, uint> words = new Dictionary<uint, uint>();
		readonly List<byte> pending = new List<byte>();
		uint fmr, locks, gpnvm;
		bool lockError;
		uint sendAddr, sendLeft;
		readonly uint chipId;

		public SambaMonitorStandIn(uint lockedRegions = 0, uint chipId = 0x270B0940)
		{
			this.chipId = chipId;
			locks = lockedRegions;
			// Flash starts erased, with every byte 0xFF.
			for (int i = 0; i < Flash.Length; i++) Flash[i] = 0xFF;
			thread = new Thread(Run) { IsBackground = true, Priority = ThreadPriority.Highest };
			thread.Start();
		}

		public string PortName { get { return pty.SlaveName; } }
		public byte[] Flash { get; } = new byte[FlashSize];
		public uint LockedRegions { get { return locks; } }
		public int Resets { get; private set; }
		public List<string> Commands { get; } = new List<string>();

		void Run()
		{
			var buffer = new byte[4096];
			int n;
			while ((n = pty.Read(buffer)) > 0)
			{
				for (int i = 0; i < n; i++)
				{
					byte b = buffer[i];
					// While an S transfer still has bytes left, each byte is data, even '#'.
					if (sendLeft > 0) { Store(sendAddr++, b); sendLeft--; continue; }
					if (b != '#') { pending.Add(b); continue; }
					string command = Encoding.ASCII.GetString(pending.ToArray());
					pending.Clear();
					lock (Commands) Commands.Add(command);
					Execute(command);
				}
			}
		}

		void Execute(string command)
		{
			// A command that does not start with a letter gets only the '>' prompt back.
			if (command.Length == 0 || !char.IsLetter(command[0])) { Reply(new[] { (byte)'>' }); return; }
			string[] args = command.Substring(1).Split(',');
			// Address and value are hex, and a missing one reads as 0.
			uint a = args[0].Length > 0 ? uint.Parse(args[0], NumberStyles.HexNumber) : 0;
			uint v = args.Length > 1 && args[1].Length > 0 ? uint.Parse(args[1], NumberStyles.HexNumber) : 0;
			switch (command[0])
			{
				case 'N': Reply(new byte[] { 0x0A, 0x0D }); break;
				case 'V': Reply(Encoding.ASCII.GetBytes("v1.9 Stand-in SAM-BA\n\r")); break;
				case 'W': WriteWord(a, v); break;
				case 'O': Store(a, (byte)v); break;
				case 'w': Reply(BitConverter.GetBytes(ReadWord(a))); break;
				case 'o': Reply(new[] { Load(a) }); break;
				case 'R': var data = new byte[v]; for (uint i = 0; i < v; i++) data[i] = Load(a + i); Reply(data); break;
				case 'S': sendAddr = a; sendLeft = v; break;
				case 'G': break;
			}
		}

		void Reply(byte[] data) { pty.Write(data); }

		void WriteWord(uint addr, uint value)
		{
			if (addr == Fcr) { FlashCommand(value); return; }
			if (addr == Fmr) { fmr = value; return; }
			// A reset counts only when the top byte carries the key 0xA5.
			if (addr == ResetCr) { if (value >> 24 == 0xA5) Resets++; return; }
			if (addr >= FlashBase && addr < FlashBase + FlashSize) { var b = BitConverter.GetBytes(value); for (uint i = 0; i < 4; i++) Store(addr + i, b[i]); return; }
			words[addr] = value;
		}

		uint ReadWord(uint addr)
		{
			if (addr == ChipIdReg) return chipId;
			if (addr == UdpState) return 0x2; // USB enumerated
			if (addr == Fmr) return fmr;
			// Reading the status clears the lock error: bit 0 is ready, bit 2 is the lock error,
			// bits 8 and up hold GPNVM and bits 16 and up the lock bits.
			if (addr == Fsr) { uint fsr = 1u | (lockError ? 4u : 0) | (gpnvm << 8) | (locks << 16); lockError = false; return fsr; }
			if (addr >= FlashBase && addr < FlashBase + FlashSize) return BitConverter.ToUInt32(Flash, (int)(addr - FlashBase));
			uint w;
			return words.TryGetValue(addr, out w) ? w : 0;
		}

		// Writes into flash space only fill the page latch; the controller's write page command programs it.
		void Store(uint addr, byte value)
		{
			if (addr >= FlashBase && addr < FlashBase + FlashSize) latch[(addr - FlashBase) % PageSize] = value;
		}

		byte Load(uint addr)
		{
			return addr >= FlashBase && addr < FlashBase + FlashSize ? Flash[addr - FlashBase] : (byte)0;
		}

		void FlashCommand(uint value)
		{
			// Commands need the key 0x5A in the top byte; the page number sits in bits 8 to 23,
			// and page 70, for example, falls in region 70 / 64 = 1.
			if (value >> 24 != 0x5A) return;
			uint arg = (value >> 8) & 0xFFFF;
			uint region = arg / (FlashSize / PageSize / LockRegions);
			switch (value & 0xFF)
			{
				case 0x1:
					// Writing a page in a locked region only sets the lock error and leaves the
					// latch as it is.
					if ((locks & (1u << (int)region)) != 0) { lockError = true; break; }
					for (uint i = 0; i < PageSize; i++)
					{
						uint at = arg * PageSize + i;
						// Without bit 7 in the mode register the page is erased first; with it
						// set, the AND lets programming only clear bits.
						if ((fmr & 0x80) == 0) Flash[at] = 0xFF; // erase before programming
						byte b;
						if (latch.TryGetValue(i, out b)) Flash[at] &= b;
					}
					latch.Clear();
					break;
				case 0x2: locks |= 1u << (int)region; break;
				case 0x4: locks &= ~(1u << (int)region); break;
				case 0x8: for (int i = 0; i < Flash.Length; i++) Flash[i] = 0xFF; break;
				// This command sets the GPNVM bit numbered by the argument.
				case 0xB: gpnvm |= 1u << (int)arg; break;
			}
		}

		public void Dispose() { pty.Dispose(); }
	}
}

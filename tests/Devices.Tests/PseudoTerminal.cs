using System;
using System.Runtime.InteropServices;

namespace Devices.Tests
{
	/// <summary>A Linux pseudo-terminal pair: the code under test opens SlaveName as its serial port, the test plays the device on the master side.</summary>
	sealed class PseudoTerminal : IDisposable
	{
		[DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
		[DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
		[DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
		[DllImport("libc")] static extern IntPtr ptsname(int fd);
		[DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc")] static extern int close(int fd);
		[DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);

		readonly int master, slave;

		public PseudoTerminal()
		{
			master = posix_openpt(0x2 | 0x100); // O_RDWR | O_NOCTTY
			if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
				throw new InvalidOperationException("no pseudo-terminal: " + Marshal.GetLastWin32Error());
			SlaveName = Marshal.PtrToStringAnsi(ptsname(master));
			// Held open so the terminal is not hung up while the code under test closes and reopens its port.
			slave = open(SlaveName, 0x2 | 0x100);
		}

		public string SlaveName { get; private set; }

		/// <summary>Blocks until bytes arrive; returns 0 once the terminal is gone.</summary>
		public int Read(byte[] buffer)
		{
			long n = (long)read(master, buffer, (IntPtr)buffer.Length);
			return n < 0 ? 0 : (int)n;
		}

		public void Write(byte[] data)
		{
			for (int done = 0; done < data.Length;)
			{
				var chunk = new byte[data.Length - done];
				Array.Copy(data, done, chunk, 0, chunk.Length);
				long n = (long)write(master, chunk, (IntPtr)chunk.Length);
				if (n <= 0) return;
				done += (int)n;
			}
		}

		public void Dispose() { close(slave); close(master); }
	}
}

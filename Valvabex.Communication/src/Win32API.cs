namespace Valvabex.Communication
{
	using System;
	using System.Runtime.ConstrainedExecution;
	using System.Runtime.InteropServices;
	using System.Threading;
	using Microsoft.Win32.SafeHandles;
	using System.IO;
	using System.Security.Permissions;
	
	/// <summary>
	/// Thin P/Invoke layer over kernel32 for opening USB bulk pipes and doing overlapped I/O on
	/// them. Every import sets SetLastError, so callers must read Marshal.GetLastWin32Error right
	/// after a failed call, before any other interop call overwrites it.
	/// </summary>
	internal static class Win32API
	{
		#region CreateFile
		/// <summary>
		/// FileAccess, FileShare and FileMode are passed straight through as their Win32 values, so
		/// only members whose numbers match the native constants can be used here.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		internal static extern SafeFileHandle CreateFile(
			string fileName,					// file name
			FileAccess desiredAccess,			// access mode
			FileShare shareMode,				// share mode
			IntPtr securityAttrs_MustBeZero,	// Security Attributes
			FileMode dwCreationDisposition,		// how to create
			uint dwFlagsAndAttributes,			// file attributes
			IntPtr hTemplateFile_MustBeZero);	// handle to template file
		#endregion

		#region ReadWriteFile

		/// <summary>
		/// The handle must be opened with FILE_FLAG_OVERLAPPED; a false return with
		/// ERROR_IO_PENDING means the read is still running and the buffer must stay valid until it
		/// completes.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		internal static extern bool ReadFile(
			SafeFileHandle handle,						// handle to file
			IntPtr bytes,								// data buffer
			uint numBytesToRead,						// number of bytes to read
			out uint numBytesRead,						// number of bytes read
			ref NativeOverlapped nativeOverlapped);     // overlapped buffer


		/// <summary>
		/// Same overlapped rules as ReadFile: the buffer and the overlapped struct must outlive the
		/// pending write.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		internal static extern bool WriteFile(
			SafeFileHandle handle,							// handle to file
			IntPtr bytes,									// data buffer
			uint numBytesToWrite,							// number of bytes to write
			out uint numBytesWrite,							// number of bytes written
			ref NativeOverlapped nativeOverlapped);     // overlapped buffer

		#endregion

		#region DeviceIoControl & GetOverlappedResult

		/// <summary>
		/// Passing IntPtr.Zero as the overlapped pointer makes the call synchronous even on an
		/// overlapped handle.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		internal static extern bool DeviceIoControl(
			SafeFileHandle handle,							// handle to device
			System.UInt32 dwIoControlCode,					// operation to perform
			IntPtr lpInBuffer,								// input data buffer
			System.UInt32 nInBufferSize,					// size of input buffer
			IntPtr lpOutBuffer,								// output data buffer
			System.UInt32 nOutBufferSize,					// size of output buffer
			out uint lpBytesReturned,						// byte count
			IntPtr nativeOverlapped);						// overlapped info
		/// <summary>
		/// With wait set to true this blocks until the operation finishes, so it should only be
		/// called once the event is signaled or after CancelIo.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		internal static extern bool GetOverlappedResult(
			SafeFileHandle handle,                              // the file handle passed to WriteFile or ReadFile
			ref NativeOverlapped nativeOverlapped,              // overlapped structure that was used
			out uint byteTransfered,                                   // bytes internally by WriteFile or ReadFile
			bool wait);                                         // wait until the operation has been completed

		#endregion

		#region Misc

		/// <summary>
		/// Cancels only the I/O issued by the calling thread on this handle; the pending operations
		/// still complete and must be collected with GetOverlappedResult.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		internal static extern bool CancelIo(SafeFileHandle handle);

		[DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CloseHandle(SafeFileHandle handle);

		#endregion

		#region Structures

		/// <summary>
		/// flags controlling how the file is opened 
		/// </summary>
		internal enum FileFlagAttributes
		{
			FILE_ATTRIBUTE_READONLY = 1,
			FILE_ATTRIBUTE_SYSTEM = 4,
			FILE_ATTRIBUTE_NORMAL = 128,
			/// <summary>
			///  The file is opened without system caching
			/// </summary>
			FILE_FLAG_NO_BUFFERING = 0x20000000,
			/// <summary>
			/// WriteFile, ReadFile, and other functions return as soon as possible.
			/// </summary>
			FILE_FLAG_OVERLAPPED = 0x40000000,
		}

		#endregion

		#region constants

		internal const uint FILE_DEVICE_UNKNOWN = 0x00000022;
		internal const uint METHOD_BUFFERED = 0x00000000;
		internal const uint FILE_ANY_ACCESS = 0x00000000;
		
		/// <summary>
		/// These driver codes are computed at type load through CTL_CODE, so they cannot be const.
		/// With device type 0x22, function 0x111, buffered method and any access, the result is
		/// (0x22 &lt;&lt; 16) | (0x111 &lt;&lt; 2) = 0x220444.
		/// </summary>
		internal static readonly uint IOCTL_BULKUSB_GET_CONFIG_DESCRIPTOR = CTL_CODE(Win32API.FILE_DEVICE_UNKNOWN, 0x111, Win32API.METHOD_BUFFERED, Win32API.FILE_ANY_ACCESS);
		internal static readonly uint IOCTL_BULKUSB_RESET_DEVICE = CTL_CODE(Win32API.FILE_DEVICE_UNKNOWN, 0x112, Win32API.METHOD_BUFFERED, Win32API.FILE_ANY_ACCESS);
		internal static readonly uint IOCTL_BULKUSB_RESET_PIPE = CTL_CODE(Win32API.FILE_DEVICE_UNKNOWN, 0x113, Win32API.METHOD_BUFFERED, Win32API.FILE_ANY_ACCESS);
		internal static readonly uint IOCTL_USB_BULK_SET_MODE = CTL_CODE(Win32API.FILE_DEVICE_UNKNOWN, 0x114, Win32API.METHOD_BUFFERED, Win32API.FILE_ANY_ACCESS);
		internal static readonly uint IOCTL_USB_BULK_GET_SN = CTL_CODE(Win32API.FILE_DEVICE_UNKNOWN, 0x11A, Win32API.METHOD_BUFFERED, Win32API.FILE_ANY_ACCESS);

		/// <summary>
		/// Mode bit that lets a bulk read finish with fewer bytes than were requested.
		/// </summary>
		internal const uint USBBULK_MODE_BIT_ALLOW_SHORT_READ = 0x01;
		internal const uint USB_BULK_IOCTL_INDEX = 0x111;

		/// <summary>
		/// Packs a device I/O control code: device type in bits 16 and up, access in bits 14-15,
		/// function in bits 2-13, method in bits 0-1. A function above 0xFFF would overflow into
		/// the access bits.
		/// </summary>
		internal static uint CTL_CODE(uint deviceType, uint function, uint method, uint access)
		{
			return ((deviceType << 16) |
					(access << 14) |
					(function << 2) |
					(method));
		}
		#endregion
	}
}

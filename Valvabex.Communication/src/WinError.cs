namespace Valvabex.Communication
{
	/// <summary>
	/// Error code define in windows.h
	/// </summary>
	internal enum WinError
	{
		/// <summary>
		/// The request is not supported.
		/// </summary>
		ERROR_NOT_SUPPORTED = 50,

		/// <summary>
		/// The data area passed to a system call is too small.
		/// </summary>
		ERROR_INSUFFICIENT_BUFFER = 122,

		/// <summary>
		/// No more data is available.
		/// </summary>
		ERROR_NO_MORE_ITEMS = 259,
	
		/// <summary>
		/// Overlapped I/O operation is in progress. 
		/// </summary>
		ERROR_IO_PENDING = 997,

		/// <summary>
		/// This operation returned because the timeout period expired.
		/// </summary>
		ERROR_TIMEOUT = 1460
	}
}

/*
 * Bundles a file handle, a NativeOverlapped and a ManualResetEvent whose raw handle is placed in
 * the overlapped's EventHandle, so overlapped reads and writes on the handle signal that event.
 * The constructor adds a reference to the event's SafeWaitHandle; Dispose releases it, disposes
 * the event, then the file handle.
 */
namespace Valvabex.Communication
{
	using System;
	using System.Threading;
	using Microsoft.Win32.SafeHandles;
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	
	/// <summary>
	/// Object that wrap of all the info needed to used overlapped IO
	/// </summary>
	public class AsyncIOParams : IDisposable
	{
		public SafeFileHandle handle;
		public NativeOverlapped nativeOverlapped;
		public ManualResetEvent overlappedEvent;
		private bool m_MustRelease;
		private IntPtr m_HandleCopy = IntPtr.Zero;


		public AsyncIOParams()
		{
			this.nativeOverlapped = new NativeOverlapped();
			this.overlappedEvent = new ManualResetEvent(false);
			RuntimeHelpers.PrepareConstrainedRegions();
			// Taking the reference before reading the raw handle keeps that handle from being
			// closed while the overlapped struct still holds it.
			this.overlappedEvent.SafeWaitHandle.DangerousAddRef(ref this.m_MustRelease);
			this.m_HandleCopy = this.overlappedEvent.SafeWaitHandle.DangerousGetHandle();
			this.nativeOverlapped.EventHandle = this.m_HandleCopy;
		}

		/// <summary>Release resources</summary>
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		public virtual void Dispose()
		{
			// Each release step has its own try, so a failure in one does not skip the others.
			try
			{
				// The reference is released only if the constructor's add succeeded.
				if (this.m_MustRelease)
				{
					this.overlappedEvent.SafeWaitHandle.DangerousRelease();
				}
			}
			catch
			{
			}
			try
			{
				this.overlappedEvent.Dispose();
			}
			catch
			{
			}
			try
			{
				if (this.handle != null && !this.handle.IsInvalid)
				{
					this.handle.Dispose();
				}
			}
			catch
			{
			}
		}
	}
}

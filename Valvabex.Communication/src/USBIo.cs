namespace Valvabex.Communication
{
	using System;
	using System.Runtime.InteropServices;
	using Microsoft.Win32.SafeHandles;
	using System.IO;
	using System.Security.Permissions;
	using System.Security;
	using System.Collections.Generic;
	using Valvabex.Generics;
	using System.ComponentModel;

	public static class USBIo
	{
		/// <summary>
		/// Find the plugged in device path
		/// </summary>
		/// <param name="deviceInterfaceGuild">interface Guild</param>
		/// <param name="venderId">vendor Id</param>
		/// <param name="productId">product Id</param>
		/// <returns>device path</returns>
		public static string[] GetPluggedInsturmentNames(Guid deviceInterfaceGuild, int venderId, int productId)
		{
			// -1 is INVALID_HANDLE_VALUE, which SetupDiGetClassDevs returns on failure; the
			// finally block tests for the same value.
			IntPtr hDevInfo = new IntPtr(-1);
			try
			{
				List<string> names = new List<string>();
				// Ids are formatted as four uppercase hex digits and then lowercased in the match
				// string, e.g. vendor 0x4D8, product 0x1 give "#vid_04d8&pid_0001".
				string sVendorId = string.Format("{0:X4}", venderId);
				string sProductId = string.Format("{0:X4}", productId);

				hDevInfo = SetupDiAPI.SetupDiGetClassDevs(ref deviceInterfaceGuild, IntPtr.Zero, IntPtr.Zero, SetupDiAPI.DIGCF.PRESENT | SetupDiAPI.DIGCF.DEVICEINTERFACE);
				if (hDevInfo != new IntPtr(-1))
				{
					SetupDiAPI.SP_DEVICE_INTERFACE_DATA deviceInfo = new SetupDiAPI.SP_DEVICE_INTERFACE_DATA();
					deviceInfo.cbSize = Marshal.SizeOf(deviceInfo);

					int deviceIndex = 0;
					do
					{
						// The index moves forward even when a call fails, and the loop ends only
						// when the last error is ERROR_NO_MORE_ITEMS.
						if (SetupDiAPI.SetupDiEnumDeviceInterfaces(hDevInfo, IntPtr.Zero, ref deviceInterfaceGuild, deviceIndex++, ref deviceInfo))
						{
							SetupDiAPI.SP_DEVICE_INTERFACE_DETAIL_DATA detail = new SetupDiAPI.SP_DEVICE_INTERFACE_DETAIL_DATA();
							// cbSize must be the size of the fixed header plus one character, not
							// the size of the marshaled struct: offset 4 + 2 = 6 with Unicode in a
							// 32-bit process, and 8 in a 64-bit process. The extra 2 assumes 2-byte
							// characters.
							detail.cbSize = IntPtr.Size == 8 ? 8 : Marshal.OffsetOf(typeof(SetupDiAPI.SP_DEVICE_INTERFACE_DETAIL_DATA), "DevicePath").ToInt32() + 2;

							uint reqSize;
							bool isSuccess = SetupDiAPI.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref deviceInfo, ref detail, Marshal.SizeOf(detail), out reqSize, IntPtr.Zero);

							if (isSuccess)
							{
								// The match is a plain substring search on the lowercased
								// signature against the path as Windows returns it.
								string sign = string.Format("#vid_{0}&pid_{1}", sVendorId, sProductId).ToLower();
								if (detail.DevicePath.IndexOf(sign) != -1)
								{
									names.Add(detail.DevicePath);
								}
							}
						}
					} while (Marshal.GetLastWin32Error() != (int)WinError.ERROR_NO_MORE_ITEMS);
				}

				return names.ToArray();
			}
			catch (Exception exp)
			{
				Log.Initialize().Error(exp);
				throw;
			}
			finally
			{
				try
				{
					if (hDevInfo != new IntPtr(-1))
					{
						SetupDiAPI.SetupDiDestroyDeviceInfoList(hDevInfo);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Write data to instrument
		/// </summary>
		/// <param name="ioParams">object to wrap overlapped struct and handle</param>
		/// <param name="data">data to write</param>
		/// <param name="numbyte">number of byte write</param>
		/// <param name="timeout">time out in Milliseconds</param>
		public static void Write(ref AsyncIOParams ioParams, IntPtr data, int numbyte, int timeout)
		{
			try
			{
				uint bytesWrite;

				// The event is manual-reset, so it must be cleared before each new operation;
				// otherwise WaitOne would return at once on a stale signal.
				ioParams.overlappedEvent.Reset();

				if (!Win32API.WriteFile(ioParams.handle, data, (uint)numbyte, out bytesWrite, ref ioParams.nativeOverlapped))
				{
					if (Marshal.GetLastWin32Error() != (int)WinError.ERROR_IO_PENDING)
					{
						throw new Win32Exception(Marshal.GetLastWin32Error());
					}

					// On timeout the write stays pending and is not cancelled here; the caller
					// must call Cancel before reusing ioParams or freeing data.
					if (!ioParams.overlappedEvent.WaitOne(timeout))
					{
						throw new TimeoutException("Write to instrument timeout");
					}
				}
				// Reached either on immediate completion or after the event fires; in both cases
				// this collects the real byte count.
				Win32API.GetOverlappedResult(ioParams.handle, ref ioParams.nativeOverlapped, out bytesWrite, true);
				if (numbyte != bytesWrite)
				{
					throw new IOException("Failed to send or data");
				}
			}
			catch (Exception exp)
			{
				Log.Initialize().Error(exp);
				throw;
			}
		}

		/// <summary>
		/// Read len of byte from instrument
		/// </summary>
		/// <param name="ioParams">object to wrap overlapped struct and handle</param>
		/// <param name="data">data that recv from instrument</param>
		/// <param name="len">number of byte to read</param>
		/// <returns>data read</returns>
		public static uint Read(ref AsyncIOParams ioParams, IntPtr data, int len)
		{
			uint bytesRead = 0;
			ioParams.overlappedEvent.Reset();
			try
			{
				if (Win32API.ReadFile(ioParams.handle, data, (uint)len, out bytesRead, ref ioParams.nativeOverlapped))
				{
					return bytesRead;
				}

				if (Marshal.GetLastWin32Error() != (int)WinError.ERROR_IO_PENDING)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}
			catch (Exception exp)
			{
				Log.Initialize().Error(exp);
				throw;
			}

			return 0;
		}

		/// <summary>
		/// Wait for data arrive from instrument
		/// </summary>
		/// <param name="ioParams">object to wrap overlapped struct and handle</param>
		/// <param name="timeout">time out in Milliseconds</param>
		/// <returns>data len</returns>
		public static int WaitForReadDataArrival(ref AsyncIOParams ioParams, int timeout)
		{
			uint bytesRead = 0;
			try
			{
				if (ioParams.overlappedEvent.WaitOne(timeout))
				{
					if (Win32API.GetOverlappedResult(ioParams.handle, ref ioParams.nativeOverlapped, out bytesRead, true))
					{
						if (bytesRead == 0)
							return -1;

						return (int)bytesRead;

					}
					else
					{
						if (Marshal.GetLastWin32Error() != (int)WinError.ERROR_IO_PENDING)
						{
							throw new Win32Exception(Marshal.GetLastWin32Error());
						}
					}
				}
			}
			catch (Exception exp)
			{
				Log.Initialize().Error(exp);
				throw;
			}

			return (int)bytesRead;
		}

		/// <summary>
		/// Cancel overlapped IO
		/// </summary>
		/// <param name="ioParams">object to wrap overlapped struct and handle</param>
		public static void Cancel(ref AsyncIOParams ioParams)
		{
			uint transed = 0;
			try
			{
				if (Win32API.CancelIo(ioParams.handle))
				{
					Win32API.GetOverlappedResult(ioParams.handle, ref ioParams.nativeOverlapped, out transed, true);
				}
			}
			catch (Exception exp)
			{
				Log.Initialize().Error(exp);
			}
		}

		/// <summary>
		/// Open a usb end point
		/// </summary>
		/// <param name="path">device path</param>
		/// <param name="accessFlag">WRITE/READ/BOTH</param>
		/// <param name="mainPipe">is this main pipe(only set main pipe to ASYNC mode)</param>
		/// <returns>handle</returns>
		public static SafeFileHandle Open(string path, FileAccess accessFlag, bool mainPipe)
		{
			SafeFileHandle handle;
			IntPtr xferFlggPtr = IntPtr.Zero;
			try
			{
				// Always overlapped with no sharing, so a second open of the same pipe fails until
				// this handle is closed.
				handle = Win32API.CreateFile(path, accessFlag, FileShare.None, IntPtr.Zero, FileMode.Open, (uint)Win32API.FileFlagAttributes.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
				if (handle.IsInvalid)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				else
				{
					// Only the main pipe is switched into a transfer mode by writing 1 to the
					// driver; the result of that call is not checked.
					if (mainPipe)
					{
						uint retLength = 0;
						int xferFlag = 1;
						// The flag value must live in unmanaged memory for the IOCTL; the finally
						// block frees it on every path.
						xferFlggPtr = Marshal.AllocHGlobal(sizeof(int));
						Marshal.WriteInt32(xferFlggPtr, xferFlag);

						Win32API.DeviceIoControl(handle, Win32API.IOCTL_USB_BULK_SET_MODE, xferFlggPtr, 4, IntPtr.Zero, 0, out retLength, IntPtr.Zero);
					}
				}

				return handle;
			}
			catch (Exception exp)
			{
				Log.Initialize().Error(exp);
				throw;
			}
			finally
			{
				try
				{
					if (xferFlggPtr != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(xferFlggPtr);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Reset pipe
		/// </summary>
		/// <param name="handle">pipe handle</param>
		/// <param name="mainPipe">is this main pipe(only main pipe is resetable)</param>
		public static void ResetPipe(SafeFileHandle handle, bool mainPipe)
		{
			try
			{
				uint temp;
				if (Win32API.DeviceIoControl(handle, Win32API.IOCTL_BULKUSB_RESET_DEVICE, IntPtr.Zero, 0, IntPtr.Zero, 0, out temp, IntPtr.Zero) == false)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}
			catch (Exception exp)
			{
				Log.Initialize().Error(exp);
			}
		}
	}
}

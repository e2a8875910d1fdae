namespace Valvabex.Communication
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class to declare the SetupDi API info that we need to find current instrument for this application
	/// </summary>
	public static class SetupDiAPI
	{
		/// <summary>
		/// The GetClassDevs function returns a handle to a device information set that 
		/// contains requested device information elements for a local machine.
		/// </summary>
		/// <param name="classGuid">IN identifier (GUID) for a device setup class. optional</param>
		/// <param name="enumerator">IN NULL-terminated string that supplies the name of a Plug and Play (PnP) enumerator or a PnP device instance identifier.</param>
		/// <param name="hwndParent">IN window handle of the top-level window to use for any user interface that is related to non-device-specific actions (such as a select-device dialog box that uses the global class driver list)</param>
		/// <param name="flags">IN flags that specify control options that filter the device information elements that are added to the device information set.</param>
		/// <returns></returns>
		[DllImport("setupapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, SetupDiAPI.DIGCF flags);
		
		/// <summary>
		/// The SetupDiDestroyDeviceInfoList function deletes a device information set 
		/// and frees all associated memory.
		/// </summary>
		/// <param name="hDevInfo">handle to device information set. this function is called</param>
		/// <returns></returns>
		[DllImport("setupapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);

		/// <summary>
		/// The SetupDiEnumDeviceInterfaces function enumerates the device interfaces 
		/// that are contained in a device information set.
		/// </summary>
		/// <param name="hDevInfo">handle to device information set</param>
		/// <param name="optionsl">pointer to SP_DEVINFO_DATA structure that specifies a device information element in DeviceInfoSet</param>
		/// <param name="interfaceClassGuid">reference to a GUID that specifies the device interface class for the requested interface. </param>
		/// <param name="memberIndex">zero-based index of the device interface to retrieve information about</param>
		/// <param name="deviceInterfaceData">pointer to a caller-allocated buffer that contains, on successful return, a completed SP_DEVICE_INTERFACE_DATA structure that identifies an interface that meets the search parameters.</param>
		/// <returns></returns>
		[DllImport("setupapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiEnumDeviceInterfaces(IntPtr hDevInfo, IntPtr optionsl, ref Guid interfaceClassGuid, int memberIndex, ref SetupDiAPI.SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

		/// <summary>
		/// The SetupDiGetDeviceInterfaceDetail function returns details about a device interface.
		/// </summary>
		/// <param name="hDevInfo">handle of device information set</param>
		/// <param name="deviceInterfaceData">pointer to a caller-allocated buffer that contains a completed SP_DEVICE_INTERFACE_DATA structure that identifies the device interface for which to return details</param>
		/// <param name="deviceInterfaceDetailData">pointer to a caller-allocated buffer that receives an SP_DEVICE_INTERFACE_DETAIL_DATA structure that contains the path for the interface</param>
		/// <param name="deviceInterfaceDetailDataSize">size of the DeviceInterfaceDetailData buffer</param>
		/// <param name="requiredSize">pointer to a variable of typeDWORD that receives the required size of the DeviceInterfaceDetailData buffer. </param>
		/// <param name="deviceInfoData">reference to variable that receives information about the device instance that supports the requested device interface</param>
		/// <returns></returns>
		[DllImport("setupapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr hDevInfo, ref SetupDiAPI.SP_DEVICE_INTERFACE_DATA deviceInterfaceData, ref SetupDiAPI.SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, out uint requiredSize, IntPtr deviceInfoData);


		/// <summary>
		/// The SP_DEVICE_INTERFACE_DATA structure defines a device interface in a device information set.
		/// </summary>
		public struct SP_DEVICE_INTERFACE_DATA
		{
			/// <summary>
			/// cbSize must be set to Marshal.SizeOf of this struct before use: 28 bytes on 32-bit
			/// and 32 bytes on 64-bit, because of the IntPtr field.
			/// </summary>
			public int cbSize;
			public System.Guid InterfaceClassGuid;
			public uint Flags;
			public IntPtr Reserved;
		}

		/// <summary>
		/// The SP_DEVICE_INTERFACE_DETAIL_DATA structure contains the path for a device interface.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SP_DEVICE_INTERFACE_DETAIL_DATA
		{
			/// <summary>
			/// On input this is the header size the API checks against, not the buffer length; see
			/// the caller's offset-plus-2 rule.
			/// </summary>
			public int cbSize;
			/// <summary>
			/// DevicePath is a fixed inline buffer of 260 characters; a longer path makes the
			/// detail call fail rather than truncate.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string DevicePath;
		}

		/// <summary>
		/// you use the following list to determine the categories of devices to retrieve 
		/// </summary>
		[Flags]
		public enum DIGCF : uint
		{
			/// <summary>
			/// DIGCF bit flags may be combined; this code uses PRESENT together with
			/// DEVICEINTERFACE.
			/// </summary>
			DEFAULT = 0x00000001,	// Return the device's members for the default class
			PRESENT = 0x00000002,	// return only devices that are currently present in a system.
			ALLCLASSES = 0x00000004, // returns a list of members of all classes
			PROFILE = 0x00000008,	 // This flag is valid only for DIGCF_ALLCLASSES. 
			DEVICEINTERFACE= 0x00000010,// Return devices that support device interfaces for the specified device interface classes.
		}
	}
}

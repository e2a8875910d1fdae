using System;
using System.IO;

namespace Valvabex.Generics
{
	/// <summary>
	/// .NET's Disk Utilities
	/// </summary>
	public static class DiskUtil
	{
		/// <summary>
		/// Tests the Application installation path against how much free space there is
		/// </summary>
		/// <returns></returns>
		public static long GetFreeSpace(string Path = null)
		{
            // Get the drive letter for the static app root
            var _RootPath = string.IsNullOrEmpty(Path) || !Directory.Exists(Path) ?
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) :
                Path;

            // A null, empty or non-existent path falls back to the common application data folder.
            var _Folder = new DirectoryInfo(_RootPath);

			// Only the root of the folder's drive is used. The space reported is what is available
			// to the current user.
			var _Drive = new DriveInfo(_Folder.Root.FullName);
			return _Drive.AvailableFreeSpace;
		}
        
		/// <summary>
		/// Asserts a threshold condition for disk size
		/// </summary>
		/// <param name="ThresholdInBytes"></param>
		/// <param name="ToThrow"></param>
		public static void AssertDiskSpaceLow(long ThresholdInBytes, Exception ToThrow)
		{
			// The condition holds only when free space is strictly above the threshold, so an
			// equal amount counts as low. This overload always measures the common application
			// data drive.
			Validations.IsTrue(GetFreeSpace() > ThresholdInBytes, ToThrow);
		}

        /// <summary>
        /// Asserts a threshold condition for disk size
        /// </summary>
        /// <param name="ThresholdInBytes"></param>
        /// <param name="ToThrow"></param>
		public static void AssertDiskSpaceLow(this string Path, long ThresholdInBytes, Exception ToThrow)
		{
			Validations.IsTrue(GetFreeSpace(Path) > ThresholdInBytes, ToThrow);
		}
	}
}

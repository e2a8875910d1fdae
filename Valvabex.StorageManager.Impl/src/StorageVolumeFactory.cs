using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Valvabex.Generics;
using Valvabex.Generics.Installers;
using Valvabex.StorageManager.Contracts;
using log4net;
using System.IO;

namespace Valvabex.StorageManager.Impl {
	/// <summary>
	/// A static class of utility methods for enumerating and resetting volumes used by the Storage Manager.
	/// </summary>
	public static class StorageVolumeFactory {
		/// <summary>
		/// Log throttling state: each Print overload logs at most once per hour, tracked separately
		/// for debug and error output.
		/// </summary>
		private static ILog m_Logger = Log.Initialize();
		static DateTime m_LastLogged = DateTime.MinValue;
		static DateTime m_LastLoggedErr = DateTime.MinValue;

		/// <summary>
		/// Get a list of the registered volume names for a given storage provider.
		/// </summary>
		/// <param name="ProviderName">The storage provider to inspect.</param>
		/// <returns>A list of the registered volumes if found.</returns>
		public static string[] GetVolumes(string ProviderName) {
			return Refresh(ProviderName) ?? new string[0];
		}

		private static string[] GetStorageVolumes(string ProviderName) {
			var platformKey = LocalRegistry.Service;
			using (var stores = platformKey == null ? null : platformKey.OpenSubKey("Storage")) {
				return (stores == null ? null : stores.GetValue(ProviderName) as string[]) ?? new string[0];
			}
		}

		private static void Print(string format, object arg = null) {
			#region - LogThrottled - 
			// Messages inside the hour window are dropped, not queued, so after the first message
			// only one in any hour reaches the log.
			if ((DateTime.UtcNow - m_LastLogged) < TimeSpan.FromHours(1)) {
				return;
			}
			if (m_Logger != null) { 
				m_Logger.DebugFormat(format, arg);
			}
			// The window restarts only when a message is actually written.
			m_LastLogged = DateTime.UtcNow;
			#endregion
		}
		private static void Print(string format, Exception error) {
			#region - Logthrottled - 
			if ((DateTime.UtcNow - m_LastLoggedErr) < TimeSpan.FromHours(1)) {
				return;
			}
			if (m_Logger != null) { 
				m_Logger.ErrorFormat(format, error);
			}
			m_LastLoggedErr = DateTime.UtcNow;
			#endregion
		}

		/// <summary>
		/// Refresh the list of volumes for a storage provider.
		/// </summary>
		/// <param name="ProviderName">The name of the provider.</param>
		/// <returns>A list of the provider's renewed volumes.</returns>
		static string[] Refresh(string ProviderName) {
			// Volume names gathered from all three sources below; each source fails independently
			// so one broken source never hides the others.
			List<string> vols = new List<string>();
			try {
				#region Include local volumes
				var commonPlatform = Installed.CommonPlatform;
				// The import folder is consulted only when the common platform path is blank or
				// absent.
				if (string.IsNullOrWhiteSpace(commonPlatform) ||
					!Directory.Exists(commonPlatform)) {
					Print("Common Platform not installed - checking 'Imports' directory for volume names");
					var path = StorageManagerImpl.Config["AutoImportPath"].AsString;
					if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) {
						Print("'Imports' directory ('{0}') is missing or invalid", path);
					}
					else {
						// Each subfolder's last path segment becomes a volume name, e.g.
						// "C:\Imports\VolA" gives "VolA".
						var subFolders = Directory.GetDirectories(path).Select(p=>p.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Last()).ToArray();
						Print("Found {0} volumes in 'Imports' directory", subFolders.Length);
						if (subFolders != null && subFolders.Length > 0) {
							vols.AddRange(subFolders);
						}
					}
				}
				#endregion
			} catch (Exception ex) {
				Print("Error while refreshing volumes from 'Imports' directory: {0}", ex);
			}

			try {
				#region Include 'Storage' registry volumes
				// The value is read as a multi-string; a value of any other kind adds nothing.
				string[] volumes = GetStorageVolumes(ProviderName);
				if (volumes.Length > 0) {
					Print("Found {0} volumes in 'Storage' registry key", volumes.Length);
					vols.AddRange(volumes);
				}
				#endregion
			} catch (Exception ex) {
				Print("Error while refreshing volumes from 'Storage' key: {0}", ex);
			}

			try {
				#region Include 'Instruments' registry volumes
				using (var insts = LocalRegistry.Instruments) {
					if (insts != null) {
						var subInsts = insts.GetSubKeyNames();
						if (subInsts != null && subInsts.Length > 0) {
							Print("Found {0} volumes in 'Instruments' registry key", subInsts.Length);
							// Every instrument subkey name counts as a volume, whichever provider
							// was asked for.
							vols.AddRange(subInsts);
						}
					}
				}
				#endregion
			} catch (Exception ex) {
				Print("Error while refreshing volumes from 'Instruments' key: {0}", ex);
			}
			// Duplicates across sources are collapsed; comparison is case-sensitive, so "VolA" and
			// "vola" both remain.
			return vols.Distinct().ToArray();
		}
		/// <summary>
		/// Register a volume with this factory.
		/// </summary>
		/// <param name="ProviderName"></param>
		/// <param name="VolumeName"></param>
		public static void RegisterVolume(string ProviderName, string VolumeName) {
			// Only the volumes already held in the provider's "Storage" value are rewritten.
			string[] curVols = GetStorageVolumes(ProviderName);
			if (!curVols.Contains(VolumeName)) {
				List<string> newVols = curVols.ToList();
				newVols.Add(VolumeName);

				LocalRegistry.OpenOrCreateSubKey(LocalRegistry.Service, "Storage", LocalRegistry.Access.ReadWriteMandatory).SetValue(ProviderName, newVols.ToArray());
			}
		}
		/// <summary>
		/// Remove a volume from this factory.
		/// </summary>
		/// <param name="ProviderName"></param>
		/// <param name="VolumeName"></param>
		public static void UnregisterVolume(string ProviderName, string VolumeName) {
			string[] curVols = GetStorageVolumes(ProviderName);
			if (curVols.Contains(VolumeName)) {
				List<string> newVols = curVols.ToList();
				// Only the "Storage" value is rewritten; a name that also comes from the import
				// folder or an instrument key will still be returned afterwards.
				newVols.Remove(VolumeName);
				LocalRegistry.OpenOrCreateSubKey(LocalRegistry.Service, "Storage", LocalRegistry.Access.ReadWriteMandatory).SetValue(ProviderName, newVols.ToArray());
			}
		}
		/// <summary>
		/// Remove multiple volumes from this factory.
		/// </summary>
		/// <param name="ProviderName"></param>
		/// <param name="VolumeNames"></param>
		public static void UnregisterVolumes(string ProviderName, ICollection<string> VolumeNames) {
			// Each name rereads and rewrites the registry value, one write per removed volume.
			foreach (string volName in VolumeNames) {
				UnregisterVolume(ProviderName, volName);
			}
		}
	}
}

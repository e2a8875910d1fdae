/*
 * Keeps a process-wide registry of storage providers, keyed by provider name or by "name.volume"
 * for per-volume instances, and fills it through Refresh from the static constructor. Refresh
 * registers the in-memory, cached file-system and manifest-cached LiteDB providers, each as one
 * default instance plus one instance per volume name from StorageVolumeFactory. It then runs
 * SetupFactory over every registered provider with the current StorageManagerConfig.
 * GetStorageProvider looks a key up under m_Lock and runs Refresh again on a miss.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics;
using log4net;

namespace Valvabex.StorageManager.Impl {
	/// <summary>
	/// Storage Provider Factory
	/// </summary>
	public static class StorageProviderFactory {
		private static Dictionary<string, IStorageProvider> m_Registered = new Dictionary<string, IStorageProvider>();
		private static ILog m_Logger = Log.Initialize();
		private static readonly object m_Lock = new object();

		#region - Registration - 
		/// <summary>
		/// Provider "P" with volume "V" gives the key "P.V"; a null, empty or whitespace volume
		/// gives just "P".
		/// </summary>
		private static string GetRegisteredName(string ProviderName, string VolumeName = null) {
			string regName = ProviderName;
			if (!string.IsNullOrWhiteSpace(VolumeName)) {
				regName += "." + VolumeName;
			}
			return regName;
		}
		private static string GetRegisteredName(IStorageProvider StorageProvider, string VolumeName = null) {
			return GetRegisteredName(Validations.NotNull(StorageProvider, "StorageProvider").Name, VolumeName);
		}
		/// <summary>
		/// A key that is already present keeps its first instance, so repeated Refresh calls do not
		/// replace providers that have already been handed out.
		/// </summary>
		private static void Register(IStorageProvider StorageProvider, string VolumeName = null) {
			string key = GetRegisteredName(StorageProvider, VolumeName);
			if (!m_Registered.ContainsKey(key)) {
				m_Registered.Add(GetRegisteredName(StorageProvider, VolumeName), StorageProvider);
			}
		}
		private static void RegisterMemoryProviders() {
			#region - Register My Providers - 
			// Each provider kind has its own try block, so a failure stops only the remaining
			// registrations of that kind and is logged at debug level.
			try {
				var provider = new StorageProviderInMemory();
				Register(provider);
				foreach (var volName in StorageVolumeFactory.GetVolumes(provider.Name)) {
					Register(new StorageProviderInMemory() {
						VolumeName = volName
					}, volName);
				}
			} catch (Exception ex) {
				m_Logger.DebugFormat("Memory providers failed to configure: {0}", ex.Message);
			}
			#endregion
		}
		private static void RegisterLiteDBProviders() {
			#region - Register My Providers - 
			try {
				var temp = new StorageProviderLiteDB("Default");
				// Volume names are looked up by the wrapper's Name, which is also the prefix of
				// every key registered here.
				var provider = new StorageProviderManifestCache<StorageProviderLiteDB>(temp, true);
				Register(provider);

				foreach (var volName in StorageVolumeFactory.GetVolumes(provider.Name)) {
					Register(new StorageProviderManifestCache<StorageProviderLiteDB>(new StorageProviderLiteDB(volName), true), volName);
				}
			} catch (Exception ex) {
				m_Logger.DebugFormat("NoSQLLite providers failed to configure: {0}", ex.Message);
			}
			#endregion
		}
		private static void RegisterCachedFilesysProviders() {
			#region - Register My Providers - 
			try {
				var temp = new StorageProviderFileSystem(false);
				var provider = new StorageProviderCache<StorageProviderFileSystem>(temp, true);
				Register(provider);
				foreach (var volName in StorageVolumeFactory.GetVolumes(provider.Name)) {
					Register(new StorageProviderCache<StorageProviderFileSystem>(new StorageProviderFileSystem(false) {
						VolumeName = volName
					}, true), volName);
				}
			} catch (Exception ex) {
				m_Logger.DebugFormat("Filesystem providers failed to configure: {0}", ex.Message);
			}
			#endregion
		}
		private static void SetupProviders() {
			// Exceptions from retrieving or validating the configuration are not caught here; the
			// static constructor logs them, and GetStorageProvider passes them to its caller.
			var config = new StorageManagerConfig();
			Configuration.Retrieve(config, null);
			config.Validate();
			m_Logger.Info(string.Format("Storage Providers Setup; Configured with: {0}", config));

			ISetup factory = new SetupFactory();
			// Setup is applied on every Refresh to all registered providers, including ones set up
			// by an earlier Refresh.
			foreach (IStorageProvider provider in m_Registered.Values) {
				factory.Setup(provider, config);
			}
		}
		#endregion

		private static void Refresh() {
			RegisterMemoryProviders();
			RegisterCachedFilesysProviders();
			RegisterLiteDBProviders();
			SetupProviders();
		}
		static StorageProviderFactory() {
			try {
				Refresh();
			} catch (Exception ex) {
				m_Logger.Error("Failed to initialize", ex);
			}
		}
		/// <summary>
		/// Return the given storage provider.
		/// </summary>
		/// <param name="Name">The name of the storage provider to Retrieve.</param>
		/// <returns>The storage provider of the given name.</returns>
		public static IStorageProvider GetStorageProvider(string Name, string VolumeName = null) {
			Validations.NotNullNorEmpty(Name, "Name");
			var regName = GetRegisteredName(Name, VolumeName);
			lock (m_Lock) {
				if (!m_Registered.ContainsKey(regName)) {
					// Re-registering can pick up volumes added since the last Refresh; if the key
					// is still absent, the ArgumentException names the full key.
					Refresh();
					if (!m_Registered.ContainsKey(regName)) {
						throw new ArgumentException(string.Format("Invalid storage provider name '{0}'", regName), "Name");
					}
				}
				return m_Registered[regName];
			}
		}
	}
}

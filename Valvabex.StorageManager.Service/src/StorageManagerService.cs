/*
 * Keeps a WCF ServiceHost for StorageManagerImpl open while the service runs: OnStart opens it,
 * and OnStop closes it, falling back to Abort. Start and Stop expose those handlers to the console
 * debug mode. The logger is set up once in the static constructor, and a failure there is printed
 * to the console.
 */
using System;
using System.ServiceModel;
using System.ServiceProcess;

using log4net;

using Valvabex.Generics;
using Valvabex.StorageManager.Impl;
using Valvabex.Generics.Services;

namespace Valvabex.StorageManager
{
	/// <summary>
	/// Hosts StorageManagerImpl (IStorageManager and IStorageVolumeManager endpoints of the
	/// configuration) as a Windows service or, through Start/Stop, in console debug mode.
	/// </summary>
	public class StorageManagerService : ServiceBase
	{
		static StorageManagerService()
		{
			try { Logger = Log.Initialize(); }
			catch (Exception xcp) { Console.WriteLine(xcp); }
		}

		public StorageManagerService(bool RunAsService)
		{
			IsService = RunAsService;
			this.ServiceName = "StorageManagerService";
		}

		public void Start()
		{
			this.OnStart(new string[] { });
		}

		public new void Stop()
		{
			this.OnStop();
		}

		protected override void OnStart(string[] args)
		{
			try
			{
				Logger.Debug("Service Started");

				m_StorageManager = new ServiceHost(typeof(StorageManagerImpl));
				m_StorageManager.Description.Behaviors.Add(new SessionInstanceContexts());
				m_StorageManager.Open();
			}
			catch (Exception xcp)
			{
				Logger.Error("Service Failed to Start", xcp);
				// Releases whatever part of the host was created. In debug mode the error is only
				// logged and the console keeps running; as a service, the rethrow makes the start
				// fail.
				OnStop();
				if (IsService)
					throw;
			}
		}

		protected override void OnStop()
		{
			Logger.Debug("Service Stopped");

			if (m_StorageManager != null)
			{
				try { m_StorageManager.Close(); }
				catch (Exception xcp)
				{
					Logger.Error("Service Failed to Stop, Aborting.", xcp);
					try { m_StorageManager.Abort(); } catch { }
				}
				// Clearing the field makes a later OnStop, for example after a failed start, do
				// nothing.
				m_StorageManager = null;
			}
		}

		protected static ILog Logger;
		protected bool IsService;

		private ServiceHost m_StorageManager;

	}
}

/*
 * Hosts ResultManagerImpl behind a WCF ServiceHost inside a Windows service, or inside a
 * console-driven emulation when constructed with false. The static constructor sets up the shared
 * logger once. OnStart sets SystemPower.RequireSystemAwake, initializes ResultManagerImpl and then
 * opens the host with a SessionInstanceContexts behavior. OnStop closes the host, or aborts it if
 * closing fails, and then clears the awake flag. Start and Stop expose the protected hooks so a
 * debug host can drive the same path.
 */
using System;
using System.ServiceProcess;

using System.ServiceModel;

using log4net;

using Valvabex.Generics.Windows;
using Valvabex.Generics;
using Valvabex.Generics.Services;

namespace Valvabex.ResultManager
{

	using Valvabex.ResultManager.Impl;

	public class ResultManagerService : ServiceBase
	{
		#region Constructors

		/// <summary>
		/// Runs once before the first instance is built; a logging setup failure is printed to the
		/// console rather than rethrown.
		/// </summary>
		static ResultManagerService()
		{
			// initialize logging
			try { Logger = Log.Initialize(); }
			catch (Exception xcp) { Console.WriteLine(xcp); }
		}

		/// <summary>
		/// Initialization errors are logged rather than thrown, so construction still returns an
		/// instance.
		/// </summary>
		public ResultManagerService(bool RunAsService)
		{
			try
			{
				Logger.DebugFormat( "Service Initializing ({0} mode)" , RunAsService ? "Service" : "Debug" );

				IsService = RunAsService;

				InitializeComponent();
			}
			catch (Exception xcp)
			{
				Logger.Error( "Service Initialization Failure" , xcp );
			}
		}
		#endregion


		public void Start()
		{
			// Passes an empty argument array, because the debug path has no service start
			// parameters.
			this.OnStart( new string[] { } );
		}

		#region Service Routines

		protected override void OnStart(string[] args)
		{
			try
			{
				SystemPower.RequireSystemAwake = true;


				Logger.Debug( "Service Started" );

				// create result manager
				ResultManagerImpl.Initialize();

				// Setup and start the WCF
				m_ResultManager = new ServiceHost( typeof( ResultManagerImpl ) );
				// ResultManagerImpl is initialized before Open, so the host accepts calls only
				// after that setup has run.
				m_ResultManager.Description.Behaviors.Add( new SessionInstanceContexts() );
				m_ResultManager.Open();
			}
			catch (Exception xcp)
			{
				// OnStop undoes any partial setup, closing the host if it was created and clearing
				// the awake flag, and the rethrow lets the caller see that start failed.
				Logger.Error( "Service Failed to Start" ,xcp );

				// call stop in a controlled manner if there is an error
				OnStop();
				throw;
			}
		}

		public void Stop() {
			this.OnStop(); 
		}
		protected override void OnStop()
		{
			Logger.Debug( "Service Stopped" );

			if (m_ResultManager != null)
			{
				try { m_ResultManager.Close(); } 
				catch (Exception xcp) {
					Logger.Error( "Service Failed to Stop, Aborting." , xcp );
					// Errors from Abort are swallowed so that stopping goes on to clear the field
					// and the awake flag.
					try { m_ResultManager.Abort( ); } catch { } 
				}
			
				// Clearing the field makes a second OnStop, for example one following a failed
				// start, skip the host.
				m_ResultManager = null;
			}

			SystemPower.RequireSystemAwake = false;
		}

		#endregion

		#region Cleanup

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) ) 
				components.Dispose();
	
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			// 
			// ResultManagerService
			// 
			this.ServiceName = "ResultManagerService";
		}
		#endregion

		#region Members

		protected static ILog Logger;
		protected bool IsService;

		private ServiceHost m_ResultManager;

		#endregion

	}

}

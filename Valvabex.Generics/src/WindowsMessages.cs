using System;
using System.Threading;
using System.Windows.Forms;

namespace Valvabex.Generics
{
	/// <summary>
	/// Subscribes to Windows' global messages
	/// </summary>
	public sealed class WindowsMessages : IDisposable
	{
		/// <summary>
		/// Handles winows messages
		/// </summary>
		private WinMessagesTrap m_Trap;
		internal ManualResetEvent m_TrapReady = new ManualResetEvent(false);

		/// <summary>
		/// Initializes an instance and launches a thread to watch for Windows' messages
		/// </summary>
		public WindowsMessages()
		{
			try
			{

				ThreadStart _Start = new ThreadStart(() =>
				{
					try
					{
						if (null == m_Trap)
						{
							m_Trap = new WinMessagesTrap(this);
							Application.Run(m_Trap);
						}
					}
					catch { }
				});

				new Thread (_Start)
				{ IsBackground = true }.Start ();

				m_TrapReady.WaitOne (TimeSpan.FromSeconds (3));
			}
			catch { }
		}

		/// <summary>
		/// The procedure to dispose all used resources
		/// </summary>
		public void Dispose()
		{
			m_Trap?.Dispose();
			m_TrapReady?.Dispose();
		}

		/// <summary>
		/// Implements the handler that will validate device-related messages
		/// </summary>
		internal void OnDeviceMessage (Message Received)
		{
			IntPtr _WParam = Received.WParam;
			WinMessagesWParam _WParamValue = (WinMessagesWParam)_WParam.ToInt32();

			if (_WParamValue == WinMessagesWParam.DEVICE_ARRIVAL ||
				_WParamValue == WinMessagesWParam.DEVICE_REMOVE_COMPLETE)
				if (null != OnDeviceChange) OnDeviceChange (Received);
		}

		/// <summary>
		/// Underlying MSG pump that invokes the OnAny and OnDeviceChange events
		/// </summary>
		internal void OnMessage (Message Received)
		{
			if (null != OnAny) OnAny (Received);

			WinMessages _Msg = (WinMessages)Received.Msg;

			if (_Msg == WinMessages.WM_DEVICECHANGE)
				OnDeviceMessage (Received);
		}

		public enum WinMessages : int
		{
			WM_CLOSE = 0x0010,
			WM_SHOWWINDOW = 0x0018,
			WM_DEVICECHANGE = 0x219,
			WM_ANY = 0,
		}
        
		public enum WinMessagesWParam : int
		{
			DEVICE_CHANGED = 0x0007,
			DEVICE_ARRIVAL = 0x8000,
			DEVICE_REMOVE_COMPLETE = 0x8004,
		}
        
		/// <summary>
		/// When a message is received
		/// </summary>
		public event WindowsMessageSubscriber OnDeviceChange;
        
		/// <summary>
		/// When a message is received
		/// </summary>
		public event WindowsMessageSubscriber OnAny;

		/// <summary>
		/// Handle exposed to Windows for messaging
		/// </summary>
		public IntPtr Handle { get { return Validations.NotNull (m_Trap.Handle, "Invalid Message Handle"); } }

		#region Windows Message Trap
		private class WinMessagesTrap : Form
		{
			private WindowsMessages m_Host;
			private log4net.ILog m_Log = Log.Initialize();

			public WinMessagesTrap(WindowsMessages Host)
			{
				m_Host = Validations.NotNull (Host, "Host");

				WindowState = FormWindowState.Minimized;
				ShowInTaskbar = false;
			}

			/// <summary>
			/// Signals the host once the window handle exists
			/// </summary>
			protected override void OnHandleCreated(EventArgs e)
			{
				base.OnHandleCreated(e);

				m_Host.m_TrapReady.Set ();
			}

			/// <summary>
			/// Processes Windows Messages
			/// </summary>

			protected override void WndProc(ref Message Received)
			{
				m_Host.OnMessage (Received);

				base.WndProc(ref Received);
			}
		}
		#endregion
	}
}

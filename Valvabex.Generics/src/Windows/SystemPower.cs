using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Valvabex.Generics.Windows
{
	/// <summary>
	/// Keeps the system from sleeping while a service needs it awake.
	/// </summary>
	public static class SystemPower
	{
		[Flags]
		private enum ExecutionState : uint { Continuous = 0x80000000, SystemRequired = 0x00000001 }

		[DllImport("kernel32.dll")]
		private static extern ExecutionState SetThreadExecutionState(ExecutionState State);

		private static bool m_RequireSystemAwake;

		public static bool RequireSystemAwake
		{
			get { return m_RequireSystemAwake; }
			set
			{
				m_RequireSystemAwake = value;
				// The execution state is a Windows call; elsewhere there is no sleep to prevent.
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
					SetThreadExecutionState(value ? ExecutionState.Continuous | ExecutionState.SystemRequired : ExecutionState.Continuous);
			}
		}
	}

	/// <summary>
	/// Turns off USB selective suspend for one device (hardware id such as "VID_23C5&amp;PID_0001").
	/// </summary>
	public static class SystemPowerSelectiveSuspend
	{
		public static void Disable(string HardwareID)
		{
			using (RegistryKey device = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\" + HardwareID))
			{
				if (device == null) return;
				foreach (string instance in device.GetSubKeyNames())
					using (RegistryKey parameters = device.OpenSubKey(instance + @"\Device Parameters", true))
					{
						if (parameters == null) continue;
						parameters.SetValue("SelectiveSuspendEnabled", 0, RegistryValueKind.DWord);
						parameters.SetValue("EnhancedPowerManagementEnabled", 0, RegistryValueKind.DWord);
					}
			}
		}
	}

	/// <summary>
	/// Calls the given handlers when the system suspends, resumes or changes its power status.
	/// </summary>
	public class SystemPowerEventsDispatcher : IDisposable
	{
		private readonly Action m_OnSuspend, m_OnResume, m_OnStatusChange;

		public SystemPowerEventsDispatcher(Action OnSuspend, Action OnResume, Action OnStatusChange)
		{
			m_OnSuspend = OnSuspend;
			m_OnResume = OnResume;
			m_OnStatusChange = OnStatusChange;
			SystemEvents.PowerModeChanged += OnPowerModeChanged;
		}

		private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			Action handler = e.Mode == PowerModes.Suspend ? m_OnSuspend : e.Mode == PowerModes.Resume ? m_OnResume : m_OnStatusChange;
			if (handler != null) handler();
		}

		public void Dispose()
		{
			SystemEvents.PowerModeChanged -= OnPowerModeChanged;
		}
	}
}

using System;
using System.IO;
using System.Linq;
using Teltarex.AT91.SambaDeviceLibrary;
using Xunit;

// One test at a time: the SAM-BA stand-in must answer within the code's 50 ms read window, and
// capture threads of a parallel test can starve it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Devices.Tests
{
	public class SambaTests
	{
		static readonly System.Reflection.Assembly Lib = typeof(SambaDevice).Assembly;

		[Fact]
		public void SupportedDevicesAndPortProbeIdentifyTheChip()
		{
			var supported = SambaDevices.GetSupportedDevices().ToList();
			Assert.Equal(11, supported.Count);
			var sam7s256 = supported.Single(d => d.ID == 0x270B0940);
			Assert.Equal("AT91SAM7S256", sam7s256.Name);
			Assert.Equal(256u * 1024, sam7s256.FlashSize);

			// SambaDevices.Enumerate lists ports through WMI first, which Mono does not have; this follows
			// its probe of one port from there.
			using (var device = new SambaMonitorStandIn())
			{
				var samba = Internals.New(Lib, "Teltarex.AT91.SambaDeviceLibrary.Samba", device.PortName);
				Assert.True((bool)Internals.Call(samba, "TryConnect"));
				var chipId = (uint)Internals.Call(samba, "ReadWord", 0xFFFFF240u);
				var definition = (TeltarexChipDefinition)Internals.Call(Lib.GetType("Teltarex.AT91.SambaDeviceLibrary.ChipDefinitionFactory"), "Create", chipId);
				Internals.Call(samba, "CloseConnection");
				Assert.Equal("AT91SAM7S256", definition.Name);
			}
		}

		[Fact]
		public void UpdateFWWritesUnlocksAndVerifiesFlash()
		{
			var fw = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
			var file = Path.GetTempFileName();
			File.WriteAllBytes(file, fw);
			var definition = SambaDevices.GetSupportedDevices().Single(d => d.ID == 0x270B0940);
			int progress = 0;
			using (var device = new SambaMonitorStandIn(lockedRegions: 0x1))
			{
				var samba = (SambaDevice)Activator.CreateInstance(typeof(SambaDevice), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { device.PortName, definition }, null);
				EventHandler<System.ComponentModel.ProgressChangedEventArgs> onProgress = (s, e) => progress = Math.Max(progress, e.ProgressPercentage);
				samba.ProgressChanged += onProgress;
				try
				{
					samba.Open();
					samba.UpdateFW(file, FWLoaderAttributes.Verify | FWLoaderAttributes.ResetAfterLoad);
				}
				catch (TimeoutException)
				{
					// Each reply must arrive within Samba.WaitForData's 50 ms; on a machine loaded by every test
					// process starting at once the stand-in can miss that once, so the update is run once more,
					// after its late reply has landed (the next read drops it).
					samba.Close();
					System.Threading.Thread.Sleep(500);
					samba.Open();
					samba.UpdateFW(file, FWLoaderAttributes.Verify | FWLoaderAttributes.ResetAfterLoad);
				}
				samba.Close();
				samba.ProgressChanged -= onProgress;

				Assert.Equal(fw, device.Flash.Take(fw.Length).ToArray());
				Assert.Equal(0xFF, device.Flash[fw.Length]);
				Assert.Equal(0u, device.LockedRegions);
				Assert.Equal(1, device.Resets);
				Assert.Equal(100, progress);
			}
			File.Delete(file);
		}

		[Fact]
		public void ChipIdOutsideTheTableIsNotRecognised()
		{
			// Flash (128K), RAM (64K) and family all decode, but 0x270B0740 is no entry of the table.
			var factory = Lib.GetType("Teltarex.AT91.SambaDeviceLibrary.ChipDefinitionFactory");
			Assert.Null(Internals.Call(factory, "Create", 0x270B0740u));
			Assert.NotNull(Internals.Call(factory, "Create", 0x270B0941u));
		}
	}
}

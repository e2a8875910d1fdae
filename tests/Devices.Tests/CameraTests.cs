using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Valtara.OrcaFlash4LT;
using Valvabex.Generics.Imaging;
using Xunit;

namespace Devices.Tests
{
	/// <summary>
	/// OrcaFlash on the driver stand-in (stubs/OrcaFlash4.0LT). OrcaFlash keeps its cross-process
	/// signal files in the machine-level TEMP variable, which Mono does not have; the tests hand it
	/// a folder of their own there and follow the capture from that point.
	/// </summary>
	public class CameraTests : IDisposable
	{
		readonly string folder = Path.Combine(Path.GetTempPath(), "orca-" + Guid.NewGuid().ToString("N"));

		public CameraTests()
		{
			Directory.CreateDirectory(folder);
			typeof(OrcaFlash).GetField("m_PathTemp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, folder);
		}

		public void Dispose() { Directory.Delete(folder, true); }

		[Fact]
		public void CaptureRelaysTheDriversFrames()
		{
			var frames = new List<CaptureFrameArgs>();
			using (var camera = new OrcaFlash { CapturePath = Path.Combine(folder, "frames") })
			{
				camera.OnFrame += (s, e) => { lock (frames) frames.Add(e); };
				camera.Initialize();
				camera.Binning = new Size(4, 4);
				camera.Capture(new ExposureStreaming { Duration = TimeSpan.FromMilliseconds(100), FrameCount = 3 });
				for (int i = 0; i < 50 && frames.Count == 0; i++) Thread.Sleep(100);
			}

			lock (frames)
			{
				// The collector stops when the capture ends, so the last frames may not be relayed when it starts late.
				Assert.InRange(frames.Count, 1, 3);
				var first = frames.OrderBy(f => f.FrameIndex).First();
				Assert.Equal(1, first.FrameIndex);
				Assert.Equal(new Rectangle(0, 0, 512, 512), first.RawImage.Dimensions());
				// Frame.0 of the driver: dark level 100, a disc of radius 64 binned pixels at 40100 in the middle.
				Assert.Equal(100, first.RawImage[0][0]);
				Assert.Equal(40100, first.RawImage[256][256]);
				Assert.InRange(first.RawImage.AverageLum(), 100 + 40000 * 0.048, 100 + 40000 * 0.050);
			}
		}

		[Fact]
		public void CropOutsideTheSensorRejectsTheFrame()
		{
			using (var camera = new OrcaFlash())
			{
				camera.Initialize();
				camera.Binning = new Size(4, 4);
				var file = Path.Combine(folder, "Frame.7");
				File.WriteAllBytes(file, new byte[512 * 512 * 2]);

				camera.Crop = new Rectangle(2100, 0, 100, 100);
				Assert.Null(new OrcaFlashFrame(file, camera, true, false).Frame);

				// Partly outside: only the part on the (binned) frame is kept.
				camera.Crop = new Rectangle(500, 500, 100, 100);
				Assert.Equal(new Rectangle(0, 0, 12, 12), new OrcaFlashFrame(file, camera, true, false).Frame.Dimensions());
			}
		}
	}
}

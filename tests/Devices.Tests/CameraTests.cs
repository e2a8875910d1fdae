/*
 * Drives the OrcaFlash camera through Initialize, Binning and Capture, collecting frames from its
 * OnFrame event. The event is raised off the test thread, so the lists are locked on every access.
 * Each test gets its own temporary folder, created in the constructor and deleted with its
 * contents in Dispose, so capture files never mix between tests.
 */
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
	/// OrcaFlash on the driver stand-in (stubs/OrcaFlash4.0LT), capturing into a folder of the test's own.
	/// </summary>
	public class CameraTests : IDisposable
	{
		readonly string folder = Path.Combine(Path.GetTempPath(), "orca-" + Guid.NewGuid().ToString("N"));

		public CameraTests() { Directory.CreateDirectory(folder); }

		public void Dispose() { Directory.Delete(folder, true); }

		[Fact]
		public void CaptureRelaysTheRequestedFrames()
		{
			var frames = new List<CaptureFrameArgs>();
			using (var camera = new OrcaFlash { CapturePath = Path.Combine(folder, "frames") })
			{
				camera.OnFrame += (s, e) => { lock (frames) frames.Add(e); };
				camera.Initialize();
				camera.Binning = new Size(4, 4);
				camera.Capture(new ExposureStreaming { Duration = TimeSpan.FromMilliseconds(100), FrameCount = 3 });
				// Waits up to 5 s (50 × 100 ms) for the three frames, stopping early once they are
				// in.
				for (int i = 0; i < 50 && frames.Count < 3; i++) Thread.Sleep(100);

				lock (frames)
				{
					Assert.Equal(new[] { 1, 2, 3 }, frames.Select(f => f.FrameIndex).OrderBy(i => i));
					// With 4×4 binning each relayed frame is 512 by 512.
					Assert.All(frames, f => Assert.Equal(new Rectangle(0, 0, 512, 512), f.RawImage.Dimensions()));
				}
				// The cast picks the IExposure overload of Capture, which returns a non-null
				// result.
				Assert.NotNull(camera.Capture((Valvabex.Generics.Imaging.Interfaces.IExposure)new ExposureStreaming { Duration = TimeSpan.FromMilliseconds(100) }));
			}
		}

		[Fact]
		public void FramesAfterAFailingHandlerAreStillRelayed()
		{
			var frames = new List<int>();
			using (var camera = new OrcaFlash { CapturePath = Path.Combine(folder, "frames") })
			{
				camera.OnFrame += (s, e) =>
				{
					lock (frames) frames.Add(e.FrameIndex);
					// Throwing on frame 1 shows that a failing handler does not stop frames 2 and
					// 3 from arriving.
					if (e.FrameIndex == 1) throw new InvalidOperationException("handler failed once");
				};
				camera.Initialize();
				camera.Binning = new Size(4, 4);
				camera.Capture(new ExposureStreaming { Duration = TimeSpan.FromMilliseconds(100), FrameCount = 3 });
				for (int i = 0; i < 50 && frames.Count < 3; i++) Thread.Sleep(100);

				lock (frames) Assert.Equal(new[] { 1, 2, 3 }, frames.OrderBy(i => i));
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
				// 512×512 pixels at two bytes each match the size of a binned frame.
				File.WriteAllBytes(file, new byte[512 * 512 * 2]);

				// A crop that starts beyond the frame yields no frame at all.
				camera.Crop = new Rectangle(2100, 0, 100, 100);
				Assert.Null(new OrcaFlashFrame(file, camera, true, false).Frame);

				// Partly outside: only the part on the (binned) frame is kept.
				camera.Crop = new Rectangle(500, 500, 100, 100);
				// From 500,500 only 512 − 500 = 12 pixels remain in each direction, so the 100×100
				// crop shrinks to 12×12.
				Assert.Equal(new Rectangle(0, 0, 12, 12), new OrcaFlashFrame(file, camera, true, false).Frame.Dimensions());
			}
		}
	}
}

/*
 * Checks image filters and the histogram on small bitmaps built in each test. A filter takes
 * bitmaps in Source, runs on Execute and leaves its results in Processed. A FilterStack runs its
 * filters in the order given.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Valvabex.Generics.Imaging;
using Valvabex.Generics.Imaging.Analysis;
using Valvabex.Generics.Imaging.Filters;
using Xunit;

namespace Devices.Tests
{
	public class ImagingTests
	{
		[Fact]
		public void FilterStackGreysCropsAndSharpens()
		{
			// 32x32: black left half, pure green right half.
			var image = new Bitmap(32, 32, PixelFormat.Format24bppRgb);
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 32; x++)
					image.SetPixel(x, y, x < 16 ? Color.Black : Color.FromArgb(0, 200, 0));

			// Grayscale runs first; the 16×16 crop from 8,8 spans columns 8 to 23, so the
			// black-to-green edge falls at column 8 of the result.
			var stack = new FilterStack(new Grayscale(), new Crop(8, 8, 16, 16), new Sharpen());
			stack.Source.Add(image);
			stack.Execute();

			var result = stack.Processed.Single();
			Assert.Equal(new Size(16, 16), result.Size);
			Assert.Equal(PixelFormat.Format8bppIndexed, result.PixelFormat);
			// Grey of green 200 is 0.7154 * 200 = 143; sharpening pushes the edge pixels apart.
			Assert.Equal(143, result.GetPixel(12, 8).R);
			// Columns 3 and 7 lie on the black side and stay 0, while column 8, the first green
			// one, is pushed up to 255.
			Assert.Equal(0, result.GetPixel(3, 8).R);
			Assert.Equal(0, result.GetPixel(7, 8).R);
			Assert.Equal(255, result.GetPixel(8, 8).R);
		}

		[Fact]
		public void BandPassKeepsRowsWithPaddingAligned()
		{
			// 5 pixels of 24bpp are 15 bytes, so each row has a byte of padding; white is inside the band.
			var image = new Bitmap(5, 2, PixelFormat.Format24bppRgb);
			for (int y = 0; y < 2; y++)
				for (int x = 0; x < 5; x++)
					image.SetPixel(x, y, Color.White);

			// White lies inside the band, so every pixel must come back white in both rows, which
			// fails if a row's padding byte shifts the next row.
			var filter = new BandPass(new Valvabex.Generics.Range<float>(50, 100));
			filter.Source.Add(image);
			filter.Execute();

			var result = filter.Processed.Single();
			for (int y = 0; y < 2; y++)
				for (int x = 0; x < 5; x++)
					Assert.Equal(Color.White.ToArgb(), result.GetPixel(x, y).ToArgb());
		}

		[Fact]
		public void CropFromAnOffsetKeepsTheRestOfTheFrame()
		{
			var image = new Bitmap(32, 32, PixelFormat.Format24bppRgb);
			// With only an offset given, the crop keeps the rest of the frame: 32 − 8 by 32 − 4
			// gives 24×28.
			var crop = new Crop(8, 4);
			crop.Source.Add(image);
			crop.Execute();
			Assert.Equal(new Size(24, 28), crop.Processed.Single().Size);
		}

		[Fact]
		public void RotateNearestNeighborWorksInTheChosenPixelFormat()
		{
			var image = new Bitmap(8, 4, PixelFormat.Format24bppRgb);
			// Given a pixel format, the rotation produces its result in that format; without one
			// it keeps the source's 24bpp, and 90° turns 8×4 into 4×8.
			var chosen = new RotateNearestNeighbor(90, PixelFormat.Format32bppArgb);
			var plain = new RotateNearestNeighbor(90);
			chosen.Source.Add(image);
			plain.Source.Add(image);
			chosen.Execute();
			plain.Execute();
			Assert.Equal(PixelFormat.Format32bppArgb, chosen.Processed.Single().PixelFormat);
			Assert.Equal(PixelFormat.Format24bppRgb, plain.Processed.Single().PixelFormat);
			Assert.Equal(new Size(4, 8), plain.Processed.Single().Size);
		}

		[Fact]
		public void HistogramOfARawCapture()
		{
			var raw = new[] { new ushort[] { 10, 10, 20 }, new ushort[] { 30, 10, 40 } };
			var histogram = new ImageHistogram(raw);
			// There is one bin per 16-bit value; the mean of 10, 10, 20, 30, 10, 40 is 120 / 6 =
			// 20, the squared deviations sum to 100 × 4 + 0 + 400 = 800, and the standard
			// deviation is √(800 / 6).
			var bins = histogram.Analyze();

			Assert.Equal(65536, bins.Length);
			Assert.Equal(3ul, bins[10]);
			Assert.Equal(1ul, bins[40]);
			Assert.Equal(10, histogram.Min);
			Assert.Equal(40, histogram.Max);
			Assert.Equal(20, histogram.Mean, 6);
			Assert.Equal(System.Math.Sqrt(800 / 6.0), histogram.StandardDev, 6);
		}
	}
}

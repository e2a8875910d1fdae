// Stands in for AForge.NET image filters (AForge.Imaging.Filters): the filters Valvabex.Generics.Imaging
// calls, done on System.Drawing bitmaps (8bpp grayscale, 24bpp and 32bpp colour).
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace AForge.Imaging.Filters
{
	public abstract class BaseFilter
	{
		/// <summary>Returns a new image; the source is left as it is.</summary>
		public Bitmap Apply(Bitmap image)
		{
			// AForge checks the image's pixel format against the formats each filter supports and
			// throws UnsupportedImageFormatException for any other; this stub makes no such check
			// here, so only the checks inside each Process apply.
			return Process(PixelData.Of(image)).ToBitmap();
		}

		internal abstract PixelData Process(PixelData source);
	}

	public abstract class BaseInPlaceFilter : BaseFilter
	{
		public void ApplyInPlace(Bitmap image)
		{
			var pixels = PixelData.Of(image);
			ProcessInPlace(pixels);
			pixels.CopyTo(image);
		}

		internal override PixelData Process(PixelData source)
		{
			ProcessInPlace(source);
			return source;
		}

		internal abstract void ProcessInPlace(PixelData image);
	}

	/// <summary>Per-channel operation of an image with an overlay image of the same size and format.</summary>
	public abstract class BaseInPlaceFilter2 : BaseInPlaceFilter
	{
		protected BaseInPlaceFilter2() { }

		protected BaseInPlaceFilter2(Bitmap overlayImage) { OverlayImage = overlayImage; }

		public Bitmap OverlayImage { get; set; }

		internal override void ProcessInPlace(PixelData image)
		{
			var overlay = PixelData.Of(OverlayImage);
			if (overlay.Width != image.Width || overlay.Height != image.Height || overlay.Format != image.Format)
				throw new InvalidImagePropertiesException("Overlay image size and pixel format must be the same as the source image.");
			for (int y = 0; y < image.Height; y++)
				for (int x = 0; x < image.Width; x++)
					for (int c = 0, i = image.Index(x, y); c < image.Channels; c++)
						image.Data[i + c] = Combine(image.Data[i + c], overlay.Data[overlay.Index(x, y) + c]);
		}

		protected abstract byte Combine(byte source, byte overlay);
	}

	public class Merge : BaseInPlaceFilter2
	{
		public Merge(Bitmap overlayImage) : base(overlayImage) { }

		protected override byte Combine(byte source, byte overlay) { return Math.Max(source, overlay); }
	}

	public class Add : BaseInPlaceFilter2
	{
		public Add(Bitmap overlayImage) : base(overlayImage) { }

		protected override byte Combine(byte source, byte overlay) { return (byte)Math.Min(255, source + overlay); }
	}

	public class Difference : BaseInPlaceFilter2
	{
		public Difference() { }

		protected override byte Combine(byte source, byte overlay) { return (byte)Math.Abs(source - overlay); }
	}

	/// <summary>Colour image to 8bpp grayscale: r*R + g*G + b*B.</summary>
	public class Grayscale : BaseFilter
	{
		public readonly double RedCoefficient, GreenCoefficient, BlueCoefficient;

		public Grayscale(double cr, double cg, double cb)
		{
			RedCoefficient = cr;
			GreenCoefficient = cg;
			BlueCoefficient = cb;
		}

		internal override PixelData Process(PixelData source)
		{
			if (source.BytesPerPixel == 1)
				throw new UnsupportedImageFormatException("Source pixel format is not supported by the filter.");
			var result = PixelData.Create(source.Width, source.Height, PixelFormat.Format8bppIndexed);
			for (int y = 0; y < source.Height; y++)
				for (int x = 0; x < source.Width; x++)
				{
					int i = source.Index(x, y);
					result.Data[result.Index(x, y)] = (byte)(RedCoefficient * source.Data[i + 2] + GreenCoefficient * source.Data[i + 1] + BlueCoefficient * source.Data[i]);
				}
			return result;
		}
	}

	/// <summary>The rectangle's part of the image; the result has the rectangle's size, black where it lies outside the image.</summary>
	public class Crop : BaseFilter
	{
		private readonly Rectangle rect;

		public Crop(Rectangle rect) { this.rect = rect; }

		internal override PixelData Process(PixelData source)
		{
			var result = PixelData.Create(rect.Width, rect.Height, source.Format);
			var inside = Rectangle.Intersect(rect, new Rectangle(0, 0, source.Width, source.Height));
			for (int y = inside.Top; y < inside.Bottom; y++)
				Array.Copy(source.Data, source.Index(inside.Left, y), result.Data, result.Index(inside.Left - rect.Left, y - rect.Top), inside.Width * source.BytesPerPixel);
			return result;
		}
	}

	/// <summary>3x3 convolution; at the edges only the kernel part inside the image counts (and divides).</summary>
	public class Convolution : BaseFilter
	{
		private readonly int[,] kernel;

		/// <summary>
		/// AForge's Convolution throws ArgumentException for a kernel that is not square with an
		/// odd side; this stub takes any array and uses half its row count as the radius.
		/// </summary>
		public Convolution(int[,] kernel) { this.kernel = kernel; }

		internal override PixelData Process(PixelData source)
		{
			var result = PixelData.Create(source.Width, source.Height, source.Format);
			Array.Copy(source.Data, result.Data, source.Data.Length);
			int r = kernel.GetLength(0) / 2;
			for (int y = 0; y < source.Height; y++)
				for (int x = 0; x < source.Width; x++)
					for (int c = 0; c < source.Channels; c++)
					{
						int sum = 0, divisor = 0;
						for (int ky = -r; ky <= r; ky++)
							for (int kx = -r; kx <= r; kx++)
							{
								int sx = x + kx, sy = y + ky;
								if (sx < 0 || sy < 0 || sx >= source.Width || sy >= source.Height)
									continue;
								sum += kernel[ky + r, kx + r] * source.Data[source.Index(sx, sy) + c];
								divisor += kernel[ky + r, kx + r];
							}
						if (divisor != 0)
							sum /= divisor;
						result.Data[result.Index(x, y) + c] = (byte)Math.Max(0, Math.Min(255, sum));
					}
			return result;
		}
	}

	public class Sharpen : Convolution
	{
		public Sharpen() : base(new[,] { { 0, -1, 0 }, { -1, 5, -1 }, { 0, -1, 0 } }) { }
	}

	/// <summary>Pixels whose channels all lie in the ranges are kept, the others filled with black.</summary>
	public class ColorFiltering : BaseInPlaceFilter
	{
		public IntRange Red { get; set; } = new IntRange(0, 255);
		public IntRange Green { get; set; } = new IntRange(0, 255);
		public IntRange Blue { get; set; } = new IntRange(0, 255);

		internal override void ProcessInPlace(PixelData image)
		{
			if (image.BytesPerPixel == 1)
				throw new UnsupportedImageFormatException("Source pixel format is not supported by the filter.");
			for (int y = 0; y < image.Height; y++)
				for (int x = 0; x < image.Width; x++)
				{
					int i = image.Index(x, y);
					// AForge's ColorFiltering also has FillOutsideRange and FillColor properties;
					// this stub always fills pixels outside the ranges with black and keeps those
					// inside.
					if (!(Red.IsInside(image.Data[i + 2]) && Green.IsInside(image.Data[i + 1]) && Blue.IsInside(image.Data[i])))
						image.Data[i] = image.Data[i + 1] = image.Data[i + 2] = 0;
				}
		}
	}

	/// <summary>Each channel stretched linearly from its own min..max to 0..255.</summary>
	public class ContrastStretch : BaseInPlaceFilter
	{
		internal override void ProcessInPlace(PixelData image)
		{
			for (int c = 0; c < image.Channels; c++)
			{
				int min = 255, max = 0;
				for (int y = 0; y < image.Height; y++)
					for (int x = 0; x < image.Width; x++)
					{
						int v = image.Data[image.Index(x, y) + c];
						min = Math.Min(min, v);
						max = Math.Max(max, v);
					}
				if (max == min)
					continue;
				for (int y = 0; y < image.Height; y++)
					for (int x = 0; x < image.Width; x++)
					{
						int i = image.Index(x, y) + c;
						image.Data[i] = (byte)((image.Data[i] - min) * 255 / (max - min));
					}
			}
		}
	}

	/// <summary>Samples an image at fractional positions (nearest, bilinear or bicubic); black outside.</summary>
	internal static class Sampler
	{
		public enum Kind { NearestNeighbor, Bilinear, Bicubic }

		public static double Sample(PixelData image, double x, double y, int channel, Kind kind)
		{
			switch (kind)
			{
				case Kind.NearestNeighbor:
					return At(image, (int)Math.Floor(x + 0.5), (int)Math.Floor(y + 0.5), channel);
				case Kind.Bilinear:
				{
					int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
					double dx = x - x0, dy = y - y0;
					return (1 - dy) * ((1 - dx) * At(image, x0, y0, channel) + dx * At(image, x0 + 1, y0, channel))
						+ dy * ((1 - dx) * At(image, x0, y0 + 1, channel) + dx * At(image, x0 + 1, y0 + 1, channel));
				}
				default:
				{
					int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
					double sum = 0;
					for (int n = -1; n <= 2; n++)
						for (int m = -1; m <= 2; m++)
							sum += Cubic(m - (x - x0)) * Cubic(n - (y - y0)) * At(image, x0 + m, y0 + n, channel);
					return sum;
				}
			}
		}

		// Clamped to the image for interpolation, black well outside it.
		private static double At(PixelData image, int x, int y, int channel)
		{
			if (x < -1 || y < -1 || x > image.Width || y > image.Height)
				return 0;
			x = Math.Max(0, Math.Min(image.Width - 1, x));
			y = Math.Max(0, Math.Min(image.Height - 1, y));
			return image.Data[image.Index(x, y) + channel];
		}

		private static double Cubic(double t)
		{
			const double a = -0.5;
			t = Math.Abs(t);
			if (t <= 1) return (a + 2) * t * t * t - (a + 3) * t * t + 1;
			if (t < 2) return a * t * t * t - 5 * a * t * t + 8 * a * t - 4 * a;
			return 0;
		}

		public static PixelData Map(PixelData source, int width, int height, Func<int, int, System.Drawing.PointF> toSource, Kind kind)
		{
			var result = PixelData.Create(width, height, source.Format);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					var at = toSource(x, y);
					bool inside = at.X > -0.5 && at.Y > -0.5 && at.X < source.Width - 0.5 && at.Y < source.Height - 0.5;
					int i = result.Index(x, y);
					for (int c = 0; c < source.BytesPerPixel; c++)
						result.Data[i + c] = inside ? (byte)Math.Max(0, Math.Min(255, Math.Round(Sample(source, at.X, at.Y, c, kind)))) : (byte)0;
				}
			return result;
		}
	}

	public abstract class BaseResizeFilter : BaseFilter
	{
		protected int newWidth, newHeight;

		protected BaseResizeFilter(int newWidth, int newHeight)
		{
			this.newWidth = newWidth;
			this.newHeight = newHeight;
		}

		internal abstract Sampler.Kind Kind { get; }

		internal override PixelData Process(PixelData source)
		{
			double sx = (double)source.Width / newWidth, sy = (double)source.Height / newHeight;
			// Result pixel centres are mapped onto source pixel centres; AForge's resize filters
			// map each result pixel as x times the scale with no half-pixel shift, so results can
			// differ slightly.
			return Sampler.Map(source, newWidth, newHeight, (x, y) => new PointF((float)((x + 0.5) * sx - 0.5), (float)((y + 0.5) * sy - 0.5)), Kind);
		}
	}

	public class ResizeNearestNeighbor : BaseResizeFilter
	{
		public ResizeNearestNeighbor(int newWidth, int newHeight) : base(newWidth, newHeight) { }

		internal override Sampler.Kind Kind { get { return Sampler.Kind.NearestNeighbor; } }
	}

	public class ResizeBilinear : BaseResizeFilter
	{
		public ResizeBilinear(int newWidth, int newHeight) : base(newWidth, newHeight) { }

		internal override Sampler.Kind Kind { get { return Sampler.Kind.Bilinear; } }
	}

	/// <summary>
	/// AForge's ResizeBicubic accepts only 8bpp grayscale and 24bpp colour images; this stub also
	/// resizes 32bpp images.
	/// </summary>
	public class ResizeBicubic : BaseResizeFilter
	{
		public ResizeBicubic(int newWidth, int newHeight) : base(newWidth, newHeight) { }

		internal override Sampler.Kind Kind { get { return Sampler.Kind.Bicubic; } }
	}

	/// <summary>Counter-clockwise rotation by an angle in degrees about the centre; the result grows to hold the whole image.</summary>
	public abstract class BaseRotateFilter : BaseFilter
	{
		/// <summary>
		/// AForge's rotate filters have KeepSize (false by default) and FillColor (black by
		/// default); this stub always grows the result and always fills uncovered pixels with
		/// black.
		/// </summary>
		protected BaseRotateFilter(double angle) { Angle = angle; }

		public double Angle { get; set; }

		internal abstract Sampler.Kind Kind { get; }

		internal override PixelData Process(PixelData source)
		{
			double rad = -Angle * Math.PI / 180, cos = Math.Cos(rad), sin = Math.Sin(rad);
			double halfW = (source.Width - 1) / 2.0, halfH = (source.Height - 1) / 2.0;
			int width = (int)Math.Round(Math.Abs(source.Width * cos) + Math.Abs(source.Height * sin));
			int height = (int)Math.Round(Math.Abs(source.Width * sin) + Math.Abs(source.Height * cos));
			double newHalfW = (width - 1) / 2.0, newHalfH = (height - 1) / 2.0;
			return Sampler.Map(source, width, height, (x, y) =>
			{
				double cx = x - newHalfW, cy = y - newHalfH;
				return new PointF((float)(cos * cx + sin * cy + halfW), (float)(-sin * cx + cos * cy + halfH));
			}, Kind);
		}
	}

	public class RotateNearestNeighbor : BaseRotateFilter
	{
		public RotateNearestNeighbor(double angle) : base(angle) { }

		internal override Sampler.Kind Kind { get { return Sampler.Kind.NearestNeighbor; } }
	}

	/// <summary>
	/// AForge's RotateBicubic accepts only 8bpp grayscale and 24bpp colour images; this stub also
	/// rotates 32bpp images.
	/// </summary>
	public class RotateBicubic : BaseRotateFilter
	{
		public RotateBicubic(double angle) : base(angle) { }

		internal override Sampler.Kind Kind { get { return Sampler.Kind.Bicubic; } }
	}
}

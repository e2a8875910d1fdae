// Stands in for AForge.NET (AForge, AForge.Imaging): Point, IntRange, Blob and ComplexImage as
// Valvabex.Generics.Imaging uses them, over System.Drawing bitmaps.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge
{
	public struct Point
	{
		public float X;
		public float Y;

		public Point(float x, float y) { X = x; Y = y; }
	}

	public struct IntRange
	{
		public int Min;
		public int Max;

		public IntRange(int min, int max) { Min = min; Max = max; }

		public bool IsInside(int x) { return x >= Min && x <= Max; }
	}
}

namespace AForge.Imaging
{
	/// <summary>
	/// The Blob has no constructor and nothing sets its properties, so in this stub Rectangle is
	/// always empty and CenterOfGravity is always (0, 0). This is unlike AForge, where a blob
	/// counter fills them from the image.
	/// </summary>
	public class Blob
	{
		public Rectangle Rectangle { get; private set; }

		public AForge.Point CenterOfGravity { get; private set; }
	}

	/// <summary>Pixel bytes of a bitmap (8bpp grayscale, 24bpp or 32bpp colour), row by row.</summary>
	internal sealed class PixelData
	{
		public int Width, Height, Stride, BytesPerPixel;
		public PixelFormat Format;
		public byte[] Data;

		public static PixelData Of(Bitmap image)
		{
			int bpp = Image.GetPixelFormatSize(image.PixelFormat) / 8;
			if (bpp != 1 && bpp != 3 && bpp != 4)
				throw new UnsupportedImageFormatException("Source pixel format is not supported by the filter.");
			var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
			try
			{
				var result = new PixelData { Width = image.Width, Height = image.Height, Stride = data.Stride, BytesPerPixel = bpp, Format = image.PixelFormat, Data = new byte[data.Stride * image.Height] };
				Marshal.Copy(data.Scan0, result.Data, 0, result.Data.Length);
				return result;
			}
			finally
			{
				image.UnlockBits(data);
			}
		}

		public static PixelData Create(int width, int height, PixelFormat format)
		{
			int bpp = Image.GetPixelFormatSize(format) / 8;
			int stride = (width * bpp + 3) & ~3;
			return new PixelData { Width = width, Height = height, Stride = stride, BytesPerPixel = bpp, Format = format, Data = new byte[stride * height] };
		}

		public int Index(int x, int y) { return y * Stride + x * BytesPerPixel; }

		/// <summary>Colour channels (alpha excluded).</summary>
		public int Channels { get { return BytesPerPixel == 4 ? 3 : BytesPerPixel; } }

		public Bitmap ToBitmap()
		{
			var image = new Bitmap(Width, Height, Format);
			if (BytesPerPixel == 1)
			{
				var palette = image.Palette;
				for (int i = 0; i < 256; i++)
					palette.Entries[i] = Color.FromArgb(i, i, i);
				image.Palette = palette;
			}
			CopyTo(image);
			return image;
		}

		public void CopyTo(Bitmap image)
		{
			var data = image.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, Format);
			try
			{
				for (int y = 0; y < Height; y++)
					Marshal.Copy(Data, y * Stride, data.Scan0 + y * data.Stride, Math.Min(Stride, data.Stride));
			}
			finally
			{
				image.UnlockBits(data);
			}
		}
	}

	public class UnsupportedImageFormatException : ArgumentException
	{
		public UnsupportedImageFormatException(string message) : base(message) { }
	}

	/// <summary>Complex image for the 2D Fourier transform of an 8bpp grayscale image with power-of-2 sides.</summary>
	public class ComplexImage
	{
		private readonly double[,] re, im;
		private bool transformed;

		private ComplexImage(int width, int height)
		{
			Width = width;
			Height = height;
			re = new double[height, width];
			im = new double[height, width];
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public static ComplexImage FromBitmap(Bitmap image)
		{
			if (image.PixelFormat != PixelFormat.Format8bppIndexed)
				throw new UnsupportedImageFormatException("Source image can be graysclae (8bpp indexed) image only.");
			if (!IsPowerOf2(image.Width) || !IsPowerOf2(image.Height))
				throw new InvalidImagePropertiesException("Image width and height should be power of 2.");
			var pixels = PixelData.Of(image);
			var result = new ComplexImage(image.Width, image.Height);
			for (int y = 0; y < image.Height; y++)
				for (int x = 0; x < image.Width; x++)
					result.re[y, x] = pixels.Data[pixels.Index(x, y)] / 255.0;
			return result;
		}

		/// <summary>Forward transform, centred (the zero frequency in the middle) and scaled by 1/(width*height).</summary>
		public void ForwardFourierTransform()
		{
			if (transformed)
				return;
			for (int y = 0; y < Height; y++)
				for (int x = 0; x < Width; x++)
					if (((x + y) & 1) != 0)
					{
						re[y, x] = -re[y, x];
						im[y, x] = -im[y, x];
					}
			var rowRe = new double[Width];
			var rowIm = new double[Width];
			for (int y = 0; y < Height; y++)
			{
				for (int x = 0; x < Width; x++) { rowRe[x] = re[y, x]; rowIm[x] = im[y, x]; }
				Fft(rowRe, rowIm);
				for (int x = 0; x < Width; x++) { re[y, x] = rowRe[x] / Width; im[y, x] = rowIm[x] / Width; }
			}
			var colRe = new double[Height];
			var colIm = new double[Height];
			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++) { colRe[y] = re[y, x]; colIm[y] = im[y, x]; }
				Fft(colRe, colIm);
				for (int y = 0; y < Height; y++) { re[y, x] = colRe[y] / Height; im[y, x] = colIm[y] / Height; }
			}
			transformed = true;
		}

		/// <summary>Magnitudes as an 8bpp grayscale image (scaled by sqrt(width*height) once transformed).</summary>
		public Bitmap ToBitmap()
		{
			var pixels = PixelData.Create(Width, Height, PixelFormat.Format8bppIndexed);
			double scale = transformed ? Math.Sqrt(Width * Height) : 1;
			for (int y = 0; y < Height; y++)
				for (int x = 0; x < Width; x++)
				{
					double magnitude = Math.Sqrt(re[y, x] * re[y, x] + im[y, x] * im[y, x]);
					pixels.Data[pixels.Index(x, y)] = (byte)Math.Max(0, Math.Min(255, magnitude * scale * 255));
				}
			return pixels.ToBitmap();
		}

		private static bool IsPowerOf2(int x) { return x > 0 && (x & (x - 1)) == 0; }

		// Iterative radix-2 Cooley-Tukey, in place.
		private static void Fft(double[] re, double[] im)
		{
			int n = re.Length;
			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1) j ^= bit;
				j ^= bit;
				if (i < j)
				{
					double t = re[i]; re[i] = re[j]; re[j] = t;
					t = im[i]; im[i] = im[j]; im[j] = t;
				}
			}
			for (int len = 2; len <= n; len <<= 1)
			{
				double angle = -2 * Math.PI / len;
				for (int i = 0; i < n; i += len)
					for (int k = 0; k < len / 2; k++)
					{
						double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
						int a = i + k, b = i + k + len / 2;
						double xr = re[b] * wr - im[b] * wi, xi = re[b] * wi + im[b] * wr;
						re[b] = re[a] - xr; im[b] = im[a] - xi;
						re[a] += xr; im[a] += xi;
					}
			}
		}
	}

	public class InvalidImagePropertiesException : ArgumentException
	{
		public InvalidImagePropertiesException(string message) : base(message) { }
	}
}

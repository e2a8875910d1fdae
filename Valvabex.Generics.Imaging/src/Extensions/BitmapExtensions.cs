using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Valvabex.Generics.Imaging
{
    /// <summary>
    /// Raw captures (ushort[rows][columns], 16 bits per pixel) and their bitmaps.
    /// </summary>
    public static class BitmapExtensions
    {
        /// <summary>
        /// Reads a raw capture file: Dimensions.Height rows of Dimensions.Width little-endian
        /// 16-bit pixels, after Offset header bytes.
        /// </summary>
        public static ushort[][] FromFile(string Filename, Size Dimensions, int Offset)
        {
            var Bytes = File.ReadAllBytes(Filename);
            Validations.IsTrue(Bytes.Length >= Offset + Dimensions.Width * Dimensions.Height * 2, "Capture file is shorter than its dimensions");
            var Raw = new ushort[Dimensions.Height][];
            for (int r = 0; r < Dimensions.Height; r++)
            {
                Raw[r] = new ushort[Dimensions.Width];
                Buffer.BlockCopy(Bytes, Offset + r * Dimensions.Width * 2, Raw[r], 0, Dimensions.Width * 2);
            }
            return Raw;
        }

        /// <summary>
        /// A raw capture of the given size with every pixel set to Value.
        /// </summary>
        public static ushort[][] AsRawCapture(Size Dimensions, ushort Value)
        {
            return Enumerable.Range(0, Dimensions.Height)
                .Select(r => Enumerable.Repeat(Value, Dimensions.Width).ToArray()).ToArray();
        }

        /// <summary>
        /// Luminosity of each pixel scaled to 16 bits (a grey level of 255 gives 65535; colour
        /// pixels take the mean of red, green and blue).
        /// </summary>
        public static ushort[][] AsRawCapture(this Bitmap ToExtend)
        {
            var Raw = new ushort[ToExtend.Height][];
            for (int r = 0; r < ToExtend.Height; r++)
            {
                Raw[r] = new ushort[ToExtend.Width];
                for (int c = 0; c < ToExtend.Width; c++)
                {
                    var Pixel = ToExtend.GetPixel(c, r);
                    Raw[r][c] = (ushort)((Pixel.R + Pixel.G + Pixel.B) / 3 * 257);
                }
            }
            return Raw;
        }

        /// <summary>
        /// Bitmap of a raw capture: Offset is taken off every pixel, then the values are either
        /// stretched from their minimum to maximum (Normalize) or cut to their upper 8 bits.
        /// </summary>
        public static Bitmap AsBitmap(this ushort[][] ToExtend, PixelFormat Format, bool Normalize = true, int Offset = 0)
        {
            var Size = ToExtend.Dimensions().Size;
            int Min = Normalize ? ToExtend.Min(r => r.Length == 0 ? ushort.MaxValue : r.Min()) : 0;
            int Max = Normalize ? ToExtend.Max(r => r.Length == 0 ? 0 : r.Max()) : 0;
            var Bmp = new Bitmap(Size.Width, Size.Height, PixelFormat.Format32bppArgb);
            var Data = Bmp.LockBits(new Rectangle(Point.Empty, Size), ImageLockMode.WriteOnly, Bmp.PixelFormat);
            try
            {
                var Row = new int[Size.Width];
                for (int r = 0; r < Size.Height; r++)
                {
                    for (int c = 0; c < Size.Width; c++)
                    {
                        int Value = System.Math.Max(0, ToExtend[r][c] - Offset);
                        int Grey = Normalize ? (Max > Min ? (Value - Min + Offset) * 255 / (Max - Min) : 0) : Value >> 8;
                        Grey = System.Math.Max(0, System.Math.Min(255, Grey));
                        Row[c] = unchecked((int)0xFF000000) | (Grey << 16) | (Grey << 8) | Grey;
                    }
                    Marshal.Copy(Row, 0, Data.Scan0 + r * Data.Stride, Size.Width);
                }
            }
            finally
            {
                Bmp.UnlockBits(Data);
            }
            return Format == Bmp.PixelFormat ? Bmp : Bmp.ToPixelFormat(Format);
        }

        /// <summary>
        /// Mean pixel value.
        /// </summary>
        public static double AverageLum(this ushort[][] ToExtend)
        {
            return ToExtend.SelectMany(r => r).Average(p => (double)p);
        }

        /// <summary>
        /// Rows and columns as a rectangle at the origin (the column count of the first row).
        /// </summary>
        public static Rectangle Dimensions(this ushort[][] ToExtend)
        {
            return new Rectangle(0, 0, ToExtend.Length == 0 ? 0 : ToExtend[0].Length, ToExtend.Length);
        }

        /// <summary>
        /// The part of a raw capture inside Bounds; parts of Bounds outside the capture are left
        /// out, so a rectangle wholly outside it gives an empty capture.
        /// </summary>
        public static ushort[][] Crop(this ushort[][] ToExtend, Rectangle Bounds)
        {
            Bounds.Intersect(ToExtend.Dimensions());
            return Enumerable.Range(Bounds.Top, Bounds.Height)
                .Select(r => ToExtend[r].Skip(Bounds.Left).Take(Bounds.Width).ToArray()).ToArray();
        }

        /// <summary>
        /// Raw capture rotated clockwise and flipped as System.Drawing does it for bitmaps.
        /// </summary>
        public static ushort[][] RotateFlip(this ushort[][] ToExtend, RotateFlipType Type)
        {
            var Size = ToExtend.Dimensions().Size;
            int Turns = (int)Type & 3;
            bool FlipX = (int)Type >= 4;
            var Turned = (Turns & 1) == 0 ? Size : new Size(Size.Height, Size.Width);
            var Result = new ushort[Turned.Height][];
            for (int r = 0; r < Turned.Height; r++)
            {
                Result[r] = new ushort[Turned.Width];
                for (int c = 0; c < Turned.Width; c++)
                {
                    int x = FlipX ? Turned.Width - 1 - c : c;
                    // Pixel (x, r) of the turned image comes from this source pixel.
                    switch (Turns)
                    {
                        case 0: Result[r][c] = ToExtend[r][x]; break;
                        case 1: Result[r][c] = ToExtend[Size.Height - 1 - x][r]; break;
                        case 2: Result[r][c] = ToExtend[Size.Height - 1 - r][Size.Width - 1 - x]; break;
                        default: Result[r][c] = ToExtend[x][Size.Width - 1 - r]; break;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// The whole bitmap as a rectangle at the origin.
        /// </summary>
        public static Rectangle Dimensions(this Bitmap ToExtend)
        {
            return new Rectangle(0, 0, ToExtend.Width, ToExtend.Height);
        }

        /// <summary>
        /// Same size and the same colour at every pixel.
        /// </summary>
        public static bool IsEqualTo(this Bitmap ToExtend, Bitmap ComparedWith)
        {
            if (ComparedWith == null || ToExtend.Size != ComparedWith.Size)
                return false;
            for (int r = 0; r < ToExtend.Height; r++)
                for (int c = 0; c < ToExtend.Width; c++)
                    if (ToExtend.GetPixel(c, r) != ComparedWith.GetPixel(c, r))
                        return false;
            return true;
        }

        /// <summary>
        /// Copy of the bitmap in another pixel format.
        /// </summary>
        public static Bitmap ToPixelFormat(this Bitmap ToExtend, PixelFormat Format)
        {
            var Result = new Bitmap(ToExtend.Width, ToExtend.Height, Format);
            using (var g = Graphics.FromImage(Result))
            {
                g.DrawImage(ToExtend, new Rectangle(Point.Empty, ToExtend.Size));
            }
            return Result;
        }
    }
}

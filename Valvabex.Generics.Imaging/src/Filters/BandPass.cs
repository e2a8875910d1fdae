/*
 * Blacks out every pixel whose estimated brightness, on a 0–99 percent scale, falls outside the
 * Band range kept in Properties. Execute clones each Source bitmap and copies its locked bits into
 * a byte array. It then estimates brightness per pixel from the bytes per pixel, lets Evaluate
 * decide what to write, and copies the array back. Evaluate is virtual so that a subclass can
 * write other values instead of zero.
 */
using System;
using System.Drawing;
using Valvabex.Generics.Extensions;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using AForge.Imaging;

#region Using

using Valvabex.Generics;

#endregion

namespace Valvabex.Generics.Imaging.Filters
{
    public class BandPass : Filter
    {
        public BandPass()
        {
            Name = "BandPass";
            Properties = new ParameterList();
        }

        public BandPass(Range<float> LumPercent): this()
        {
            Properties.AddAsParameter("Band", LumPercent);
        }

        protected virtual void Evaluate(Range<float> band, float lumValue, int bytesPerPixel, byte[] rgbValues, int rgbValuesIndex)
        {
            if (!band.CompareWith(lumValue))
            {
                // For 4-byte pixels only the first three bytes are zeroed, so the fourth byte,
                // which holds alpha in the ARGB formats, keeps its value.
                int end = rgbValuesIndex + (bytesPerPixel != 4 ? bytesPerPixel : bytesPerPixel - 1);
                for (int i = rgbValuesIndex; i < end; i++)
                {
                    rgbValues[i] = 0;
                }
            }
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            var lBand = Validations.NotNull(Properties.TryGetTypeByName("Band", (Range<float>)null), "Invalid band");
            Initialize();
            foreach (var lBMP in Source)
            {
                // Work happens on a clone, so the Source bitmaps are not changed.
                var lFilteredBmp = lBMP.Clone(lBMP.Dimensions(), lBMP.PixelFormat);
                BitmapData lBmpData = null;
                try
                {
                    lBmpData = lFilteredBmp.LockBits(new Rectangle(0, 0, lFilteredBmp.Width, lFilteredBmp.Height), ImageLockMode.ReadWrite, lFilteredBmp.PixelFormat);
                    IntPtr lPtr = lBmpData.Scan0;
                    int lDataLen = lBmpData.Stride * lBmpData.Height;
                    // Bytes per pixel are derived from the pixel format, so row padding does not
                    // affect the value.
                    int lBPP = System.Math.Max(1, System.Drawing.Image.GetPixelFormatSize(lBmpData.PixelFormat) / 8);
                    // Row length in bytes without padding. For example, width 3 at 24bpp gives
                    // min(12, 9) = 9 when Stride is 12, so bytes 9 to 11 of each row are skipped.
                    int lRowLen = System.Math.Min(lBmpData.Stride, lBmpData.Width * lBPP);
                    byte[] lImageData = new byte[lDataLen];
                    Marshal.Copy(lPtr, lImageData, 0, lDataLen);

                    // The walk goes row by row and skips the padding bytes at the end of each row.
                    for (int lRow = 0; lRow < lDataLen; lRow += lBmpData.Stride)
                    for (int i = lRow; i + lBPP <= lRow + lRowLen; i += lBPP)
                    {
                        //BGR
                        float lLuminosity = 0;
                        switch (lBPP)
                        {
                            case 2:
                                // The 16-bit value is scaled to a percent: 65535 * 100 >> 16 gives
                                // 99.
                                lLuminosity = (UInt16)((lImageData[i + 1] << 8) + lImageData[i]) * 100 >> 16;
                                break;

                            case 4:
                                // Mean of the first three bytes as a percent: all 255 gives 100 *
                                // 765 / 3 = 25500, and shifting by 8 gives 99.
                                lLuminosity = 100 * (lImageData[i] + lImageData[i + 1] + lImageData[i + 2]) / 3 >> 8;
                                break;

                            default:
                                // One- and three-byte pixels use only the first byte, which is the
                                // blue channel in 24bpp BGR data.
                                lLuminosity = lImageData[i] * 100 >> 8;
                                break;
                        }

                        Evaluate(lBand, lLuminosity, lBPP, lImageData, i);
                    }
                    Marshal.Copy(lImageData, 0, lBmpData.Scan0, lDataLen);
                }
                finally
                {
                    // UnlockBits runs even when the copy or the loop throws, and is skipped if
                    // LockBits itself failed.
                    if (lBmpData != null)
                    {
                        lFilteredBmp.UnlockBits(lBmpData);
                    }
                }
                Processed.Add(lFilteredBmp);
            }
        }
    }
}

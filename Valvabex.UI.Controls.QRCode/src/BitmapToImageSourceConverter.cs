using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Valvabex.UI.Controls.QRCode
{
    /// <summary>
    /// Convert from a Bitmap to BitmapImage.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class BitmapToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Converts a BitmapImage to a Bitmap.
        /// </summary>
        /// <param name="srs">The source.</param>
        /// <returns></returns>
        private static System.Drawing.Bitmap BitmapImageToBitmap(BitmapImage srs)
        {
            //width in pixels
            int width = srs.PixelWidth;
            //height in pixels
            int height = srs.PixelHeight;

            //pixel format. A value specifying the format of a pixel, including the number of bits per pixel and the arrangement of the color components
            System.Windows.Media.PixelFormat pixelFormat = srs.Format;

            //number of bytes in each row of pixels
            //rounding up pixelformat bits per pixel to whole bytes, and each row to a multiple of four bytes
            int stride = ((width * ((pixelFormat.BitsPerPixel + 7) / 8)) + 3) & ~3;

            //matching GDI+ pixel format for the copied pixel data
            System.Drawing.Imaging.PixelFormat drawingFormat =
                pixelFormat.BitsPerPixel == 32
                    ? (pixelFormat == System.Windows.Media.PixelFormats.Bgr32
                        ? System.Drawing.Imaging.PixelFormat.Format32bppRgb
                        : System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                    : pixelFormat.BitsPerPixel == 24
                        ? System.Drawing.Imaging.PixelFormat.Format24bppRgb
                        : System.Drawing.Imaging.PixelFormat.Format1bppIndexed;

            // Stays zero until allocation succeeds, so the finally block can tell whether there is
            // anything to free. The buffer holds height * stride bytes; for example, 50 rows of a
            // 100-pixel, 24-bit image give a stride of 100 * 3 = 300 and 15000 bytes.
            IntPtr ptrHolder = IntPtr.Zero;

            //returns bitmap
            try
            {
                //allocating unmanaged memory
                ptrHolder = Marshal.AllocHGlobal(height * stride);
                //copying image pixel data from the imagesource to the buffer defined by pointer
                srs.CopyPixels(new Int32Rect(0, 0, width, height), ptrHolder, (height * stride), stride);
                //creating a new bitmap
                using (Bitmap bitmap = new Bitmap(width, height, stride, drawingFormat, ptrHolder))
                {
                    //new bitmap containing the bitmap
                    return new Bitmap(bitmap);
                }
            }
            finally
            {
                // If AllocHGlobal threw, the pointer is still zero and nothing was allocated.
                if (ptrHolder != IntPtr.Zero)
                {
                    //freeing unmanaged memory
                    Marshal.FreeHGlobal(ptrHolder);
                }
            }

        }

        /// <summary>
        /// Converts a Bitmap to a BitmapImage.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <returns></returns>
        private static BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            // A null bitmap gives no image rather than an exception from Save.
            if (bitmap == null)
            {
                return null;
            }
            using (MemoryStream memory = new MemoryStream())
            {
                // BMP is lossless, so every module of the code keeps its exact pixel value.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                // Save leaves the stream at its end; the decoder must read from the start.
                memory.Position = 0L;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
                return bitmapimage;
            }
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a Bitmap, including null, clears the image instead of failing
            // the binding.
            if (!(value is Bitmap bitmap))
            {
                return null;
            }
            return BitmapToImageSource(bitmap);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a BitmapImage can be turned back; anything else, including null, yields null.
            if (!(value is BitmapImage bitmap))
            {
                return null;
            }
            return BitmapImageToBitmap(bitmap);
        }
    }
}

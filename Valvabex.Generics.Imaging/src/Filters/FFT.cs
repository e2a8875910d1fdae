/*
 * Turns each source bitmap into a complex image and applies a forward Fourier transform. AForge
 * accepts only 8bpp grayscale with power-of-two sides.
 */
using AForge.Imaging;

namespace Valvabex.Generics.Imaging.Filters
{
    public class FFT : Filter
    {
        public FFT()
        {
            Name = "FFT";
        }
        public override void Execute()
        {

            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            foreach (var img in Source)
            {
                var ci = ComplexImage.FromBitmap(img);
                ci.ForwardFourierTransform();

                Processed.Add(ci.ToBitmap());
            }
        }
    }
}

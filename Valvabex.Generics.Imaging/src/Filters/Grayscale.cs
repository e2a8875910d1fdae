/*
 * Converts each source frame to grayscale with weighted red, green and blue coefficients. These
 * default to the BT.709 weights.
 */
using DC = System.Runtime.Serialization;
using AForge.Imaging.Filters;

namespace Valvabex.Generics.Imaging.Filters
{
    public class Grayscale : Filter
    {
        /// <summary>
        /// The chained constructor stores the coefficients first, and Name is assigned afterwards.
        /// Only this parameterless path sets Name.
        /// </summary>
        public Grayscale()
            : this(0.2125, 0.7154, 0.0721)
        {
            Name = "Grayscale";
        }

        public Grayscale(double RedCoeff = 0.2125,
            double GreenCoeff = 0.7154, double BlueCoeff = 0.0721)
        {
            Properties = new Config.ParameterList();
            // The coefficients are stored as one array in red, green, blue order, and Execute
            // reads them back by index.
            Properties.AddAsParameter("Coeff", new double[] { RedCoeff, GreenCoeff, BlueCoeff });
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");

            Initialize();

            var coeff = Properties["Coeff"].AsTypeOf<double[]>();
            var x = new AForge.Imaging.Filters.Grayscale(coeff[0], coeff[1], coeff[2]);
            foreach (var frame in Source)
                Processed.Add(x.Apply(frame));
        }
    }
}

/*
 * Applies the AForge 3×3 sharpening convolution to each source frame. The filter needs no
 * parameters.
 */
using DC = System.Runtime.Serialization;
using AForge.Imaging.Filters;

namespace Valvabex.Generics.Imaging.Filters
{
    public class Sharpen : Filter
    {
        public Sharpen()
        {
            Name = "Sharpen";
        }

        /// <summary>
        /// Overriding Name here lets it carry DataMember, which marks it for data-contract
        /// serialization.
        /// </summary>
        [DC.DataMember]
        public override string Name
        {
            get;
            set;
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            var x = new AForge.Imaging.Filters.Sharpen();
            foreach (var frame in Source)
                Processed.Add(x.Apply(frame));
        }
    }
}

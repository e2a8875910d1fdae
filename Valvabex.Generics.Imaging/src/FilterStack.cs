/*
 * Chains filters into a single filter. Execute gives Source to the first filter in Filters, then
 * passes each filter's Processed queue to the next filter as its Source, and finally adds a
 * snapshot of the last queue to the stack's own Processed. The KnownType list lets the data
 * contract serializer rebuild the concrete filters held in the IFilter list.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.Serialization;
using Valvabex.Generics.Imaging.Analysis;
using Valvabex.Generics.Imaging.Filters;
using Valvabex.Generics.Imaging.Interfaces;

using Valvabex.Generics;
using Valvabex.Generics.Imaging;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Imaging
{
    [DataContractAttribute(Namespace = "")]
    [KnownType(typeof(Filter))]
    [KnownType(typeof(FilterPixelFormatDependant))]
    [KnownType(typeof(Crop))]
    [KnownType(typeof(FFT))]
    [KnownType(typeof(Grayscale))]
    [KnownType(typeof(Resize))]
    [KnownType(typeof(Sharpen))]
    [KnownType(typeof(Merge))]
    [KnownType(typeof(DarkframeSubtract))]
    [KnownType(typeof(RotateBicubic))]
    [KnownType(typeof(RotateNearestNeighbor))]
    public class FilterStack : Filter, IFilterStack
    {
        private List<IFilter> m_Stack = new List<IFilter>();

        public FilterStack()
        {
            Name = "Stack";
        }

        public FilterStack(params IFilter[] ToStack)
        {
            Filters.AddRange(ToStack);
        }

        public override void Execute()
        {
            // The starting queue is captured before Initialize clears Processed. With an empty
            // Filters list, the output is just the Source bitmaps.
            var lCurrentQ = Validations.NotNull(Source, "Invalid source image");
            Initialize();
            foreach (var filter in Filters)
            {
                // The next filter's Source is the previous filter's Processed object itself; only
                // the reference is passed.
                filter.Source = lCurrentQ;
                filter.Execute();
                lCurrentQ = filter.Processed;
            }

            Processed.Add(lCurrentQ.ToArray());
        }

        #region Messy stuff

        [DataMember]
        public List<IFilter> Filters
        {
            get
            {
                return m_Stack;
            }
            private set
            {
                m_Stack = value;
            }
        }

        #endregion
    }
}

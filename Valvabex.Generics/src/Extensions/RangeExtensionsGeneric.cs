using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Extensions
{
    public static class RangeExtensionsGeneric
    {
        /// <summary>
        /// Determines whether the range intersects another range, based on minimum and maximum values.
        /// </summary>
        public static bool Intersects<TType>(this Range<TType> ToExtend, Range<TType> ToCompare)
            where TType : IComparable
        {
            if (ToExtend == null || ToCompare == null)
                return false;

            // Overlap is found when either range contains an end of the other, so one range lying
            // inside the other still counts.
            return ToCompare.CompareWith(ToExtend.Max) || ToCompare.CompareWith(ToExtend.Min) ||
                ToExtend.CompareWith(ToCompare.Min) || ToExtend.CompareWith(ToCompare.Max);
        }

        /// <summary>
        /// Determines whether any range in the given set intersects the given range.
        /// </summary>
        public static bool Intersects<TType>(this IEnumerable<Range<TType>> ToExtend, Range<TType> ToCompare)
            where TType : IComparable
        {
            if (ToExtend == null || ToCompare == null)
                return false;

            foreach (var R in ToExtend)
                if (RangeExtensionsGeneric.Intersects(R, ToCompare)) return true;

            return false;
        }

        /// <summary>
        /// Returns the ranges ordered by their minimum value.
        /// </summary>
        public static Range<TType>[] Sorted<TType>(this IEnumerable<Range<TType>> ToExtend)
            where TType : IComparable
        {
            var lResult = new List<Range<TType>>();
            // OrderBy is stable, so ranges with equal minimums keep their input order.
            foreach (var R in ToExtend.OrderBy(r => r.Min))
                lResult.Add(R);
            return lResult.ToArray();
        }
    }
}

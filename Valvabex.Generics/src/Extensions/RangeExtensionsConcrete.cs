/*
 * Fills the gaps between integer ranges inside a universe with pieces no longer than a limit. Also
 * builds and searches lists that pair double ranges with values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Valvabex.Generics.Extensions
{
    public static class RangeExtensionsConcrete
    {
        public static Range<int>[] Populate(this IEnumerable<Range<int>> ToExtend, Range<int> Universe, int MaxItemRange)
        {
            var lSuperSet = ToExtend.Sorted().ToList();
            // Zero-width sentinels at Universe.Min and Universe.Max ensure the gaps before the
            // first range and after the last one are filled too.
            var lStartRange = new Range<int>(Universe.Min, Universe.Min, RangeType.EdgeExclusive);
            var lEndRange = new Range<int>(Universe.Max, Universe.Max, RangeType.EdgeExclusive);

            lSuperSet.Insert(0, lStartRange);
            lSuperSet.Add(lEndRange);

            var lNewRanges = new List<Range<int>>();
            for (int i = 0; i < lSuperSet.Count() - 1; i++)
            {
                var C = lSuperSet[i];
                var lGapSize = System.Math.Abs(lSuperSet[i + 1].Min - C.Max);
                int lDivisions = 1;
                // Finds the smallest n for which the integer quotient gap / n is at most
                // MaxItemRange; a gap from 0 to 40 with limit 25 gives n = 2, so the pieces are
                // [0,20] and [20,40].
                for (; lGapSize / lDivisions > MaxItemRange; lDivisions++) ;
                
                var lRangeLength = (double)lGapSize / lDivisions;
                // Each gap starts at the end of the range before it, so the pieces span exactly the gap.
                var lCurrent = C.Max * 1.0d;

                while (lDivisions > 0)
                {
                    // Ends use a double step cast to int, so a gap from 0 to 10 in 3 pieces gives
                    // [0,3], [3,6] and [6,10]; a zero gap between touching ranges still adds one
                    // zero-width piece.
                    var lAdd = new Range<int>((int)lCurrent, (int)(lRangeLength + lCurrent), RangeType.EdgeExclusive);
                    lNewRanges.Add(lAdd);
                    lCurrent = lCurrent + lRangeLength;
                    lDivisions--;
                }
            }
            var lResult = lSuperSet.ToList();
            lResult.AddRange(lNewRanges);
            // Sentinels are dropped only after merging, and the result is sorted by Min again.
            lResult.Remove(lStartRange);
            lResult.Remove(lEndRange);
            return lResult.Sorted();
        }

        public static void Populate<TValue>(this List<Tuple<Range<Double>, TValue>> ToExtend, Double RangeMin, Double RangeMax, TValue Value, RangeType RangeDef = RangeType.EdgeInclusive)
        {
            ToExtend.Add(new Tuple<Range<Double>, TValue>(new Range<Double>(RangeMin, RangeMax, RangeDef), Value));
        }

        public static void Populate<TValue>(this List<Tuple<Range<Double>, TValue>> ToExtend, double[] DataPoints, TValue[] DataValues)
        {
            Validations.NotNull(DataPoints, "DataPoints");
            Validations.NotNull(DataValues, "DataValues");
            Validations.IsTrue(DataPoints.Length > DataValues.Length, new InvalidOperationException("Dimension mismatch"));

            for (int i = 0; i < DataPoints.Length - 1; i++)
            {
                // Interval i runs from point i to point i+1 and maps to DataValues[i]; points
                // {0,10,20} with values {a,b} give [0,10] mapped to a and [10,20] mapped to b.
                ToExtend.Populate(DataPoints[i], DataPoints[i + 1], DataValues[i], RangeType.EdgeInclusive);
            }
        }

        public static TValue FindMatching<TValue>(this IEnumerable<Tuple<Range<Double>, TValue>> ToExtend, Double ToMatch, TValue Default)
        {
            // The first pair whose range CompareWith accepts the value wins, so if both inclusive
            // ranges above accept 10, a is returned; no match returns Default.
            var lResult = ToExtend.Where(a => a.Item1.CompareWith(ToMatch));
            if (lResult == null || lResult.Count() == 0)
                return Default;
            return lResult.First().Item2;
        }
    }
}

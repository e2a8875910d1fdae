using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zip = Ionic.Zip;

namespace Valvabex.Generics.Extensions
{
    public static class ExtensionsCollections
    {
        public static void AppendWith<TContainer, TContained>(this TContainer ToExtend, TContained ToAppend, bool AsPrefix = true)
        where TContainer : IList<TContained>
        where TContained : IIdentifiable
        {
            if (ToAppend == null)
                return;
            // An empty list always receives the item. Otherwise the item is added only when the ID
            // at the chosen end differs, which blocks adjacent duplicates at that end but not
            // elsewhere.
            if (ToExtend.Count == 0)
            {
                ToExtend.Add(ToAppend);
                return;
            }
            if (AsPrefix)
            {
                if (ToExtend[0].ID != ToAppend.ID)
                    ToExtend.Insert(0, ToAppend);
            }
            else
            {
                if (ToExtend[ToExtend.Count - 1].ID != ToAppend.ID)
                    ToExtend.Add(ToAppend);
            }
        }
        public static int GetIndexFor<TContainer, TContained>(this TContainer ToExtend, Guid ID, bool ThrowOnNotFound = true)
        where TContainer : IList<TContained>
        where TContained : IIdentifiable
        {
            for (int a = 0; a < ToExtend.Count; a++)
            {
                if (ToExtend[a].ID == ID)
                    return a;
            }
            if (ThrowOnNotFound)
                throw new KeyNotFoundException(ID.ToString());
            // Returns -1 only when ThrowOnNotFound is false; otherwise a missing ID throws
            // KeyNotFoundException.
            return -1;
        }

        /// <summary>
        /// Sets in-place to specified value
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Value"></param>
        public static void Set(this double[] ToExtend, double Value)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            for (int a = 0; a < ToExtend.Length; a++)
                ToExtend[a] = Value;
        }
        /// <summary>
        /// Adds in-place element-wise
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="ToAdd"></param>
        public static void Add(this double[] ToExtend, double[] ToAdd)
        {
            Validations.IsTrue(ToExtend.Length == ToAdd.Length, "Dimension mismatch", true);
            for (int a = 0; a < ToExtend.Length; a++)
                ToExtend[a] += ToAdd[a];
        }
        /// <summary>
        /// Scalar multiplication
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Scalar"></param>
        /// <returns></returns>
        public static double[] Multiply(this double[] ToExtend, double Scalar)
        {
            double[] ts = new double[ToExtend.Length];
            for (int a = 0; a < ToExtend.Length; a++)
                ts[a] = ToExtend[a] * Scalar;
            return (ts);
        }
        /// <summary>
        /// Element-wise multiplication
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="ToMultiplyBy"></param>
        /// <returns></returns>
        public static double[] Multiply(this double[] ToExtend, double[] ToMultiplyBy)
        {
            Validations.IsTrue(ToExtend.Length == ToMultiplyBy.Length, "Dimension mismatch", true);
            double[] ts = new double[ToExtend.Length];
            for (int a = 0; a < ToExtend.Length; a++)
                ts[a] = ToExtend[a] * ToMultiplyBy[a];
            return (ts);
        }
        /// <summary>
        /// Scalar multiplication
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Scalar"></param>
        /// <returns></returns>
        public static double[,] Multiply(this double[,] ToExtend, double Scalar)
        {
            int tsDim0 = ToExtend.GetLength(0);
            int tsDim1 = ToExtend.GetLength(1);
            double[,] ts = new double[tsDim0, tsDim1];
            for (int a = 0; a < tsDim0; a++)
                for (int b = 0; b < tsDim1; b++)
                    ts[a, b] = ToExtend[a, b] * Scalar;
            return (ts);
        }
        /// <summary>
        /// Adds in-place element-wise
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Scalar"></param>
        public static void Add(this double[] ToExtend, double Scalar)
        {
            for (int a = 0; a < ToExtend.Length; a++)
                ToExtend[a] += Scalar;
        }
        /// <summary>
        /// Adds in-place element-wise
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Scalar"></param>
        public static void Add(this double[,] ToExtend, double Scalar)
        {
            for (int a = 0; a < ToExtend.GetLength(0); a++)
                for (int b = 0; b < ToExtend.GetLength(1); b++)
                    ToExtend[a, b] += Scalar;
        }
        /// <summary>
        /// Adds in-place element-wise
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Scalar"></param>
        public static void Add(this double[][] ToExtend, double Scalar)
        {
            for (int a = 0; a < ToExtend.GetLength(0); a++)
                for (int b = 0; b < ToExtend[a].Length; b++)
                    ToExtend[a][b] += Scalar;
        }
        /// <summary>
        /// Clips values in-place to maintain within a range
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Range"></param>
        public static void Clip(this double[] ToExtend, Range<double> Range)
        {
            // A null range clips to the full double span, so values are left as they are.
            if (Range == null)
                Range = new Range<double>(double.MinValue, double.MaxValue, RangeType.EdgeExclusive);

            for (int a = 0; a < ToExtend.Length; a++)
            {
                ToExtend[a] = System.Math.Max(Range.Min, ToExtend[a]);
                ToExtend[a] = System.Math.Min(Range.Max, ToExtend[a]);
            }
        }
        /// <summary>
        /// Clips values in-place to maintain within a range
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Range"></param>
        public static void Clip(this double[,] ToExtend, Range<double> Range)
        {
            if (Range == null)
                Range = new Range<double>(double.MinValue, double.MaxValue, RangeType.EdgeExclusive);

            for (int a = 0; a < ToExtend.GetLength(0); a++)
            {
                for (int b = 0; b < ToExtend.GetLength(1); b++)
                {
                    ToExtend[a, b] = System.Math.Max(Range.Min, ToExtend[a, b]);
                    ToExtend[a, b] = System.Math.Min(Range.Max, ToExtend[a, b]);
                }
            }
        }
        /// <summary>
        /// Remaps values in-place to the target value if falls within a range
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Range"></param>
        /// <param name="NewValue"></param>
        public static void Remap(this double[] ToExtend, Range<double> Range, double NewValue)
        {
            if (Range == null)
                Range = new Range<double>(double.MinValue, double.MaxValue, RangeType.EdgeExclusive);
            for (int a = 0; a < ToExtend.Length; a++)
            {
                // Only values that CompareWith accepts are replaced; values outside the range keep
                // their own value.
                if (Range.CompareWith(ToExtend[a]))
                    ToExtend[a] = NewValue;
            }
        }
        /// <summary>
        /// Remaps values in-place to the target value if falls within a range
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Range"></param>
        /// <param name="NewValue"></param>
        public static void Clip(this double[,] ToExtend, Range<double> Range, double NewValue)
        {
            if (Range == null)
                Range = new Range<double>(double.MinValue, double.MaxValue, RangeType.EdgeExclusive);

            for (int a = 0; a < ToExtend.GetLength(0); a++)
            {
                for (int b = 0; b < ToExtend.GetLength(1); b++)
                {
                    if (Range.CompareWith(ToExtend[a, b]))
                        ToExtend[a, b] = NewValue;
                }
            }
        }
        /// <summary>
        /// Shifts (+ve means right) in-place values and clears vacated spaces with a 0, desired, parameter
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Offset"></param>
        public static void Shift(this double[] ToExtend, int Offset, double ClearedValue = 0)
        {
            if (Offset == 0)
                return;
            // Builds the shifted result in a buffer pre-filled with ClearedValue, then copies it
            // back. Vacated slots keep the fill value, and an offset of at least the length leaves
            // only the fill value.
            double[] blank = new double[ToExtend.Length];
            blank.Set(ClearedValue);
            if (Offset > 0)
            {
                //From idx-0 to +ve Offset blank out by:
                //fromindex=0, fromlenth=max(0, length - offset), toindex=min(length, offset)
                Array.Copy(ToExtend, 0, blank, System.Math.Min(Offset, ToExtend.Length - 1), System.Math.Max(ToExtend.Length - Offset, 0));
            }
            else
            {
                //From idx-offset to end to blank out by:
                //fromindex=min(-offset, length), fromlenth=max(0 ,length+offset), toindex=0
                Array.Copy(ToExtend, System.Math.Min(-Offset, ToExtend.Length - 1), blank, 0, System.Math.Max(ToExtend.Length + Offset, 0));
            }
            Array.Copy(blank, ToExtend, blank.Length);
        }
        public enum NormalizationType
        {
            Mean,
            Median,
            Floor,
            Floor80Median20
        }
        /// <summary>
        /// Returns the negated baseline, so that adding it to the data moves the chosen level to
        /// zero. Floor80Median20 weights the minimum 0.8 and the median 0.2: for a minimum of 10
        /// and a median of 20 it gives -12. Null or empty input gives 0.
        /// </summary>
        public static double GetNormalizationFactor(this double[] ToExtend, NormalizationType Type = NormalizationType.Mean)
        {
            double ts = 0;
            if (ToExtend != null && ToExtend.Length != 0)
            {
                switch (Type)
                {
                    case NormalizationType.Mean:
                        ts = ToExtend.Average();
                        break;
                    case NormalizationType.Median:
                        ts = ToExtend.Median();
                        break;
                    case NormalizationType.Floor:
                        ts = ToExtend.Min();
                        break;
                    case NormalizationType.Floor80Median20:
                        ts = ToExtend.Min() * 0.8 + ToExtend.Median() * 0.2;
                        break;
                }
            }
            return -ts;
        }
        /// <summary>
        /// Applys a normalizing factor to ensure the baseline is set to zero.
        /// The baseline is regarded as lower segment from the median value
        /// If you define the baseline, the defined index is interpreted from the 
        /// lowest to highest value in the array
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="BaselineIndex"></param>
        public static void NormalizeBaseline(this double[] ToExtend, int? BaselineIndex = null, NormalizationType Type = NormalizationType.Mean)
        {

            if (!BaselineIndex.HasValue)
                BaselineIndex = ToExtend.Length / 2;
            else
            {
                Validations.IsTrue(BaselineIndex >= 0, "BaselineIndex");
                Validations.IsTrue(BaselineIndex < ToExtend.Length, "BaselineIndex");
            }

            double[] tsSorted = new double[ToExtend.Length];
            Array.Copy(ToExtend, tsSorted, ToExtend.Length);
            Array.Sort(tsSorted);
            // The baseline is the lowest BaselineIndex + 1 sorted values, so the default index
            // Length / 2 covers roughly the lower half. The factor from that slice is added to
            // every element.
            double[] tsBaseline = new double[BaselineIndex.Value + 1];
            Array.Copy(tsSorted, tsBaseline, tsBaseline.Length);
            ToExtend.Add(tsBaseline.GetNormalizationFactor(Type));
        }

        /// <summary>
        /// Adds in-place element-wise
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="ToAdd"></param>
        public static void Add(this double[,] ToExtend, double[,] ToAdd)
        {
            int ta0Dim = ToExtend.GetLength(0);
            int ta1Dim = ToExtend.GetLength(1);

            Validations.IsTrue(ta0Dim == ToAdd.GetLength(0), "Dimension mismatch", true);
            Validations.IsTrue(ta1Dim == ToAdd.GetLength(1), "Dimension mismatch", true);

            for (int a = 0; a < ta0Dim; a++)
                for (int b = 0; b < ta1Dim; b++)
                    ToExtend[a, b] += ToAdd[a, b];
        }
        /// <summary>
        /// Normalizes data in place by pixelwise
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="RowNormalization"></param>
        public static void Normalize(this double[,] ToExtend, bool RowNormalization = true)
        {
            int ta0Dim = ToExtend.GetLength(0);
            int ta1Dim = ToExtend.GetLength(1);

            if (RowNormalization)
            {
                for (int a = 0; a < ta0Dim; a++)
                {
                    // The running maximum starts at 0, so a row or column of only negative values
                    // is left unchanged. Otherwise each value is divided by the maximum, which
                    // becomes 1.
                    double tsMax = 0;
                    for (int b = 0; b < ta1Dim; b++)
                        tsMax = System.Math.Max(tsMax, ToExtend[a, b]);
                    // Skips the division when the maximum is zero, which avoids dividing by zero.
                    if (tsMax != 0)
                        for (int b = 0; b < ta1Dim; b++)
                            ToExtend[a, b] /= tsMax;
                }
            }
            else
            {
                for (int b = 0; b < ta1Dim; b++)
                {
                    double tsMax = 0;
                    for (int a = 0; a < ta0Dim; a++)
                        tsMax = System.Math.Max(tsMax, ToExtend[a, b]);
                    if (tsMax != 0)
                        for (int a = 0; a < ta0Dim; a++)
                            ToExtend[a, b] /= tsMax;
                }
            }
        }
        /// <summary>
        /// Unstaggers (row counted as first dimension) a matrix
        /// The resulting value should be rectangular.  Null values are
        /// assigned to the valueless dimensions
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static TValue[,] Unstagger<TValue>(this TValue[][] ToExtend, bool RowScanLines = true)
        {
            TValue[,] ts = null;
            if (RowScanLines)
            {
                int tsCols = 0;
                foreach (TValue[] rows in ToExtend)
                    if (rows.Length > tsCols)
                        tsCols = rows.Length;
                // Width is the longest row. Shorter rows leave their trailing cells at
                // default(TValue).
                ts = new TValue[ToExtend.Length, tsCols];
                int idx = 0;
                foreach (TValue[] rows in ToExtend)
                {
                    int jdx = 0;
                    foreach (TValue item in rows)
                        ts[idx, jdx++] = item;
                    idx++;
                }
            }
            else
            {
                int tsRows = 0;
                foreach (TValue[] rows in ToExtend)
                    if (rows.Length > tsRows)
                        tsRows = rows.Length;
                // When RowScanLines is false, each inner array becomes a column, so the result is
                // the transpose of the row layout.
                ts = new TValue[tsRows, ToExtend.Length];
                int idx = 0;
                foreach (TValue[] rows in ToExtend)
                {
                    int jdx = 0;
                    foreach (TValue item in rows)
                        ts[jdx++, idx] = item;
                    idx++;
                }
            }

            return (ts);
        }
        /// <summary>
        /// The inverse of Unstagger: each row, or each column when RowScanLines is false, becomes
        /// one inner array.
        /// </summary>
        public static TValue[][] Stagger<TValue>(this TValue[,] ToExtend, bool RowScanLines = true)
        {
            List<TValue[]> rws = new List<TValue[]>();
            int rows = ToExtend.GetLength(0);
            int cols = ToExtend.GetLength(1);
            if (RowScanLines)
            {
                for (int a = 0; a < rows; a++)
                {
                    List<TValue> cls = new List<TValue>();
                    for (int b = 0; b < cols; b++)
                        cls.Add(ToExtend[a, b]);
                    rws.Add(cls.ToArray());
                }
            }
            else
            {
                for (int b = 0; b < cols; b++)
                {
                    List<TValue> cls = new List<TValue>();
                    for (int a = 0; a < rows; a++)
                        cls.Add(ToExtend[a, b]);
                    rws.Add(cls.ToArray());
                }
            }
            return (rws.ToArray());
        }
        /// <summary>
        /// Returns the second dimension assuming a rectangular array, if not
        /// has the unstagger property behavior
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static int Width<TValue>(this TValue[][] ToExtend)
        {
            return (ToExtend.Unstagger(true).GetLength(1));
        }
        /// <summary>
        /// Returns the first dimension assuming a rectangular array, if not
        /// has the unstagger property behavior
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static int Height<TValue>(this TValue[][] ToExtend)
        {
            return (ToExtend.Unstagger(true).GetLength(0));
        }

        public static IEnumerable<int> AsCounted<TValue>(this IEnumerable<TValue> ToExtend)
        {
            List<int> ts = new List<int>();
            int tdx = 0;
            foreach (var item in ToExtend)
                ts.Add(tdx = tdx + 1);
            return (ts);
        }
        /// <summary>
        /// Returns each value's offset from the baseline.
        /// If baseline is left null it assumes the first value of the collection.
        /// Returns TimeSpans
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Baseline"></param>
        /// <returns></returns>
        public static IEnumerable<TimeSpan> Normalize(this IEnumerable<DateTime> ToExtend, DateTime? Baseline = null)
        {
            List<TimeSpan> ts = new List<TimeSpan>();
            if (ToExtend.Count() == 0)
                return ts;

            // Without a baseline, the first element serves as time zero, so its own offset is
            // always TimeSpan.Zero.
            DateTime tsDTBaseline = Baseline.HasValue ? Baseline.Value : ToExtend.First();

            foreach (DateTime item in ToExtend)
                ts.Add(item - tsDTBaseline);
            return (ts);
        }
        /// <summary>
        /// Ensure all values are normalized with predetermined maximum value.
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="MaxValue"></param>
        /// <returns></returns>
        public static IEnumerable<double> Normalize(this IEnumerable<double> ToExtend, double MaxValue)
        {
            List<double> ts = new List<double>();
            if (ToExtend.Count() == 0)
                return ts;
            foreach (double item in ToExtend)
                ts.Add(item / MaxValue);
            return (ts);
        }

        public static void NormalizePoly(this double[] ToExtend, Range<double> Range = null, double NoiseFilter = double.NaN, double Degree = 2)
        {
            Validations.IsTrue(Degree > 1, "Degree");
            if (Range == null)
                Range = new Range<double>(ToExtend.Min(), ToExtend.Max(), RangeType.EdgeExclusive);
            // When no threshold is given, the split point sits 70% of the way from Range.Min to
            // Range.Max.
            if (double.IsNaN(NoiseFilter))
                NoiseFilter = Range.Max * 0.7 + Range.Min * 0.3;

            List<double> tsPowered = new List<double>();
            foreach (double item in ToExtend)
            {
                // Values below NoiseFilter are compressed with the 1/Degree root and values at or
                // above it are stretched with the Degree power. The +1 keeps the base at least 1
                // after the shift by Range.Min, so roots and powers stay monotone.
                tsPowered.Add(System.Math.Pow(System.Math.Max(item, Range.Min) - Range.Min + 1, item < NoiseFilter ? 1 / Degree : Degree));
            }

            double tsMinimum = tsPowered.Min();
            List<double> tsList = new List<double>();
            foreach (double item in tsPowered)
                tsList.Add(item - tsMinimum + Range.Min);
            Array.Copy(tsList.ToArray(), ToExtend, tsList.Count);
        }
        /// <summary>
        /// Try find the first item by name, otherwise is default
        /// </summary>
        /// <typeparam name="TEnumerated"></typeparam>
        /// <param name="ToExtend"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
        public static TEnumerated TryFindByName<TEnumerated>(this IEnumerable<TEnumerated> ToExtend, string Name)
        where TEnumerated : INameable
        {
            return (ToExtend.FirstOrDefault(item => item.Name == Name));
        }

        public static string ToCSV<TItem>(this Dictionary<int, TItem[]> ToExtend, string Prefix = null)
        {
            StringBuilder sb = new StringBuilder(Prefix);
            foreach (var key in ToExtend.Keys.OrderBy(i => i))
                sb.AppendFormat("{0},{1}", key, ToExtend[key].ToCSV());
            return sb.ToString();
        }
        public static string ToCSV<TItem>(this TItem[][] ToExtend, string Prefix = null)
        {
            StringBuilder sb = new StringBuilder(Prefix);
            // All inner arrays are flattened onto a single line; row boundaries are not kept.
            foreach (var item in ToExtend)
                foreach (var item2 in item)
                    sb.AppendFormat("{0},", item2);
            return sb.ToString().TrimEnd(',') + Environment.NewLine;
        }
        /// <summary>
        /// Delimits each item with comma character
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static string ToCSV<TItem>(this IEnumerable<TItem> ToExtend, string Prefix = null)
        {
            StringBuilder sb = new StringBuilder(Prefix);
            foreach (var item in ToExtend)
                sb.AppendFormat("{0},", item);
            return sb.ToString().TrimEnd(',') + Environment.NewLine;
        }

        public static IEnumerable<TItem> FromCSV<TItem>(this string ToExtend)
        where TItem : IConvertible
        {
            List<TItem> ts = new List<TItem>();
            // Every comma-separated field must convert to TItem, so a trailing newline, as ToCSV
            // writes, or an empty field may fail the conversion.
            foreach (var item in ToExtend.Split(','))
                ts.Add((TItem)Convert.ChangeType(item, typeof(TItem)));
            return ts;
        }

        public static Double[,] GetDoublePrecision(this ushort[][] ToExtend)
        {
            // Both the row count and the width taken from the first row must be non-zero. Later
            // rows longer than the first overflow the matrix.
            Validations.IsTrue(ToExtend.Length != 0, "Zero dimension source", true);
            Validations.IsTrue(ToExtend[0].Length != 0, "Zero dimension source", true);
            double[,] ts = new double[ToExtend.Length, ToExtend[0].Length];
            int adx = 0;
            foreach (ushort[] aRow in ToExtend)
            {
                int bdx = 0;
                foreach (ushort item in aRow)
                    ts[adx, bdx++] = Convert.ToDouble(item);
                adx++;
            }
            return ts;
        }
        /// <summary>
        /// Replaces one column in place with a trailing rolling mean. Results are collected first
        /// so that later sums still read the original values. The row count must exceed
        /// WindowLength.
        /// </summary>
        public static void ColumnRollingAverage(this Double[,] ToExtend, int ColumnIndex, int WindowLength)
        {
            Validations.IsTrue(WindowLength > 1, "WindowLength");
            int rowCount = ToExtend.GetLength(0);
            Validations.IsTrue(rowCount > WindowLength, "Dimension mismatch, WindowLength too small", true);

            List<double> vsRA = new List<double>();
            double sum = 0;
            int tdx = 0;
            // The first WindowLength outputs average over a growing prefix rather than a full
            // window. For WindowLength 3 on 3,6,9,12 the output is 3, 4.5, 6, 9.
            for (int idx = 0; idx < rowCount; idx++)
            {
                sum += ToExtend[idx, ColumnIndex];
                if (tdx < WindowLength) tdx++;
                else sum -= ToExtend[(idx - tdx), ColumnIndex];
                vsRA.Add(sum / tdx);
            }
            for (int idx = 0; idx < rowCount; idx++)
                ToExtend[idx, ColumnIndex] = vsRA[idx];

        }
        /// <summary>
        /// Same trailing rolling mean as the Double[,] overload, on one column of a jagged ushort
        /// array.
        /// </summary>
        public static void ColumnRollingAverage(this ushort[][] ToExtend, int ColumnIndex, int WindowLength)
        {
            Validations.IsTrue(WindowLength > 1, "WindowLength");
            int rowCount = ToExtend.Length;
            Validations.IsTrue(rowCount > WindowLength, "Dimension mismatch, WindowLength too small", true);

            List<double> vsRA = new List<double>();
            double sum = 0;
            int tdx = 0;
            for (int idx = 0; idx < rowCount; idx++)
            {
                sum += ToExtend[idx][ColumnIndex];
                if (tdx < WindowLength) tdx++;
                else sum -= ToExtend[(idx - tdx)][ColumnIndex];
                vsRA.Add(sum / tdx);
            }
            for (int idx = 0; idx < rowCount; idx++)
                ToExtend[idx][ColumnIndex] = Convert.ToUInt16(System.Math.Round(vsRA[idx], 0));
        }
        /// <summary>
        /// Same trailing rolling mean over a whole ushort array, rounded back to ushort in place.
        /// </summary>
        public static void RollingAverage(this ushort[] ToExtend, int WindowLength)
        {
            Validations.IsTrue(WindowLength > 1, "WindowLength");
            int length = ToExtend.Length;
            Validations.IsTrue(length > WindowLength, "Dimension mismatch, WindowLength too small", true);

            List<double> vsRA = new List<double>();
            double sum = 0;
            int tdx = 0;
            for (int idx = 0; idx < length; idx++)
            {
                sum += ToExtend[idx];
                if (tdx < WindowLength) tdx++;
                else sum -= ToExtend[(idx - tdx)];
                vsRA.Add(sum / tdx);
            }
            for (int idx = 0; idx < length; idx++)
                ToExtend[idx] = Convert.ToUInt16(System.Math.Round(vsRA[idx], 0));
        }

        public static double[] Average(this IEnumerable<double[]> ToExtend)
        {
            double[] ts = null;
            foreach (double[] item in ToExtend)
            {
                if (ts == null)
                    ts = (double[])item.Clone();
                else
                    ts.Add(item);
            }
            // Sums the arrays element-wise, starting from a copy of the first so the caller's
            // arrays stay unchanged, then scales by 1/count. An empty input gives null.
            return ts != null ? ts.Multiply(1.0 / ToExtend.Count()) : ts;
        }
        /// <summary>
        /// Gets the standard deviation
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static double StdDev(this IEnumerable<double> ToExtend)
        {
            int tsCount = ToExtend.Count();
            if (tsCount == 0)
                return 0;

            double tsAvg = ToExtend.Average();
            // Divides by n - 1, the sample standard deviation. A single value gives 0 / 0, which
            // is NaN.
            return System.Math.Sqrt(ToExtend.Sum(v => System.Math.Pow((v - tsAvg), 2)) / (tsCount - 1));
        }
        /// <summary>
        /// Gets the standard deviation ignoring above a theshold percentile
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Percentile"></param>
        /// <param name="Threshold"></param>
        /// <returns></returns>
        public static double StdDevNoise(this IEnumerable<double> ToExtend, double Percentile = 0.1, int Threshold = 50, double GroupingSD = 0.01)
        {
            Validations.IsTrue(Percentile > 0, new ArgumentException("Percentile"));
            Validations.IsTrue(Percentile < 0.5, new ArgumentException("Percentile"));
            if (ToExtend == null || ToExtend.Count() == 0) return 0;

            // The count taken is the lowest Percentile fraction of the values. With 1000 values
            // and 0.1 that is 100; below Threshold values (50 by default) the method returns 0
            // instead of computing a spread.
            double tsCount = Percentile * ToExtend.Count();
            if (Threshold > tsCount)
                return 0;


            // Keeps only the lowest values, narrows them to those within GroupingSD standard
            // deviations of their median, and returns the spread of that remaining group.
            return ToExtend
                .OrderBy(x => x)
                .Take((int)tsCount)
                .GetGrouped(GroupingSD)
                .StdDev();
        }
        /// <summary>
        /// Keeps the values that Range.CompareWith accepts for median ± SDFactor × standard
        /// deviation. The Range is built edge-exclusive, the same way as in GetOutliers and
        /// FilterOutliers.
        /// </summary>
        public static double[] GetGrouped(this IEnumerable<double> ToExtend, double SDFactor)
        {
            Validations.IsTrue(SDFactor > 0, new ArgumentException("SDFactor"));
            if (ToExtend == null || ToExtend.Count() == 0) return new double[0];
            double tsMedian = ToExtend.Median();

            double tsSD = ToExtend.StdDev();
            Range<double> tsR = new Range<double>(tsMedian - (tsSD * SDFactor), tsMedian + (tsSD * SDFactor), RangeType.EdgeExclusive);
            return ToExtend.Where(x => tsR.CompareWith(x)).ToArray();
        }

        /// <summary>
        /// Gets the other half of the category
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="SDFactor"></param>
        /// <returns></returns>
        public static double[] GetOutliers(this IEnumerable<double> ToExtend, double SDFactor)
        {
            Validations.IsTrue(SDFactor > 0, new ArgumentException("SDFactor"));
            if (ToExtend == null || ToExtend.Count() == 0) return new double[0];

            double tsMedian = ToExtend.Median();
            double tsSD = ToExtend.StdDev();
            Range<double> tsR = new Range<double>(tsMedian - (tsSD * SDFactor), tsMedian + (tsSD * SDFactor), RangeType.EdgeExclusive);
            return ToExtend.Where(x => !tsR.CompareWith(x)).ToArray();
        }
        /// <summary>
        /// Returns only non-outliers
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="SDFactor"></param>
        /// <returns></returns>
        public static double[] FilterOutliers(this IEnumerable<double> ToExtend, double SDFactor)
        {
            Validations.IsTrue(SDFactor > 0, new ArgumentException("SDFactor"));
            if (ToExtend == null || ToExtend.Count() == 0) return new double[0];

            double tsMedian = ToExtend.Median();
            double tsSD = ToExtend.StdDev();
            Range<double> tsR = new Range<double>(tsMedian - (tsSD * SDFactor), tsMedian + (tsSD * SDFactor), RangeType.EdgeExclusive);
            // When the standard deviation is zero the band collapses to one point, and the whole
            // input is returned instead of testing it against that band.
            if (tsR.Min == tsR.Max)
                return ToExtend.ToArray();
            return ToExtend.Where(x => tsR.CompareWith(x)).ToArray();
        }
        /// <summary>
        /// Returns the mid-point numerically
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static double Median(this IEnumerable<double> ToExtend)
        {
            double[] ts = ToExtend.ToArray();
            if (ts.Length == 0)
                return 0;
            Array.Sort<double>(ts);
            // For an even count this picks the upper of the two middle values, with no averaging:
            // 1,2,3,4 gives 3. An empty input gives 0.
            return ts[ts.Length / 2];
        }

        /// <summary>
        /// returns the index of the minimum value in the collection
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static int MinIndex(this IEnumerable<double> ToExtend)
        {
            // Ties keep the first index found. An empty input, or one holding only values that
            // never compare below double.MaxValue, returns 0.
            double ts = double.MaxValue;
            int tsId = default(int);
            int tdx = -1;
            foreach (var item in ToExtend)
            {
                tdx += 1;
                if (item < ts)
                {
                    tsId = tdx;
                    ts = item;
                }
            }
            return tsId;
        }
        /// <summary>
        /// element-wise maximum of both array (must be same length)
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="ToCompareWith"></param>
        /// <returns></returns>
        public static double[] Max(this double[] ToExtend, double[] ToCompareWith)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            Validations.NotNull(ToCompareWith, "ToCompareWith");

            int tsN = ToExtend.Length;
            Validations.IsTrue(tsN == ToCompareWith.Length, "Dimension mismatch");
            double[] ts = new double[tsN];
            for (int a = 0; a < tsN; a++)
                ts[a] = System.Math.Max(ToExtend[a], ToCompareWith[a]);
            return (ts);
        }
        /// <summary>
        /// element-wise minimum of both arrays (must be same length)
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="ToCompareWith"></param>
        /// <returns></returns>
        public static double[] Min(this double[] ToExtend, double[] ToCompareWith)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            Validations.NotNull(ToCompareWith, "ToCompareWith");

            int tsN = ToExtend.Length;
            Validations.IsTrue(tsN == ToCompareWith.Length, "Dimension mismatch");
            double[] ts = new double[tsN];
            for (int a = 0; a < tsN; a++)
                ts[a] = System.Math.Min(ToExtend[a], ToCompareWith[a]);
            return (ts);
        }

        /// <summary>
        /// Returns the index of the maximum value in the collection
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static int MaxIndex(this IEnumerable<double> ToExtend)
        {
            // Ties keep the first index found. An empty input returns 0.
            double ts = double.MinValue;
            int tsId = default(int);
            int tdx = 0;
            foreach (var item in ToExtend)
            {
                if (item > ts)
                {
                    tsId = tdx;
                    ts = item;
                }
                tdx += 1;
            }
            return tsId;
        }
        /// <summary>
        /// Validates the collection for the matching dimension of the rows
        /// If two or more rows are mismatched it throws an exception
        /// </summary>
        /// <param name="Collection"></param>
        public static void ValidateMatchingDimension(this IEnumerable<double[]> Collection)
        {
            Validations.NotNull(Collection, "Collection");
            // Fewer than two rows have nothing to compare with, so they always pass.
            if (Collection.Count() < 2)
                return;
            int tsCols = Collection.First().Length;
            foreach (double[] item in Collection)
                Validations.IsTrue(tsCols == item.Length, "Dimension mismatch");
        }
        /// <summary>
        /// Validates the collection for matching dimension and unstaggers
        /// </summary>
        /// <param name="Collection"></param>
        /// <param name="RowScanLines"></param>
        /// <returns></returns>
        public static double[,] ConvertToMatrix(this IEnumerable<double[]> Collection, bool RowScanLines = true)
        {
            Collection.ValidateMatchingDimension();
            return Collection.ToArray().Unstagger(RowScanLines);
        }
        /// <summary>
        /// Analyzes the collection by reducing the collection using the provided function.  Collection must have dimension of at least 2.
        /// The Analysis function arguments converge the resulting perspective and the offending row, which are to be evaluated, and
        /// returns the resulting traversal.
        /// </summary>
        /// <param name="Collection"></param>
        /// <param name="Analysis"></param>
        /// <returns></returns>
        public static double[] Analyze(this IEnumerable<double[]> Collection, Func<double[], double[], double[]> Analysis)
        {
            Collection.ValidateMatchingDimension();

            // The first row seeds the result and is then fed back in as well, so Analysis must
            // give the same result when an item is combined with itself, as Max and Min do.
            double[] baseLine = Collection.First();
            int length = baseLine.Length;
            double[] ts = new double[length];
            Array.Copy(baseLine, ts, length);
            foreach (double[] item in Collection)
                ts = Analysis(ts, item);
            return (ts);
        }
        /// <summary>
        /// Returns the max for each column of the collection
        /// </summary>
        /// <param name="Collection"></param>
        /// <returns></returns>
        public static double[] Ceiling(this IEnumerable<double[]> Collection)
        {
            return (Collection.Analyze((a, b) => a.Max(b)));
        }
        /// <summary>
        /// Returns the min for each column of the collection
        /// </summary>
        /// <param name="Collection"></param>
        /// <returns></returns>
        public static double[] Floor(this IEnumerable<double[]> Collection)
        {
            return (Collection.Analyze((a, b) => a.Min(b)));
        }
        /// <summary>
        /// Returns the median for each column of the collection.
        /// Sorts each column ascending minimum to maximum, then
        /// grabs the value in the mid-way (index: h+w/2) of the column.
        /// On even lengthed rows it prefers increases the index value.
        /// I.E. [1,2,3,4] => Median = 3 ([i + 1] & i+1=2, i+1=3, i+1=4)
        /// </summary>
        /// <param name="Collection"></param>
        /// <returns></returns>
        public static double[] Median(this IEnumerable<double[]> Collection)
        {
            Collection.ValidateMatchingDimension();

            // Transposes the rows so that each inner array is one column, then takes that column's
            // upper-middle median.
            double[][] tsMatrix = Collection.ConvertToMatrix(true).Stagger(false);
            int h = Collection.First().Length;
            double[] ts = new double[h];
            for (int a = 0; a < h; a++)
                ts[a] = tsMatrix[a].Median();
            return (ts);
        }
        /// <summary>
        /// Sorts the elements in an ascending order (if Ascending parameter is left true) 
        /// or in a decreasing order (if parameter is false).
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Ascending"></param>
        /// <returns></returns>
        public static double[] Sort(this double[] ToExtend, bool Ascending = true)
        {
            double[] ts = ToExtend.ToArray();
            // The comparison is reversed when Ascending is false. A copy is sorted, so the input
            // order is kept.
            Array.Sort(ts, Ascending ? (v2, v1) => v2.CompareTo(v1) : new Comparison<double>((v2, v1) => v1.CompareTo(v2)));
            return ts;
        }
        /// <summary>
        /// Transforms the collection element-wise in place
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Transformation"></param>
        public static void Transform<TValue>(this TValue[] ToExtend, Func<TValue, TValue> Transformation)
        {
            for (int a = 0; a < ToExtend.Length; a++)
                ToExtend[a] = Transformation(ToExtend[a]);
        }
        /// <summary>
        /// Transforms the collection element-wise in place
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Operand"></param>
        /// <param name="Transformation"></param>
        public static void Transform<TValue>(this TValue[] ToExtend, TValue[] Operand, Func<TValue, TValue, TValue> Transformation)
        {
            Validations.NotNull(Operand, "Operand");
            Validations.IsTrue(ToExtend.Length == Operand.Length, "Dimension mismatch");
            for (int a = 0; a < ToExtend.Length; a++)
                ToExtend[a] = Transformation(ToExtend[a], Operand[a]);
        }
        /// <summary>
        /// Transforms the collection element-wise in place
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Operand"></param>
        /// <param name="Transformation"></param>
        public static void Transform<TValue>(this TValue[][] ToExtend, TValue[][] Operand, Func<TValue, TValue, TValue> Transformation)
        {
            Validations.NotNull(Operand, "Operand");
            Validations.IsTrue(ToExtend.Length == Operand.Length, "Dimension mismatch");
            for (int a = 0; a < ToExtend.Length; a++)
                ToExtend[a].Transform(Operand[a], Transformation);
        }
        /// <summary>
        /// Transforms the collection element-wise in place
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <param name="Operand"></param>
        /// <param name="Transformation"></param>
        public static void Transform<TValue>(this TValue[,] ToExtend, TValue[,] Operand, Func<TValue, TValue, TValue> Transformation)
        {
            Validations.NotNull(Operand, "Operand");
            int ta0Dim = ToExtend.GetLength(0);
            Validations.IsTrue(ta0Dim == Operand.GetLength(0), "Dimension mismatch");
            int ta1Dim = ToExtend.GetLength(1);
            Validations.IsTrue(ta1Dim == Operand.GetLength(1), "Dimension mismatch");
            for (int a = 0; a < ta0Dim; a++)
                for (int b = 0; b < ta1Dim; b++)
                    ToExtend[a, b] = Transformation(ToExtend[a, b], Operand[a, b]);
        }
        /// <summary>
        /// Transforms the collection to the specific type using the Convert.ChangeType method
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static TTarget[] Transform<TSource, TTarget>(this IEnumerable<TSource> ToExtend)
        {
            TSource[] ts = ToExtend.ToArray();
            TTarget[] ta = new TTarget[ts.Length];
            for (int a = 0; a < ts.Length; a++)
                ta[a] = (TTarget)Convert.ChangeType(ts[a], typeof(TTarget));
            return ta;
        }
        /// <summary>
        /// Transform each item in the collection to the target value.
        /// If the cast fails and OnError is null, then the cast exception is thrown.
        /// Otherwise, the delegate generates the target from the source.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="ToExtend"></param>
        /// <param name="OnError"></param>
        /// <returns></returns>
        public static TTarget[,] Transform<TSource, TTarget>(this TSource[,] ToExtend, Func<TSource, Exception,  TTarget> OnError = null)
        {
            int r = ToExtend.GetLength(0);
            int c = ToExtend.GetLength(1);
            TTarget[,] ts = new TTarget[r, c];
            for (int a = 0; a < r; a++)
                for (int b = 0; b < c; b++)
                    try
                    {
                        // Each cell converts on its own. With OnError given, a failing cell takes
                        // the delegate's value and the remaining cells still convert.
                        ts[a, b] = (TTarget)Convert.ChangeType(ToExtend[a, b], typeof(TTarget));
                    }
                    catch (Exception e)
                    {
                        if (OnError != null)
                            ts[a, b] = OnError.Invoke(ToExtend[a, b], e);
                        else
                            throw;// default behaviour
                    }
            return ts;
        }
        /// <summary>
        /// Every item, the last included, is followed by the delimiter.
        /// </summary>
        public static string ToString(this IEnumerable<object> ToExtend, string Delimiter = ";")
        {
            StringBuilder sb = new StringBuilder();
            foreach (object item in ToExtend)
                sb.AppendFormat("{0}{1}", item, Delimiter);
            return sb.ToString();
        }

        /// <summary>
        /// Serializes each item as its BitConverter bytes, in the machine's byte order,
        /// concatenates them and deflates the result. An empty collection still deflates an empty
        /// byte array.
        /// </summary>
        public static byte[] PackPrimitiveCollection<TValue>(this IEnumerable<TValue> Container)
        {
            // Locks on the collection object itself, so any other code that locks the same
            // instance is held off while it is enumerated.
            lock (Container)
            {
                // The switch keys on the runtime type name of a default TValue instance, so only
                // Int32, Single and Double are accepted; any other type throws on the first item.
                // TValue needs a parameterless constructor for Activator.CreateInstance.
                string tsTypeName = Activator.CreateInstance(typeof(TValue)).GetType().Name;
                List<byte> tsBuilder = new List<byte>();
                foreach (TValue item in Container)
                {
                    byte[] tsItem = null;
                    switch (tsTypeName)
                    {
                        case "Int32":
                            tsItem = BitConverter.GetBytes(Convert.ToInt32(item));
                            break;
                        case "Single":
                            tsItem = BitConverter.GetBytes(Convert.ToSingle(item));
                            break;
                        case "Double":
                            tsItem = BitConverter.GetBytes(Convert.ToDouble(item));
                            break;
                        default:
                            throw new NotImplementedException(string.Format("Type '{0}' unsupported", tsTypeName));
                    }
                    tsBuilder.AddRange(tsItem);
                }
                return Compression.Deflate(tsBuilder.ToArray());
            }
        }
        /// <summary>
        /// Reverses PackPrimitiveCollection: inflates the bytes and reads fixed-size items back in
        /// order. A null input yields an empty list rather than an exception. TValue must match the
        /// type used when packing, since the byte stream carries no type information.
        /// </summary>
        public static void UnpackPrimitiveCollection<TValue>(this byte[] PackedData, out IList<TValue> Container)
        {
            Container = new List<TValue>();
            if (PackedData == null)
                return;
            object tsTest = Activator.CreateInstance(typeof(TValue));
            Type tsTestType = tsTest.GetType();
            string tsTypeName = tsTestType.Name;
            // The stride is the marshalled size of TValue: 4 bytes for Int32 and Single, 8 for
            // Double, matching what PackPrimitiveCollection wrote per item.
            int tsLength = System.Runtime.InteropServices.Marshal.SizeOf(tsTest);
            byte[] tsUnpacked = Compression.Inflate(PackedData);
            int tdx = 0;
            while (tdx < tsUnpacked.Length)
            {
                object tsApendee = null;
                switch (tsTypeName)
                {
                    case "Int32":
                        tsApendee = BitConverter.ToInt32(tsUnpacked, tdx);
                        break;
                    case "Single":
                        tsApendee = BitConverter.ToSingle(tsUnpacked, tdx);
                        break;
                    case "Double":
                        tsApendee = BitConverter.ToDouble(tsUnpacked, tdx);
                        break;
                    default:
                        throw new NotImplementedException(string.Format("Type '{0}' unsupported", tsTypeName));
                }
                Container.Add((TValue)Convert.ChangeType(tsApendee, tsTestType));
                tdx += tsLength;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valvabex.Generics.Extensions
{
    /// <summary>
    /// Extension methods to arrays of objects.
    /// </summary>
    public static class Arrays
    {
        /// <summary>
        /// Gets a reference to a deserialize version of ToDeserialize
        /// </summary>
        ///	
        /// <param name="ToDeserialize">
        /// To deserialize.
        /// </param>
        ///	
        /// <returns>
        /// A TDeserialized.
        /// </returns>
        public static TDeserialized Deserialize<TDeserialized>(this byte[] ToDeserialize)
            where TDeserialized : class
        {
            return Serialization.FromByteArray<TDeserialized>(ToDeserialize);
        }

        /// <summary>
        /// Determines whether any item is true.
        /// </summary>
        public static bool AnyTrue(this bool[] ToCheck)
        {
            // An empty array gives false.
            foreach (var item in ToCheck)
                if (item)
                    return true;

            return false;
        }

        public static bool AllTrue(this bool[] ToCheck)
        {
            // An empty array gives true.
            foreach (var item in ToCheck)
                if (!item)
                    return false;

            return true;
        }

        /// <summary>
        /// Gets a string in bit "0" AND "1" representation.
        /// </summary>
        ///	
        /// <param name="ToFormat">
        /// To format.
        /// </param>
        public static string ToBitString(this bool[] ToFormat)
        {
            var builder = new StringBuilder();
            foreach (var item in ToFormat)
                builder.Append(item ? "1" : "0");
            return builder.ToString();
        }

        /// <summary>
        /// Performs a multi-dimensional priority comarison of two arrays of int or string items.
        /// </summary>
        ///	
        /// <param name="Array1">
        /// The 1st array.
        /// </param>
        ///	
        /// <param name="Array2">
        /// The 2nd array.
        /// </param>
        ///	
        /// <returns>
        /// The result of the first comparison of items at like positions that is not 0; otherwise 0.
        /// </returns>
        public static int CompareTo(this object[] Array1, object[] Array2)
        {
            Validations.IsTrue(Array1.Length == Array2.Length, "Dimensions mismatched");

            for (var d = 0; d < Array1.Length; d++)
            {
                object 
                    item1 = Array1[d],
                    item2 = Array2[d];



                // Null items throw here. Types other than int or string compare as equal and move
                // on to the next position.
                Validations.IsTrue(item1.GetType() == item2.GetType(), string.Format("Item #{0} type mismatched", d));

                var v = 0;
                if (item1 is int) v = ((int)item1).CompareTo((int)item2);
                if (item1 is string) v = ((string)item1).CompareTo((string)item2);

                if (0 != v)
                    return v;
            }

            return 0;
        }


        /// <summary>
        /// Converts from 8-bit formatted buffer to a 16-bit buffer.
        /// </summary>
        public static ushort[] ConvertTo16BitUnsigned(this byte[] Source)
        {
            // Bytes are little-endian pairs. {0x34, 0x12} gives 0x1234.
            Validations.IsTrue((0 == ((uint)Source.Length % 2)), "Invalid source buffer length");

            int numItems = Source.Length >> 1;
            ushort[] result = new ushort[numItems];

            for (int x = 0; x < numItems; x++)
                result[x] = (ushort)((Convert.ToUInt16(Source[x * 2 + 1]) << 8) + (Convert.ToUInt16(Source[x * 2])));

            return result;
        }

        public static ushort[][] ConvertTo16BitMatrix(this byte[] Source, int StrideInWords)
        {
            Validations.IsTrue(0 != StrideInWords, "Invalid stride length");
            Validations.IsTrue(0 == (Source.Length % 2), "Invalid source buffer length");

            List<ushort[]> result = new List<ushort[]>();
            List<ushort> line = new List<ushort>();

            for (int z = 0; z < Source.Length; z += 2)
            {
                //WC: Push this line, and reset
                if (0 == (z % (StrideInWords * 2)) && z > 0)
                {
                    result.Add(line.ToArray());
                    line.Clear();
                }
                //WC: Combine
                int cI = (Convert.ToUInt16(Source[z + 1]) << 8) + (Convert.ToUInt16(Source[z]));
                line.Add((ushort)cI);
            }

            //WC: Final
            result.Add(line.ToArray());

            return result.ToArray();
        }

        /// <summary>
        /// Provides a linear range of values.
        /// </summary>
        public static double[] CreateLinear(this Range<double> ValueRange, int Length)
        {
            // A length of 1 returns only Max, before the null check runs.
            if (1 == Length)
                return new double[] { ValueRange.Max };

            Validations.NotNull(ValueRange, "ValueRange");
            Validations.IsTrue(Length > 0, "Length");

            var result = new List<double>();

            // The width divides the range by Length, not Length - 1, and Max is appended, so
            // Length + 1 values come back. Range 0..10 with Length 2 gives {0, 5, 10}.
            var segmentWidth = (ValueRange.Max - ValueRange.Min) / Length;
            for (int seg = 0; seg < Length; seg++)
                result.Add(ValueRange.Min + (seg * segmentWidth));
            result.Add(ValueRange.Max);

            return result.ToArray();
        }
        
         
        /// <summary>
        /// Gets a series of ascending values within the bonuds of ValueRange, using the Power to Asymptotically approach the max value as it aprocahce Length.
        /// </summary>
        ///	
        /// <param name="ValueRange">
        /// The value range.
        /// </param>
        ///	
        /// <param name="Length">
        /// The length.
        /// </param>
        ///	
        /// <param name="Power">
        /// The power.
        /// </param>
        ///	
        /// <returns>
        /// An array of double.
        /// </returns>
        public static double[] CreateAsymptotic(this Range<double> ValueRange, int Length, double Power = 2.0)
        {
            // A power of 1 or less falls back to the linear series.
            if (1.0 >= Power)
                return CreateLinear(ValueRange, Length);

            if (1 == Length)
                return new double[] { ValueRange.Max };

            Validations.NotNull(ValueRange, "ValueRange");
            Validations.IsTrue(Length > 1, "Length");
            
            var values = new List<double>();

            var current = ValueRange.Min;
            values.Add(current);

            for (int v = 0; v < Length; v++)
            {
                // Each step halves the distance to Max when Power is 2. For Min 0 and Max 8, the
                // steps go 4, 6, 7, and so on.
                current = (current + ValueRange.Max) / Power;
                values.Add(current);
            }

            // The series is normalized by its last value and then scaled by Max, so it ends
            // exactly at Max with Length + 1 entries.
            var norm = values.Normalize(current).ToArray();
            norm.Transform(x => x * ValueRange.Max);

            return norm;
        }


        #region Duplicate

        /// <summary>
        /// Gets an identical copy from this array.
        /// </summary>
        ///	
        /// <param name="Index">
        /// Zero-based index of the.
        /// </param>
        ///	
        /// <param name="Length">
        /// The length.
        /// </param>
        ///	
        /// <returns>
        /// An array of TItem.
        /// </returns>
        public static TItem[] Duplicate<TItem>(this TItem[] Source, int Index, int Length)
            where TItem : struct
        {
            Validations.NotNull(Source, "Source");
            int l = Source.Length;

            Validations.IsTrue(Index < l, "Index");
            Validations.IsTrue(Length > 0, "Length");

            // The length is clipped to what remains after Index. A negative Index is not rejected
            // here.
            Length = System.Math.Min(Length, Source.Length - Index);

            var result = new TItem[Length];
            Array.Copy(Source, Index, result, 0, Length);

            return result;
        }

        /// <summary>
        /// Gets the duplicate.
        /// </summary>
        ///	
        /// <param name="Source">
        /// Source for the.
        /// </param>
        ///	
        /// <param name="Index">
        /// Zero-based index of the.
        /// </param>
        ///	
        /// <returns>
        /// The duplicate.
        /// </returns>
        public static TItem[] Duplicate<TItem>(this TItem[] Source, Range<int> Index)
            where TItem : struct
        {
            Validations.NotNull(Index, "Index");

            if (0 == Source.Length)
                return new TItem[0];

            // Index.Max is inclusive, hence the + 1. Range 1..3 copies 3 items.
            return Source.Duplicate(Index.Min, System.Math.Min(Index.Max, Source.Length) - Index.Min + 1);
        }
        #endregion

    }
}

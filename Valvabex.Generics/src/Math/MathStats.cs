using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Math
{
    /// <summary>
    /// Common inferential statistical operators.
    /// </summary>
    public static class MathStats 
    {
        /// <summary>
        /// Gets the center most value for the set of given values.
        /// </summary>
        /// <param name="values">
        /// The values.
        /// </param>
        ///	
        /// <returns>
        /// A double.
        /// </returns>
        public static double Median(IEnumerable<double> values)
        {
            // The input is copied before sorting, so the caller's sequence is left untouched. An
            // empty input reaches the odd branch with index 0 and throws.
            List<double> sorted = values.ToList();
            sorted.Sort();
            int count = sorted.Count;
            if (1 == count)
                return sorted[0];

            double result;
            // Even counts average the two middle values, so {1, 2, 3, 4} gives (2 + 3) / 2 = 2.5.
            // Odd counts take the exact middle, so {1, 5, 9} gives 5.
            int midArrayPosition = count / 2;
            if (0 == (count % 2)) //WC: Even
                result = (sorted[midArrayPosition] + sorted[midArrayPosition - 1]) / 2;
            else //WC: Odd
                result = sorted[midArrayPosition];
            return result;
        }

        /// <summary>
        /// Gets the standard deviation of the sample population.
        /// </summary>
        /// <param name="values">
        /// The values.
        /// </param>
        ///	
        /// <returns>
        /// A double.
        /// </returns>
        public static double StandardDeviation(IEnumerable<double> values)
        {
            if (0 == values.Count())
                throw new InvalidOperationException("Not enough data to calculate standard deviation");

            double average = values.Average();
            double sumOfDerivations = 0;
            foreach (double value in values)
                sumOfDerivations += (value - average) * (value - average);

            // This divides by n - 1, the sample form. One value gives 0 / 0, which is NaN rather
            // than an exception. {2, 4} has mean 3 and returns sqrt(2 / 1), about 1.414.
            return System.Math.Sqrt(sumOfDerivations / (values.Count() - 1));
        }

        /// <summary>
        /// Gets the max. value within a data set.
        /// </summary>
        /// <param name="values">
        /// The values.
        /// </param>
        ///	
        /// <returns>
        /// A double.
        /// </returns>
        public static double Max(IEnumerable<double> values)
        {
            Validations.NotNull(values, "values");
            Validations.IsTrue(values.Count() > 0, "No values in list");

            // Seeding with MinValue means any real value replaces it. NaN inputs are kept by
            // Math.Max.
            double maxValue = double.MinValue;
            foreach (double value in values)
            {
                maxValue = System.Math.Max(maxValue, value);
            }

            return maxValue;
        }

        /// <summary>
        /// Gets the min. value within a data set.
        /// </summary>
        /// <param name="values">
        /// The values.
        /// </param>
        ///	
        /// <returns>
        /// A double.
        /// </returns>
        public static double Min(IEnumerable<double> values)
        {
            Validations.NotNull(values, "values");
            Validations.IsTrue(values.Count() > 0, "No values in list");

            // Seeding with MaxValue means any real value replaces it.
            double minValue = double.MaxValue;
            foreach (double value in values)
            {
                minValue = System.Math.Min(minValue, value);
            }

            return minValue;
        }
    }
}

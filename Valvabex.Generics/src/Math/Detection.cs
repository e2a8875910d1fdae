using System;

namespace Valvabex.Generics.Math
{
    /// <summary>
    /// Provides mechanisms to generate measurements, common to analytical instruments.
    /// </summary>
    public static class Detection
    {
        /// <summary>
        /// Calculates the Fluorescence
        /// </summary>
        /// <remarks>
        /// Calculates (litSignal - darkSignal) / (litRef - darkRef);
        /// </remarks>
        /// <param name="litSignal">Light Signal</param>
        /// <param name="litRef">Light Reference</param>
        /// <param name="darkSignal">Dark Signal</param>
        /// <param name="darkRef">Dark Reference</param>
        /// <returns>A double.</returns>
        public static double CalculateFluorescence(double litSignal, double litRef, double darkSignal, double darkRef)
        {
            double denom = litRef - darkRef;
            // A reference that is not brighter than its dark level gives NaN rather than a
            // negative or infinite ratio.
            if (denom <= 0.0)
                return double.NaN;

            double num = litSignal - darkSignal;
            // A signal below its dark level gives NaN. Zero net signal is allowed and returns 0.
            if (num < 0.0)
                return double.NaN;

            return num / denom;
        }

        public static double CalculateAbsorbance(double intensityDark, double intensityBefore, double intensityAfter)
        {
            intensityAfter -= intensityDark;
            intensityBefore -= intensityDark;

            // Clamping to Epsilon keeps the division and the logarithm finite when a corrected
            // intensity is zero or negative.
            intensityBefore = System.Math.Max(intensityBefore, double.Epsilon);
            intensityAfter = System.Math.Max(intensityAfter, double.Epsilon);

            double value = intensityAfter / intensityBefore;
            // Capping the ratio at 1 keeps absorbance at 0 or above, and the result is capped at
            // 5. For example, after = 10 and before = 1000 give ratio 0.01 and absorbance 2.
            value = System.Math.Min(1, value);
            return System.Math.Min(-System.Math.Log10(value), 5.0);
        }   
    }
}

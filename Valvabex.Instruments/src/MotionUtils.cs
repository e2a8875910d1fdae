/*
 * Converts a distance in millimetres to the nearest whole number of motor steps for an axis.
 */
using System;

namespace Valvabex.Instruments
{
    public static class MotionUtils
    {
        public static int ConvertToSteps(double mm, double stepsizeinmm)
        {
            // A zero step size would divide by zero, so it is rejected here.
            if (0d == stepsizeinmm) throw new ArgumentException("Invalid axis step size", "stepsizeinmm");

            return (int)Math.Round(mm / stepsizeinmm, 0);
        }
    }
}

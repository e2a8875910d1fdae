using System.Collections.Generic;

namespace Valvabex.Generics.Math
{
    /// <summary>
    /// Double precision value comparer.
    /// </summary>
    public class DoubleComparer : System.Collections.Generic.EqualityComparer<double>
    {
        public DoubleComparer(double precision) 
        {
            Precision = precision;
        }

        public double Precision { get; set; }

        public override bool Equals(double a, double b)
        {
            // Values within Precision of each other count as equal, so GetHashCode returns the
            // same value for every double. Close doubles therefore always share a bucket of a
            // hash-based collection.
            return System.Math.Abs(a - b) <= Precision;
        }

        public override int GetHashCode(double a)
        {
            return 0;
        }
    }
}

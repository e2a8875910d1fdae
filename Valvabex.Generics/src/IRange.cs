/*
 * Defines a range over comparable values with settable Min and Max, a RangeType, and a test of a
 * value against the range.
 */
using System;

namespace Valvabex.Generics
{
    public interface IRange <TType> where TType : IComparable
    {
        TType Min { get; set; }

        TType Max { get; set; }

        RangeType Type { get; }

        bool CompareWith (TType Value);
    }
}

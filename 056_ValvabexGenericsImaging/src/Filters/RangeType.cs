namespace Valvabex.Generics.Imaging.Filters
{
    /// <summary>
    /// The range kind the filters name FromLeft: a band closed on its left (minimum) edge.
    /// </summary>
    static class RangeType
    {
        public const Valvabex.Generics.RangeType FromLeft = Valvabex.Generics.RangeType.MinInclusive;
    }
}

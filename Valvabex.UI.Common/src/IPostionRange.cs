namespace Valvabex.UI.Common
{
    /// <summary>
    /// Provides methods to retreive a collection of positions within a specified range
    /// </summary>
    public interface IPostionRange
    {
        /// <summary>
        /// Gets if the collection of positions is empty
        /// </summary>
        bool IsEmpty { get; }
        /// <summary>
        /// Gets a WellCoordinateCollection representing the bounds for the well range
        /// </summary>
        WellCoordinateCollection Bounds { get; }
        /// <summary>
        /// Generate a WellCoordinateCollection for the contained range
        /// </summary>
        WellCoordinateCollection GetPositions();
    }
}

using System.Collections.Generic;
using System.Linq;
using System;

namespace Valvabex.UI.Common.Extensions
{
    /// <summary>
    /// Provider IWellCollection extension methods
    /// </summary>
    public static class WellsCollectionExtensions
    {
        /// <summary>
        /// Get the wells at the given positions
        /// </summary>
        public static IEnumerable<IPositionedItem> Selection(this IWellCollection wells, IEnumerable<IPosition> positions)
        {
            // A WellCoordinateCollection is used directly; any other sequence is copied into one
            // first, dropping duplicate ids.
            var coords = positions as WellCoordinateCollection;
            if (coords == null)
            {
                coords = new WellCoordinateCollection();
                coords.Append(positions);
            }

            // Evaluation is deferred, so the result follows later changes to wells and to coords
            // when it is enumerated.
            return wells.Where(w => coords.Contains(w.Position.PositionID));
        }
        /// <summary>
        /// Get well collection were rowIndex equal to WellCoordinate..RowIndex
        /// </summary>
        public static IEnumerable<IPositionedItem> Row(this IWellCollection wells, int rowIndex)
        {
            // Positions that are not IGridPostion give null here and throw a
            // NullReferenceException.
            return wells.Where(p => ((p.Position as IGridPostion).RowIndex == rowIndex));
        }

        /// <summary>
        /// Get well collection were this WellCoordinate..RowIndex and WellCoordinate.RowIndex are equal
        /// </summary>
        public static IEnumerable<IPositionedItem> Row(this IWellCollection wells, IGridPostion position)
        {
            return wells.Row(position.RowIndex);
        }

        /// <summary>
        /// Get well collection were columnIndex is equal to WellCoordinate..ColumnIndex
        /// </summary>
        public static IEnumerable<IPositionedItem> Column(this IWellCollection wells, int columnIndex)
        {
            return wells.Where(p => ((p.Position as IGridPostion).ColumnIndex == columnIndex));
        }

        /// <summary>
        /// Get well collection were this WellCoordinate..ColumnIndex and WellCoordinate.ColumnIndex are equal
        /// </summary>
        public static IEnumerable<IPositionedItem> Column(this IWellCollection wells, IGridPostion position)
        {
            return wells.Column(position.ColumnIndex);
        }

        /// <summary>
        /// Get well collection were position is inside WellRange
        /// </summary>
        public static IEnumerable<IPositionedItem> GetRange(this IWellCollection wells, WellRange range)
        {
            return wells.Selection(range.GetPositions());
        }

        /// <summary>
        /// Populate the WellContentCollection with the count rows and columns
        /// </summary>
        public static void Populate(this WellContentCollection wells, int rowCount, int columnCount)
        {
            // The range covers rows 0 to rowCount-1 and columns 0 to columnCount-1; 8 rows by 12
            // columns gives 96 wells with null content.
            WellRange range = new WellRange(new WellCoordinate(0, 0), new WellCoordinate(rowCount - 1, columnCount - 1));
            foreach (IPosition position in range.GetPositions())
                wells.Add(new WellContent(position.PositionID, null));
        }

        /// <summary>
        /// Populate the WellContentCollection with the count rows and columns
        /// </summary>
        public static void Populate<T>(this WellContentCollection wells, int rowCount, int columnCount)
        {
            // Each well gets its own new T through its parameterless constructor; T without one
            // throws at run time.
            WellRange range = new WellRange(new WellCoordinate(0, 0), new WellCoordinate(rowCount - 1, columnCount - 1));
            foreach (IPosition position in range.GetPositions())
                wells.Add(new WellContent(position.PositionID, Activator.CreateInstance(typeof(T))));
        }

        /// <summary>
        /// Get wells content were content is from type T
        /// </summary>
        /// <typeparam name="T">Generic type</typeparam>
        /// <returns>current instance of T or null</returns>
        public static T Item<T>(this WellContentCollection wells, IPosition position) where T : class
        {
            // Returns null both for a missing position and for content that is not a T.
            return wells.Contains(position.PositionID) ? wells[position.PositionID].Content as T : null;
        }
    }
}

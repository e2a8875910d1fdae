using System.Collections.Generic;
using System.Linq;

namespace Valvabex.UI.Common.Extensions
{
    /// <summary>
    /// Extension methods that list, sort and combine well positions, and copy well contents to and
    /// from tab-separated text with one line per plate row.
    /// </summary>
    public static class WellsPositionExtensions
    {
        #region Collection

        /// <summary>
        /// Get WellCoordinate position
        /// </summary>
        public static IEnumerable<string> Positions(this ICoordinateCollection wells)
        {
            // Returns a new list sorted as strings, so the order is ordinal text order of the ids
            // and not row and column order.
            List<string> wellNames = new List<string>();
            foreach (IPosition well in wells)
            {
                wellNames.Add(well.PositionID);
            }

            wellNames.Sort();
            return wellNames;
        }

        /// <summary>
        /// Add WellCoordinate notation to WellCoordinateCollection
        /// </summary>
        /// <param name="positions">Add WellCoordinate notation</param>
        public static void AddWellCoordinates(this WellCoordinateCollection wells, IEnumerable<string> positions)
        {
            // Notifications are paused for the batch and resumed at the end; an exception while
            // adding leaves the collection paused.
            wells.IsPaused = true;
            foreach (string pos in positions)
            {
                wells.Add(new WellCoordinate(pos));
            }
            wells.IsPaused = false;
        }
        /// <summary>
        /// Sort WellCoordinateCollection
        /// </summary>
        public static void Sort(this WellCoordinateCollection wells)
        {
            // pause notification
            wells.IsPaused = true;
            // sort
            IPosition[] sortedList = wells.OrderBy(c=> ((IGridPostion)c).ColumnIndex)
                .OrderBy(r=> ((IGridPostion)r).RowIndex)
                .ToArray();

            // clear collection
            wells.Clear();
            // add sorted collection
            wells.Append(sortedList);
            // notification
            wells.IsPaused = false;
        }
        /// <summary>
        /// Remove position by position id
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="position">well name</param>
        public static void Remove(this WellCoordinateCollection wells, string position)
        {
            // The check keeps a missing id from reaching the indexer, so removing an absent
            // position does nothing.
            if (wells.Contains(position))
            {
                wells.Remove(wells[position]);
            }
        }

        #endregion

        #region Select Operation

        /// <summary>
        /// Combines two sets by excluding duplicates.
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="source">The sequence whose distinct elements form the first set for the union operation.</param>
        /// <returns>A WellCoordinateCollection that contains the elements from both input sequences, excluding duplicates</returns>
        public static WellCoordinateCollection Union(this ICoordinateCollection wells, IEnumerable<IPosition> source)
        {
            // Every well of the first set is kept, and source positions are added only when their
            // id is not already in it.
            WellCoordinateCollection wellCoordinateCollection = new WellCoordinateCollection();
            wellCoordinateCollection.AddRange(wells, false, true);
            wellCoordinateCollection.AddRange(source.Where(p => !wells.Contains(p.PositionID)), false, true);

            return wellCoordinateCollection;
        }

        /// <summary>
        /// Produces the set intersection of two sequences by comparing position ids.
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="source">The sequence whose distinct elements also appear in the first sequence will be returned.</param>
        /// <returns>A sequence that contains the elements that form the set intersection of two sequences.</returns>
        public static WellCoordinateCollection Intersection(this ICoordinateCollection wells, IEnumerable<IPosition> source)
        {
            WellCoordinateCollection wellCoordinateCollection = new WellCoordinateCollection();
            // Elements come from source, not from wells, so the result holds the source instances
            // whose ids are also in wells.
            wellCoordinateCollection.AddRange(source.Where(p => wells.Contains(p.PositionID)), false, true);

            return wellCoordinateCollection;
        }

        /// <summary>
        /// Produces the set difference of two sequences by comparing position ids.
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="source">The positions that also occur in the first sequence will be removed from the returned sequence.</param>
        /// <returns>A sequence that contains the set difference of the elements of two sequences.</returns>
        public static WellCoordinateCollection Difference(this ICoordinateCollection wells, IEnumerable<IPosition> source)
        {
            var wellCoordinateCollection = new WellCoordinateCollection();
            wellCoordinateCollection.AddRange(wells, false, true);
            // Removal is by position id, so a source element equal by id but a different instance
            // is still removed.
            wellCoordinateCollection.Remove(source);

            return wellCoordinateCollection;
        }

        /// <summary>
        /// Produces the symmetric difference of two sequences by comparing position ids.
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="source">The second sequence</param>
        /// <returns>The positions that occur in only one of the two sequences.</returns>
        public static WellCoordinateCollection XOR(this ICoordinateCollection wells, IEnumerable<IPosition> source)
        {
            WellCoordinateCollection wellCoordinateCollection = new WellCoordinateCollection();
            // Ids found only in wells come first, then ids found only in source; ids in both are
            // left out.
            wellCoordinateCollection.AddRange(wells.Difference(source), false, true);
            wellCoordinateCollection.AddRange(source.Where(p => !wells.Contains(p.PositionID)), false, true);

            return wellCoordinateCollection;
        }

        /// <summary>
        /// Appends the sequence.
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="source">The positions to append; positions already in the collection are skipped.</param>
        public static void Append(this WellCoordinateCollection wells, IEnumerable<IPosition> source)
        {
            // pause notification
            wells.IsPaused = true;
            // append collection
            wells.AddRange(source.Where(p => !wells.Contains(p.PositionID)), false, true);
            // notification
            wells.IsPaused = false;
        }

        /// <summary>
        /// Remove the sequence.
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="source">The positions to remove from the collection.</param>
        public static void Remove(this WellCoordinateCollection wells, IEnumerable<IPosition> source)
        {
            // pause notification
            wells.IsPaused = true;
            // remove 
            foreach (var p in source.Where(p => wells.Contains(p.PositionID)))
            {
                // Removes by id through the string overload, which checks membership again before
                // using the indexer.
                wells.Remove(p.PositionID);
            }
            // notification
            wells.IsPaused = false;
        }

        /// <summary>
        /// Produces the set intersection of two sequences by comparing position ids.
        /// </summary>
        /// <param name="wells">wells</param>
        /// <param name="source">The sequence whose distinct elements also appear in the first sequence will be kept.</param>
        public static void Intersect(this WellCoordinateCollection wells, IEnumerable<IPosition> source)
        {
            // pause notification
            wells.IsPaused = true;

            // remove wells that doesn't exist in source
            foreach (var p in wells.ToArray())
            {
                // Scans the whole source once for every well, so the cost grows with the product
                // of both sizes.
                if (!source.Any(s => s.PositionID == p.PositionID))
                {
                    wells.Remove(p.PositionID);
                }
            }

            // notification
            wells.IsPaused = false;
        }
        #endregion

        /// <summary>
        /// Builds the id from row and column indexes so that the id format stays with
        /// WellCoordinate.
        /// </summary>
        private static string GetWellPositionID(int rowIndex, int columnIndex)
        {
            return (new WellCoordinate(rowIndex, columnIndex)).PositionID;
        }

        #region WellContent

        /// <summary>
        /// Import wells content from string
        /// </summary>
        public static void ImportFromString(this ReadonlyWellContentCollection wells, string data, WellCoordinateCollection coordinates, ICustomTransferData converter)
        {
            SetWellsContentFromString(wells, data, coordinates, converter);
        }

        /// <summary>
        /// Import wells content from string
        /// </summary>
        public static void ImportFromString(this WellContentCollection wells, string data, WellCoordinateCollection coordinates, ICustomTransferData converter)
        {
            SetWellsContentFromString(wells, data, coordinates, converter);
        }

        /// <summary>
        /// Export wells content to string
        /// </summary>
        /// <param name="selectedWells">the wells to export; an empty collection exports nothing</param>
        public static string ExportToString(this ReadonlyWellContentCollection wells, WellCoordinateCollection selectedWells, ICustomTransferData converter)
        {
            return WellsContentToString(wells, selectedWells, converter);
        }

        /// <summary>
        /// Export wells content to string
        /// </summary>
        /// <param name="selectedWells">the wells to export; an empty collection exports nothing</param>
        public static string ExportToString(this WellContentCollection wells, WellCoordinateCollection selectedWells, ICustomTransferData converter)
        {
            return WellsContentToString(wells, selectedWells, converter);
        }


        /// <summary>
        /// Writes cells as quoted text, tab between cells of one row and a newline between rows.
        /// Wells A1, A2, B1 give "a1" tab "a2", newline, "b1".
        /// </summary>
        private static string WellsContentToString(IWellCollection wells, WellCoordinateCollection selectedWells, ICustomTransferData converter)
        {
            var result = "";
            if (selectedWells.Count > 0)
            {
                // Sorting by row first is needed because a row break is written only when the row
                // index changes.
                selectedWells.Sort();
                // Minus one marks that no row has been written yet, so no newline goes before the
                // first row.
                var rowIndex = -1;
                for (var i = 0; i < selectedWells.Count; i++)
                {
                    var well = (WellCoordinate)selectedWells[i];
                    if (rowIndex == well.RowIndex)
                    {
                        result += "\t";
                    }
                    else
                    {
                        if (rowIndex != -1)
                        {
                            result += System.Environment.NewLine;
                        }
                        rowIndex = well.RowIndex;
                    }


                    string data;
                    var item = wells.GetItem(well.PositionID);

                    // A converter, when given, takes precedence over content that implements
                    // ITransferData itself.
                    if (converter != null) data = converter.ExportToString(item.Content);
                    else if (item.Content is ITransferData) data = ((ITransferData)item.Content).ExportToString();
                    else throw new System.ArgumentNullException("Please provide ICustomTransferData converter");

                    // Quotes are added around the text as it is, with no escaping of quotes inside
                    // it.
                    result += string.Format(@"""{0}""", data);
                }
            }

            return result;
        }

        /// <summary>
        /// Pastes tab-separated text onto the plate starting at the selected coordinates, clipped
        /// at the plate edge.
        /// </summary>
        private static void SetWellsContentFromString(IWellCollection wells, string data, WellCoordinateCollection coordinates, ICustomTransferData converter)
        {
            // The plate size comes from the last well, which assumes the collection ends with the
            // bottom-right well; an empty collection would make this throw.
            var last = wells.Last() as WellContent;

            var rows = last.WellCoordinate.RowIndex + 1;
            var cols = last.WellCoordinate.ColumnIndex + 1;

            if (!string.IsNullOrEmpty(data))
            {
                // One trailing newline is dropped so clipboard text ending in a newline does not
                // make an extra empty row.
                if (data.EndsWith(System.Environment.NewLine))
                    data = data.Substring(0, data.Length - System.Environment.NewLine.Length);

                var rowArray = data.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.None);
                // Clipping against the plate edge uses only the first coordinate, while each
                // target well uses the coordinate of the loop below.
                var initWell = (WellCoordinate)coordinates.First();

                for (int r = 0; r < rowArray.Count() && r + initWell.RowIndex < rows; r++)
                {
                    var colArray = rowArray[r].Split('\t');
                    for (int c = 0; c < colArray.Count() && c + initWell.ColumnIndex < cols; c++)
                    {
                        foreach (WellCoordinate well in coordinates)
                        {
                            string wellName = GetWellPositionID(r + well.RowIndex, c + well.ColumnIndex);
                            // Only leading and trailing quotes are stripped; quotes inside the
                            // text remain.
                            var wellData = colArray[c].TrimStart('"').TrimEnd('"');

                            var item = wells.GetItem(wellName);

                            if (converter != null) converter.LoadFromString(item.Content, wellData);
                            else if (item.Content is ITransferData) ((ITransferData)item.Content).LoadFromString(wellData);
                            else throw new System.ArgumentNullException("Please provide ICustomTransferData converter");

                            // When more than one value is pasted, only the first coordinate is
                            // used as the anchor. A single value is written to every selected
                            // coordinate.
                            if (rowArray.Count() > 1) break;
                            if (colArray.Count() > 1) break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}

/*
 * Checks set operations, id parsing and ordering for wells in a WellCoordinateCollection. The
 * Wells helper fills a collection from id strings through AddWellCoordinates. Results are compared
 * by PositionID, so two wells count as equal here when their ids match.
 */
using System;
using System.Linq;
using Valvabex.UI.Common;
using Valvabex.UI.Common.Extensions;
using Xunit;

namespace UI.Tests
{
    public class WellSetTests
    {
        static WellCoordinateCollection Wells(params string[] ids)
        {
            var wells = new WellCoordinateCollection();
            wells.AddWellCoordinates(ids);
            return wells;
        }

        [Fact]
        public void UnionIntersectionDifferenceCompareByPositionId()
        {
            var a = Wells("A:1", "A:2", "B:1");
            var b = Wells("A:2", "C:3");

            // Union keeps a's order and appends b's new ids. XOR is that union without the shared
            // A:2.
            Assert.Equal(new[] { "A:1", "A:2", "B:1", "C:3" }, a.Union(b).Positions());
            Assert.Equal(new[] { "A:2" }, a.Intersection(b).Positions());
            Assert.Equal(new[] { "A:1", "B:1" }, a.Difference(b).Positions());
            Assert.Equal(new[] { "A:1", "B:1", "C:3" }, a.XOR(b).Positions());
        }

        [Fact]
        public void UnionDropsDuplicateIdsOfTheSource()
        {
            // WellCoordinate(1, 0) is row index 1 and column index 0, the same well as "B:1", so
            // the union holds only A:1 and one B:1.
            var union = Wells("A:1").Union(new IPosition[] { new WellCoordinate("B:1"), new WellCoordinate(1, 0) });
            Assert.Equal(2, union.Count);
        }

        [Fact]
        public void WellCoordinateParsesRowLetterAndColumnNumber()
        {
            // Row letters are case-insensitive and map from A = 0. Columns are 1-based in the id
            // and 0-based in ColumnIndex, and PositionID is upper case.
            var well = new WellCoordinate("c:12");
            Assert.Equal(2, well.RowIndex);
            Assert.Equal(11, well.ColumnIndex);
            Assert.Equal("C:12", well.PositionID);
            Assert.Equal("H:1", new WellCoordinate(7, 0).PositionID);
        }

        [Fact]
        public void MalformedWellIdIsRejected()
        {
            // Both a missing colon and a non-numeric column raise FormatException.
            Assert.Throws<FormatException>(() => new WellCoordinate("C12"));
            Assert.Throws<FormatException>(() => new WellCoordinate("C:x"));
        }

        [Fact]
        public void WellsSortByRowThenColumn()
        {
            var wells = Wells("B:1", "A:10", "A:2");
            // Columns sort numerically, so A:2 comes before A:10, unlike a plain string sort.
            wells.Sort();
            Assert.Equal(new[] { "A:2", "A:10", "B:1" }, wells.Select(p => p.PositionID));
        }
    }
}

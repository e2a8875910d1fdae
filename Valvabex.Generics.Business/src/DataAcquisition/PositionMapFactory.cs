/*
 * Builds PositionMap instances from several sources: row-by-row grids, serpentine column-by-column
 * grids, evenly spaced 1-D arrays, a square sub-grid centred on an existing position, and
 * parameter lists. Every map uses ":" as its rank delimiter, and grid positions get rank IDs {row
 * letter, column number}. Each builder fills a PositionDataList in visiting order and passes it to
 * the PositionMap constructor, which assigns IDs and checks that they are unique. Enumeration
 * order on the resulting map is therefore the order built here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Business.DataAcquisition
{
    /// <summary>
    /// Grid geometry: the coordinates of A1's centre plus the pitch between neighbouring centres
    /// along X (columns) and Y (rows), all in the same units.
    /// </summary>
    public struct GridLayout
    {
        public int Rows;
        public int Columns;
        public double XOffsetA1;
        public double YOffsetA1;
        public double XCenterToCenterDist;
        public double YCenterToCenterDist;
    }

	/// <summary>
	/// One-dimensional layout: the first position sits at Offset, followed by Positions entries
	/// spaced CenterToCenterDist apart.
	/// </summary>
	public struct ArrayLayout
	{
		public double Offset;
		public int Positions;
		public double CenterToCenterDist;
	}

	public static class PositionMapFactory
	{
		private const string RankDelimiter = ":";
		private const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		
		public static PositionMap Create(GridLayout gridLayout)
		{
			// With at most 99 rows, ToLetter needs no more than two letters (row 98 gives "CU").
			Validations.IsWithinRange(gridLayout.Rows, 1, 99, string.Format("Invalid number of rows. Valid range: 1-{0}", 99));
			Validations.IsWithinRange(gridLayout.Columns, 1, 99, string.Format("Invalid number of columns. Valid range: 1-{0}", 99));

			PositionDataList positionDataList = new PositionDataList();

			// Row-major: Y advances once per row, and X resets to the A1 offset at the start of
			// each row. Example: offsets (10,20) with pitch 9 put B2 at (19,29).
			double positionY = gridLayout.YOffsetA1;
			for (int row = 0; row < gridLayout.Rows; row++)
			{
				double positionX = gridLayout.XOffsetA1;
				for (int col = 0; col < gridLayout.Columns; col++)
				{
					// The array is captured before X advances, so column 0 sits exactly at
					// XOffsetA1.
					double[] position = new[] { positionX, positionY };
					positionX += gridLayout.XCenterToCenterDist;
					var letter = ToLetter(row);
					var number = ToNumber(col);

					positionDataList.Add(new PositionData(new[] { letter, number }, position));
				}
				positionY += gridLayout.YCenterToCenterDist;
			}
			return new PositionMap(positionDataList, RankDelimiter);
		}


        public static PositionMap CreateSerpentine(GridLayout gridLayout)
        {
            Validations.IsWithinRange(gridLayout.Rows, 1, 99, string.Format("Invalid number of rows. Valid range: 1-{0}", 99));
            Validations.IsWithinRange(gridLayout.Columns, 1, 26, string.Format("Invalid number of columns. Valid range: 1-{0}", 26));

            PositionDataList positionDataList = new PositionDataList();

            // When the first column goes up, Y starts one spacing past the far row: with 8 rows at 9 mm
            // from offset 0, Y starts at 72.
            double positionY = gridLayout.YOffsetA1 + ((gridLayout.Columns - 1) % 2 != 0 ? gridLayout.Rows * gridLayout.YCenterToCenterDist : 0);
            double positionX = gridLayout.XOffsetA1 + ((gridLayout.Columns - 1) * gridLayout.XCenterToCenterDist);

            // Columns are visited from last to first; odd columns run rows from last to first,
            // even columns first to last. Y is stepped before capture going down and after capture
            // going up, so row r always sits at YOffsetA1 + r*YCenterToCenterDist, giving the same
            // coordinates as Create with only the order changed. Example: with 3 columns, column 2
            // runs A..C, column 1 runs C..A and column 0 runs A..C.
            for (int col = (gridLayout.Columns - 1); col >= 0; col--)
            {
                if (col % 2 != 0)
                {
                    for (int row = (gridLayout.Rows - 1); row >= 0; row--)
                    {
                        positionY -= gridLayout.YCenterToCenterDist;
                        double[] position = new[] { positionX, positionY };
                        var letter = ToLetter(row);
                        var number = ToNumber(col);

                        positionDataList.Add(new PositionData(new[] { letter, number }, position));
                    }
                }
                else
                {
                    for (int row = 0; row < gridLayout.Rows; row++)
                    {
                        double[] position = new[] { positionX, positionY };
                        positionY += gridLayout.YCenterToCenterDist;
                        var letter = ToLetter(row);
                        var number = ToNumber(col);

                        positionDataList.Add(new PositionData(new[] { letter, number }, position));
                    }
                }
                // Column c ends up at XOffsetA1 + c*XCenterToCenterDist.
                positionX -= gridLayout.XCenterToCenterDist;
            }

            return new PositionMap(positionDataList, RankDelimiter);
        }


        public static PositionMap Create(ArrayLayout arrayLayout)
        {
            List<string> positionNames = new List<string>();
            // Default names are "1" through "N", produced by ToNumber.
            for (int i = 0; i < arrayLayout.Positions; i++)
                positionNames.Add(ToNumber(i));
            return Create(arrayLayout, positionNames);
        }
		
		public static PositionMap Create(ArrayLayout arrayLayout, List<string> positionNames)
		{
			Validations.NotNull(arrayLayout, "rowLayout");
			Validations.NotNull(positionNames, "positionNames");
			// Names pair with positions by index, so the two counts must match.
			Validations.IsTrue(arrayLayout.Positions == positionNames.Count, "position count mismatch");
			
			PositionDataList positionDataList = new PositionDataList();
			
			double position = arrayLayout.Offset;

			for (int i=0; i<arrayLayout.Positions; i++)
			{				
				string positionName = positionNames[i];

				positionDataList.Add(new PositionData(positionName, position));
				
				// Position i lies at Offset + i*CenterToCenterDist; with offset 5 and pitch 9, the
				// third position is at 23.
				position += arrayLayout.CenterToCenterDist;
			}
			return new PositionMap(positionDataList, RankDelimiter);
		}

        public static PositionMap CreateWellScanningPositionMap(PositionMap positionMap, string positionID, int gridSize, double distanceBetweenPointsInMm)
        {
            // An odd size puts the source position exactly on the centre point of the sub-grid.
            Validations.IsTrue(gridSize % 2 != 0, "well scanning grid size cannot be even number");
            double[] position = positionMap.GetPosition(positionID);
            // Integer division leaves gridSize/2 points on each side of the centre. Example: size
            // 3, spacing 0.5 and centre (10,20) put A1 at (9.5,19.5) and B2 at (10,20).
            double xOffsetA1 = position[0] - (distanceBetweenPointsInMm * (gridSize / 2));
            double yOffsetA1 = position[1] - (distanceBetweenPointsInMm * (gridSize / 2));
            GridLayout gridLayout = new GridLayout()
            {
                Rows = gridSize,
                Columns = gridSize,
                XCenterToCenterDist = distanceBetweenPointsInMm,
                YCenterToCenterDist = distanceBetweenPointsInMm,
                XOffsetA1 = xOffsetA1,
                YOffsetA1 = yOffsetA1
            };
            // The result is a new row-major map whose coordinates are independent of the source
            // map.
            return PositionMapFactory.Create(gridLayout);
        }

        public static PositionMap Create(ParameterList parameters)
        {
            Validations.NotNull(parameters, "parameters");
            // Validate runs before any value is read; each parameter's name and double value then
            // become one position, in Values order.
            parameters.Validate();
            PositionDataList positionDataList = new PositionDataList();
            foreach (IParameter parameter in parameters.Values)
            {
                PositionData data = new PositionData(parameter.Name, parameter.AsDouble);
                positionDataList.Add(data);
            }
            return new PositionMap(positionDataList, RankDelimiter);
        }


        /// <summary>
        /// Indices 0 to 25 give A to Z; from 26 on, a prefix letter is added: 26 gives "AA", 27
        /// "AB", 52 "BA", and the valid range ends at 701, which gives "ZZ".
        /// </summary>
        public static string ToLetter(int index)
		{
			string ans = "";
			
			if (index >= ALPHABET.Length)
				ans += ALPHABET[index/ALPHABET.Length - 1];
			
			ans += ALPHABET[index % ALPHABET.Length];
			
			return ans;
		}
		
		/// <summary>
		/// One-based, so index 0 gives "1".
		/// </summary>
		private static string ToNumber(int index)
		{
			return (index+1).ToString();
		}
	}
}

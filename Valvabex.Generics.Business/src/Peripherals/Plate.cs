using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valvabex.Generics.Business.Peripherals
{
  /// <summary>
  /// Rows and columns are not validated; a zero row count makes GetPositionID and GetIndex divide
  /// or multiply by zero.
  /// </summary>
  public struct Plate
  {
    private readonly Int32 m_rows;
    private readonly Int32 m_columns;

    /// <summary>
    /// Represents a 8x12 plate
    /// </summary>
    public static Plate Layout96
    {
      get { return new Plate(8, 12); }
    }

    /// <summary>
    /// Represents a 16x24 plate
    /// </summary>
    public static Plate Layout384
    {
      get { return new Plate(16, 24); }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="rows">rows in the plate</param>
    /// <param name="columns">columns in the plate</param>
    public Plate(Int32 rows, Int32 columns)
    {
      m_rows = rows;
      m_columns = columns;
    }

    public Int32 Rows
    {
      get { return m_rows; }
    }

    public Int32 Columns
    {
      get { return m_columns; }
    }

    /// <summary>
    /// Validates if a position is part of this plate
    /// </summary>
    public Boolean IsValidPosition(PlatePosition position)
    {
      // Rows and columns are zero-based, so valid values run from 0 to Rows - 1 and 0 to Columns -
      // 1.
      return (
        position.Row < this.Rows &&
        position.Column < this.Columns &&
        position.Row > -1 &&
        position.Column > -1);
    }

    /// <summary>
    /// Indexes run column-major. Example on Layout96: index 9 is 9 / 8 = column 1 and 9 % 8 = row
    /// 1, so position B:2.
    /// </summary>
    public String GetPositionID(Int32 index)
    {
      var col = System.Math.Max(index / m_rows, 0);
      return new PlatePosition(System.Math.Max(index % m_rows, 0), col).PositionID;
    }

    public Int32 GetIndex(String positionID)
    {
      var position = new PlatePosition(positionID);
      // This is the inverse of GetPositionID. Example: "B:2" on 8 rows gives 1 * 8 + 1 = 9.
      return (position.Column * m_rows) + position.Row;
    }
  }

  /// <summary>
  /// Row and Column are zero-based and clamped to at least zero. RowName and ColumnName are set
  /// only when the object is parsed from an ID.
  /// </summary>
  public class PlatePosition
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public PlatePosition(Int32 row, Int32 col)
    {
      this.Row = System.Math.Max(row, 0);
      this.Column = System.Math.Max(col, 0);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public PlatePosition(String positionID)
    {
      // One or two uppercase letters, an optional colon, then digits. Examples: "A1", "B:12" and
      // "AA3".
      Match match = Regex.Match(positionID, @"(^[A-Z][A-Z]?):?(\d+)$");
      Validations.IsTrue(match.Success, "Invalid position ID format");

      this.RowName = match.Groups[1].Value;
      // Letters are read in base 26 with A = 1. Example: "AB" gives 1 * 26 + 2 = 28, which becomes
      // row 27 after the minus one below.
      this.Row = this.RowName.Select(c => c - 64).Aggregate((sum, next) => (sum * 26) + next);
      this.Row = System.Math.Max(this.Row - 1, 0);

      this.ColumnName = match.Groups[2].Value;
      this.Column = System.Math.Max((Int32.Parse(this.ColumnName) - 1), 0);
    }

    /// <summary>
    /// Position has for rows
    /// </summary>
    public Int32 Row { get; private set; }
    /// <summary>
    /// Alphabet name for the row
    /// </summary>
    public String RowName { get; private set; }
    /// <summary>
    /// Position has for columns
    /// </summary>
    public Int32 Column { get; private set; }
    /// <summary>
    /// Numeric name for the column
    /// </summary>
    public String ColumnName { get; private set; }

    /// <summary>
    /// Gets the position ID
    /// </summary>
    public String PositionID
    {
      get
      {
        String rowName = DataAcquisition.PositionMapFactory.ToLetter(this.Row);
        return String.Format("{0}:{1}", rowName, this.Column + 1);
      }
    }

    public String PositionIDShortFormat
    {
      get
      {
        String rowName = DataAcquisition.PositionMapFactory.ToLetter(this.Row);
        return String.Format("{0}{1}", rowName, this.Column + 1);
      }
    }

    public String PositionIDPaddedtFormat
    {
      get
      {
        // Only single letters are produced: rows past 25 map beyond 'Z'. Columns are padded to two
        // digits, for example row 0 and column 4 give "A05".
        return String.Format("{0}{1}", ((char)(this.Row + 65)).ToString(), (this.Column + 1).ToString().PadLeft(2, '0'));
      }
    }
  }
}

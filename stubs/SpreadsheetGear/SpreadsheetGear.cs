// Stands in for SpreadsheetGear (workbooks for the Ares Excel exporter, the Rpc view models and the Portal's
// FileReader): only the members the tree calls, the work handed on to EPPlus. Rows and columns are
// 0-based as in SpreadsheetGear; a new workbook has one sheet.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using SpreadsheetGear.Data;

namespace SpreadsheetGear
{
	public enum FileFormat { OpenXMLWorkbook }
	public enum FindLookIn { Values, Formulas }
	public enum LookAt { Whole, Part }
	public enum SearchOrder { ByRows, ByColumns }
	public enum SearchDirection { Next, Previous }

	public static class Factory
	{
		public static IWorkbook GetWorkbook()
		{
			var package = new ExcelPackage();
			package.Workbook.Worksheets.Add("Sheet1");
			return new Workbook(package);
		}

		public static IWorkbook GetWorkbook(string filename, CultureInfo culture)
		{
			// A missing file gives an empty workbook with no sheets here, because EPPlus starts a
			// new package for a file that does not exist, whereas SpreadsheetGear throws.
			return new Workbook(new ExcelPackage(new FileInfo(filename)));
		}

		public static IWorkbookSet GetWorkbookSet(CultureInfo culture)
		{
			return new WorkbookSet();
		}
	}

	public interface IWorkbookSet
	{
		string Experimental { get; set; }
		IWorkbooks Workbooks { get; }
	}

	public interface IWorkbooks
	{
		IWorkbook OpenFromMemory(byte[] content);
	}

	public interface IWorkbook
	{
		IWorksheets Worksheets { get; }
		byte[] SaveToMemory(FileFormat fileFormat);
	}

	public interface IWorksheets
	{
		int Count { get; }
		IWorksheet this[int index] { get; }
	}

	public interface IWorksheet
	{
		IRange Cells { get; }
		IRange Range { get; }
		IRange UsedRange { get; }
		void Select();
	}

	public interface IRange
	{
		IRange this[int row, int column] { get; }
		IRange Cells { get; }
		object Value { get; set; }
		IRange Find(object what, IRange after, FindLookIn lookIn, LookAt lookAt, SearchOrder searchOrder, SearchDirection searchDirection, bool matchCase);
		void CopyFromDataTable(DataTable dataTable, SetDataFlags flags);
		DataSet GetDataSet(GetDataFlags flags);
	}

	class WorkbookSet : IWorkbookSet, IWorkbooks
	{
		public string Experimental { get; set; }
		public IWorkbooks Workbooks => this;
		public IWorkbook OpenFromMemory(byte[] content) => new Workbook(new ExcelPackage(new MemoryStream(content)));
	}

	class Workbook : IWorkbook, IWorksheets
	{
		private readonly ExcelPackage m_package;

		public Workbook(ExcelPackage package)
		{
			m_package = package;
		}

		public IWorksheets Worksheets => this;
		public int Count => m_package.Workbook.Worksheets.Count;
		public IWorksheet this[int index] => new Worksheet(m_package.Workbook.Worksheets[index + 1]);
		public byte[] SaveToMemory(FileFormat fileFormat) => m_package.GetAsByteArray();
	}

	class Worksheet : IWorksheet
	{
		private readonly ExcelWorksheet m_sheet;

		public Worksheet(ExcelWorksheet sheet)
		{
			m_sheet = sheet;
		}

		public IRange Cells => new Range(m_sheet, 1, 1, ExcelPackage.MaxRows, ExcelPackage.MaxColumns);
		public IRange Range => Cells;

		public IRange UsedRange
		{
			get
			{
				var used = m_sheet.Dimension;
				return used == null ? new Range(m_sheet, 1, 1, 1, 1) : new Range(m_sheet, used.Start.Row, used.Start.Column, used.Rows, used.Columns);
			}
		}

		public void Select() => m_sheet.Select();
	}

	/// <summary>Rows x columns cells from (row, column), 1-based in EPPlus terms.</summary>
	class Range : IRange
	{
		private readonly ExcelWorksheet m_sheet;
		private readonly int m_row, m_column, m_rows, m_columns;

		public Range(ExcelWorksheet sheet, int row, int column, int rows, int columns)
		{
			m_sheet = sheet;
			m_row = row;
			m_column = column;
			m_rows = rows;
			m_columns = columns;
		}

		public IRange this[int row, int column] => new Range(m_sheet, m_row + row, m_column + column, 1, 1);
		public IRange Cells => this;

		public object Value
		{
			get { return m_sheet.Cells[m_row, m_column].Value; }
			set { m_sheet.Cells[m_row, m_column].Value = value; }
		}

		/// <summary>The first cell (by rows or by columns) whose shown text is, or holds, what; else null.</summary>
		public IRange Find(object what, IRange after, FindLookIn lookIn, LookAt lookAt, SearchOrder searchOrder, SearchDirection searchDirection, bool matchCase)
		{
			// The after and searchDirection arguments are ignored, so the search always runs
			// forward from the range's first used cell, whereas SpreadsheetGear, like Excel,
			// starts after the given cell, wraps around and can search backwards.
			var used = m_sheet.Dimension;
			if (used == null)
			{
				return null;
			}
			var text = what?.ToString() ?? "";
			var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			int First(int from, int usedFrom) => Math.Max(from, usedFrom);
			int Count(int from, int count, int usedFrom, int usedTo) => Math.Max(0, Math.Min(from + count - 1, usedTo) - First(from, usedFrom) + 1);
			var cells = from r in Enumerable.Range(First(m_row, used.Start.Row), Count(m_row, m_rows, used.Start.Row, used.End.Row))
						from c in Enumerable.Range(First(m_column, used.Start.Column), Count(m_column, m_columns, used.Start.Column, used.End.Column))
						select new { r, c };
			if (searchOrder == SearchOrder.ByColumns)
			{
				cells = cells.OrderBy(p => p.c).ThenBy(p => p.r);
			}
			var found = cells.FirstOrDefault(p =>
			{
				var cell = lookIn == FindLookIn.Formulas && !string.IsNullOrEmpty(m_sheet.Cells[p.r, p.c].Formula) ? m_sheet.Cells[p.r, p.c].Formula : m_sheet.Cells[p.r, p.c].Text;
				return lookAt == LookAt.Whole ? string.Equals(cell, text, comparison) : cell.IndexOf(text, comparison) >= 0;
			});
			return found == null ? null : new Range(m_sheet, found.r, found.c, 1, 1);
		}

		/// <summary>Column names in the first row (unless NoColumnHeaders), then the rows; AllText writes text.</summary>
		public void CopyFromDataTable(DataTable dataTable, SetDataFlags flags)
		{
			var row = m_row;
			if (!flags.HasFlag(SetDataFlags.NoColumnHeaders))
			{
				for (var c = 0; c < dataTable.Columns.Count; c++)
				{
					m_sheet.Cells[row, m_column + c].Value = dataTable.Columns[c].ColumnName;
				}
				row++;
			}
			foreach (DataRow dataRow in dataTable.Rows)
			{
				for (var c = 0; c < dataTable.Columns.Count; c++)
				{
					var value = dataRow[c] == DBNull.Value ? null : dataRow[c];
					m_sheet.Cells[row, m_column + c].Value = flags.HasFlag(SetDataFlags.AllText) ? value?.ToString() : value;
				}
				row++;
			}
		}

		/// <summary>One table: the first row names the columns (unless NoColumnHeaders); AllText gives text cells.</summary>
		public DataSet GetDataSet(GetDataFlags flags)
		{
			var table = new DataTable();
			var headers = !flags.HasFlag(GetDataFlags.NoColumnHeaders);
			for (var c = 0; c < m_columns; c++)
			{
				var name = headers ? m_sheet.Cells[m_row, m_column + c].Text : "";
				table.Columns.Add(string.IsNullOrEmpty(name) || table.Columns.Contains(name) ? "Column" + (c + 1) : name,
					flags.HasFlag(GetDataFlags.AllText) ? typeof(string) : typeof(object));
			}
			for (var r = headers ? 1 : 0; r < m_rows; r++)
			{
				table.Rows.Add(Enumerable.Range(0, m_columns).Select(c =>
				{
					var cell = m_sheet.Cells[m_row + r, m_column + c];
					return flags.HasFlag(GetDataFlags.FormattedText) || flags.HasFlag(GetDataFlags.AllText) ? cell.Text : cell.Value;
				}).ToArray());
			}
			var set = new DataSet();
			set.Tables.Add(table);
			return set;
		}
	}
}

namespace SpreadsheetGear.Data
{
	[Flags]
	public enum SetDataFlags { None = 0, AllText = 1, NoColumnHeaders = 2 }

	[Flags]
	public enum GetDataFlags { None = 0, AllText = 1, FormattedText = 2, NoColumnHeaders = 4 }
}

namespace SpreadsheetGear.Printing
{
	public enum PrintWhat { ActiveSheet, Workbook, Selection }
}

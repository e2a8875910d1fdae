/*
 * Extension helpers for building worksheets: adding sheets, padded or key-value cells, coloured
 * rows and a lettered, numbered grid of optional doubles, and exporting a workbook to bytes.
 * AddTable combines AddCellIndent with row and cell additions, writing one header row and then one
 * row per data row.
 */
using System;
using Valvabex.Generics.Exports.Excel.Cells;
using Valvabex.Generics.Exports.Excel.Stylers;
using System.Drawing;
using System.IO;

namespace Valvabex.Generics.Exports.Excel
{
    public static class ExcelExtensions
    {
        /// <summary>
        /// Adds a sheet under name, deletes that added instance, then returns whatever
        /// GetSheetByName finds for name.
        /// </summary>
        public static Worksheet AddWorksheet(this ExcelXmlWorkbook book, String name)
        {
            Worksheet _ws = book.Add(name);
            book.DeleteSheet(_ws);
            return book.GetSheetByName(name);
        }

        /// <summary>
        /// Adds indentLevel + 1 cells and returns the last one. With indentLevel 2 it adds three
        /// cells and returns the third, leaving two blank cells before it.
        /// </summary>
        public static Cell AddCellIndent(this Row row, int indentLevel)
        {
            Validations.IsTrue(indentLevel >= 0, "intent level must be greater than zero");

            Cell _ret = row.AddCell();
            for (int i = 0; i < indentLevel; i++)
            {
                _ret = row.AddCell();
            }
            return _ret;
        }

        public static Cell AddValue(this Row row, Object value)
        {
            Cell _ret = row.AddCell();
            _ret.Value = value;
            return _ret;
        }
        /// <summary>
        /// Writes the key and the value into two adjacent cells and returns the value cell.
        /// </summary>
        public static Cell AddKeyValue(this Row row, Object key, Object value)
        {
            row.AddCell().Value = key;
            Cell _ret = row.AddCell();
            _ret.Value = value;
            return _ret;
        }
        public static Row AddRow(this Worksheet worksheet, Color background)
        {
            Row _ret = worksheet.AddRow();
            _ret.Interior.Color = background;
            return _ret;
        }
        public static Row AddRow(this Worksheet worksheet, Color background, Color foreground)
        {
            Row _ret = worksheet.AddRow();
            _ret.Interior.Color = background;
            _ret.Font.Color = foreground;
            return _ret;
        }

        public static void AddTable(this Worksheet worksheet, Table table, int indentLevel = 0)
        {
            table.NotNull("table");
            table.Data.NotNull("table.Data");
            Validations.IsTrue(indentLevel >= 0, "intent level must be greater than zero");


            CellColorMap _Map = null;
            // The colour map is built only when a cell background is set, and its Next is then
            // called once per data cell in row-major order.
            if (table.CellBackground.HasValue)
            {
                _Map = new CellColorMap(table);
            }

            Row _HeaderRow = worksheet.AddRow();
            _HeaderRow.Height = table.RowHeight;

            // Only the last indent cell gets the header colour; the padding cells before it stay
            // plain.
            AddCellIndent(_HeaderRow, indentLevel).Interior.Color = table.HeaderBackground;
            for (int column = 0; column < table.Data.GetLength(1); column++)
            {
                Cell _tableColHeader = _HeaderRow.AddCell();
                _tableColHeader.DisplayFormat = DisplayFormatType.None;
                _tableColHeader.Interior.Color = table.HeaderBackground;
                // Column headers are numbered from 1, so a three-column table gets 1, 2 and 3.
                _tableColHeader.Value = column + 1;
                _tableColHeader.Alignment.Vertical = VerticalAlignment.Center;
                _tableColHeader.Alignment.Horizontal = HorizontalAlignment.Center;
            }
            for (int row = 0; row < table.Data.GetLength(0); row++)
            {
                Row _workRow = worksheet.AddRow();
                _workRow.Height = table.RowHeight;

                Cell _tabelRowHeader = AddCellIndent(_workRow, indentLevel);
                _tabelRowHeader.DisplayFormat = DisplayFormatType.Text;
                _tabelRowHeader.Interior.Color = table.HeaderBackground;
                _tabelRowHeader.Alignment.Vertical = VerticalAlignment.Center;
                _tabelRowHeader.Alignment.Horizontal = HorizontalAlignment.Center;
                // Adds 65 to the row index to get an ASCII capital letter, so row 0 is "A" and row
                // 2 is "C". From row 26 on, the characters move past "Z", for example to "[".
                _tabelRowHeader.Value = ((char)(row + 65)).ToString();

                for (int col = 0; col < table.Data.GetLength(1); col++)
                {
                    Cell _tableCellValue = _workRow.AddCell();
                    Double? _tableCellData = table.Data[row, col];
                    if (!_tableCellData.HasValue)
                        _tableCellValue.Value = ""; // text object to ensure column ordering consistency
                    else
                    {
                        _tableCellValue.Value = (Double)_tableCellData;
                        _tableCellValue.DisplayFormat = DisplayFormatType.Scientific;
                    }
                    _tableCellValue.Alignment.Vertical = VerticalAlignment.Center;
                    _tableCellValue.Alignment.Horizontal = HorizontalAlignment.Center;
                    if (_Map != null)
                        _tableCellValue.Interior.Color = _Map.Next();
                }
            }
        }

        /// <summary>
        /// Exports the whole workbook into a memory stream and returns its bytes; the stream is
        /// disposed after the copy.
        /// </summary>
        public static Byte[] ToByteArray(this ExcelXmlWorkbook book)
        {
            using (MemoryStream _Stream = new MemoryStream())
            {
                book.Export(_Stream);
                return _Stream.ToArray();
            }
        }


    }
}

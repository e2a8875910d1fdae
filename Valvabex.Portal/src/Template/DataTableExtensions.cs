/*
 * Helpers for reading cell values as trimmed-to-null strings or nullable doubles, finding a value
 * among a row's cells, and rewriting one column's values through a function.
 */
namespace Valvabex.Portal.Template
{
    using System;
    using System.Data;

    public static class DataTableExtensions
    {
        /// <summary>
        /// Blank or whitespace cells, including DBNull, return null.
        /// </summary>
        public static string GetString(this DataRow row, int columnIndex)
        {
            string value = row.ItemArray[columnIndex].ToString();
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return value;
        }

        public static double? GetDouble(this DataRow row, int columnIndex)
        {
            double result;
            // TryParse uses the current culture, so whether "1,5" parses depends on it.
            // Unparseable or blank cells return null.
            if (double.TryParse(row.ItemArray[columnIndex].ToString(), out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Searches the row's values, not its column names, and returns the index of the first cell
        /// equal to the string, or -1 if none matches.
        /// </summary>
        public static int IndexOf(this DataRow row, string columnName)
        {
            return Array.IndexOf(row.ItemArray, columnName);
        }

        /// <summary>
        /// Builds the new values in a string column, removes the original, and moves the new column
        /// into the original's position under its name. The result is always a string column.
        /// </summary>
        public static void Transform(this DataTable table, string columnName, Func<object, object> tranform)
        {
            DataColumn tempColumn = new DataColumn("tempColumn", typeof(string));
            // Throws DuplicateNameException if the table already has a column named tempColumn.
            table.Columns.Add(tempColumn);
            DataColumn targetColumn = table.Columns[columnName];

            foreach (DataRow row in table.Rows)
            {
                object value = row[targetColumn.ColumnName];
                // Whatever the function returns is stored in the string column.
                row[tempColumn.ColumnName] = tranform(value);
            }

            int ordinal = targetColumn.Ordinal;
            table.Columns.Remove(targetColumn);
            tempColumn.SetOrdinal(ordinal);
            tempColumn.ColumnName = targetColumn.ColumnName;
        }
    }
}

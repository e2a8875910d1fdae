/*
 * Collects delimited text for an export in one buffer, in call order: free text lines, name/value
 * pairs, a rendered ExportTableBuilder table or a DataTable. ToString returns everything gathered
 * so far.
 */
using System.Linq;
using System.Text;
using Valvabex.Generics;

namespace Valvabex.Results
{
	public class ExportStringBuilder
	{
		 private readonly string m_delimiter;
		 private readonly StringBuilder m_result;

		 public ExportStringBuilder(string delimiter)
		 {
			  Validations.NotNullNorEmpty(delimiter, "delimiter");
			  m_delimiter = delimiter;
			  m_result = new StringBuilder();
		 }

		 public void AddString(string text)
		 {
			  // A null text gives an empty line instead of an exception.
			  text = text ?? "";
			  m_result.AppendLine(text);
		 }

		 public void AddNameValue(string name, string value)
		 {
			  name = name ?? "";
			  value = value ?? "";
			  // With delimiter ';', name 'Unit' and value 'mm', this writes the line 'Unit;mm'.
			  var text = string.Format("{0}{1}{2}", name, m_delimiter, value);
			  m_result.AppendLine(text);
		 }

		 public void AddTable(ExportTableBuilder table)
		 {
			  Validations.NotNull(table, "table");
			  var str = table.ToString();
			  // Append, not AppendLine, because the table text already ends with a line break.
			  m_result.Append(str);
		 }

		 public void AddDataTable(System.Data.DataTable table)
		 {
			 StringBuilder sb = new StringBuilder();

			 for ( int col = 0; col < table.Columns.Count; col++ )
			 {
				 sb.Append ( table.Columns [ col ].ColumnName );
				 // The last column ends the line with CRLF instead of a delimiter, for the header
				 // and again for every row.
				 sb.Append ( col == table.Columns.Count - 1 ? "\r\n" : m_delimiter );
			 }

			 foreach ( System.Data.DataRow row in table.Rows )
			 {
				 for ( int col = 0; col < table.Columns.Count; col++ )
				 {
					 sb.Append ( row [ col ].ToString () );
					 sb.Append ( col == table.Columns.Count - 1 ? "\r\n" : m_delimiter );
				 }
			 }

			 // AppendLine adds one more line break, so a blank line follows the table.
			 m_result.AppendLine(sb.ToString());
		 }

		 public override string ToString()
		 {
			  return m_result.ToString();
		 }
	}
}

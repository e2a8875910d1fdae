/*
 * Builds a delimited table whose columns appear in the order fields are first assigned. AddRow
 * starts a new dictionary row, the indexer writes into the newest row, and ToString emits a header
 * line of all fields followed by one line per row. A cell is blank wherever a row never set that
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics;

namespace Valvabex.Results
{
	/// <summary>
	/// Makes dynamic sized tables and retuns as a string.
	/// </summary>
	public class ExportTableBuilder
	{
		 private readonly string m_delimiter;
		 /// <summary>
		 /// Shared by all rows, so a field set only in a later row still adds a column, and earlier
		 /// rows get an empty cell there.
		 /// </summary>
		 private readonly List<string> m_fields = new List<string>();
		 private readonly List<Dictionary<string, string>> m_rows = new List<Dictionary<string, string>>();

		 public ExportTableBuilder(string delimiter)
		 {
			  Validations.NotNullNorEmpty(delimiter, "delimiter");
			  m_delimiter = delimiter;
		 }

		 public string this[string field]
		 {
			  set
			  {
					Validations.NotNullNorEmpty(field, "field");
					value = value ?? "";
					if (!m_fields.Contains(field))
					{
						 m_fields.Add(field);
					}

					// Only the last row is written, so AddRow must come before the first
					// assignment; with no rows the index is -1 and the list access throws.
					var index = m_rows.Count - 1;
					m_rows[index][field] = value;
			  }
		 }

		 public void AddRow()
		 {
				m_rows.Add(new Dictionary<string, string>());
		 }

		 public override string ToString()
		 {
			  var stringBuilder = new StringBuilder();

			  foreach (var field in m_fields)
			  {
					stringBuilder.Append(field);
					stringBuilder.Append(m_delimiter);
			  }

			  if (m_fields.Count > 0)
			  {
					// Drops the trailing delimiter the loop left behind; this is skipped when
					// there are no fields.
					stringBuilder.Remove(stringBuilder.Length - m_delimiter.Length, m_delimiter.Length);
			  }
			  stringBuilder.AppendLine();

			  foreach (var dict in m_rows)
			  {
					foreach (var field in m_fields)
					{
						 var str = dict.ContainsKey(field) ? dict[field] : "";
						 str = str ?? "";
						 // Quoting happens only when the delimiter itself contains a comma: with
						 // delimiter ',' the value '1,5' is written as "1,5".
						 if (m_delimiter.Contains(",") && str.Contains(m_delimiter))
						 {
							  str = "\"" + str + "\"";
						 }

						 stringBuilder.Append(str);
						 stringBuilder.Append(m_delimiter);
					}

					// Removes the delimiter that follows the row's last cell before the line
					// break.
					stringBuilder.Remove(stringBuilder.Length - m_delimiter.Length, m_delimiter.Length);
					stringBuilder.AppendLine();
			  }

			  return stringBuilder.ToString();
		 }
	}
}

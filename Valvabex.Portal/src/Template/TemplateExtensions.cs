/*
 * Looks up template columns by ColumnType, matching the enum's name against each Column's Type
 * attribute. GetColumn throws when the column is missing, while GetOptionalColumn returns null.
 * HasFixedRowLayout reports whether a run export template sets both fields of a fixed row layout.
 */
namespace Valvabex.Portal.Template
{
    using System.Collections.Generic;
    using System.Linq;
    using Valvabex.Portal.Runs;

    public static class TemplateExtensions
    {
        public static Column GetColumn(this ITemplateColumns template, ColumnType type)
        {
            if (template.Columns == null || !template.Columns.Any())
            {
                throw new TemplateException("No columns found");
            }

            // The match is case-sensitive. Two columns with the same Type make SingleOrDefault
            // throw InvalidOperationException.
            Column tempColumn = template.Columns.SingleOrDefault(c => c.Type == type.ToString());
            if (tempColumn == null)
            {
                throw new TemplateException(string.Format("Column type not found: {0}", type));
            }

            return tempColumn;
        }

        public static Column GetOptionalColumn(this ITemplateColumns template, ColumnType type)
        {
            if (template.Columns == null || !template.Columns.Any())
            {
                // Null is returned both when there are no columns and when the type is absent.
                return null;
            }

            return template.Columns.SingleOrDefault(c => c.Type == type.ToString());
        }

        public static string GetColumnName(this ITemplateColumns template, ColumnType type)
        {
            // Trims surrounding whitespace from the XML text. A column with a null Name throws
            // NullReferenceException.
            return GetColumn(template, type).Name.Trim();
        }

        public static IEnumerable<string> GetColumnNames(this ITemplateColumns template, ColumnType type)
        {
            // Allows several columns of one type. Null Columns makes Where throw
            // ArgumentNullException.
            return template.Columns.Where(c => c.Type == type.ToString()).Select(c => c.Name.Trim());
        }

        public static bool HasFixedRowLayout(this RunExportTemplate template)
        {
            // Requires both a non-zero row count and a non-blank sample index column.
            return template.FixedSourceRowCount != 0 && !string.IsNullOrWhiteSpace(template.FixedSourceRowSampleIndexColumn);
        }
    }
}

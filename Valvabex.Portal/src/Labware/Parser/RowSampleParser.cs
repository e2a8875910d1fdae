/*
 * Reads a sample sheet where each row gives a plate position and a sample ID, plus an optional
 * catalog number, lot number and lot expiry. It produces one SampleImportInfo per usable data row.
 * The constructor resolves the template's columns once. Parse then finds the header row and reads
 * each later row through ParseValue, which applies the column's transform. ToIndex converts each
 * position to a numeric index.
 */
namespace Valvabex.Portal.Labware.Parser
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Valvabex.Portal.Labware;
    using Valvabex.Portal.Template;

    public class RowSampleParser : SampleImportParser
    {
        /// <summary>
        /// Resolved once per template. The last three come from GetOptionalColumn, and ParseIndex
        /// treats a null column as absent.
        /// </summary>
        private readonly Column m_positionColumn;
        private readonly Column m_sampleColumn;
        private readonly Column m_catalogNumberColumn;
        private readonly Column m_lotNumberColumn;
        private readonly Column m_expirationDateColumn;

        public RowSampleParser(SampleImportTemplate template) : base(template)
        {
            if (template.Columns == null || !template.Columns.Any())
            {
                throw new TemplateException("No columns found");
            }
            m_positionColumn = Template.GetColumn(ColumnType.Position);
            m_sampleColumn = Template.GetColumn(ColumnType.SampleID);
            m_catalogNumberColumn = Template.GetOptionalColumn(ColumnType.CatalogNumber);
            m_lotNumberColumn = Template.GetOptionalColumn(ColumnType.LotNumber);
            m_expirationDateColumn = Template.GetOptionalColumn(ColumnType.LotExpirationDate);
        }

        public override List<SampleImportInfo> Parse(DataTable input)
        {
            // Compiles the template's transforms before any row is read; Execute runs later inside
            // ParseValue.
            Transformer.Compile();

            var parsedSamples = new List<SampleImportInfo>();

            var sampleIndex = -1;
            var positionIndex = -1;
            var catalogNumberIndex = -1;
            var lotNumberIndex = -1;
            var expirationDateIndex = -1;

            var headerRowParsed = false;
            foreach (DataRow row in input.Rows)
            {
                // The optional indexes come from the same candidate row. Only position and sample
                // ID must be found for that row to count as the header.
                if (!headerRowParsed)
                {
                    positionIndex = ParseIndex(m_positionColumn, row);
                    sampleIndex = ParseIndex(m_sampleColumn, row);
                    catalogNumberIndex = ParseIndex(m_catalogNumberColumn, row);
                    lotNumberIndex = ParseIndex(m_lotNumberColumn, row);
                    expirationDateIndex = ParseIndex(m_expirationDateColumn, row);

                    headerRowParsed = sampleIndex != -1 && positionIndex != -1;
                }
                else
                {
                    var position = ParseValue(positionIndex, m_positionColumn, row);
                    var sampleID = ParseValue(sampleIndex, m_sampleColumn, row);

                    // Rows lacking a position or sample ID are skipped before the optional values
                    // are read.
                    if (!string.IsNullOrWhiteSpace(sampleID) && !string.IsNullOrWhiteSpace(position))
                    {
                        var catalogNumber = ParseValue(catalogNumberIndex, m_catalogNumberColumn, row);
                        var lotNumber = ParseValue(lotNumberIndex, m_lotNumberColumn, row);
                        var lotExpDate = ParseValue(expirationDateIndex, m_expirationDateColumn, row);

                        // Absent optional columns give empty strings, not null.
                        var importData = new SampleImportInfo()
                        {
                            Index = ToIndex(position),
                            SampleID = sampleID,
                            CatalogNumber = catalogNumber,
                            LotNumber = lotNumber,
                            LotExpirationDate = lotExpDate
                        };

                        parsedSamples.Add(importData);
                    }
                }
            }

            return parsedSamples;
        }

        private int ParseIndex(Column column, DataRow row)
        {
            return column == null ? -1 : row.IndexOf(column.Name);
        }

        /// <summary>
        /// Returns an empty string for an absent column or a blank cell, so transforms only ever
        /// see non-blank text.
        /// </summary>
        private string ParseValue(int index, Column column, DataRow row)
        {
            if (index == -1)
            {
                return "";
            }

            var data = row.GetString(index);

            return string.IsNullOrWhiteSpace(data) ? "" : Transform(column, data);
        }

        /// <summary>
        /// Columns without a TransformID pass their text through unchanged.
        /// </summary>
        private string Transform(Column column, string data)
        {
            var transformedData = data;

            if (column.TransformID != null)
            {
                transformedData = Transformer.Execute(column.TransformID, data);
            }

            return transformedData;
        }

        /// <summary>
        /// Turns a plate position into a 1-based index. Plain numbers pass through, and a
        /// letter-number well is numbered column by column over eight rows. For example, A1 gives
        /// 0*8+0+1 = 1, B1 gives 2, A2 gives 1*8+0+1 = 9, and H12 gives 11*8+7+1 = 96.
        /// </summary>
        public static int ToIndex(string input)
        {
            if (int.TryParse(input, out var index)) return index;

            if (input.Length < 2)
            {
                throw new ArgumentException($"Invalid position format: {input}");
            }

            // Only the first character is the row letter, with 'A' as 0. TrimStart removes every
            // leading copy of that letter before the number is read.
            var letterPart = input[0];
            var letterIndex = letterPart - 65;
            var success = int.TryParse(input.TrimStart(letterPart), out var numPart);
            numPart -= 1; //Normalize to zero based index
            if (!success)
            {
                throw new ArgumentException($"Invalid position format: {input}");
            }

            return (numPart * 8) + letterIndex + 1;
        }
    }
}

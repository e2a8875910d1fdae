/*
 * Parses tables where each row holds one sample and a column per target, giving one ImportData per
 * sample and target. The template column's name becomes the target name.
 */
namespace Valvabex.Portal.Concentration.Parser
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Valvabex.Portal.Concentration;
    using Valvabex.Portal.Template;

    public class MultipleTargetsSameRow : ConcentrationParser
    {
        /// <summary>
        /// Create checks this first; Column.Type is compared with the enum member's name string.
        /// </summary>
        public static bool IsTemplateValid(ConcentrationImportTemplate template)
        {
            var oneSampleIdColumn = template.Columns.Count(c => c.Type == ColumnType.SampleID.ToString()) == 1;
            var atLeastOneConcentrationColumn = template.Columns.Any(c => c.Type == ColumnType.TargetConcentration.ToString());

            return oneSampleIdColumn && atLeastOneConcentrationColumn;
        }

        public override List<ImportData> Parse(DataTable input, ConcentrationImportTemplate importTemplate)
        {

            Validations.NotNull(input, nameof(input));
            Validations.NotNull(importTemplate, nameof(importTemplate));

            var importDataList = new List<ImportData>();

            int sampleIdIndex = -1;
            int[] concentrationIndex = null;

            var headerParsed = false;
            IEnumerable<string> concentrationColumnNames = null;
            foreach (DataRow row in input.Rows)
            {
                // Rows up to and including the first one that has the sample ID header and every
                // concentration header produce no data. Without such a row the result is empty.
                if (!headerParsed)
                {
                    sampleIdIndex = row.IndexOf(importTemplate.GetColumnName(ColumnType.SampleID));
                    concentrationColumnNames = importTemplate.GetColumnNames(ColumnType.TargetConcentration);
                    // Positions in this array line up with concentrationColumnNames, so entry i is
                    // the cell index for the i-th target.
                    concentrationIndex = concentrationColumnNames.Select(n => row.IndexOf(n.Trim())).ToArray();

                    var concentrationIndexesValid = concentrationIndex.All(i => i != -1);

                    headerParsed = sampleIdIndex != -1 && concentrationIndexesValid;
                }
                else
                {
                    var sampleId = row.GetString(sampleIdIndex);

                    // Rows whose sample ID reads as null are skipped.
                    if (sampleId != null)
                    {
                        for (var entryIndex = 0; entryIndex < concentrationColumnNames.Count(); entryIndex++)
                        {
                            // The template's untrimmed name is used as the target before
                            // MapTargets runs.
                            var targetName = concentrationColumnNames.ElementAt(entryIndex);
                            var index = concentrationIndex[entryIndex];

                            // A cell that reads as null becomes 0.0, so a row with three target
                            // columns always adds three items.
                            var concentration = row.GetDouble(index) ?? 0.0;
                            importDataList.Add(new ImportData { SampleID = sampleId, Target = targetName, Concentration = concentration });
                        }
                    }
                }
            }

            MapTargets(importDataList, importTemplate);

            return importDataList;
        }
    }
}

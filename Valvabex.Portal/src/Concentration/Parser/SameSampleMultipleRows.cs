/*
 * Parses tables with one row per sample and target. A target-name column names the target, and one
 * or more concentration columns may hold the value. Each row with both a sample ID and a target
 * becomes one ImportData.
 */
namespace Valvabex.Portal.Concentration.Parser
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Valvabex.Portal.Concentration;
    using Valvabex.Portal.Template;

    public class SameSampleMultipleRows : ConcentrationParser
    {
        /// <summary>
        /// Create checks this only after MultipleTargetsSameRow's check has failed.
        /// </summary>
        public static bool IsTemplateValid(ConcentrationImportTemplate template)
        {
            var oneSampleIdColumn = template.Columns.Count(c => c.Type == ColumnType.SampleID.ToString()) == 1;
            var oneTargetNameColumn = template.Columns.Count(c => c.Type == ColumnType.TargetName.ToString()) == 1;
            var atLeastOneConcentrationColumn = template.Columns.Any(c => c.Type == ColumnType.Concentration.ToString());

            return oneSampleIdColumn && oneTargetNameColumn && atLeastOneConcentrationColumn;
        }

        public override List<ImportData> Parse(DataTable input, ConcentrationImportTemplate importTemplate)
        {
            Validations.NotNull(input, nameof(input));
            Validations.NotNull(importTemplate, nameof(importTemplate));

            var importDataList = new List<ImportData>();

            int sampleIdIndex = -1;
            int targetNameIndex = -1;
            int[] concentrationIndex = null;

            var headerParsed = false;
            foreach (DataRow row in input.Rows)
            {
                // Data rows start after the first row where the sample ID, target name and every
                // concentration header are all found. Earlier rows are only header candidates.
                if (!headerParsed)
                {
                    sampleIdIndex = row.IndexOf(importTemplate.GetColumnName(ColumnType.SampleID));
                    targetNameIndex = row.IndexOf(importTemplate.GetColumnName(ColumnType.TargetName));
                    concentrationIndex = importTemplate.GetColumnNames(ColumnType.Concentration).Select(n => row.IndexOf(n.Trim())).ToArray();

                    var concentrationIndexesValid = concentrationIndex.All(i => i != -1);

                    headerParsed = sampleIdIndex != -1 && targetNameIndex != -1 && concentrationIndexesValid;
                }
                else
                {
                    var sampleId = row.GetString(sampleIdIndex);
                    var target = row.GetString(targetNameIndex);

                    // Rows missing either a sample ID or a target are dropped.
                    if (sampleId != null && target != null)
                    {
                        // Concentration columns are tried in template order, and the first
                        // non-null cell wins. If every cell is null the value stays 0.0. For
                        // example, with columns A and B, where A is empty and B holds 4.2, the
                        // value is 4.2.
                        var concentration = 0.0;

                        foreach (var index in concentrationIndex)
                        {
                            var possibleConcentration = row.GetDouble(index);
                            if (possibleConcentration != null)
                            {
                                concentration = possibleConcentration.Value;
                                break;
                            }
                        }

                        importDataList.Add(new ImportData { SampleID = sampleId, Target = target, Concentration = concentration });
                    }
                }
            }

            // Target names come from the sheet's cells here, so TargetMaps translate values found
            // in the data.
            MapTargets(importDataList, importTemplate);

            return importDataList;
        }
    }
}

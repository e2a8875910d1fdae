/*
 * Base for concentration parsers. A template is loaded from XML, and Create inspects its columns
 * to pick a concrete parser. That parser's Parse turns a DataTable into ImportData items, and
 * MapTargets then rewrites their target names through the template's maps. Create tries the
 * one-row-per-sample layout first, so a template that passes both layout checks gets
 * MultipleTargetsSameRow.
 */
namespace Valvabex.Portal.Concentration
{
    using System.Collections.Generic;
    using System.Data;
    using System.Xml.Serialization;
    using Valvabex.Portal.Concentration;
    using Valvabex.Portal.Concentration.Parser;
    using Valvabex.Portal.Template;

    public abstract class ConcentrationParser
    {
        public abstract List<ImportData> Parse(DataTable input, ConcentrationImportTemplate importTemplate);

        protected ConcentrationParser()
        {
        }

        public static ConcentrationImportTemplate LoadTemplateFile(string filePath)
        {
            var serializer = new XmlSerializer(typeof(ConcentrationImportTemplate));

            using (var reader = new System.IO.StreamReader(filePath))
            {
                return (ConcentrationImportTemplate) serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Rewrites each item's Target in place through GetAssayTarget, so targets with no map
        /// entry keep their name.
        /// </summary>
        protected static void MapTargets(IEnumerable<ImportData> importDataList, ConcentrationImportTemplate template)
        {
            foreach (var importData in importDataList)
            {
                var mappedTarget = template.GetAssayTarget(importData.Target);
                importData.Target = mappedTarget;
            }
        }

        public static ConcentrationParser Create(ConcentrationImportTemplate template)
        {
            ConcentrationParser parser;

            if (MultipleTargetsSameRow.IsTemplateValid(template))
            {
                parser = new MultipleTargetsSameRow();
            }
            else if(SameSampleMultipleRows.IsTemplateValid(template))
            {
                parser = new SameSampleMultipleRows();
            }
            else
            {
                // Reached when neither layout check passes, for example with no SampleID column or
                // with two of them.
                throw new TemplateException("Invalid template or unsupported parser");
            }

            return parser;
        }
    }
}

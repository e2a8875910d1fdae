/*
 * Base for sample sheet parsers. It keeps the template and builds a Transformer from the
 * template's transforms, which subclasses compile and use while Parse reads a DataTable.
 * LoadTemplateFile deserializes a template from an XML file, ready to pass to a subclass
 * constructor.
 */
namespace Valvabex.Portal.Labware
{
    using System.Collections.Generic;
    using System.Data;
    using System.Xml.Serialization;
    using Valvabex.Portal.Labware;
    using Valvabex.Portal.Template;

    public abstract class SampleImportParser
    {
        public abstract List<SampleImportInfo> Parse(DataTable input);

        protected SampleImportParser(SampleImportTemplate template)
        {
            Template = template;
            Transformer = new Transformer(template.Transforms);
        }

        protected Transformer Transformer { get; }

        protected SampleImportTemplate Template { get; set; }

        public static SampleImportTemplate LoadTemplateFile(string filePath)
        {
            var serializer = new XmlSerializer(typeof(SampleImportTemplate));

            using (var reader = new System.IO.StreamReader(filePath))
            {
                return (SampleImportTemplate)serializer.Deserialize(reader);
            }
        }
    }
}

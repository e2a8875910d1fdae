/*
 * XML form of a sample import template: its name, the columns RowSampleParser looks up by type,
 * and the transforms it can apply to cell text by ID.
 */
namespace Valvabex.Portal.Labware
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Valvabex.Portal.Template;

    [XmlRoot("SampleImportTemplate")]
    public class SampleImportTemplate : ITemplateColumns
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlArray]
        [XmlArrayItem("Column")]
        public List<Column> Columns { get; set; }

        [XmlArray("Transforms")]
        [XmlArrayItem("Transform")]
        public List<Transform> Transforms { get; set; }
    }
}

/*
 * XML form of a concentration import template: a name, the typed columns that parsers look up, and
 * optional target-name rewrites applied after parsing.
 */
namespace Valvabex.Portal.Concentration
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Valvabex.Portal.Template;

    [XmlRoot("ConcentrationTemplate")]
    public class ConcentrationImportTemplate : ITemplateColumns
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlArray]
        [XmlArrayItem("Column")]
        public List<Column> Columns { get; set; }

        /// <summary>
        /// When this is null, GetAssayTarget leaves every target name unchanged.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("TargetMap")]
        public List<TargetMap> TargetMaps { get; set; }
    }
}

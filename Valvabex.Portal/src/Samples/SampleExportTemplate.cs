/*
 * XML-mapped sample report definition with root element ReportDefinition, holding its name, the
 * run types it applies to, and the columns to export.
 */
namespace Valvabex.Portal.Samples
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Valvabex.Portal.Template;

    [XmlRoot("ReportDefinition")]
    public class SampleExportTemplate : ITemplate
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlArray]
        [XmlArrayItem("RunType")]
        public List<string> RunTypes { get; set; }

        [XmlArray]
        [XmlArrayItem("Column")]
        public List<string> Columns { get; set; }
    }
}

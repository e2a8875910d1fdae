/*
 * XML form of a run export template. It holds the filename pieces, header rows, output columns
 * with their per-line contents, transforms and row filters, plus the optional fixed row layout
 * settings.
 */
namespace Valvabex.Portal.Runs
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Valvabex.Portal.Template;

    [XmlRoot("RunExportTemplateQS")]
    public class RunExportTemplate : ITemplate
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("FileFormat")]
        public FileFormat FileFormat { get; set; }

        [XmlElement("FileExtension")]
        public string FileExtension { get; set; }

        [XmlArray]
        [XmlArrayItem("HeaderRow")]
        public List<HeaderRow> HeaderRows { get; set; }

        [XmlArray("Columns")]
        [XmlArrayItem("Column")]
        public List<Column> Columns { get; set; }

        /// <summary>
        /// Number of output rows written per source row; each Column must have at least this many
        /// Lines.
        /// </summary>
        [XmlAttribute("LinesPerEntry")]
        public int LinesPerEntry { get; set; }

        /// <summary>
        /// Used with FixedSourceRowSampleIndexColumn to pad missing sample indexes 1..N with blank
        /// rows when HasFixedRowLayout applies.
        /// </summary>
        [XmlAttribute("FixedSourceRowCount")]
        public int FixedSourceRowCount { get; set; }

        [XmlAttribute("FixedSourceRowSampleIndexColumn")]
        public string FixedSourceRowSampleIndexColumn { get; set; }

        [XmlArray("Transforms")]
        [XmlArrayItem("Transform")]
        public List<Transform> Transforms { get; set; }

        [XmlArray("Filters")]
        [XmlArrayItem("Filter")]
        public List<Filter> Filters { get; set; }

        [XmlArray("FilenameFields")]
        [XmlArrayItem("FilenameField")]
        public List<FilenameField> FilenameFields { get; set; }
    }
}

/*
 * One output column of a run export: its header text and one Line per output row produced for each
 * source row.
 */
namespace Valvabex.Portal.Runs
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class Column
    {
        [XmlAttribute("Header")]
        public string Header { get; set; }

        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public List<Line> Lines { get; set; }
    }
}

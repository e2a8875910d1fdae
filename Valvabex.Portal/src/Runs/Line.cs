/*
 * Content of one output cell for one line of an entry. The cell takes the source column's value
 * when SourceColumn is set, otherwise the literal Text, and is then optionally passed through the
 * transform named by TransformID.
 */
namespace Valvabex.Portal.Runs
{
    using System.Xml.Serialization;

    public class Line
    {
        [XmlAttribute("TransformID")]
        public string TransformID { get; set; }

        [XmlAttribute("SourceColumn")]
        public string SourceColumn { get; set; }

        [XmlAttribute("EncloseInQuotes")]
        public bool EncloseInQuotes { get; set; }

        [XmlAttribute("AutoFormat")]
        public bool AutoFormat { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}

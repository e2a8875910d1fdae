/*
 * Template column read from XML. Type and TransformID come from attributes, and the element text
 * is the column Name.
 */
namespace Valvabex.Portal.Template
{
    using System.Xml.Serialization;

    public class Column
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("TransformID")]
        public string TransformID { get; set; }

        [XmlText]
        public string Name { get; set; }
    }
}

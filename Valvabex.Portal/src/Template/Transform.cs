/*
 * XML-mapped transform: the id attribute names it, and the element text holds its script code.
 */
namespace Valvabex.Portal.Template
{
    using System.Xml.Serialization;

    public class Transform
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlText]
        public string Code { get; set; }
    }
}

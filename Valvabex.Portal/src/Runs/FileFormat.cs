/*
 * Export file format text with its delimiter attribute, as read from a template.
 */
namespace Valvabex.Portal.Runs
{
    using System.Xml.Serialization;

    public class FileFormat
    {
        [XmlAttribute("Delimiter")]
        public string Delimiter { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}

/*
 * One piece of the export filename: literal text, the first source row's value in a column, or
 * both.
 */
namespace Valvabex.Portal.Runs
{
    using System.Xml.Serialization;

    public class FilenameField
    {
        [XmlAttribute("Text")]
        public string Text { get; set; }

        [XmlAttribute("SourceColumn")]
        public string SourceColumn { get; set; }
    }
}

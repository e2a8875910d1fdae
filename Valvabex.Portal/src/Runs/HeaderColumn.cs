/*
 * Text of one cell in a fixed header row of a run export.
 */
namespace Valvabex.Portal.Runs
{
    using System.Xml.Serialization;

    public class HeaderColumn
    {
        [XmlText]
        public string Value { get; set; }
    }
}

/*
 * Filter rule with a column, a pattern and an Include flag. A row survives export only when every
 * FilterCheck built from these rules accepts it.
 */
namespace Valvabex.Portal.Runs
{
    using System.Xml.Serialization;

    public class Filter
    {
        [XmlAttribute("DestinationColumn")]
        public string DestinationColumn { get; set; }

        [XmlAttribute("Pattern")]
        public string Pattern { get; set; }

        [XmlAttribute("Include")]
        public bool Include { get; set; }
    }
}

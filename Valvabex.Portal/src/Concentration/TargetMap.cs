namespace Valvabex.Portal.Concentration
{
    using System.Xml.Serialization;

    public class TargetMap
    {
        [XmlElement("ImportTarget")]
        public string ImportTarget { get; set; }

        [XmlElement("AssayTarget")]
        public string AssayTarget { get; set; }
    }
}

/*
 * One fixed row above the exported data; each HeaderColumn becomes one cell, left to right.
 */
namespace Valvabex.Portal.Runs
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class HeaderRow
    {
        [XmlArray("HeaderColumns")]
        [XmlArrayItem("HeaderColumn")]
        public List<HeaderColumn> HeaderColumns { get; set; }
    }
}

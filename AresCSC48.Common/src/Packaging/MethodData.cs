using System;
using System.IO;
using System.Xml.Serialization;

namespace Valvabex.Instruments.Ares.Packaging
{
    /// <summary>This is data for a method</summary>
    public class MethodData
    {
        /// <summary>Gets or sets the name of the method</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the catalog number</summary>
        public string CatalogNumber { get; set; }

        /// <summary>Gets or sets the description</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the version number</summary>
        public string Version { get; set; }

        /// <summary>Gets ors sets the application vesion number</summary>
        public string AppVersion { get; set; }

        /// <summary>Gets or sets the platform version number</summary>
        public string PlatformVersion { get; set; }

        /// <summary>Gets or sets the protocol attributes</summary>
        public uint ProtocolAttributes { get; set; }

        /// <summary>Gets or sets the estimated duration</summary>
        public string Duration { get; set; }

        /// <summary>Gets or sets the method type</summary>
        public string MethodType { get; set; }

        /// <summary>Creates a Method Data from an XML on a disk</summary>
        /// <param name="filename">The full file path</param>
        /// <returns></returns>
        public static MethodData CreateFromFile(string filename)
        {
            // XmlSerializer maps XML elements to these public settable properties by name, under a
            // MethodData root element.
            XmlSerializer s = new XmlSerializer(typeof(MethodData));

            // A missing file or malformed XML throws here, and nothing is caught, so the caller
            // sees it.
            using (var input = new StreamReader(filename))
            {
                // Absent elements leave strings null and ProtocolAttributes 0. CreatePackage then
                // fails on a null Version, AppVersion or PlatformVersion.
                return (MethodData)s.Deserialize(input);
            }
        }
    }
}

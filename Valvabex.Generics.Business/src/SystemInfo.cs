/*
 * Holds application, instrument, firmware and version details that serialize both as a data
 * contract and through XmlSerializer, with every serialized property in one namespace. ReadXML
 * cuts the SystemInfo element out of a larger text and rewrites its opening tag with ReformatXML.
 * It then deserializes the element into a temporary instance and copies its properties onto this
 * object. CreateVersioned fills the version numbers from assembly file metadata, and the read-only
 * properties format those numbers or compare the maintenance date with the clock.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace Valvabex.Generics.Business
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
    public class SystemInfo : ICustomSerializable
    {
        static public System.Net.IPAddress GetLocalIPAddress(string host_name)
        {
            // Returns the first IPv4 address resolved for the host, or null when the host resolves
            // only to other address families.
            return System.Net.Dns.GetHostEntry(host_name).AddressList
                                                    .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        }

        public void ReadXML(string text)
        {
            SystemInfo info = new SystemInfo();
            try
            {
                const String XML_SECTION_START = "<SystemInfo xmlns:a=";
                const String XML_SECTION_END = "</SystemInfo>";

                // This keeps system info as part of the XML (and does so in a way to avoid editing
                //   the Variables.xml file every time we have a new release
                //
                // The variables file needs to look like the following XML
                //      <email>
                //          <SystemInfo xmlns:a="...">
                //              <AppName>EngineCS Generic</AppName>
                //              <InstrumentName>Device Engine</InstrumentName>
                //              <InstrumentSerialNo>XXXXX</InstrumentSerialNo>
                //          </SystemInfo>
                //      </email>

                // Take the important XML part of the text (leaving any "email" wrappers), and reformat
                int text_start = text.IndexOf(XML_SECTION_START);
                // The end index points past the closing tag, so the substring spans the whole
                // element; if the start tag is absent, IndexOf gives -1, Substring throws, and the
                // catch below reports it before any property has changed.
                int text_end = text.IndexOf(XML_SECTION_END) + XML_SECTION_END.Length;

                using (var reader = new System.IO.StringReader(ReformatXML(text.Substring(text_start, text_end - text_start))))
                {
                    System.Xml.Serialization.XmlSerializer dataserializer = new XmlSerializer(typeof(SystemInfo));
                    info = dataserializer.Deserialize(reader) as SystemInfo;
                    // Properties are copied one by one because deserialization builds a new
                    // object; a property added to the class stays unchanged by ReadXML unless it
                    // is also added here.
                    this.AppName = info.AppName;
                    this.FirmwareID = info.FirmwareID;
                    this.FirmwareRevision = info.FirmwareRevision;
                    this.FirmwareVersion = info.FirmwareVersion;
                    this.FpgaID = info.FpgaID;
                    this.FpgaRevision = info.FpgaRevision;
                    this.InstrumentName = info.InstrumentName;
                    this.InstrumentSerialNo = info.InstrumentSerialNo;
                    this.MainteneceDueDate = info.MainteneceDueDate;
                    this.SoftwareBuildNumber = info.SoftwareBuildNumber;
                    this.SoftwareMajorVersion = info.SoftwareMajorVersion;
                    this.SoftwareMinorVersion = info.SoftwareMinorVersion;
                    this.SoftwareRevision = info.SoftwareRevision;
                    this.PlatformBuildNumber = info.PlatformBuildNumber;
                    this.PlatformMajorVersion = info.PlatformMajorVersion;
                    this.PlatformMinorVersion = info.PlatformMinorVersion;
                    this.PlatformRevision = info.PlatformRevision;
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to standard output and the method returns normally, so a
                // caller can tell a failed read only by inspecting the properties.
                Console.WriteLine("SystemInfo ParseXML Error:\n{0}", ex.Message);
            }
        }

        /// <summary>
        /// Replaces everything between the xmlns:a= prefix and the next &gt; with a fixed pair of
        /// declarations: xmlns:a bound to the data-contract namespace used on the properties, and
        /// xmlns:i bound to the XML Schema instance namespace. Whatever value xmlns:a had is
        /// removed, and the element's children are left as they were.
        /// </summary>
        static String ReformatXML(string text)
        {
            const String XML_SECTION_START = "<SystemInfo xmlns:a=";
            const String TEXT_INSTANCE = @"xmlns:i=""http://www.w3.org/2001/XMLSchema-instance""";
            const String TEXT_NAMESPACE = @"""http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business""";

            int replace_start = text.IndexOf(XML_SECTION_START) + XML_SECTION_START.Length;
            int replace_end = text.IndexOf(">", replace_start);

            text = text.Remove(replace_start, replace_end - replace_start);
            text = text.Insert(replace_start, TEXT_NAMESPACE + " " + TEXT_INSTANCE);

            return text;
        }

        /// <summary>
        /// Each serialized property carries both DataMember and an XmlElement in the same
        /// namespace; a new property needs both attributes and a line in ReadXML.
        /// </summary>
        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public string AppName { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int SoftwareMajorVersion { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int SoftwareMinorVersion { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int SoftwareRevision { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int SoftwareBuildNumber { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public string InstrumentName { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public string InstrumentSerialNo { get; set; }

        /// <summary>
        /// Still serialized and still copied by ReadXML even though it is marked obsolete.
        /// </summary>
        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        [Obsolete("Use FirmwareRevision")]
        public string FirmwareVersion { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public string FirmwareID { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public string FirmwareRevision { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public string FpgaID { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public string FpgaRevision { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public DateTime? MainteneceDueDate { get; set; }

        [XmlIgnore]
        public string SoftwareVersion
        {
            // Only the major and minor parts, so 3 and 7 give "3.7". It has no DataMember, and
            // XmlIgnore keeps it out of XML output.
            get { return string.Format("{0}.{1}", SoftwareMajorVersion, SoftwareMinorVersion); }
        }

        [XmlIgnore]
        public bool IsMaintenenceDue
        {
            get
            {
                // A missing due date counts as due; otherwise maintenance is due once local time
                // reaches the date.
                if (MainteneceDueDate == null)
                    return true;
                var now = System.DateTime.Now;
                if (MainteneceDueDate == null)
                    return false;
                return now >= MainteneceDueDate;
            }
        }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int PlatformMajorVersion { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int PlatformMinorVersion { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int PlatformRevision { get; set; }

        [DataMember]
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/Valvabex.Generics.Business")]
        public int PlatformBuildNumber { get; set; }

        [XmlIgnore]
        public string SoftwareVersionFull
        {
            get { return string.Format("{0}.{1}.{2}.{3}",
                            SoftwareMajorVersion, SoftwareMinorVersion, SoftwareRevision, SoftwareBuildNumber); }
        }

        [XmlIgnore]
        public string PlatformVersionFull
        {
            get { return string.Format("{0}.{1}.{2}.{3}",
                            PlatformMajorVersion, PlatformMinorVersion, PlatformRevision, PlatformBuildNumber); }
        }

        public static SystemInfo CreateVersioned()
        {
            var version_for_app = new SystemInfo();
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
            version_for_app.SoftwareMajorVersion = info.ProductMajorPart;
            version_for_app.SoftwareMinorVersion = info.ProductMinorPart;
            version_for_app.SoftwareRevision = info.ProductBuildPart;
            version_for_app.SoftwareBuildNumber = info.ProductPrivatePart;

            info = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(typeof(SystemInfo)).Location);
            version_for_app.PlatformMajorVersion = info.ProductMajorPart;
            version_for_app.PlatformMinorVersion = info.ProductMinorPart;
            version_for_app.PlatformRevision = info.ProductBuildPart;
            version_for_app.PlatformBuildNumber = info.ProductPrivatePart;
            return version_for_app;
        }
    }
}

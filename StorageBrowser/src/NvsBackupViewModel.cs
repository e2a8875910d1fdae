namespace StorageBrowser
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Valvabex.Communication.Structures;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Instruments;
    using Valvabex.Products;
    using Valvabex.StorageManager.Contracts;

    public class NvsBackupViewModel : ItemViewModel
    {
        private NVSBackup m_nvsBackup;
        private ParameterList m_nvsFileParameters;

        /// <summary>
        /// The backup is exported to a temporary file and parsed back as a parameter list. Any
        /// failure here leaves the exception message in NvsContent instead of throwing.
        /// </summary>
        public NvsBackupViewModel(StoredItem item) : base(item)
        {
            m_nvsBackup = item.As<NVSBackup>();

            try
            {
                var tempFileName = Path.GetTempFileName();

                m_nvsBackup.ExportToFile(tempFileName, null);

                // Read it back so we can use the various Parameters helper constructs.
                var contents = File.ReadAllText(tempFileName);

                m_nvsFileParameters = Serialization.FromXML<ParameterList>(contents);

                var d = new StringBuilder();

                d.AppendLine("SoftwareStorage (encoded): " + GetSoftwareStorage());
                d.AppendLine("SoftwareStorage (decoded): " + ToProductString(GetSoftwareStorage()));

                this.NvsContent = d.ToString();

                File.Delete(tempFileName);
            }
            catch (Exception ex)
            {
                this.NvsContent = ex.Message;
            }
        }

        public string NvsContent { get; set; }

        /// <summary>
        /// Joins the SoftwareStorage pages in index order. The page count is read from the
        /// PayloadPages instrument variable, and a count of zero gives an empty string.
        /// </summary>
        private string GetSoftwareStorage()
        {
            var storageBuilder = new StringBuilder();

            var softwareStorageCount = m_nvsFileParameters[GetInstrumentVariableKey(InstrumentVariable.PayloadPages)].AsInt;

            for (var i = 0; i < softwareStorageCount; ++i)
            {
                // Now, build the "SoftwareStorage" string.
                var index = GetSoftwareStorageKey(i);

                storageBuilder.Append(m_nvsFileParameters[index].AsString);
            }

            return storageBuilder.ToString();
        }

        /// <summary>
        /// Reverses the stored encoding: Base64 decode, then inflate, then XML to a Product. Errors
        /// come back as the returned text rather than being thrown.
        /// </summary>
        private static string ToProductString(string encoded)
        {
            try
            {
                // First, Base64 decode the passed in string.
                var encodedXml = Base64.Decode(encoded);

                // Next, decompress (inflate) the decoded string.
                var xml = Compression.Inflate(encodedXml);

                // Now, create a product instance from Xml.
                var product = Serialization.FromXML<Product>(xml);

                return product.Properties.ToString();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Keys use the enum's numeric value, so a value of 5 gives "InstrumentVariables.5".
        /// </summary>
        private static string GetInstrumentVariableKey(InstrumentVariable var)
        {
            return $"InstrumentVariables.{(int)var}";
        }

        /// <summary>
        /// Page 0 gives "SoftwareStorage.0".
        /// </summary>
        private static string GetSoftwareStorageKey(int page)
        {
            return $"SoftwareStorage.{page}";
        }
    }
}

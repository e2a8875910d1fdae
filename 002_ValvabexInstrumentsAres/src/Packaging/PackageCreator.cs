/*
 * Builds an Ares method package from a script text file and an XML method-data file, writes it
 * encrypted to disk, and shows a stored package as readable text. A caller sets ScriptFile and
 * MethodDataFile, then calls CreatePackage, which keeps the built package and the chosen
 * passphrase on the instance. CreatePackageFile then serializes them. ReadPackageFile is static
 * and relies on the item order CreatePackage writes: the protocol first, then the kit when one is
 * present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Protocols;
using Valvabex.StorageManager.Contracts;
using Valvabex.Metadata;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Generics.Attributes;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using Valvabex.Security;
using System.Text;

namespace Valvabex.Instruments.Ares.Packaging
{
    /// <summary>This class is for creating a Method Package</summary>
    public class PackageCreator
    {
        /// <summary>
        /// Maps an instrument type to the passphrase ReadPackageFile decrypts with. A type with no
        /// entry makes the lookup throw, and that exception's message becomes the returned text.
        /// </summary>
        static private readonly Dictionary<AresInstrumentType, string> PassphraseTable = new Dictionary<AresInstrumentType, string>()
        {
            { AresInstrumentType.AresCSC, AresConstants.MethodPackagePassphraseCSC },
        };

        static private readonly Dictionary<AresInstrumentType, string> PackageFileNamePrefixTable = new Dictionary<AresInstrumentType, string>()
        {
            { AresInstrumentType.AresCSC, "Maxwell_CSC" },
        };

        public string ScriptFile { get; set; }
    
        public string MethodDataFile { get; set; }

        public string PackageFilename { get; private set; }

        /// <summary>
        /// Starts as the CSC passphrase. CreatePackage switches it to the RUO passphrase for RUO
        /// kits, and CreatePackageFile encrypts with whatever value it holds at that point.
        /// </summary>
        private string Passphrase { get; set; } = AresConstants.MethodPackagePassphraseCSC;

        private Package Package { get; set; }

        private AresInstrumentType InstrumentType { get; set; }

        /// <summary>Creates the package</summary>
        public void CreatePackage(AresInstrumentType instrumentType)
        {
            InstrumentType = instrumentType;
            // Both paths must be set before this call. The script file's whole text becomes the
            // protocol code, and the XML supplies every other field.
            var script = ScriptData.CreateFromFile(ScriptFile);
            var data = MethodData.CreateFromFile(MethodDataFile);
            //-- kit
            var kit = new AresKit(data.CatalogNumber, data.Name) { Description = data.Description, KitType = data.MethodType };
            if (kit.IsRUO)
            {
                Passphrase = AresConstants.RuoMethodPackagePassphrase;
            }

            //-- method
            var protocol = ProtocolFactory.GetFromCode(data.Name, data.Description, script.Code, ProtocolType.Process,
                new IdentifiableList() { AresProducts.ClassID }, (ProtocolAttributes)data.ProtocolAttributes, data.Name);

            // Each version string must parse as a System.Version; otherwise this throws and no new
            // package is stored.
            protocol.MetaData.Versioning.SupportedBaselineVersion = new SupportedVersion(new Version(data.Version));
            protocol.MetaData.Versioning.ApplicationVersion = new SupportedVersion(new Version(data.AppVersion));
            protocol.MetaData.Versioning.PlatformVersion = new SupportedVersion(new Version(data.PlatformVersion));
            // Duration is optional. When given, it must suit TimeSpan.Parse, so "00:45:00" becomes
            // an estimate of 45 minutes.
            if (data.Duration != null)
            {
                ((Execution)protocol.MetaData.Execution).EstimatedTime = TimeSpan.Parse(data.Duration);
            }

            // Establish kit's attributes
            kit.ProtocolID = protocol.ID;

            //-- stored item list
            var items = new StoredItemList();
            // The protocol is populated before the kit, which is the order ReadPackageFile reads
            // back by index.
            items.Populate(protocol, AresProducts.SetupID, StoredItemAttributes.Private);
            // Without a catalog number the package holds only the protocol, and ReadPackageFile
            // then shows no kit details.
            if (!string.IsNullOrEmpty(kit.CatalogNumber))
            {
                items.Populate(kit, AresProducts.SetupID, StoredItemAttributes.Private);
            }
            // Make the name and build the package
            var instrument = kit.IsRUO ? "Maxwell_CSC_RUO" : "Maxwell_CSC";
            var appVersion = new Version(data.Version);
            var name = string.Format("{0}_{1}_v{2}-{3}-{4}.package", instrument, data.Name,
                appVersion.Major, appVersion.Minor, appVersion.Build);
            PackageFilename = Strings.ToSafeFilename(name);

            var packageName = string.Format(ResourcesAresCommon.MethodCreationText, PackageFilename, new Identity().FullName);
            var newPackage = new Package() { Name = packageName };

            foreach (var item in items)
            {
                newPackage.Add(item.Value);
            }
            
            // Package is assigned only after the whole build succeeds, so an exception earlier in
            // the method leaves the previous Package unchanged.
            Package = newPackage;
        }

        /// <summary>Creates a method package file in one go</summary>
        public void CreatePackageFile(string filepath)
        {
            // CreatePackage must have run first on this instance, because both Package and
            // Passphrase come from it.
            Serialization.ToFile(filepath, Package, Passphrase);
        }

        /// <summary>
        /// Returns the infor for a package as a string so user can make decision to load or not.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static string ReadPackageFile(string filepath, AresInstrumentType type)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                // Any exception thrown inside this try, including a missing table entry, is caught
                // and its message is returned as the text instead of propagating to the caller.
                var passphrase = PassphraseTable[type];
                var package = Serialization.FromFile<Package>(filepath, passphrase);

                sb.AppendLine(ResourcesAresCommon.PackageNameLabelText + package.Name);
                sb.AppendLine("");

                // Item 0 is read as the protocol and item 1, when present, as the kit, matching
                // the order in which CreatePackage adds them.
                var item1 = package.Items.ElementAt(0).Value;
                // A package made without a catalog number holds no kit.
                if (package.Items.Count() > 1)
                {
                    var kit = package.Items.ElementAt(1).Value.As<AresKit>();
                    sb.AppendLine(ResourcesAresCommon.KitNameLabelText + kit.Name);
                    sb.AppendLine(ResourcesAresCommon.KitIDLabelText + kit.ID);
                    sb.AppendLine(ResourcesAresCommon.KitProtocolIDLabelText + kit.ProtocolID);
                    sb.AppendLine(ResourcesAresCommon.KitCatalogNumberLabelText + kit.CatalogNumber);
                    sb.AppendLine(ResourcesAresCommon.KitDescriptionLabelText + kit.Description);
                    sb.AppendLine("");
                }

                var protocol = item1.As<Protocol>();
                var protocolVersion = protocol.MetaData.Versioning.SupportedBaselineVersion;
                var appVersion = protocol.MetaData.Versioning.ApplicationVersion;
                var platformVersion = protocol.MetaData.Versioning.PlatformVersion;

                sb.AppendLine(ResourcesAresCommon.ProtocolNameLabelText + protocol.Name);
                sb.AppendLine(ResourcesAresCommon.ProtocolIDLabelText + protocol.ID);
                sb.AppendLine(ResourcesAresCommon.ProtocolDescriptionLabelText + protocol.MetaData.Description);
                sb.AppendLine(ResourcesAresCommon.ProtocolVersionLabelText + protocolVersion.ToLongString());
                sb.AppendLine(ResourcesAresCommon.ApplicationVersionLabelText + appVersion.ToLongString());
                sb.AppendLine(ResourcesAresCommon.PlatformVersionLabelText + platformVersion.ToLongString());
                sb.AppendLine(ResourcesAresCommon.ProtocolCodeLabelText);
                // The cast treats the execution metadata as an Execution, the same way
                // CreatePackage does when it sets EstimatedTime.
                sb.AppendLine("Duration: " + ((Execution)protocol.MetaData.Execution).EstimatedTime);
                sb.AppendLine(protocol.Code);
            }
            catch (Exception ex)
            {
                sb.AppendLine(ex.Message);
            }

            return sb.ToString();
        }
    }   
}

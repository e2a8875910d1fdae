using Valvabex.Protocols;
using Valvabex.StorageManager.Contracts;
using Valvabex.Generics;
using System.IO;
using System.Xml.Serialization;
using Valvabex.Metadata;
using Valvabex.Generics.Attributes;
using System.Security.Cryptography;
using System;
using System.Linq;
using System.Text;
using Valvabex.Generics.Extensions;
using Valvabex.Instruments.Ares.Properties;
using System.ComponentModel;
using Valvabex.Security;
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares.Packaging
    {
    /// <summary>
    /// Package creator class - used to create package and methods
    /// for Ares
    /// </summary>
    public class PackageCreator
        {
        #region variables

        // keys into serialization to/from file for encryption
        private static readonly Dictionary<AresInstrumentType, string> PassphraseTable = 
                             new Dictionary<AresInstrumentType, string>()
                                {
                                { AresInstrumentType.Ares48, AresConstants.AresCSC48MethodPackagePassphrase }
                                };

        // prefixes for generating the filenames
        private static readonly Dictionary<AresInstrumentType, string> PackageFileNamePrefixTable =
                             new Dictionary<AresInstrumentType, string>()
                                {
                                { AresInstrumentType.Ares48, "MaxwellCSC_48" }
                                };

        #endregion

        #region properties

        /// <summary>
        /// Path to the Script .xml file on disk
        /// </summary>
        public string ScriptFile
            {
            get; set;
            }

        /// <summary>
        /// Path to the method .xml file on disk
        /// </summary>
        public string MethodDataFile
            {
            get; set;
            }

        /// <summary>
        /// Filename created for the output packge
        /// </summary>
        public string PackageFilename
            {
            get; private set;
            }

        /// <summary>
        /// Wraps the script and method data into a contract 
        /// package suitable for loading into Ares
        /// </summary>
        private Package Package
            {
            get; set;
            }

        /// <summary>
        /// Current Instrument Type to create package for
        /// </summary>
        private AresInstrumentType InstrumentType
            {
            get; set;
            }

        #endregion

        /// <summary>
        /// Builds the package from the script and method files
        /// </summary>
        /// <param name="instrumentType">instrument type to create the package for</param>
        public void CreatePackage(AresInstrumentType instrumentType)
            {
            // setup
            InstrumentType = instrumentType;

            // create script data from the given file
            var script = ScriptData.CreateFromFile(ScriptFile);

            // set the data from the method file
            MethodData method = MethodData.CreateFromFile(MethodDataFile);

            // create a kit to associate with the method
            AresKit kit = new AresKit(method.CatalogNumber, method.Name)
                { Description = method.Description, IsIVD = true };

            // create a protocol to wrap the code from the script file
            IProtocol protocol = ProtocolFactory.GetFromCode(method.Name,
                                                             method.Description,
                                                             script.Code,
                                                             ProtocolType.SamplePrep,
                                                             new IdentifiableList { AresProducts.ClassID },
                                                             (ProtocolAttributes)method.ProtocolAttributes,
                                                             method.Name
                                                             );

            // set version info
            protocol.MetaData.Versioning.SupportedBaselineVersion = new SupportedVersion(new Version(method.Version));
            // System.Version throws on a null or malformed string, so Version, AppVersion and
            // PlatformVersion must all be valid dotted versions.
            protocol.MetaData.Versioning.ApplicationVersion = new SupportedVersion(new Version(method.AppVersion));
            protocol.MetaData.Versioning.PlatformVersion = new SupportedVersion(new Version(method.PlatformVersion));
            // Duration is optional. When it is present it must parse as a TimeSpan, or a
            // FormatException ends package creation.
            if (method.Duration != null)
                {
                protocol.MetaData.Execution.EstimatedTime = TimeSpan.Parse(method.Duration);
                }

            // set protocol ID for the kit
            kit.ProtocolID = protocol.ID;

            // create now we have some stored items, populate the package
            StoredItemList storedItems = new StoredItemList();
            // The protocol is added before the kit. ReadPackageFile reads item 0 as the protocol
            // and item 1 as the kit, so this order has to stay.
            storedItems.Populate(protocol, AresProducts.SetupID, StoredItemAttributes.Default);

            // we don't support unnammed kits, if user didn't specify, then kits aren't used
            if (!String.IsNullOrEmpty(kit.CatalogNumber))
                {
                // Without a catalog number the package holds only the protocol. Reading it back
                // then skips the kit details.
                storedItems.Populate(kit, AresProducts.SetupID, StoredItemAttributes.Default);
                }

            // generate a filename from the method info and instrument type prefix
            var version = new Version(method.Version);
            string filename = String.Format("{0}_{1}_v{2}-{3}-{4}.package",
                                            PackageFileNamePrefixTable[InstrumentType], 
                                            method.Name,
                                            version.Major,
                                            version.Minor,
                                            version.Build
                                            );
            // The sanitized name is kept both as PackageFilename and inside the package's friendly
            // name.
            PackageFilename = filename.ToSafeFilename();

            // generate friendly name for the package
            var packageName = String.Format(ResourcesAresCommon.MethodCreationText, 
                                            PackageFilename,
                                            new Valvabex.Security.Identity().FullName
                                            );

            // wrap package and return
            Package package = new Package() { Name = packageName };
            // Items are copied in the stored list's enumeration order, which fixes the indices the
            // reader relies on.
            foreach (var item in storedItems)
                {
                package.Add(item.Value);
                }
            // Package is assigned only after every step has succeeded, so a failed call leaves the
            // earlier package in place.
            Package = package;
            }

        /// <summary>
        /// Writes the created package to the given file
        /// </summary>
        /// <param name="filepath">file to write</param>
        public void CreatePackageFile(string filepath)
            {
            // CreatePackage must run first, because it sets Package and InstrumentType. Only
            // Ares48 has a passphrase, so any other type throws KeyNotFoundException. The same
            // type's passphrase is needed to read the file back.
            Serialization.ToFile(filepath, Package, PassphraseTable[InstrumentType]);
            }

        /// <summary>
        /// Reads the given package file and returns the contents
        /// </summary>
        /// <param name="filepath">package to read</param>
        /// <param name="type">instrument type for data parser to use</param>
        /// <returns></returns>
        public static string ReadPackageFile(string filepath, AresInstrumentType type)
            {
            // setup
            var result = new StringBuilder();

            // read it all, but surround with a try / catch 
            try
                {
                // get the passphrase
                string key = PassphraseTable[type];

                // read from the file
                Package package = Serialization.FromFile<Package>(filepath, key);
                // Lines already appended stay in the output if a later step throws.
                result.AppendLine(ResourcesAresCommon.PackageNameLabelText + package.Name);
                result.AppendLine("");

                // grab the items
                IStoredItem protocolItem = package.Items.ElementAt(0).Value;
                // The kit is expected at index 1, right after the protocol.
                if (package.Items.Count() > 1)
                    {
                    var kit = package.Items.ElementAt(1).Value.As<AresKit>();

                    // kit data
                    result.AppendLine(ResourcesAresCommon.KitNameLabelText + kit.Name);
                    result.AppendLine(ResourcesAresCommon.KitIDLabelText + kit.ID);
                    result.AppendLine(ResourcesAresCommon.KitProtocolIDLabelText + kit.ProtocolID);
                    result.AppendLine(ResourcesAresCommon.KitCatalogNumberLabelText + kit.CatalogNumber);
                    result.AppendLine(ResourcesAresCommon.KitDescriptionLabelText + kit.Description);
                    result.AppendLine("");
                    }

                // get protocol data
                var protocol = protocolItem.As<Valvabex.Protocols.Protocol>();
                var base_version = protocol.MetaData.Versioning.SupportedBaselineVersion;
                var app_version = protocol.MetaData.Versioning.ApplicationVersion;
                var platform_version = protocol.MetaData.Versioning.PlatformVersion;
                result.AppendLine(ResourcesAresCommon.ProtocolNameLabelText + protocol.Name);
                result.AppendLine(ResourcesAresCommon.ProtocolIDLabelText + protocol.ID);
                result.AppendLine(ResourcesAresCommon.ProtocolDescriptionLabelText + protocol.MetaData.Description);
                result.AppendLine(ResourcesAresCommon.ProtocolVersionLabelText + base_version.ToLongString());
                result.AppendLine(ResourcesAresCommon.ApplicationVersionLabelText + app_version.ToLongString());
                result.AppendLine(ResourcesAresCommon.PlatformVersionLabelText + platform_version.ToLongString());

                // data
                result.AppendLine("Duration: " + protocol.MetaData.Execution.EstimatedTime);

                //script
                result.AppendLine(ResourcesAresCommon.ProtocolCodeLabelText);

                // code
                result.AppendLine(protocol.Code);
                }
            catch (Exception ex)
                {
                // Any failure, such as an unknown type, a wrong passphrase or an
                // unreadable file, becomes a message line. Callers get text rather than an
                // exception.
                result.AppendLine(ex.Message);
                }

            // return result
            return result.ToString();
            }
        }
    }

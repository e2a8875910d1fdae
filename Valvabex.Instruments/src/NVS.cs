/*
 * Reads and writes the instrument's non-volatile storage (NVS) through the parent proxy's
 * communication channel, and wraps the raw entries as typed instrument properties. Every entry is
 * addressed by a section and an index. GetData sends a request, locks the result queue for NVS
 * replies and takes out the matching reply. SetData sends a set command. The typed properties
 * store text as Base64 of its UTF-8 bytes and copy each value they write into the product's
 * property lists. NVSBackup holds an NVS payload together with its CRC and pages so it can be
 * exported to an XML file or unpacked back into a product.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Instruments;
using Valvabex.Generics.Extensions;
using Valvabex.Products;

namespace Valvabex.Instruments
{
    public class InstrumentInfoParameters : ParameterList
    {
        /// <summary>
        /// A new array is built on every read, so a caller that edits it does not change later
        /// reads; it holds only the InstrumentName key.
        /// </summary>
        static internal string[] SignableKeys
        {
            get
            {
                return new string[] {
                    InstrumentVariable.InstrumentName.ToString()
                };
            }
        }
    }

    /// <summary>
    /// These are the four keys that the FirmwareInfo getter fills. Each is marked optional,
    /// although that getter adds all four, as empty strings when no firmware reply was parsed.
    /// </summary>
    [Contains(Key = "FWid", Type = typeof(string), Optional = true)]
    [Contains(Key = "FWrev", Type = typeof(string), Optional = true)]
    [Contains(Key = "FPGAid", Type = typeof(string), Optional = true)]
    [Contains(Key = "FPGArev", Type = typeof(string), Optional = true)]
    public class FirmwareInfoParameters : ParameterList
    {
    }

    /// <summary>
    /// A data-contract snapshot of an NVS payload. The CRC, page count and pages are all derived
    /// from Payload by NVSPayload.
    /// </summary>
    [DataContract(Namespace = "")]
    public class NVSBackup : IValidate
    {
        [DataMember]
        public uint CRC { get; set; }

        [DataMember]
        public int PageCount { get; set; }

        [DataMember]
        public string[] Pages { get; set; }

        [DataMember]
        public string Payload { get; set; }

        /// <summary>
        /// Leaves every member at its default, so Validate fails on such an instance until Payload
        /// is set.
        /// </summary>
        public NVSBackup() { }

        /// <summary>
        /// Derives the CRC and the page split from the payload, so the four members stay consistent
        /// with one another.
        /// </summary>
        public NVSBackup(string payload)
        {
            CRC = NVSPayload.CalculateCRC(payload);

            var Pgs = NVSPayload.GetPages(payload);
            // PageCount and Pages both come from the same GetPages result.
            PageCount = Pgs.Count();
            Pages = Pgs.ToArray();

            Payload = payload;
        }

        /// <summary>
        /// Errors are caught and only logged. Without a logger, a failed export returns silently
        /// and leaves no file or a partly written one.
        /// </summary>
        public void ExportToFile(string path, log4net.ILog logger = null)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);
                // GetDirectoryName gives an empty or null result for a bare file name, so a
                // directory is created only when the path names one.
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

                ParameterList pl = new ParameterList();

                // The exported file stores CRC at InstrumentVariables index 9 and page count at index 10,
                // alongside the pages.
                pl.AddAsParameter(new NonVolatileStorageID
                {
                    Section = Section.InstrumentVariables,
                    Index = 9
                }.ToString(), CRC.ToString());

                pl.AddAsParameter(new NonVolatileStorageID
                {
                    Section = Section.InstrumentVariables,
                    Index = 10
                }.ToString(), PageCount.ToString());

                // Pages are numbered from 0 in the SoftwareStorage section. They are split again
                // from Payload here rather than taken from the Pages member.
                int PageCounter = 0;
                foreach (var page in NVSPayload.GetPages(Payload))
                {
                    pl.AddAsParameter(new NonVolatileStorageID
                    {
                        Section = Section.SoftwareStorage,
                        Index = PageCounter++
                    }.ToString(), page);
                }

                // The whole list is written as one XML document and replaces any existing file at
                // that path.
                File.WriteAllText(path, Serialization.ToXML(pl));
            }
            catch (Exception Ex)
            {
                if (logger != null) logger.Error("Unable to export NVS to file.", Ex);
            }
        }

        /// <summary>
        /// Any failure, whether while unpacking or while tagging, is swallowed. The method then
        /// returns null, or a product whose tags are only partly set.
        /// </summary>
        public IProduct UnpackProduct()
        {
            IProduct p = null;

            try
            {
                p = Compression.Unpack<IProduct>(this.Payload);
                // AddOrReplace keeps each tag unique, so unpacking the same product again
                // overwrites the tags instead of duplicating them.
                p.RuntimeProperties.AddOrReplace(new Parameter()
                {
                    Name = "PayloadRestored",
                    DisplayName = "PayloadRestored",
                    Value = true
                });
                p.RuntimeProperties.AddOrReplace(new Parameter()
                {
                    Name = "Payload",
                    DisplayName = "Payload",
                    Value = this.Payload
                });
                p.RuntimeProperties.AddOrReplace(new Parameter()
                {
                    Name = "PayloadCRC",
                    DisplayName = "PayloadCRC",
                    Value = this.CRC
                });
                p.RuntimeProperties.AddOrReplace(new Parameter()
                {
                    Name = "PayloadPages",
                    DisplayName = "PayloadPages",
                    Value = this.PageCount
                });
            }
            catch
            {
            }

            return p;
        }

        /// <summary>
        /// Only Payload is checked; CRC and the pages are not compared against it.
        /// </summary>
        public void Validate()
        {
            Validations.NotNullNorEmpty(this.Payload, "Payload");
        }
    }

    /// <summary>
    /// This class provides functionality specific to the instrument based
    /// non-volatile storage. 
    /// </summary>
    public class NVSController
        : INVSController, IValidate, IComponent, IInitializable, IInstrumentStatus
    {
        #region Private attributes

        /// <summary>
        /// Created once in the constructor and exposed unchanged through the Payload property.
        /// </summary>
        INVSPayload m_NVSPayload;

        /// <summary>
        /// The value written to the GspSetFlag variable to mark a stored connection string. The
        /// getter treats any other stored value as not set.
        /// </summary>
        const uint IsGspDeviceConnectionStringSet = 0x00003CB1;

        #endregion

        #region Internal Properties

        /// <summary>
        /// The parent instrument. All logging, device traffic and product property updates go
        /// through it.
        /// </summary>
        internal InstrumentProxy Proxy;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="HostProxy">Parent instrument</param>
        internal NVSController(InstrumentProxy HostProxy)
        {
            // A null host is rejected here, before the payload helper is built from it.
            Proxy = Validations.NotNull<InstrumentProxy>(HostProxy, "Proxy");

            m_NVSPayload = new NVSPayload(Proxy);
        }
        #endregion

        /// <summary>
        /// Read firmware version
        /// </summary>
        public string ReadFirmwareVersion(int componentID, out string name)
        {

            Proxy.Logger.DebugFormat("ReadFirmwareVersion");
            Proxy.Context.Events.Debug(this, "ReadFirmwareVersion");

            name = string.Empty;
            string result = string.Empty;

            ResultBufferParsedParameters pv = null;

            try
            {
                // Component IDs of zero or below fail this check. The failure goes to Handle
                // below, and name and result stay empty.
                Validations.IsTrue(componentID > 0, "Command only supported for subsystem components");

                CommandFWGetParameters cmd = new CommandFWGetParameters() { FirmwareComponent = componentID };

                // This request goes through the acquisition subsystem, while the reply is read
                // from the communication channel's result queue.
                Proxy.Acquisition.SendCommand(cmd);

                // The FPGA-parameters queue stays locked until the finally block, so no other
                // reader can take the reply in between.
                pv = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.FPGAParameters);


                // Only the first entry is dequeued. If that entry is missing or of another parser
                // type, the as-cast yields null and both outputs remain empty strings.
                ResultBufferFPGAParametersParser version =
                    pv.Dequeue() as ResultBufferFPGAParametersParser;
                if (version != null)
                {

                    name = version.FPGAid;
                    result = version.FPGArev;
                }
            }
            catch (Exception Ex)
            {
                // Whether the exception is rethrown depends on Handle. If Handle returns, the
                // method returns whatever result held at that point.
                InstrumentExtensions.Handle(Ex, this, Proxy);
            }
            finally
            {
                if (pv != null) pv.Unlock();

                Proxy.Logger.Debug("/ReadFirmwareVersion");

                Proxy.Context.Events.Debug(this, "/ReadFirmwareVersion");
            }

            return result;
        }

        public virtual FirmwareInfoParameters FirmwareInfo
        {
            get
            {
                Proxy.Logger.DebugFormat("FirmwareInfo");
                Proxy.Context.Events.Debug(this, "FirmwareInfo");

                FirmwareInfoParameters Params = new FirmwareInfoParameters();

                ResultBufferParsedParameters Container = null;

                try
                {
                    // A parameterless GetNonVolatileStorage request returns the firmware identity,
                    // which is parsed into the FW-parameters queue.
                    Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new GetNonVolatileStorage());

                    Container = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.FWParameters);


                    ResultBufferFWParametersParser FW =
                        Container.Dequeue() as ResultBufferFWParametersParser;


                    // A missing reply is only logged. The lines below then fill in empty strings,
                    // so all four keys are still added.
                    if (FW == null)
                    {
                        Proxy.Logger.Debug("Non volatile result buffer empty");
                    }


                    string ID = FW == null ? string.Empty : FW.FWid;
                    string REV = FW == null ? string.Empty : FW.FWrev;
                    string FPGAID = FW == null ? string.Empty : FW.FPGAid;
                    string FPGAREV = FW == null ? string.Empty : FW.FPGArev;


                    Params.AddAsParameter("FWid", ID);
                    Params.AddAsParameter("FWrev", REV);
                    Params.AddAsParameter("FPGAid", FPGAID);
                    Params.AddAsParameter("FPGArev", FPGAREV);
                }
                catch (Exception Ex)
                {
                    InstrumentExtensions.Handle(Ex, this, Proxy);
                }
                finally
                {
                    // Unlocking in finally releases the queue even when the send or the dequeue
                    // throws.
                    if (Container != null) Container.Unlock();

                    Proxy.Logger.Debug("/FirmwareInfo");

                    Proxy.Context.Events.Debug(this, "/FirmwareInfo");
                }

                return Params;
            }
        }

        /// <summary>
        /// Provisioning retrieval 
        /// </summary>
        public virtual InstrumentInfoParameters InstrumentInfo
        {
            get
            {
                InstrumentInfoParameters Result = new InstrumentInfoParameters();

                // A single ID object is reused; only its Index changes on each pass of the loop.
                NonVolatileStorageID nvsID = new NonVolatileStorageID
                {
                    Section = Section.InstrumentVariables
                };

                // Walks every InstrumentVariable member and reads the entry whose index equals the
                // member's numeric value. That makes one device round trip per member.
                foreach (var item in Enum.GetValues(typeof(InstrumentVariable)))
                {
                    int Index = (int)item;
                    string Key = ((InstrumentVariable)item).ToString();

                    nvsID.Index = Index;
                    // A null read becomes an empty string, so every key is still added.
                    string Value = GetData(nvsID) ?? string.Empty;

                    // Only these three variables are stored as Base64 UTF-8 text. All other
                    // variables are returned as the raw stored string.
                    switch (nvsID.Index)
                    {
                        case (int)InstrumentVariable.SerialNumber:
                        case (int)InstrumentVariable.InstrumentName:
                        case (int)InstrumentVariable.PartNumber:
                        {
                            try
                            {
                                // An empty stored value decodes to an empty string, provided
                                // Base64.Decode accepts empty input.
                                Value = Encoding.UTF8.GetString(Base64.Decode(Value));
                            }
                            catch (Exception ex)
                            {
                                // One undecodable field aborts the whole property with an
                                // ArgumentException that names the variable's key. No partial list
                                // is returned.
                                throw new ArgumentException(String.Format("Corrupt NVS data: {0}", ex.Message), Key);
                            }
                            break;
                        }
                    }

                    Result.AddAsParameter(Key, Value);
                }

                return Result;
            }
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Goes through the proxy's NVS controller. Decode failures are not caught and
                // propagate to the caller.
                return Encoding.UTF8.GetString(
                Base64.Decode(
                Proxy.NVS.GetData(new NonVolatileStorageID()
                {
                    Section = Section.InstrumentVariables,
                    Index = (int)InstrumentVariable.SerialNumber
                })));
            }

            set
            {
                // Empty text is rejected, so this setter cannot clear the serial number.
                Validations.NotNullNorEmpty(value, "Invalid serial number");

                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID()
                    {
                        Section = Section.InstrumentVariables,
                        Index = (int)InstrumentVariable.SerialNumber
                    },
                    Base64.Encode(
                    Encoding.UTF8.GetBytes(value))));

                // The serial number is written to both Properties and RuntimeProperties, while the
                // other setters update only RuntimeProperties.
                Proxy.Product.Properties.AddOrReplace(new Parameter {
                    Name = "SerialNumber",
                    Value = value
                });

                Proxy.Product.RuntimeProperties.AddOrReplace(new Parameter {
                    Name = "SerialNumber",
                    Value = value
                });
            }
        }

        /// <summary>
        /// GSP device connection string
        /// </summary>
        public string GspDeviceConnectionString
        {
            get
            {
                try
                {
                    Proxy.Logger.Info("Reading GSP device connection string");

                    // The flag must equal the marker exactly. Empty or non-numeric text makes
                    // uint.Parse throw, and the catch below turns that into an empty result.
                    if (uint.Parse(GetData(Section.InstrumentVariables, (int)InstrumentVariable.GspSetFlag)) != IsGspDeviceConnectionStringSet)
                    {
                        Proxy.Logger.Warn("GSP device connection flag not set");

                        return String.Empty;
                    }

                    // The encrypted connection string lives at SoftwareStorage index 15.
                    var conStr = GetData(Section.SoftwareStorage, 15);
                    Proxy.Logger.Info("Found GSP device connection string");
                    // Base64-decodes the stored text and decrypts it with a key that GuidFactory
                    // builds from a fixed string. The setter builds the same key, and the two must
                    // match for decryption to work.
                    return Encryption.Decrypt(Base64.DecodeAsString(conStr), GuidFactory.FromString(typeof(string), "ENCRYPTION_KEY_PLACEHOLDER"));
                }
                catch (Exception ex)
                {
                    // Every failure returns an empty string, so callers cannot tell an unset value
                    // from an unreadable one.
                    Proxy.Logger.Warn("Failed to read GSP device connection string", ex);

                    return String.Empty;
                }
            }

            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    Proxy.Logger.Info("GSP clearing device connection string");
                    // Clearing only resets the flag to 0. The encrypted text at index 15 stays in
                    // place, but the getter ignores it.
                    SetData(Section.InstrumentVariables, (int)InstrumentVariable.GspSetFlag, 0);
                }
                else
                {
                    // Encrypts with the same key as the getter, then Base64-encodes the result for
                    // storage as text.
                    var encryptedValue = Base64.Encode(Encryption.Encrypt(value, GuidFactory.FromString(typeof(string), "ENCRYPTION_KEY_PLACEHOLDER")));
                    Proxy.Logger.Info("Settings GSP device connection string");

                    // The flag is written before the string itself.
                    SetData(Section.InstrumentVariables, (int)InstrumentVariable.GspSetFlag, IsGspDeviceConnectionStringSet);
                    SetData(Section.SoftwareStorage, 15, encryptedValue);
                }
            }
        }

        /// <summary>
        /// Instrument name
        /// </summary>
        public string InstrumentName
        {
            get
            {
                // No try block here, so read or decode errors reach the caller.
                return Encoding.UTF8.GetString(
                Base64.Decode(
                Proxy.NVS.GetData(new NonVolatileStorageID()
                {
                    Section = Section.InstrumentVariables,
                    Index = (int)InstrumentVariable.InstrumentName
                })));
            }

            set
            {
                Validations.NotNullNorEmpty(value, "Invalid instrument name");

                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID()
                    {
                        Section = Section.InstrumentVariables,
                        Index = (int)InstrumentVariable.InstrumentName
                    },
                    Base64.Encode(
                    Encoding.UTF8.GetBytes(value))));

                // Only RuntimeProperties is updated, unlike the SerialNumber setter.
                Proxy.Product.RuntimeProperties.AddOrReplace(new Parameter 
                { Name = "InstrumentName", Value = value });
            }
        }

        public string PartNumber
        {
            get
            {
                try
                {
                    // Any read or decode failure is caught below. It is logged with its message,
                    // and an empty string is returned.
                    var partNumber = Encoding.UTF8.GetString(
                        Base64.Decode(
                            Proxy.NVS.GetData(
                                new NonVolatileStorageID()
                                {
                                    Section = Section.InstrumentVariables,
                                    Index = (int)InstrumentVariable.PartNumber
                                })));
                    Proxy.Logger.Info("Part number: " + partNumber);

                    return partNumber;
                }
                catch (Exception ex)
                {
                    Proxy.Logger.WarnFormat("Instrument part number corrupt, unprovisioned, or unsupported: '{0}'", ex.Message);

                    return string.Empty;
                }
            }

            set
            {
                // Empty text is rejected, so this setter cannot clear the part number.
                Validations.NotNullNorEmpty(value, "Invalid part number");

                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID()
                    {
                        Section = Section.InstrumentVariables,
                        Index = (int)InstrumentVariable.PartNumber
                    },
                    Base64.Encode(
                    Encoding.UTF8.GetBytes(value))));

                Proxy.Product.RuntimeProperties.AddOrReplace(new Parameter 
                { Name = "PartNumber", Value = value });
            }
        }

        /// <summary>
        /// Gets or sets runtime flags.
        /// </summary>
        /// <value>
        /// A non-volatile storage controller property.
        /// </value>
        public RuntimeFlags Runtime
        {
            get
            {
                string flags = GetData(new NonVolatileStorageID()
                {
                    Section = Section.InstrumentVariables,
                    Index = (int)InstrumentVariable.RuntimeFlags
                });
                // An empty or whitespace entry, such as an unprovisioned one, maps to
                // RuntimeFlags.Default.
                if (string.IsNullOrWhiteSpace(flags)) return RuntimeFlags.Default;
                // Values that do not fit in an int also map to Default; for example "4294967295"
                // gives Default. Negative or non-numeric text makes Convert.ToUInt64 throw, and
                // that is not caught here.
                if (Convert.ToUInt64(flags) > Int32.MaxValue) return RuntimeFlags.Default;

                // By this point flags holds a number from 0 to Int32.MaxValue, which is cast
                // directly to the enum.
                return (RuntimeFlags)Convert.ToUInt32(
                    string.IsNullOrWhiteSpace(flags) ? "0" : flags);

            }

            set
            {
                // Stored as the enum's int value, which the getter parses back.
                SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID()
                    {
                        Section = Section.InstrumentVariables,
                        Index = (int)InstrumentVariable.RuntimeFlags
                    },
                    (int)value));

                Proxy.Product.RuntimeProperties.AddOrReplace(new Parameter 
                {
                    Name = "RuntimeFlags",
                    Value = (int)value
                });
            }
        }


        /// <summary>
        /// Gets or sets service date.
        /// </summary>
        /// <value>
        /// The host product property.
        /// </value>
        public DateTime ServiceDue
        {
            get
            {

                string dueDate = GetData(new NonVolatileStorageID()
                {
                    Section = Section.InstrumentVariables,
                    Index = (int)InstrumentVariable.ServiceDue
                });

                // An empty entry maps to DateTime.MinValue, which callers can read as no date set.
                if (string.IsNullOrWhiteSpace(dueDate)) return DateTime.MinValue;

                try
                {
                    // Values above Int32.MaxValue map to MinValue before they reach the int
                    // conversion.
                    if (Convert.ToUInt64(dueDate) > Int32.MaxValue) return DateTime.MinValue;

                    // The stored int is the compact date form that the setter writes with
                    // ToShortBinary, so the two conversions must stay paired.
                    return Convert.ToInt32(dueDate).FromShortBinary();
                }
                catch
                {
                    // Negative, non-numeric or unconvertible text also yields MinValue, so this
                    // getter does not throw on bad data.
                    return DateTime.MinValue;
                }

            }

            set
            {
                // Stores the date in the ToShortBinary int form that the getter reverses.
                SetData(new SetNonVolatileStorageData(
                        new NonVolatileStorageID()
                        {
                            Section = Section.InstrumentVariables,
                            Index = (int)InstrumentVariable.ServiceDue
                        },
                        value.ToShortBinary()));
                Proxy.Product.RuntimeProperties.AddOrReplace(new Parameter
                {
                    Name = "ServiceDue",
                    Value = value
                });
            }
        }


        public string ExternalNVSData
        {
            get
            {
                // Reads ExternalSoftwareStorage index 0 as Base64 UTF-8 text. Decode errors are
                // not caught.
                return Encoding.UTF8.GetString(Base64.Decode(
                    Proxy.NVS.GetData(new NonVolatileStorageID()
                    {
                        Section = Section.ExternalSoftwareStorage,
                        Index = 0
                    })));
            }
            set
            {
                // Empty text is rejected, so this entry cannot be cleared through this setter.
                Validations.NotNullNorEmpty(value, "Invalid data");
                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID()
                    {
                        Section = Section.ExternalSoftwareStorage,
                        Index = 0
                    },
                    Base64.Encode(
                    Encoding.UTF8.GetBytes(value))));
                Proxy.Product.RuntimeProperties.AddOrReplace(new Parameter
                { Name = "ExternalNVSData", Value = value });
            }
        }

        public INVSPayload Payload { get { return m_NVSPayload; } }



        /// <summary>
        /// Get NVS data
        /// </summary>
        public string GetData(Section section, int index)
        {
            // A convenience overload that builds the storage ID from a section and an index.
            return GetData(new NonVolatileStorageID(section, index));
        }

        /// <summary>
        /// Get NVS data
        /// </summary>
        public virtual string GetData(NonVolatileStorageID ToGet)
        {
            // Stays empty. It is returned only when Handle swallows an exception, since the
            // success path returns Str.
            string Result = String.Empty;

            ResultBufferParsedParameters Container = null;

            try
            {
                Proxy.Logger.DebugFormat("GetNonVolatileStorageData(): FWSection {0}, Index {1})",
                    (int)ToGet.Section,
                    ToGet.Index);
                Proxy.Context.Events.Debug(this, string.Format("GetNonVolatileStorageData(): FWSection {0}, Index {1})",
                    (int)ToGet.Section,
                    ToGet.Index));

                // The reply to this request lands in the NVSVariable result queue, which is read
                // next.
                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(
                    new GetNonVolatileStorage(ToGet));

                // The queue stays locked for the whole search and is released in finally.
                Container = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.NVSVariable);

                ResultBufferNVSDataParser Pr;
                List<string> Rest = new List<string>();
                string Str = string.Empty;
                // Dequeues until it finds the reply with the requested section and index.
                // Non-matching replies are set aside as their raw ToParse text.
                while ((Pr = Container.Dequeue() as ResultBufferNVSDataParser) != null)
                {
                    // For example, asking for (section 3, index 5) with replies (3,1), (3,5),
                    // (3,2) queued: (3,1) is set aside, the value of (3,5) is returned, and (3,2)
                    // is never dequeued.
                    if ((Pr.FirmwareSection == (int)ToGet.Section) && (Pr.Index == ToGet.Index))
                    {
                        Str = Pr.Value;
                        break;
                    }
                    else
                    {
                        Rest.Add(Pr.ToParse);
                    }
                }


                // Puts the set-aside replies back so other readers still receive them; in the
                // example, (3,1) is re-added behind (3,2).
                Container.Add(Rest);

                // An empty string means no matching reply was queued.
                return Str;
            }
            catch (Exception Ex)
            {
                InstrumentExtensions.Handle(Ex, this, Proxy);
            }
            finally
            {
                if (Container != null) Container.Unlock();

                Proxy.Logger.DebugFormat("/GetNonVolatileStorageData(): FWSection {0}, Index {1})",
                    (int)ToGet.Section,
                    ToGet.Index);
                Proxy.Context.Events.Debug(this, string.Format("/GetNonVolatileStorageData(): FWSection {0}, Index {1})",
                    (int)ToGet.Section,
                    ToGet.Index));
            }

            return Result;
        }

        /// <summary>
        /// Set NVS data
        /// </summary>
        public virtual void SetData(SetNonVolatileStorageData ToSet)
        {
            // Runs outside the try, so a missing proxy throws straight to the caller instead of
            // going through Handle.
            Validate();

            try
            {
                Proxy.Logger.DebugFormat("SetNonVolatileStorageData(): {0}",
                    ToSet.ToString());
                Proxy.Context.Events.Debug(this, string.Format("SetNonVolatileStorageData(): {0}",
                    ToSet.ToString()));

                // Blocks until the device completes the write. Channel errors go to Handle below.
                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(ToSet);
            }
            catch (Exception Ex)
            {
                InstrumentExtensions.Handle(Ex, this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SetNonVolatileStorageData(): {0}",
                    ToSet.ToString());
                Proxy.Context.Events.Debug(this, string.Format("/SetNonVolatileStorageData(): {0}",
                    ToSet.ToString()));
            }
        }

        /// <summary>
        /// Set NVS data
        /// </summary>
        public void SetData(Section section, int index, object data)
        {
            // The raw object is passed as it is; how it is turned into stored text is left to
            // SetNonVolatileStorageData.
            SetNonVolatileStorageData ToSet =
                new SetNonVolatileStorageData(
                    new NonVolatileStorageID
                    {
                        Section = section,
                        Index = index
                    },
                    data);
            SetData(ToSet);
        }

        /// <summary>
        /// Parameter validation
        /// </summary>
        public void Validate()
        {
            // Checks for a proxy first, then lets the proxy check its own state.
            if (Proxy == null) throw new ArgumentException("Missing active instrument proxy", "Proxy");
            Proxy.Validate();
        }
        /// <summary>
        /// Sleep routine (no-op) 
        /// </summary>
        public void Sleep(params object[] Parameters)
        {
            // no-op
        }

        /// <summary>
        /// Shutdown routine (no-op) 
        /// </summary>
        public void Shutdown()
        {
            // no-op
        }

        /// <summary>
        /// Initialization routine (no-op) 
        /// </summary>
        public void Initialize()
        {
            // no-op
        }



        #region IInstance Members

        /// <summary>
        /// Component error handling attribute
        /// </summary>
        public ComponentErrorHandling ErrorHandling{ get; set; }

        #endregion
    }

    /// <summary>
    /// This class is a simple derivative of NVSController.
    /// </summary>
    /// <seealso cref="Valvabex.Instruments.NVSController"/>
    internal
    class NVSControllerProfiled
        : NVSController
    {
        /// <summary>
        /// Passes the host to the base constructor and adds nothing, so it behaves exactly like
        /// NVSController.
        /// </summary>
        public NVSControllerProfiled(InstrumentProxy HostProxy)
            : base(HostProxy)
        {
        }
    }
}

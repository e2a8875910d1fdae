/*
 * Stores byte payloads in an instrument's SID chips and reads them back, keyed by each chip's
 * family string. A family is supported when its last two characters appear in a fixed registry
 * that gives a capacity and whether writes are allowed. SIDController enumerates chips lazily on
 * first use and caches a SIDDesc per chip holding size, CRC, page count and data length. Page 0 of
 * a chip holds that descriptor as comma-separated text, and pages from 1 up hold the payload as
 * Base64 text in chunks of at most 32 bytes. Reads rebuild the Base64 text from the pages, check
 * its CRC against the cached descriptor and decode it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics;
using Valvabex.Communication.Structures;
using Valvabex.Generics.Extensions;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Per-family capacity and write permission, looked up through GetLayout.
    /// </summary>
    public class SIDLayout
    {
        public int Size { get; set; }

        public bool WriteCapable { get; set; }
    }

    public static class SIDStringExtensions
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static Dictionary<string, SIDLayout> m_SupportedRegistry;

        static SIDStringExtensions()
        {           
            m_SupportedRegistry = new Dictionary<string,SIDLayout>();
            m_SupportedRegistry.Add("43", new SIDLayout() { WriteCapable = true, Size = 20000 });
            m_SupportedRegistry.Add("2D", new SIDLayout() { WriteCapable = false, Size = 1000 });
        }

        /// <summary>
        /// Looks up by the last two characters only, so "0043" and "43" both resolve to the "43"
        /// entry; an empty, one-character or unknown family fails validation.
        /// </summary>
        public static SIDLayout GetLayout(this string SIDFamily)
        {
            Validations.NotNullNorEmpty(SIDFamily, "SIDFamily");
            Validations.IsTrue(SIDFamily.Length >= 2, "SIDFamily is corrupt");

            SIDLayout result;
            Validations.IsTrue(m_SupportedRegistry.TryGetValue(SIDFamily.Right(2), out result), "SIDFamily is unknown");
 
            return result;
        }

        /// <summary>
        /// Catches every exception from GetLayout, so null, short and unknown families all report
        /// false.
        /// </summary>
        public static bool Supported(this string SIDFamily)
        {
            try
            {
                SIDFamily.GetLayout();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
    
    /// <summary>
    /// Descriptor kept in page 0 of a chip and cached by SIDController; ToString and TryParse use
    /// the same Size,CRC,PageCount,DataSize field order.
    /// </summary>
    public class SIDDesc : SIDLayout
    {
        public uint CRC { get; set; }

        public int PageCount { get; set; }

        public int DataSize { get; set; }

        public override string ToString()
        {
            // The text must fit one 32-byte page; for example "20000,123456789,3,80" is 20
            // characters and passes.
            string result = string.Format("{0},{1},{2},{3}", Size, CRC, PageCount, DataSize);
            Validations.IsTrue(result.Length <= SIDController.MaxBytesPerPage, "Invalid metadata page size");
            return result;
        }

        /// <summary>
        /// Returns false instead of throwing on null input, fewer than four fields or non-numeric
        /// fields; Size and PageCount above 32767 also fail because they go through ToInt16.
        /// WriteCapable is not part of the text and stays false.
        /// </summary>
        public static bool TryParse(string ToDeserialize, out SIDDesc sidDesc)
        {
            sidDesc = null;
            try
            {
                string[] splits = ToDeserialize.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                SIDDesc result = new SIDDesc();
                result.Size = Convert.ToInt16(splits[0]);
                result.CRC = Convert.ToUInt32(splits[1]);
                result.PageCount = Convert.ToInt16(splits[2]);
                result.DataSize = Convert.ToInt32(splits[3]);
                sidDesc = result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    internal class SIDController : ISIDController
    {
        internal InstrumentProxy Proxy;

        /// <summary>
        /// Page size used both to chunk payloads in Write and to limit the descriptor text.
        /// </summary>
        public const int MaxBytesPerPage = 32;
        
        /// <summary>
        /// Cached descriptors by family; it stays null until Enumerate runs, which is what
        /// EnsureEnumerated tests.
        /// </summary>
        private ParameterList m_DescByID;

        /// <summary>
        /// Maps family to chip index for addressing reads and writes; Enumerate replaces it.
        /// </summary>
        private Dictionary<string, int> m_IndexByID = new Dictionary<string, int>();

        internal SIDController(InstrumentProxy HostProxy)
        {
            Proxy = Generics.Validations.NotNull(HostProxy, "Proxy");
        }

		public void Validate()
		{
            if (Proxy == null) throw new ArgumentException("Missing active instrument proxy", "Proxy");
            Proxy.Validate();
		}

		public void Sleep(params object[] Parameters)
		{
		}

		public void Shutdown()
		{
		}

		public void Initialize()
		{
		}

		public ComponentErrorHandling ErrorHandling
		{
			get;
			set;
		}

        private void EnsureEnumerated()
        {
            // m_IndexByID starts non-null, so m_DescByID being null is what triggers the first
            // enumeration.
            if (m_DescByID == null || m_IndexByID == null)
            {
                Enumerate();
            }
        }

        /// <summary>
        /// Rebuilds both caches from the chips. It reads each chip's family, skips unsupported ones
        /// and parses its page-0 descriptor, falling back to a descriptor built from the layout
        /// with no pages when parsing fails. Dictionary.Add throws if two chips report the same
        /// family string.
        /// </summary>
        public void Enumerate()
        {
            m_DescByID = new ParameterList();
            m_IndexByID = new Dictionary<string, int>();
            // SIDCount queries the instrument again on every loop test.
            for (int i = 0; i < SIDCount; i++)
            {
                string SIDFamily = GetSIDData(SIDChipSection.SIDFamily, i);

                if (!SIDFamily.Supported())
                {
                    Proxy.Logger.InfoFormat("SID Family '{0}' is not supported, ignoring", SIDFamily);
                    continue;
                }
                
                SIDLayout layout = SIDFamily.GetLayout();
                SIDDesc desc;
                // The descriptor arrives as hex and is converted to text before parsing.
                if (!SIDDesc.TryParse(GetSIDData(SIDChipSection.SIDDescriptor, i).HexToString(), out desc))
                {
                    Proxy.Logger.DebugFormat("SID descriptor created for #{0}, '{1}' family", i, SIDFamily);
                    desc = new SIDDesc();
                    desc.Size = layout.Size;
                    desc.WriteCapable = layout.WriteCapable;
                    // PageCount 0 makes a later Read fetch no pages.
                    desc.PageCount = 0;
                    desc.DataSize = 0;
                }
                
                m_DescByID.Add(new Parameter() { Name = SIDFamily, Value = desc });
                m_IndexByID.Add(SIDFamily, i);   
            }
        }

        /// <summary>
        /// Asks the instrument for the chip count; any failure, including an empty or non-numeric
        /// reply, yields 0, so Enumerate then finds no chips.
        /// </summary>
        public int SIDCount
        {
            get
            {
                try
                {
                    return Convert.ToInt32(GetSIDData(SIDChipSection.SIDCount));
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Sends a storage read for one section of one chip and page, then searches the locked SID
        /// result queue for the reply whose FWCode, chip index and page number all match;
        /// non-matching replies are re-queued. When none matches, it logs an error and returns
        /// empty.
        /// </summary>
        private string GetSIDData(SIDChipSection ToGet, int chipIndex = 0, int label = 0, int pageNumber = 0)
        {
            ResultBufferParsedParameters queueLocked = null;
            try
            {
                Proxy.Logger.DebugFormat("GetSIDData(): chipIndex {0}, SIDSection {1})", chipIndex, (int)ToGet);
                Proxy.Context.Events.Debug(this, string.Format("GetSIDData(): chipIndex {0}, SIDSection {1})", chipIndex, (int)ToGet));
                
                var resultsToAddBack = new List<string>();
                string parsedResult = string.Empty;

                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion<GetSIDStorageOperation>(
                    new GetSIDStorageOperation(ToGet, chipIndex, label, pageNumber));
                queueLocked = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.SID);

                ResultBufferSIDDataParser parsedParameter;
                while ((parsedParameter = queueLocked.Dequeue() as ResultBufferSIDDataParser) != null)
                {
                    int operationId = 0;
                    // Maps the requested section to the FWCode a reply must carry: 0 for the
                    // family, 2 for the descriptor and 3 for the count; any other section keeps 0.
                    switch (ToGet)
                    {
                        case SIDChipSection.SIDFamily   : operationId = 0; break;
                        case SIDChipSection.SIDDescriptor : operationId = 2; break;
                        case SIDChipSection.SIDCount      : operationId = 3; 
                            // For the count, any reply with FWCode 3 is taken even if its chip
                            // index or page differ; such a reply is still re-queued and the search
                            // goes on, so a later FWCode 3 reply overwrites the value.
                            if (parsedParameter.FWCode == operationId)  parsedResult = parsedParameter.Value;
                            break;
                    }
                    if (parsedParameter.FWCode == operationId
                        && parsedParameter.ChipIndex == chipIndex
                        && parsedParameter.PageNumber == pageNumber)
                    {
                        parsedResult = parsedParameter.Value;
                        break;
                    }
                    else
                    {
                        resultsToAddBack.Add(parsedParameter.ToParse);
                    }
                }
                queueLocked.Add(resultsToAddBack);
                if (string.IsNullOrEmpty(parsedResult))
                {
                    Proxy.Logger.Error("Non volatile data not found");
                }
                return parsedResult;
            }
            catch (Exception ex)
            {
                // Unlike the RFID controller, failures are rethrown after handling, so callers
                // such as SIDCount and Read see them.
                ex.Handle(this, Proxy);
                throw;
            }
            finally
            {
                if (queueLocked != null) queueLocked.Unlock();
                Proxy.Logger.DebugFormat("/GetSIDData():  chipIndex {0}, SIDSection {1})", chipIndex, (int)ToGet);
                Proxy.Context.Events.Debug(this, string.Format("/GetSIDData(): chipIndex {0}, SIDSection {1})", chipIndex, (int)ToGet));
            }
        }
        
        /// <summary>
        /// Validates the proxy, then sends a storage write for one page; errors are handled and
        /// rethrown, so Write stops at the first failed page.
        /// </summary>
        private void SetSIDData(int chipIndex, int pageNumber, object value, int label = 0)
        {
            Validate();
            try
            {
                Proxy.Logger.DebugFormat("SetSIDData(): ChipIndex {0}, Value {1}", chipIndex, value.ToString());
                Proxy.Context.Events.Debug(this, string.Format("SetSIDData(): ChipIndex {0}, Value {1}", chipIndex, value.ToString()));

                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion<SetSIDStorageOperation>(
                    new SetSIDStorageOperation(chipIndex, pageNumber, value, label));
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
                throw;
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SetSIDData(): ChipIndex {0}, Value {1}", chipIndex, value.ToString());
                Proxy.Context.Events.Debug(this, string.Format("/SetSIDData(): ChipIndex {0}, Value {1}", chipIndex, value.ToString()));
            }
        }

        /// <summary>
        /// Families of the enumerated chips, as the dictionary enumerates its keys.
        /// </summary>
        public string[] SIDs
        {
            get
            {
                EnsureEnumerated();
                return m_IndexByID.Keys.ToArray();
            }
        }

        public SIDDesc DescOf(string SID)
        {
            EnsureEnumerated();
            // Returns the cached descriptor, which Write replaces, not a fresh read from the chip.
            return m_DescByID[SID].AsTypeOf<SIDDesc>();
        }

        /// <summary>
        /// Getting reads and verifies the full payload from the chip; setting writes it and
        /// refreshes the cached descriptor. Both enumerate first if needed.
        /// </summary>
        public byte[] this[string SID]
        {
            get
            {
                EnsureEnumerated();
                byte[] result;
                Read(SID, out result);
                return result;
            }

            set 
            {
                EnsureEnumerated();
                Write(SID, value);
            }
        }

        /// <summary>
        /// Skips any SID whose read fails and logs a warning, so the list can be partial.
        /// </summary>
        [Obsolete("Use SIDPayloadsStrict so errors don't get ignored")]
        public ParameterList SIDPayloads
        {
            get
            {
                ParameterList result = new ParameterList();
                foreach (var sid in SIDs)
                {
                    try
                    {
                        result.AddAsParameter(sid, this[sid]);
                    }
                    catch (Exception ex)
                    {
                        Proxy.Logger.Warn(ex);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Stops at the first failing SID and rethrows, so callers get either all payloads or an
        /// exception.
        /// </summary>
        public ParameterList SIDPayloadsStrict
        {
            get
            {
                ParameterList result = new ParameterList();
                foreach (var sid in SIDs)
                {
                    try
                    {
                        byte[] payload = this[sid];
                        result.AddAsParameter(sid, payload);
                    }
                    catch (Exception ex)
                    {
                        Proxy.Logger.Error(ex);
                        throw;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Reassembles the payload from pages 1 to PageCount of the cached descriptor, trims the
        /// joined text to DataSize characters, and checks its CRC against the cached CRC before
        /// Base64-decoding it.
        /// </summary>
        private void Read(string chipID, out byte[] payloadData)
        {
            Proxy.Logger.DebugFormat("Attempting to read SID '{0}'", chipID);

            // Reading needs a supported layout, write capable or not.
            Validations.IsTrue(chipID.Supported(), string.Format("SID '{0}' is not supported", chipID));

            StringBuilder builder = new StringBuilder();
            int chipIndex = m_IndexByID[chipID];
            SIDDesc desc = m_DescByID[chipID].AsTypeOf<SIDDesc>();
            int pageCount = desc.PageCount;
            int dataCount = desc.DataSize;
            // Write puts PageCount -1 on the chip before it writes pages, so a descriptor that
            // still holds -1 when Enumerate reads it back, from a write that never finished, is
            // rejected here.
            Validations.IsTrue(pageCount != -1, string.Format("SID '{0}' payload corrupt or invalid", chipID));

            for (int pageNumber = 1; pageNumber <= pageCount; pageNumber++)
            {
                // Payload pages are read with the same section code as the page-0 descriptor; each
                // hex reply is converted to text.
                string page = GetSIDData(SIDChipSection.SIDDescriptor, chipIndex, 0, pageNumber).HexToString();
                
                builder.Append(page);
            }


            // recover from data string and compare CRCs
            string resultMessage = builder.ToString().Substring(0, dataCount);
            uint resultCRC = new CRC().Calculate(resultMessage);

            // DescOf returns the cached descriptor, so after a Write in this session the expected
            // CRC comes from memory, not from page 0.
            Validations.IsTrue(DescOf(chipID).CRC == resultCRC, string.Format("SID '{0}' payload corrupt", chipID));

            payloadData = Base64.Decode(resultMessage);

            Proxy.Logger.DebugFormat("{0} bytes of payload read", payloadData.Length);
        }

        /// <summary>
        /// Requires a write-capable layout. Encodes the data as Base64, splits its ASCII bytes into
        /// 32-byte pages, then writes page 0 metadata, the payload pages, and page 0 again with the
        /// real page count.
        /// </summary>
        private void Write(string chipID, byte[] data)
        {
            Proxy.Logger.DebugFormat("Attempting to write SID '{0}' with {1} bytes of payload", chipID, data.Length);

            SIDLayout layout = chipID.GetLayout();

            Validations.IsTrue(layout.WriteCapable, string.Format("SID '{0}' does not supported write capabilities", chipID));
            
            string asciiText = Base64.Encode(data);
            int characterCount = asciiText.Length;
            byte[] bytes = ASCIIEncoding.ASCII.GetBytes(asciiText);
            // Rounds up: 70 bytes give 70 / 32 = 2 with remainder 6, so 3 pages of 32, 32 and 6
            // bytes.
            int pageCount =  (bytes.Length % MaxBytesPerPage == 0) ?
                             (bytes.Length / MaxBytesPerPage) : (bytes.Length / MaxBytesPerPage + 1);
            // Relies on enumeration having run; the indexer setter ensures that before calling
            // Write.
            int chipIndex = m_IndexByID[chipID];
            int sum = 0;

            uint textCRC = new CRC().Calculate(asciiText);
            // metadata
            var metaData = new SIDDesc();
            metaData.CRC = textCRC;
            metaData.DataSize = characterCount;
            metaData.Size = layout.Size;
            // Written first with PageCount -1, so an interrupted write leaves a descriptor that
            // Read rejects.
            metaData.PageCount = -1;
            // m_DescByID
            var descForCache = new SIDDesc()
            {
                CRC = textCRC,
                DataSize = characterCount,
                Size = layout.Size,
                PageCount = pageCount,
            };
            // The cache is updated before any chip write, so if a page write fails the cache
            // already holds the new CRC and page count.
            m_DescByID.AddOrReplace(new Parameter() { Name = chipID, Value = descForCache });

            // ToString enforces the 32-character limit and throws before anything is written to
            // the chip.
            string serializedMetadata = metaData.ToString();
            SetSIDData(chipIndex, 0, serializedMetadata);

            // payload
            int remainingAmount;
            for (int pageNumber = 1; pageNumber <= pageCount; pageNumber++)
            {
                // For page 3 of 70 bytes, 70 - 2 * 32 = 6 bytes remain, so a 6-byte chunk is
                // copied from offset 64.
                remainingAmount = bytes.Length - (pageNumber - 1) * MaxBytesPerPage;
                byte[] payloadData = (remainingAmount < MaxBytesPerPage) ? new byte[remainingAmount] : new byte[MaxBytesPerPage];
                
                Array.Copy(bytes, sum, payloadData, 0, payloadData.Length);
                // sum always advances by a full page; only the last chunk can be shorter, and no
                // copy follows it.
                sum += MaxBytesPerPage;

                string payloadText = ASCIIEncoding.ASCII.GetString(payloadData);
                SetSIDData(chipIndex, pageNumber, payloadText);
            }

            // now update metadata with number of pages
            SetSIDData(chipIndex, 0, descForCache.ToString());
        }
    }

    /// <summary>
    /// Adds nothing to SIDController beyond forwarding the host proxy to the base constructor.
    /// </summary>
    internal class SIDControllerProfiled : SIDController
    {
        public SIDControllerProfiled(InstrumentProxy HostProxy)
            : base(HostProxy)
        {
        }
    }
}

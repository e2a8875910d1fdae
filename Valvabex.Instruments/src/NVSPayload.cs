using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using log4net.Config;
using Valvabex.Generics;
using Valvabex.Communication.Structures;
using Valvabex.Products;
using Valvabex.Protocols;

namespace Valvabex.Instruments
{
    #region Class: NVSPayload
    /// <summary>
    /// Provides a standard way of storing arbitrary payloads in an instrument NVS
    /// </summary>
    public class NVSPayload : INVSPayload 
    {
        #region Internals
        internal InstrumentProxy Proxy;
        private log4net.ILog m_Logger = Log.Initialize();

        /// <summary>
        /// Page size is counted in string characters of the Base64 text, not in decoded bytes,
        /// because every split below uses string length.
        /// </summary>
        private const Int32 m_NVSPayloadMaxPageSizeInBytes = 448;   // Maximum page size we can store per page (sections 3,X, X==page count)
        /// <summary>
        /// 15 pages of 448 characters each caps a packed payload at 6720 Base64 characters, and
        /// PackPayload throws past that.
        /// </summary>
        private const Int32 m_NVSPayloadMaxPageCount = 15;          // Maximum amount of pages we can store
        #endregion
        #region Constructor
        public NVSPayload(InstrumentProxy HostProxy)
        {
            Proxy = Validations.NotNull(HostProxy, "HostProxy");
        }
        #endregion
        #region Properties
        /// <summary>
        /// Zero stands for both an unset signature and one that cannot be parsed, so a stored CRC
        /// that happened to equal 0 would read as "nothing stored".
        /// </summary>
        public UInt32 PayloadCRC                        // Retrieves previously stored data signature
        {
            get
            {
                var crcs = Proxy.NVS.GetData(new Valvabex.Communication.Structures.NonVolatileStorageID() { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = (Int32)NVSSectionConnectionIndex.PayloadSignature });
                if (!String.IsNullOrWhiteSpace(crcs))
                {
                    try { return Convert.ToUInt32(crcs); }
                    catch (Exception e) { m_Logger.Warn(e); }
                }
                return 0;
            }
        }
        /// <summary>
        /// An unset or unparsable count reads as 0, and Data then returns an empty payload without
        /// touching any page.
        /// </summary>
        public Int32 PayloadPageCount                 // Retrieves number of pages
        {
            get
            {
                string pgs = Proxy.NVS.GetData(new Valvabex.Communication.Structures.NonVolatileStorageID() { Section = Valvabex.Communication.Structures.Section.InstrumentVariables, Index = (Int32)NVSSectionConnectionIndex.PayloadPageCount });
                if (!String.IsNullOrWhiteSpace(pgs))
                {
                    try { return Convert.ToInt32(pgs); }
                    catch (Exception e) { m_Logger.Warn(e); }
                }
                return 0;
            }
        }
        /// <summary>
        /// Pages are read in order from index 0 to count-1 and joined in that order, matching the
        /// order Set wrote them. A wrong count silently truncates the payload or appends stale page
        /// content.
        /// </summary>
        public String Data                              // Returns Base64 encoded, compressed payload string
        {
            get
            {
                // Only the stored page count decides how many pages are read; the stored signature
                // is not checked against the joined text here.
                int pcount = PayloadPageCount;            // Result value
                if (pcount == 0)
                    return String.Empty;                // Empty payload, unset, no data likely stored, valid

                m_Logger.DebugFormat("Retrieving payload, {0} pages found", pcount); // Payload not blank and we got a page count, likely good signs

                var sb = new StringBuilder();
                for (int p = 0; p < pcount; p++)
                {
                    String page = Proxy.NVS.GetData(new Valvabex.Communication.Structures.NonVolatileStorageID() { Section = Valvabex.Communication.Structures.Section.SoftwareStorage, Index = p });

                    sb.Append(page);
                }
                String payload = sb.ToString();

                m_Logger.DebugFormat("Payload retrieved, {0} bytes in length", payload.Length);
                return payload;
            }
        }
        #endregion
        #region Methods
        #region NVS Payload Management Specifics
        /// <summary>
        /// Clears NVS signature and page count, no product clear
        /// </summary>
        /// <remarks>
        /// The reasoning behind is based on the fact that we're uncertain of wipe cycles and consequences.
        /// </remarks>        
        public void Clear()
        {
            // The signature and count are zeroed, but page contents stay in NVS. Readers see an
            // empty payload only because Data stops at a count of 0.
            try
            {
                m_Logger.Debug("Clearing NVS payload");

                // Requires: Authenticated service connection
                Validations.IsTrue(Proxy.Protocol != null && Proxy.Protocol.Attributes.HasFlag(ProtocolAttributes.Service), "Service protocol required");

                // Nuke payload signature
                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (Int32)NVSSectionConnectionIndex.PayloadSignature }, 0));

                // Nuke payload pages
                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (Int32)NVSSectionConnectionIndex.PayloadPageCount }, 0));

                        // No page content beyond this point
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so callers still see the failure.
                m_Logger.Error(e);
                throw;
            }
        }
        /// <summary>
        /// Packs a payload into a Base64 encoded compressed entity and determines its CRC32 and page count
        /// </summary>
        /// <param name="Payload">Payload to pack</param>
        /// <param name="PayloadBase64">Base64 encoded compressed payload</param>
        /// <param name="PayloadCRC32">CRC32 of the encoded payload</param>
        /// <param name="PayloadPages">Number of NVS pages required</param>
        public static void PackPayload(object Payload, out String PayloadBase64, out UInt32 PayloadCRC32, out Int32 PayloadPages)
        {
            // Payload results reset
            PayloadBase64 = null;	// Encoded payload
            PayloadCRC32 = 0;       // Payload CRC
            PayloadPages = 0;       // Payload page count

            Validations.NotNull(Payload, "Invalid payload");            // Sanity
            // Compression.Pack gives the Base64 text; the CRC and page count below are both taken
            // from this same string.
            PayloadBase64 = Compression.Pack(Payload);

            // The CRC is taken over the encoded text rather than the product object, so equal
            // packed text means equal signatures whatever the in-memory state.
            PayloadCRC32 = new CRC().Calculate(PayloadBase64);      // Avoid comparisons against logical, mutable product structures
            // This is a ceiling division. For example, 448 characters gives (447/448)+1 = 1 page,
            // 449 gives (448/448)+1 = 2, and 900 gives 3. An empty string gives (-1/448)+1 = 1
            // under integer truncation, yet no page would be written for it.
            PayloadPages = ((PayloadBase64.Length - 1) / m_NVSPayloadMaxPageSizeInBytes) + 1;    // Determine number of chunks required, 0 basis, even with leftover we pad to a whole chunk
            // The check runs after the outputs are assigned, so on overflow the out values are
            // already set when the exception leaves.
            Validations.IsTrue(PayloadPages <= m_NVSPayloadMaxPageCount, "Payload size overflow");

        }
        /// <summary>
        /// Unpack Base64 encoded packed entity, regenerates binary payload using Type information
        /// </summary>
        public static TPayload UnpackPayload<TPayload>(String PackedPayload)
        {
            // Null or empty text yields default(TPayload), null for reference types, instead of
            // throwing.
            if (String.IsNullOrEmpty(PackedPayload))
                return default(TPayload);

          return Compression.Unpack<TPayload>(PackedPayload);
        }

        /// <summary>
        /// Detects payload deviation and provides NVS payload CRC32
        /// </summary>
        private Boolean DetectPayloadDeviation(UInt32 PayloadCRC32, out UInt32 PayloadCRC32NVS)
        {
            // The NVS value is read on every call, and a zero here means unset or unreadable.
            PayloadCRC32NVS = PayloadCRC;

            // With no stored signature there is nothing to compare against, so any payload counts
            // as changed and a write goes ahead.
            if (PayloadCRC32NVS == 0)   // nothing found in NVS
            {
                m_Logger.DebugFormat("Payload NVS signature is unset");
                return true;   // Deviation detected, nothing to compare against
            }

            m_Logger.Debug(String.Format(PayloadCRC32NVS == PayloadCRC32 ? "Payload signature matches NVS signature ({0})" : "NVS Payload deviation detected", PayloadCRC32));
            return PayloadCRC32NVS != PayloadCRC32;
        }

        #region Get, Set, Commit, Refresh, Import
        /// <summary>
        /// Writes instrument payload, if signature is different.  No verification checks beyond
        /// </summary>
        /// <param name="Payload">Instrument payload</param>
        public void Set<TPayload>(TPayload Payload) where TPayload : IProduct
        {
            try
            {
                m_Logger.DebugFormat("Setting NVS payload for product '{0}', classed '{1}', named as '{2}'", Payload.ID, Payload.ClassID, Payload.Name);

                // Requires: Authenticated service connection
                Validations.IsTrue(Proxy.Protocol != null && Proxy.Protocol.Attributes.HasFlag(ProtocolAttributes.Service), "Service protocol required");

                // Manage payload signatures
                Payload.Signatures.Info = Proxy.NVS.InstrumentInfo.GetSignature(InstrumentInfoParameters.SignableKeys);
                Payload.Signatures.Firmware = Proxy.NVS.FirmwareInfo.GetSignature(null); // Signable firmware keys

                String payloadBase64;   // Encoded payload
                UInt32 payloadCRC32;    // Payload CRC
                Int32 payloadPages;     // Payload page count

                PackPayload(Payload, out payloadBase64, out payloadCRC32, out payloadPages);
                m_Logger.DebugFormat("Payload processed, {0} bytes / {1} pages long",payloadBase64.Length, payloadPages);

                UInt32 payloadCRC32NVS; // NVS payload CRC
                // A matching CRC skips every write, because NVS writes only happen when the
                // content has changed.
                if (!DetectPayloadDeviation(payloadCRC32, out payloadCRC32NVS))
                {
                    m_Logger.DebugFormat("Set redundant, product matchs NVS copy");
                    return;
                }

                // The signature is unset before the pages and stored only after the last one, so a
                // failure partway leaves no signature and the next Set writes everything again.
                m_Logger.DebugFormat("Storing payload signature ({0}) and page count ({1})", payloadCRC32, payloadPages);

                // Unset payload signature
                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (Int32)NVSSectionConnectionIndex.PayloadSignature }, 0));

                // Store payload pages
                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (Int32)NVSSectionConnectionIndex.PayloadPageCount }, payloadPages));

                // Page indices start at 0 in the NVSPayload section, matching the read loop in
                // Data.
                Int32 pageID = 0;   // NVSPayload specific page count
                Int32 byteCount = 0;    // Payload byte count
                while (!String.IsNullOrEmpty(payloadBase64))
                {
                    // Each chunk is at most 448 characters; only the last may be shorter, and it
                    // is written as is with no padding.
                    var page = payloadBase64.Substring(0, payloadBase64.Length > m_NVSPayloadMaxPageSizeInBytes ? m_NVSPayloadMaxPageSizeInBytes : payloadBase64.Length);

                    Proxy.NVS.SetData(new SetNonVolatileStorageData(new NonVolatileStorageID() { 
                        Section = Valvabex.Communication.Structures.Section.SoftwareStorage, 
                        Index = pageID++ }, 
                        page));
                    byteCount += page.Length;
                    // The loop ends once the string is consumed, so the number of pages written
                    // equals payloadPages for any non-empty payload.
                    payloadBase64 = payloadBase64.Remove(0, page.Length);   // Release what we've processed
                }
                // Store payload signature
                Proxy.NVS.SetData(new SetNonVolatileStorageData(
                    new NonVolatileStorageID() { Section = Section.InstrumentVariables, Index = (Int32)NVSSectionConnectionIndex.PayloadSignature }, payloadCRC32));
                m_Logger.InfoFormat("Payload set, {0} bytes", byteCount);
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                throw;
            }
        }
        /// <summary>
        /// This uses the same chunking as Set, yielding 448-character slices lazily with the last
        /// one possibly shorter. Null or empty input yields nothing.
        /// </summary>
        public static IEnumerable<String> GetPages(String payloadBase64)
        {
            while (!String.IsNullOrEmpty(payloadBase64))
            {
                var page = payloadBase64.Substring(0, payloadBase64.Length > m_NVSPayloadMaxPageSizeInBytes ? m_NVSPayloadMaxPageSizeInBytes : payloadBase64.Length);
                payloadBase64 = payloadBase64.Remove(0, page.Length);   // Release what we've processed

                yield return page;
            }
        }
        /// <summary>
        /// Calculates CRC32 representation for instrument paylad
        /// </summary>
        /// <param name="payloadBase64">Payload previously encoded in Base64</param>
        public static UInt32 CalculateCRC(String payloadBase64)
        {
            // This uses the same CRC as PackPayload, so the result compares directly with
            // PayloadCRC.
            return new CRC().Calculate(payloadBase64);
        }
        /// <summary>
        /// Retrieves instrument NVS payload
        /// </summary>
        /// <returns>True when a payload was retrieved, false otherwise</returns>
        public Boolean Get<TPayload>(out TPayload Payload) where TPayload : IProduct
        {
            Payload = default(TPayload);

            try
            {
                // Reading Data performs one NVS read per page.
                String payload = Data;
                if (String.IsNullOrEmpty(payload))// Empty payload, unset, no data likely stored, valid
                    return false;
                Payload = UnpackPayload<TPayload>(payload);
                return true;
            }
            catch (Exception e)
            {
                // Any read or unpack failure is logged and reported as false, not thrown, so a
                // corrupt payload looks the same as a missing one.
                m_Logger.Error(e);
            }
            return false;
            
        }
        /// <summary>
        /// Retrieves instrument NVS payload
        /// </summary>
        /// <returns>Unpacked instrument payload</returns>
        public TPayload Get<TPayload>() where TPayload : IProduct
        {
            String payload = Data;
            if (String.IsNullOrEmpty(payload))// Empty payload, unset, no data likely stored, valid
                throw new InvalidOperationException("Payload string null or empty");
            return UnpackPayload<TPayload>(payload);
        }

        /// <summary>
        /// Imports NVS payload into the proxy product
        /// </summary>
        /// <returns>Detected product deviation</returns>
        public ProductDeviation Import()
        {
            try
            {
                m_Logger.Debug ("Attempting to import payload");
                // Requires: Authenticated service connection
                Validations.IsTrue(Proxy.Protocol != null && Proxy.Protocol.Attributes.HasFlag(ProtocolAttributes.Service), "Service protocol required");
                m_Logger.DebugFormat("Importing against proxy product '{0}', classed '{1}', named as '{2}', signed as '{3}'", Proxy.Product.ID, Proxy.Product.ClassID, Proxy.Product.Name, Proxy.Product.Signatures.ToString());

                Product payload;
                // A false result covers both an empty NVS and a payload that failed to unpack.
                if (!this.Get<Product>(out payload))// Empty payload, unset, no data likely stored, valid
                {
                    m_Logger.DebugFormat("Import failed, NVS is empty");
                    return ProductDeviation.Invalid;
                }
                // The stored signatures are overwritten with the live instrument's, so the
                // deviation below compares current instrument state, not what was stored.
                payload.Signatures.Info = Proxy.NVS.InstrumentInfo.GetSignature(InstrumentInfoParameters.SignableKeys);
                payload.Signatures.Firmware = Proxy.NVS.FirmwareInfo.GetSignature(null); // Signable firmware keys

                m_Logger.DebugFormat("Imported payload product '{0}', classed '{1}', named as '{2}', signed as '{3}'", payload.ID, payload.ClassID, payload.Name, payload.Signatures.ToString());

                // Compare product class identifier
                if (Proxy.Product.ClassID != payload.ClassID)
                {
                    m_Logger.WarnFormat("Product class identifier mismatch: {0}, NVS is {1}", Proxy.Product.ClassID, payload.ClassID);
                    return ProductDeviation.Invalid;
                }

                //Validation: If your product structure does not match the payload, devices can brick. Not something you want to get wrong!
                payload.Validate();

                // The deviation is computed before the copy below, since after copying the two
                // would compare equal.
                ProductDeviation deviation = Proxy.Product.Signatures.CompareTo(payload.Signatures);
                m_Logger.InfoFormat("Payload deviations detected: " + deviation.ToString());
                
                // SideLoad
                Proxy.Product.Properties.Copy(payload.Properties);
                Proxy.Product.Signatures.Copy(payload.Signatures);
                // This is logged only to confirm the sync; after the copy it is expected to show
                // no deviation.
                m_Logger.DebugFormat("Post sync deviations: " + Proxy.Product.Signatures.CompareTo(payload.Signatures).ToString());

                return deviation; // Return deviation since the last import
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                throw;
            }
        }
        /// <summary>
        /// Synchronizes member payload
        /// </summary>
        /// <param name="Payload"></param>
        /// <returns>Deviation between the given payload and the NVS payload</returns>
        public ProductDeviation Refresh<TPayload>(ref TPayload Payload) where TPayload : IProduct
        {
            try
            {
                // Validations.NotNull is given the generic value directly, so this check applies
                // to reference-type payloads.
                Validations.NotNull(Payload, "Invalid payload");

                String payloadBase64;   // Encoded payload
                UInt32 payloadCRC32;    // Payload CRC
                Int32 payloadPages;     // Payload page count

                PackPayload(Payload, out payloadBase64, out payloadCRC32, out payloadPages);
                m_Logger.DebugFormat("Payload processed, {0} bytes / {1} pages long", payloadBase64.Length, payloadPages);

                UInt32 payloadCRC32NVS;
                // An equal CRC means the packed forms are identical, so no NVS read is needed.
                if (!DetectPayloadDeviation(payloadCRC32, out payloadCRC32NVS))
                {
                    return ProductDeviation.Nothing;
                }
                // A copy of the caller's signatures is kept because Payload is replaced by the
                // NVS payload below.
                var deviations = new ProductSignatures();
                deviations.Copy(Payload.Signatures);

                // Retrieve NVS payload; when NVS is empty or its payload fails to unpack, the
                // caller's payload is kept and the result is Invalid, as in Import.
                TPayload stored;
                if (!Get<TPayload>(out stored))
                    return ProductDeviation.Invalid;
                Payload = stored;

                // Compare payloads by signatures
                return deviations.CompareTo(Payload.Signatures);

            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                throw;
            }
        }
        #endregion
        #endregion
        #region Commit (here)
        /// <summary>
        /// Writes instance member payload to NVS
        /// </summary>
        public void Commit()
        {
            try
            {
                m_Logger.Debug("Committing proxy payload");

                // Commit requires a proxy product; Set then enforces the service-protocol
                // requirement.
                Validations.NotNull(Proxy.Product, "Invalid proxy payload");

                Set<Product>(Build<Product>(Proxy));
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
                throw;
            }
        }
        // Generic product payload NVS factory
        private TPayload Build<TPayload>(IInstrument Proxy) where TPayload :IProduct
        {
            // A round trip through XML produces a separate instance, so clearing properties below
            // leaves Proxy.Product untouched.
            TPayload payload = Serialization.FromXML<TPayload>(Serialization.ToXML(Proxy.Product)); // Stale product payload
            // Default and runtime properties are dropped so they do not enter the packed payload
            // or its CRC.
            payload.DefaultProperties.Clear();  // Generics do not track default properties
            payload.RuntimeProperties.Clear();  // Generics do not track runtime properties
            return payload;
        }
        #endregion
        #endregion
    }
    #endregion
}

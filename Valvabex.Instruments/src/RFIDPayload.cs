/*
 * Turns raw RFID reply strings into text or exceptions and wraps the controller's calls into
 * text-level reads and writes. Set and Get first read the tag, then write or read tag memory as
 * hex followed by a "00" terminator, passing every reply through ParseReply. ParseReply maps known
 * device error substrings to friendly messages through the ErrorMessages table and throws
 * InvalidOperationException on any failure, so callers see either data or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    public class RFIDPayload : IRFIDPayload
    {
        private const string ReadSuccessTag = "RFID_read_tag__0x";
        private const string ReadSuccessMem = "RFID_read_tag_mem__0x";
        private const string WriteSuccess = "RFID_write_tag_mem__ok";
        private const string ProvisionSuccess = "02034179e5";
        private const string UnexpectedError = "UnexpectedStatusCode";
        private const string Terminator = "00";

        

        internal InstrumentProxy Proxy;

        public RFIDPayload(InstrumentProxy hostProxy)
        {
            Proxy = Validations.NotNull(hostProxy, "hostProxy");
        }

        /// <summary>
        /// Reads the tag first because the device reports an error when memory is read or written
        /// before a successful tag read.
        /// </summary>
        public void Set(int rfidIndex, string dataAsText)
        {
            ParseReply(Proxy.RFID.GetRFIDData(rfidIndex)); // grab tag field off tag
            // The terminator is appended after the hex text, and Get removes exactly
            // Terminator.Length characters from the end of what it reads back.
            string hexData = string.Format("{0}{1}", dataAsText.ToHex(), Terminator);
            Proxy.Logger.Info(string.Format("Writing to RFID #{0} Data:{1}", rfidIndex, dataAsText));
            // Writes at offsets 0 and 0; a reply equal to WriteSuccess makes ParseReply return
            // empty, and any other reply that is not data throws.
            string dataWriteReply = Proxy.RFID.SetRFIDMemoryData(new RFIDOperationParameters(rfidIndex, RFIDCommandType.Write, 0, 0, hexData));
            ParseReply(dataWriteReply);
        }

        public void Get(int rfidIndex, out string rfidMemoryData)
        {
            ParseReply(Proxy.RFID.GetRFIDData(rfidIndex)); // grab tag field off tag
            // Reads from the same offsets Set writes to and passes the same terminator that Set
            // appended.
            var p = RFIDOperationParameters.ReadMemory(rfidIndex, 0, 0,Terminator);
            // read and create payload string
            string payload = ParseReply(Proxy.RFID.GetRFIDMemoryData(p)); 
            // chop the terminator, convert to text
            string text = payload.Remove(payload.Length - Terminator.Length, Terminator.Length).HexToString(); 
            Proxy.Logger.Info(string.Format("Read from RFID #{0} Data:{1}", rfidIndex, text));
            rfidMemoryData = text;
        }

        /// <summary>
        /// Order matters: known errors are checked first by substring, then success prefixes are
        /// stripped, so "RFID_read_tag__0x1A2B" gives "1A2B". The write and provision success
        /// strings return empty before the final check, which would otherwise throw on an empty
        /// result.
        /// </summary>
        public static string ParseReply(string reply)
        {
            string desired = null;
            if (string.IsNullOrEmpty(reply)) throw new InvalidOperationException("Unknown RFID error");

            if (IsKnownError(reply)) throw new InvalidOperationException(GetFriendlyErrorMessage(reply));

            if (reply.StartsWith(ReadSuccessTag)) desired = reply.Replace(ReadSuccessTag, "");
            if (reply.StartsWith(ReadSuccessMem)) desired = reply.Replace(ReadSuccessMem, "");
            if (reply.StartsWith(UnexpectedError)) throw new InvalidOperationException("RFID error: " + reply);
            // special writing and configuring causing issues
            if (reply == WriteSuccess)      return ""; // don't gig on success write
            if (reply == ProvisionSuccess)  return ""; // don't gig on success provision

            if (string.IsNullOrEmpty(desired))
                throw new InvalidOperationException("Unsupported error message or no data found");

            return desired;
        }

        public static bool IsKnownError(string reply) 
        {
            // Matches by substring, so an error key anywhere in the reply counts as that error.
            return ErrorMessages.Keys.Any(key => reply.Contains(key));
        }

        public static string GetFriendlyErrorMessage(string error)
        {
            if (!IsKnownError(error))
                return "Undefined RFID error";
            // When several keys occur in the error, First returns whichever match the dictionary
            // enumerates first.
            return ErrorMessages.First(pair => error.Contains(pair.Key)).Value;
        }

        private static readonly Dictionary<string, string> ErrorMessages = new Dictionary<string, string>{
                    { "RFID_read_tag__no_tag", "Missing RFID tag" },
                    { "RFID_read_tag_mem__fail", "Bad RFID tag" },
                    { "RFID_write_tag_mem__fail", "Bad RFID tag" },
                    { "rfidComm-must_read_tag_ok_before_readOrWrite", "RFID Tag not read" },
                    { "rfidComm-payload_numBlocks_size_mismatch", "RFID blocksize mismatch"},
                    { "RFID_read_bad_CRC", "RFID bad CRC" },
                    { "RFID_read_no_response", "RFID not responding (read)" },
                    { "RFID_write_no_response", "RFID not responding (write)" },
                    };

        public void ProgramRFIDReader(int RFIDIndex)
        {
            // Throws unless the reply equals ProvisionSuccess or otherwise parses as data; the
            // parsed result is discarded.
            ParseReply(Proxy.RFID.ProvisionRFIDReader(RFIDIndex)); 
        }
    }
}

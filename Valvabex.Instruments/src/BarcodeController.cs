/*
 * Reads barcode text from one reader through the proxy's channel and classifies it. GetBarcodeInfo
 * sends a GetBarcodeOperation, scans the locked Barcode result queue for the entry whose
 * BarcodeIndex equals the reader, and re-adds the entries it skipped. The lock is released in
 * finally, and the text is then mapped to a BarcodeStatus.
 */
using System;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace Valvabex.Instruments
{
    internal class BarcodeController : IBarcodeController
    {
        internal InstrumentProxy Proxy;

        internal BarcodeController(InstrumentProxy HostProxy)
        {
            this.Proxy = Validations.NotNull(HostProxy, "Proxy");
        }

        /// <summary>
        /// For example, the text "no_barcode_present" yields Status Unavailable with that same text
        /// as Data.
        /// </summary>
        public BarcodeInfo GetBarcodeInfo(int readerIndex)
        {
            string barcodeData = this.GetBarcodeData(readerIndex);
            BarcodeStatus status = this.CheckBarcodeResponse(barcodeData);
            return new BarcodeInfo(barcodeData, status);
        }

        //Do the communication Here
        string GetBarcodeData(int ReaderIndex)
        {
            // This is returned only when an exception is handled without being rethrown; the empty
            // string then classifies as Ok.
            string returnValue = string.Empty;
            // Declared outside the try block so that finally can unlock it, and only when the lock
            // was actually taken.
            ResultBufferParsedParameters barcoderesult = null;
            try
            {
                this.Proxy.Logger.DebugFormat("GetBarcodeData(): ReaderIndex {0}", ReaderIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("GetBarcodeData(): ReaderIndex {0},", ReaderIndex));
                this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new GetBarcodeOperation(ReaderIndex, 1));
                barcoderesult = this.Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.Barcode);
                ResultBufferBarcodeDataParser current;
                var stack = new System.Collections.Generic.List<string>();
                // Stays empty when no queued entry belongs to this reader.
                string barcodedata = string.Empty;
                // Ends when the dequeued item is null or is not a barcode parser.
                while ((current = barcoderesult.Dequeue() as ResultBufferBarcodeDataParser) != null)
                {
                    if (current.BarcodeIndex == ReaderIndex)
                    {
                        barcodedata = current.Value;
                        break;
                    }
                    stack.Add(current.ToParse);
                }

                // Skipped entries are put back while the lock is still held; finally then unlocks.
                barcoderesult.Add(stack);
                return barcodedata;
            }
            catch (Exception e)
            {
                e.Handle(this, this.Proxy);
            }
            finally
            {
                // Runs on both the return path and the exception path.
                if (barcoderesult != null) { barcoderesult.Unlock(); }

                this.Proxy.Logger.DebugFormat("/GetBarcodeData(): ReaderIndex {0}", ReaderIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("/GetBarcodeData(): ReaderIndex {0}", ReaderIndex));
            }

            return returnValue;
        }

        BarcodeStatus CheckBarcodeResponse(string barcodeResponse)
        {
            // Matching is exact and case-sensitive; any other text, including an empty string,
            // maps to Ok.
            switch (barcodeResponse)
            {
                case "no_barcode_present":
                    return BarcodeStatus.Unavailable;
                case "serial_timeout":
                case "barcode_response_error":
                    return BarcodeStatus.Error;
                default:
                    return BarcodeStatus.Ok;
            }
        }


        public void Validate()
        {
        }



        #region IComponent Members

        public void Sleep(params object[] Parameters)
        {
        }

        public void Shutdown()
        {
        }

        public void Initialize()
        {
        }

        public ComponentErrorHandling ErrorHandling { get; set; }

        #endregion
      
    }
}

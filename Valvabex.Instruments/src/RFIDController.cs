/*
 * Drives RFID operations on an instrument: each public operation sends one command over the
 * proxy's communication channel, waits for it to complete, then searches the RFID result queue for
 * the reply that belongs to it. All four operations follow the same pattern: lock the queue,
 * dequeue parsed replies until one matches, push the non-matching raw replies back, and unlock in
 * a finally block so a lock that was taken is released even on failure. When no reply matches, the
 * result is an empty string; when an exception is passed to the proxy's handler and the handler
 * returns, the caller gets null. Payload exposes an RFIDPayload built on the same proxy, which
 * turns these raw reply strings into data or exceptions.
 */
using System;
using System.Collections.Generic;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    internal class RFIDController : IRFIDController
    {
        /// <summary>
        /// Created once in the constructor and returned unchanged by Payload; it shares this
        /// controller's proxy.
        /// </summary>
        IRFIDPayload m_RFIDPayload;
        internal InstrumentProxy Proxy;

        internal RFIDController(InstrumentProxy HostProxy)
        {
            Proxy = Generics.Validations.NotNull(HostProxy, "Proxy");
            // Built after Proxy is assigned because it receives this.Proxy; a null HostProxy is
            // rejected by the validation above before this line runs.
            m_RFIDPayload = new RFIDPayload(this.Proxy);
        }

        /// <summary>
        /// Reads the tag on reader RFIDIndex and returns the device's raw reply text, which
        /// RFIDPayload.ParseReply interprets. It returns empty when no queued reply carries this
        /// index, and null when an exception was handled.
        /// </summary>
        public string GetRFIDData(int RFIDIndex)
        {
            string rfidData = null;

            ResultBufferParsedParameters queueLocked = null;
            try
            {
                this.Proxy.Logger.DebugFormat("GetRFIDData(): RFIDIndex {0}", RFIDIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("GetRFIDData(): RFIDIndex {0},", RFIDIndex));
                // Blocks until the operation completes, so the queue is searched only after the
                // command has finished.
                this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion<GetRFIDDataOperation>(new GetRFIDDataOperation(RFIDIndex));
                // The lock stops other callers from consuming RFID replies while this search runs;
                // it is released in the finally block.
                queueLocked = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.RFID_DATA_PARSABLE);

                ResultBufferRFIDDataParser parsedParameter;
                var resultsToAddBack = new List<string>();
                string parsedResult = string.Empty;
                // Stops at the first reply for this index, or when Dequeue yields null or an entry
                // that is not an RFID data parser.
                while ((parsedParameter = queueLocked.Dequeue() as ResultBufferRFIDDataParser) != null)
                {
                    if (parsedParameter.RFIDIndex == RFIDIndex)
                    {
                        parsedResult = parsedParameter.Value;
                        break;
                    }
                    else
                    {
                        // Replies for other readers are kept by their unparsed text so they can be
                        // re-queued rather than lost.
                        resultsToAddBack.Add(parsedParameter.ToParse);
                    }
                }
                // Re-adds the skipped replies after the search, also when nothing matched, so
                // other pending operations can still find theirs.
                queueLocked.Add(resultsToAddBack);
                rfidData = parsedResult;
            }
            catch (Exception ex)
            {
                // Handle decides how the failure is reported; if it returns, rfidData is still
                // null and that is what the caller receives.
                ex.Handle(this, Proxy);
            }
            finally
            {
                // queueLocked is still null if the failure happened before the lock was taken, so
                // only a lock that was actually acquired is released.
                if (queueLocked != null) queueLocked.Unlock();
                this.Proxy.Logger.DebugFormat("/GetRFIDData(): RFIDIndex {0}", RFIDIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("/GetRFIDData(): RFIDIndex {0}", RFIDIndex));
            }

            return rfidData;
        }

        /// <summary>
        /// Same send-then-search pattern as GetRFIDData, but it sends a memory read built from
        /// ToGet and matches replies on ToGet's "RFIDIndex" value, read again at each step.
        /// </summary>
        public string GetRFIDMemoryData(RFIDOperationParameters ToGet)
        {
            string data = null;
            ResultBufferParsedParameters queueLocked = null;
            try
            {
                this.Proxy.Logger.DebugFormat("GetRFIDMemoryData(): RFIDIndex {0}", ToGet["RFIDIndex"].AsInt);
                this.Proxy.Context.Events.Debug(this, string.Format("GetRFIDMemoryData(): RFIDIndex {0},", ToGet["RFIDIndex"].AsInt));

                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion<GetRFIDMemoryOperation>(new GetRFIDMemoryOperation(ToGet));
                queueLocked = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.RFID_DATA_PARSABLE);

                ResultBufferRFIDDataParser parsedParameter;
                var resultsToAddBack = new List<string>();
                string parsedResult = string.Empty;
                while ((parsedParameter = queueLocked.Dequeue() as ResultBufferRFIDDataParser) != null)
                {
                    if (parsedParameter.RFIDIndex == ToGet["RFIDIndex"].AsInt)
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
                data = parsedResult;
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                if (queueLocked != null) queueLocked.Unlock();
                this.Proxy.Logger.DebugFormat("/GetRFIDMemoryData(): RFIDIndex {0}", ToGet["RFIDIndex"].AsInt);
                this.Proxy.Context.Events.Debug(this, string.Format("/GetRFIDMemoryData(): RFIDIndex {0}", ToGet["RFIDIndex"].AsInt));
            }
            return data;
        }

        /// <summary>
        /// Sends a memory write built from ToSet and returns the matching reply text for ToSet's
        /// index; RFIDPayload.ParseReply treats it as success only when it equals its write-success
        /// string.
        /// </summary>
        public string SetRFIDMemoryData(RFIDOperationParameters ToSet)
        {
            string rfidReply = null;

            ResultBufferParsedParameters queueLocked = null;
            try
            {
                this.Proxy.Logger.DebugFormat("SetRFIDMemoryData(): {0}", ToSet.ToString());
                this.Proxy.Context.Events.Debug(this, string.Format("SetRFIDMemoryData(): {0}", ToSet.ToString()));

                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion<WriteRFIDMemoryOperation>(new WriteRFIDMemoryOperation(ToSet));
                queueLocked = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.RFID_DATA_PARSABLE);

                ResultBufferRFIDDataParser parsedParameter;
                var resultsToAddBack = new List<string>();
                string parsedResult = string.Empty;
                while ((parsedParameter = queueLocked.Dequeue() as ResultBufferRFIDDataParser) != null)
                {
                    if (parsedParameter.RFIDIndex == ToSet["RFIDIndex"].AsInt)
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
                rfidReply = parsedResult;
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                if (queueLocked != null) queueLocked.Unlock();
                this.Proxy.Logger.DebugFormat("/SetRFIDMemoryData(): {0}", ToSet.ToString());
                this.Proxy.Context.Events.Debug(this, string.Format("/SetRFIDMemoryData(): {0}", ToSet.ToString()));
            }

            return rfidReply;
        }


        /// <summary>
        /// Sends a reader configuration command for RFIDIndex and returns the raw reply text found
        /// in the same RFID result queue.
        /// </summary>
        public string ProvisionRFIDReader(int RFIDIndex)
        {
            string rfidReply = null;

            ResultBufferParsedParameters queueLocked = null;
            try
            {
                this.Proxy.Logger.DebugFormat("ProvisionRFIDReader(): {0}", RFIDIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("ProvisionRFIDReader(): {0}", RFIDIndex));

                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion<ConfigureRFIDReaderOperation>(new ConfigureRFIDReaderOperation(RFIDIndex));
                queueLocked = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.RFID_DATA_PARSABLE);

                ResultBufferRFIDDataParser parsedParameter;
                var resultsToAddBack = new List<string>();
                string parsedResult = string.Empty;
                while ((parsedParameter = queueLocked.Dequeue() as ResultBufferRFIDDataParser) != null)
                {
                    // Replies are matched on index 0, not on RFIDIndex, so a call for reader 2
                    // returns the first queued reply tagged 0 and re-queues any reply tagged 2.
                    if (parsedParameter.RFIDIndex == 0)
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
                rfidReply = parsedResult;
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                if (queueLocked != null) queueLocked.Unlock();
                this.Proxy.Logger.DebugFormat("/ProvisionRFIDReader(): {0}", RFIDIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("/ProvisionRFIDReader(): {0}", RFIDIndex));
            }

            return rfidReply;
        }

        /// <summary>
        /// Always the same instance created in the constructor.
        /// </summary>
        public IRFIDPayload Payload { get { return m_RFIDPayload; } }

		/// <summary>
		/// Validate, Sleep, Shutdown and Initialize do nothing here, so the controller can be used
		/// as soon as it is constructed.
		/// </summary>
		public void Validate()
		{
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

		/// <summary>
		/// Only stored; nothing in this class reads it.
		/// </summary>
		public ComponentErrorHandling ErrorHandling
		{
			get;
			set;
		}
    }
}

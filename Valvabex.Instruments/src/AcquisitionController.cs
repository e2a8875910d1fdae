/*
 * Wraps an instrument proxy so callers can query channel types, publish data readings and
 * parameters, and send commands over the proxy's communication channel. Every command goes out as
 * an Operation with go set to 1 and the command's text in sq0, and the call blocks until the
 * channel reports completion. Replies are read from typed queues inside the channel's result
 * queue, each taken under a lock and released with Unlock. Entries that were dequeued but did not
 * match are added back to the queue. SendCommandAndReadResultBuffer attaches ProcessQueueUpdates
 * only while its send runs, so results that arrive in that window are drained and raised as
 * events.
 */
using System;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Instruments
{
    public class AcquisitionController : IAcquisitionController
    {
        /// <summary>
        /// Holds the proxy that supplies the logger, events, communication channel, profiler and
        /// motion controller; the constructor assigns it from the value Validations.NotNull hands
        /// back.
        /// </summary>
        protected InstrumentProxy Proxy;

        public AcquisitionController(InstrumentProxy instProxy)
        {
            this.Proxy = Validations.NotNull(instProxy, "instProxy");
        }

        #region IAcquisitionController Members

        /// <summary>
        /// Sends a GetChannelTypeCommand and scans the channel-type queue for the first entry whose
        /// Channel equals the request. For example, with queued entries for channels 3 and then 5
        /// and a request for 5, the entry for 3 is saved and re-added, and the Type of channel 5 is
        /// returned.
        /// </summary>
        public virtual int GetChannelType(int channel)
        {
            try
            {
                this.Proxy.Logger.DebugFormat("ReportChannelType(): {0}", channel);
                this.Proxy.Context.Events.Debug(this, string.Format("ReportChannelType(): {0}", channel));

                // -1 marks "no matching reply yet"; it is also the value returned from the catch
                // block.
                int result = -1;

                var temp = new GetChannelTypeCommand() { Channel = channel };
                var operation = new Operation() { go = 1, sq0 = temp.ToString() };
                this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);

                // The queue stays locked until Unlock below, so the scan and the re-add happen
                // under the same lock.
                ResultBufferParsedParameters parsed = this.Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.DataAcquisitionChannelType);
                ResultBufferDataAcquisitionChannelTypeParser current;
                var stack = new System.Collections.Generic.List<string>();

                // The `as` cast turns both a null item and an item of another parser type into
                // null, and either one ends the scan.
                while ((current = parsed.Dequeue() as ResultBufferDataAcquisitionChannelTypeParser) != null)
                {
                    if (current.Channel == channel)
                    {
                        result = current.Type;
                        break;
                    }

                    // The raw ToParse text is kept so that entries meant for other channels can be
                    // put back.
                    stack.Add(current.ToParse);
                }

                // Re-adds the skipped entries so that later queries for their channels can still
                // find them; entries after the match were never dequeued.
                parsed.Add(stack);
                parsed.Unlock();

                // If no entry matched, this throws into the catch below, where the error is
                // handled and -1 is returned unless the handler rethrows.
                Validations.IsTrue(result != -1, "Could not parse ReportChannelType response");

                return result;
            }
            catch (Exception e)
            {
                // Handle logs, raises or rethrows according to ErrorHandling; if it returns
                // normally, the caller receives -1.
                e.Handle(this, this.Proxy);
                return -1;
            }
            finally
            {
                // The closing trace is written on the success path and the failure path alike.
                this.Proxy.Logger.DebugFormat("/ReportChannelType()");
                this.Proxy.Context.Events.Debug(this, "/ReportChannelType()");
            }
        }

        /// <summary>
        /// Raises the context's Data event with the reading wrapped in DataEventArgs; a null
        /// reading is rejected first.
        /// </summary>
        public virtual void ReportDataReading(DataReadingResult result)
        {
            Validations.NotNull(result, "result");
            var args = new DataEventArgs(result);
            this.Proxy.Context.Events.Data(this, args);
        }

        /// <summary>
        /// Publishes one name/value pair as a Parameter through the same Data event; the key must
        /// be non-empty and the value non-null.
        /// </summary>
        public virtual void ReportDataParameter(string key, object value)
        {
            Validations.NotNullNorEmpty(key, "key");
            Validations.NotNull(value, "value");

            var args = new DataEventArgs(new Parameter { Name = key, Value = value });
            this.Proxy.Context.Events.Data(this, args);
        }

        #endregion

        #region Command related

        public event ControlNotificationEventHandler ControlNotificationReceived;
        public event ReadResultEventHandler ReadResultReceived;

        /// <summary>
        /// Checks the proxy via Validate, then sends and waits; any replies are left in the result
        /// queue for others to read.
        /// </summary>
        public void SendCommand(ICommand command)
        {
            this.Validate();
            Validations.NotNull(command, "command");
            var operation = new Operation() { go = 1, sq0 = command.ToString() };
            this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);
        }

        /// <summary>
        /// Like SendCommand, but results parsed while the send is in progress are delivered through
        /// ControlNotificationReceived and ReadResultReceived.
        /// </summary>
        public void SendCommandAndReadResultBuffer(ICommand command)
        {
            this.Validate();
            Validations.NotNull(command, "command");

            var operation = new Operation() { go = 1, sq0 = command.ToString() };

            ChannelResultQueue queue = this.Proxy.Context.CommunicationChannel.ResultQueue;
            // The handler is detached even if SendAndWaitForCompletion throws.
            queue.OnUpdated += this.ProcessQueueUpdates;
            try
            {
                this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);
            }
            finally
            {
                queue.OnUpdated -= this.ProcessQueueUpdates;
            }
        }

        /// <summary>
        /// Works from the typed queues rather than from the buffer argument. It drains every
        /// control notification first and then every read result, so within one update all
        /// notification events fire before any read event.
        /// </summary>
        void ProcessQueueUpdates(Communication.Structures.ResultBuffer buffer)
        {
            ControlNotificationResult result;

            do
            {
                result = DequeueControlNotificationResult();
                if (result != null)
                {
                    this.RaiseControlNotificationEvent(result);
                }
            }
            while (result != null);

            ReadResult read;

            do
            {
                read = DequeueReadResult();
                if (read != null)
                {
                    this.RaiseReadEvent(read);
                }
            }
            while (read != null);
        }

        /// <summary>
        /// Takes one entry from the Protocol queue and returns its parsed notification, or null
        /// when the item is not a control-notification parser.
        /// </summary>
        public ControlNotificationResult DequeueControlNotificationResult()
        {
            ControlNotificationResult result = null;

            ResultBufferParsedParameters queue = this.Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.Protocol);
            var res = queue.Dequeue() as ResultBufferControlNotificationParser;
            if (res != null) { result = res.Parsed; }
            // The lock is released before returning, so event handlers raised by
            // ProcessQueueUpdates run without holding it.
            queue.Unlock();

            return result;
        }

        /// <summary>
        /// Same pattern as DequeueControlNotificationResult, applied to the data-acquisition result
        /// queue.
        /// </summary>
        public ReadResult DequeueReadResult()
        {
            ReadResult result = null;

            ResultBufferParsedParameters queue = this.Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.DataAcquisitionResult);
            var res = queue.Dequeue() as ResultBufferDataAcquisitionResultParser;
            if (res != null) { result = res.Parsed; }
            queue.Unlock();

            return result;
        }

        #endregion

        /// <summary>
        /// Gives subclasses the proxy's motion controller.
        /// </summary>
        protected IMotionController Motion { get { return this.Proxy.Motion; } }

        #region IComponent Members
        public virtual void Initialize()
        {
        }

        public virtual void Sleep(params object[] Parameters)
        {
        }

        public virtual void Shutdown()
        {
        }

        public ComponentErrorHandling ErrorHandling { get; set; }

        /// <summary>
        /// SendCommand and SendCommandAndReadResultBuffer call this before sending, so proxy
        /// validation gates every command.
        /// </summary>
        public virtual void Validate()
        {
            this.Proxy.Validate();
        }

        #endregion

        #region Events
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void RaiseReadEvent(ReadResult message)
        {
            if (this.ReadResultReceived != null)
            {
                this.ReadResultReceived(message);
            }
        }

        protected void RaiseControlNotificationEvent(ControlNotificationResult message)
        {
            if (this.ControlNotificationReceived != null)
            {
                this.ControlNotificationReceived(message);
            }
        }
        #endregion
    }
}

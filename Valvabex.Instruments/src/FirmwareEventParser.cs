/*
 * Watches a channel's result queue for one parser type and exposes the last matching entry through
 * EventReceived. The constructor stores the type and hooks ResultQueue_OnUpdated to the queue's
 * OnUpdated event, and RaiseEvent fires FirmwareEventReceived with empty arguments.
 */
using System;
using Valvabex.Communication;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    public partial class FirmwareEventParser<T>
        where T : ResultBufferParser
    {
        private readonly ResultBufferParserType m_type;

        public event EventHandler FirmwareEventReceived;

        public T EventReceived { get; private set; }

        public FirmwareEventParser(ChannelResultQueue resultQueue, ResultBufferParserType type)
        {
            this.m_type = type;
            resultQueue.OnUpdated += this.ResultQueue_OnUpdated;
        }


        private void RaiseEvent()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = this.FirmwareEventReceived;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }
    }
}

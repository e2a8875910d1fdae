using Valvabex.Communication;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    public partial class FirmwareEventParser<T>
        where T : ResultBufferParser
    {
        /// <summary>
        /// Drains the queued results of this parser's type and raises the event for each one of
        /// type T.
        /// </summary>
        private void ResultQueue_OnUpdated(ChannelResultQueue Queue)
        {
            ResultBufferParsedParameters Parsed = Queue.GetAndLockQueueByType(m_type);
            try
            {
                while (Parsed.Dequeue() is T Received && null != Received)
                {
                    EventReceived = Received;
                    RaiseEvent();
                }
            }
            finally
            {
                Parsed.Unlock();
            }
        }
    }
}

using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    public interface IChannel : IChannelLifetime
    {
        #region members

        /// <summary>
        /// Gets the queue of results received on the channel
        /// </summary>
        ChannelResultQueue ResultQueue { get; }

        #endregion

        #region methods

        /// <summary>
        /// Sends the message specified by the ToSend parameter
        /// </summary>
        /// <param name="ToSend"></param>
        /// <returns></returns>
        Response Send(ref Request ToSend);

        /// <summary>
        /// Sends the message (ToSend) and waits on the completion
        /// of the message specified by ToTrigger sending the original
        /// message ToSend when the parameter ToSend is specified
        /// as not valid.
        /// </summary>
        /// <param name="ToSend"></param>
        /// <returns></returns>
        Response SendAndWaitForCompletion(ref Request ToSend, ref Request ToTrigger);

        /// <summary>
        /// Sends the command structure and waits on completion
        /// (this is polling, underlying channel must have session
        /// monitoring enabled to properly implement timeout behavior)
        /// </summary>
        /// <param name="ToSend"></param>
        /// <returns></returns>
        Response SendAndWaitForCompletion<TCommandStructure>(TCommandStructure CommandStructure)
            where TCommandStructure : ICommandStructure;

        void SendPing();
        #endregion
    }

    public delegate void OnChannelStatusHandler(IChannel Channel, ChannelStatus Status);
}

using System.Collections.Generic;

namespace Valvabex.Generics
{
    /// <summary>Generalized event handling for flow control</summary>
	public interface IFlowControlMessages : IFlowControl
    {
        /// <summary>Wait for a message</summary>
        /// <param name="Message">Message to wait for</param>
        void WaitForMessage (string Message);

        /// <summary>Wait for one of a collection of messages</summary>
        /// <param name="Messages">Collectoin of messages to wait for</param>
        /// <returns>The instance of Messages which was received</returns>
		string WaitForMessages (IList<string> Messages);
	}
}

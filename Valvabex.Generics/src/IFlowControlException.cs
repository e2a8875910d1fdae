using System;

namespace Valvabex.Generics
{
    /// <summary>Generealized error handling for flow control</summary>
	public interface IFlowControlException : IFlowControl
	{
        /// <summary>throw an exception to a flow controlled object</summary>
        /// <param name="ToThrow">Exception to throw</param>
		void Throw (Exception ToThrow);
	}
}

using System;

namespace Valvabex.Generics
{
    /// <summary>Interface to an object that raises an event when it is complete</summary>
	public interface IOnComplete
	{
        /// <summary>Event raised when an object is complete</summary>
		event EventHandler OnComplete;
	}
}

using System;

namespace Valvabex.Generics
{
    /// <summary>Interface to an object that raises an event when an error occurs</summary>
	public interface IOnError
	{
        /// <summary>Event raised when an error occurs</summary>
		event EventHandler OnError;
	}
}

using System;

namespace Valvabex.Generics
{
    /// <summary>Interface to an object that knows when it was created</summary>
    public interface ITimeStamped
	{
        /// <summary>Gets the time when object was created</summary>
		DateTime   TimeStamp     { get; }
	}
}

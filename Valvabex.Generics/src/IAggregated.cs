using System;

namespace Valvabex.Generics
{
    /// <summary>An object that is part of an aggregrate data structure</summary>
	public interface IAggregated
	{
        /// <summary>Gets unique ID of parent</summary>
		Guid OwnerID { get; }
	}
}

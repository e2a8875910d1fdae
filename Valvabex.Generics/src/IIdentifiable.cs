using System;

namespace Valvabex.Generics
{
    /// <summary>Interface to a globally unique object</summary>
    /// <remarks>This interface ensures that any instance of an object implementing it is uniquely and permanently
    /// identifiable by its ID property.  No two objects can have an identical ID property but meaningful to a
    /// human observer, because an object instance can always be identified by its unique ID</remarks>
    public interface IIdentifiable
	{
        /// <summary>Gets globally unique identifier</summary>
        /// <remarks>Mapping from IIdentifiable to INameable can be performed using either IIdentifiableNames to enable
        /// looking up an INameable based on ID, or IIdentifiable to map back from INameable to ID</remarks>
		Guid ID { get; }
	}
}

/*
 * Adds a settable expiration time to an item that carries a value.
 */
using System;

namespace Valvabex.Generics.Cache
{
    public interface ICached: IValue
    {
        DateTime ExpirationTime { get; set; }
    }
}

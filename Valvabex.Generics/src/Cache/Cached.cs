/*
 * Wraps an object payload with the expiry time that Cache stamps on store; equality and hashing
 * follow only the payload.
 */
using System;
namespace Valvabex.Generics.Cache
{
    public class Cached : ICached, IValue
    {
        public Object Value { get; set; }
        public DateTime ExpirationTime { get; set; }
        /// <summary>
        /// Equality compares Value using its Equals method.
        /// </summary>
        public override bool Equals(object obj)
        {
            // ExpirationTime is ignored, so the Cache setter treats an equal payload as a hit and
            // skips the provider write.
            return Object.Equals((obj as Cached).Value, Value);
        }
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}

using System;
namespace Valvabex.Generics.Cache
{
    public class Cached : ICached, IValue
    {
        public Object Value { get; set; }
        public DateTime ExpirationTime { get; set; }
        /// <summary>
        /// Equality compares hash codes of Value, so distinct values that share a hash compare as
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as Cached).GetHashCode() == GetHashCode();
        }
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}

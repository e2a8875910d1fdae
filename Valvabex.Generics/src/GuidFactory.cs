using System;
using System.Security.Cryptography;
using System.Text;

namespace Valvabex.Generics
{
	/// <summary>
	/// Guid creation and regeneration using name hashing
	/// </summary>
	public static class GuidFactory
	{
		/// <summary>
		/// Creates a derived guid given a Type and an initial Guid seed
		/// </summary>
		public static Guid FromName(this object Source, string Seed)
		{
			// The seed is combined with the runtime type of Source, so equal seeds on different
			// types give different Guids.
			return FromString (Source.GetType(), Seed);
		}

        /// <summary>
        /// Creates a derived guid given a Type and an initial Guid seed
        /// </summary>
        public static Guid FromString(Type TypeDomain, string Seed)
        {
            // The 16-byte MD5 digest fills a Guid exactly. The same type name and seed always give
            // the same Guid under the same default encoding.
            var _HashProvider = new MD5CryptoServiceProvider();
            var _HashMe = Encoding.Default.GetBytes(TypeDomain.FullName + ":" + Seed);
            byte[] _HashedBytes = _HashProvider.ComputeHash(_HashMe);
            var _NewId = new Guid(_HashedBytes);
            return _NewId;
        }

		/// <summary>
		/// Rehashes an existing guid thus creating a valid hashed derivative
		/// </summary>
		public static Guid Rehash(Type TypeDomain, Guid Seed)
		{
			// Hashes the Guid's string form within the type domain, so the same seed gives
			// different results per type.
			return FromString(TypeDomain, Seed.ToString());
		}
	}
}

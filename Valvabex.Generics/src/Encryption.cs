/*
 * Encrypts and decrypts strings with AES, using the 16 bytes of one Guid as both key and IV with
 * zero padding, and carries ciphertext as Base64 text. Without a key, a default derived from this
 * type's GUID and the machine name is used, so such text is tied to that machine name.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Valvabex.Generics
{
	/// <summary>
	/// Common AES encryption functions
	/// </summary>
	public static class Encryption
	{
		/// <summary>
		/// Default Key for the system
		/// </summary>
		private static Guid DefaultEncryptionKey = GuidFactory.FromString(typeof(Serialization), typeof(Encryption).GUID.ToString() + Environment.MachineName);

		/// <summary>
		/// Encrypts the payload
		/// </summary>
		public static string Encrypt(string Payload, Guid Key = default(Guid))
		{
			byte[] _Payload = Encoding.UTF8.GetBytes(Payload);
            if (Key == default(Guid)) Key = DefaultEncryptionKey;

			var _AesProvider = new AesManaged
			{
				Key = Key.ToByteArray(),
				IV = Key.ToByteArray(),
				Padding = System.Security.Cryptography.PaddingMode.Zeros
			};

			byte[] _Result = _AesProvider.CreateEncryptor().TransformFinalBlock(_Payload, 0, _Payload.Length);

			_AesProvider.Clear();

			return Convert.ToBase64String(_Result, 0, _Result.Length);
		}

		/// <summary>
		/// Decrypts an encrypted string
		/// </summary>
		public static string Decrypt(string Payload, Guid Key = default(Guid))
		{
			byte[] _Payload = Convert.FromBase64String(Payload);
            if (Key == default(Guid)) Key = DefaultEncryptionKey;

			var _AesProvider = new AesManaged
			{
				Key = Key.ToByteArray(),
				IV = Key.ToByteArray(),
				Padding = PaddingMode.Zeros
			};

			byte[] _Result = _AesProvider.CreateDecryptor().TransformFinalBlock(_Payload, 0, _Payload.Length);

			_AesProvider.Clear();

			// Zero padding fills the last block with NUL bytes; trimming them also removes any
			// NULs the original text ended with.
			return Encoding.UTF8.GetString(_Result).Trim('\0');
		}
	}
}

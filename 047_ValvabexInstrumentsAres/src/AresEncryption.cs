using Valvabex.Generics;
using System;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Encrypts stored passwords with a key derived from the machine name. Text encrypted on one
    /// machine cannot be decrypted on another.
    /// </summary>
    public static class AresEncryption
    {
        /// <summary>
        /// The key is built once per process, from a fixed GUID joined to Environment.MachineName.
        /// </summary>
        private static Guid EncryptionKey { get; } = GuidFactory.FromString(typeof(Serialization), string.Concat(new Guid("00000000-0000-0000-0000-000000000000"), Environment.MachineName));

        /// <summary>
        /// Encrypts the text if needed based on whether it is already encrypted.
        /// </summary>
        /// <param name="text">Original text.</param>
        /// <returns>If the text was already encrypted, the original text is returned.
        /// otherwise the encrypted text is returned.</returns>
        public static string EncryptIfNeeded(string text)
        {
            // If the original text can be decrypted, it is already encrypted
            // and can be returned.
            try
            {
                Decrypt(text);

                return text;
            }
            catch
            {
            }

            //the string was not encrypted so encrypt it and return it.
            return Encrypt(text);
        }

        public static string Encrypt(string text)
        {
            // A null input is treated as an empty string, so it never reaches the encryption call.
            return Encryption.Encrypt(text ?? "", EncryptionKey);
        }

        public static string Decrypt(string text)
        {
            return Encryption.Decrypt(text ?? "", EncryptionKey);
        }
    }
}

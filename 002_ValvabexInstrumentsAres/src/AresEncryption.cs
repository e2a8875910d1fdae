/*
 * Encrypts and decrypts text with a shared helper and one key, built once from the type and this
 * machine's name. EncryptIfNeeded uses a trial decryption to tell already encrypted input from
 * plain input.
 */
using Valvabex.Generics;
using System;
using System.Security.Cryptography;

namespace Valvabex.Instruments.Ares
{
    public static class AresEncryption
    {
        /// <summary>
        /// Text that decrypts without throwing is returned unchanged. Any exception from decryption
        /// counts as plain text, which is then encrypted.
        /// </summary>
        public static string EncryptIfNeeded (string text)
        {
            try
            {
                Decrypt (text);
                return text;
            }
            catch
            {
                //Ooops, this looks like unencrypted text
                return Encrypt(text);
            }
        }

        public static string Encrypt(string text)
        {
            // Null input is treated as an empty string, here and in Decrypt.
            return Encryption.Encrypt(text??"", EncryptionKey);
        }

        public static string Decrypt(string text)
        {
            return Encryption.Decrypt(text ?? "", EncryptionKey);
        }

        private static Guid EncryptionKey { get; } = GuidFactory.FromString(
            typeof(AresEncryption), 
            new Guid("00000000-0000-0000-0000-000000000000") + Environment.MachineName);
    }
}

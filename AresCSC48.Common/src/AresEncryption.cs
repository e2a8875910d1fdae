/*
 * Encrypts and decrypts strings with one key built once from a fixed Guid and the machine name;
 * EncryptIfNeeded returns the text unchanged if it already decrypts.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares
{
    public static class AresEncryption
    {
        private static Guid EncryptionKey { get; } = GuidFactory.FromString(typeof(Serialization), new Guid("00000000-0000-0000-0000-000000000000") + Environment.MachineName);

        public static string EncryptIfNeeded(string text)
        {
            // Any exception from Decrypt marks the text as plaintext, which is then encrypted.
            try
            {
                Decrypt(text);
                return text;
            }
            catch
            {
                return Encrypt(text);
            }
        }

        public static string Encrypt(string text)
        {
            return Encryption.Encrypt(text ?? "", EncryptionKey);
        }

        public static string Decrypt(string text)
        {
            return Encryption.Decrypt(text ?? "", EncryptionKey);
        }
    }
}

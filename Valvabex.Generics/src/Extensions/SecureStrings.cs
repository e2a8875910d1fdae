/*
 * Moves text between unmanaged memory, char arrays and SecureString instances. MarshalFrom reads a
 * null-terminated string from a pointer and, by default, zeroes and frees that block and resets
 * the caller's pointer. GetString copies the text back out through a BSTR that is zeroed and freed
 * afterwards.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace Valvabex.Generics.Extensions
{
    /// <summary>
    /// Extension class meant to easily transfer in-memory data to secure
    /// formats in RAM such as marshaled objects.
    /// </summary>
    public static class SecureStrings
    {
        /// <summary>
        /// Windows memory fill, used to overwrite the source bytes with zeros before freeing.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlFillMemory")]
        static extern void FillMemory(IntPtr destination, uint length, byte fill);

        /// <summary>
        /// With AndClearSource, Source must come from AllocHGlobal, since it is freed with
        /// FreeHGlobal; passing it by ref lets the pointer be reset to IntPtr.Zero.
        /// </summary>
        public static SecureString MarshalFrom(ref IntPtr Source, bool AndClearSource = true)
        {
            Validations.IsTrue(IntPtr.Zero != Source, "Source");
            int lLengthByteLength = 0;
            try
            {
                var lSecStr = new SecureString();
                var lData = Marshal.PtrToStringAuto(Source);
                for (int i = 0; i < lData.Length; i++)
                {
                    var lChar = (char)lData[i];
                    lSecStr.AppendChar(lChar);
                }
                // Bytes to zero are the char count times the platform char size, e.g. 8 chars at 2
                // bytes give 16; if reading fails first, this stays 0 and the block is only freed.
                lLengthByteLength = lSecStr.Length * Marshal.SystemDefaultCharSize;
                return lSecStr;
            }
            finally
            {
                if (AndClearSource)
                {
                    if (lLengthByteLength > 0)
                        FillMemory(Source, (uint)lLengthByteLength, 0);
                    Marshal.FreeHGlobal(Source);
                    Source = IntPtr.Zero;
                }
            }
        }

        public static SecureString PopulateFrom(this char[] PasswordChars)
        {
            var lResult = new SecureString();
            for (int i = 0; i < PasswordChars.Count(); i++)
            {
                lResult.AppendChar(PasswordChars[i]);
                // Each char is replaced by '*' right after it is copied, so the caller's array no
                // longer holds the text.
                PasswordChars[i] = '*';
            }

            return lResult;
        }


        /// <summary>
        /// WARNING! Calling this can be potentially unsecure.
        /// This extension will convert secures strings into temporary RAM string objects.
        /// </summary>
        public static string GetString(this SecureString Source)
        {
            string lResult = null;
            var lLength = Source.Length;
            IntPtr valuePtr = IntPtr.Zero;
            char[] lbuffer = new Char[lLength];
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(Source);
                // Copies exactly Length chars from the BSTR before it is zeroed and freed; the
                // returned string is ordinary managed memory.
                Marshal.Copy(valuePtr, lbuffer, 0, lLength);
                lResult = String.Join("", lbuffer);
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(valuePtr);
            }
            return lResult;
        }
    }
}

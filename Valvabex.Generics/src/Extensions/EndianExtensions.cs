/*
 * Reverses the byte order of a byte array, a single struct, or each struct in an array when the
 * toggle is set, and returns the input as is when it is not. A struct is turned into its bytes,
 * reversed, and rebuilt with GetStructure.
 */
using System;

namespace Valvabex.Generics.Extensions
{
    public static class EndianExtensions
    {
        public static byte[] SwapEndianness(this byte[] Value, bool SwapToggle)
        {
            if (!SwapToggle)
                return Value;

            // Reverses a copy, so the caller's array keeps its order.
            var lResult = new byte[Value.Length];
            Array.Copy(Value, lResult, Value.Length);
            Array.Reverse(lResult);
            return lResult;
        }


        public static T SwapEndianness<T>(this T Value, bool SwapToggle = true)
            where T: struct
        {
            if (!SwapToggle)
                return Value;

            byte[] lBytes = Value.GetBytes();
            Array.Reverse(lBytes);
            return lBytes.GetStructure<T>();
        }

        public static T[] SwapEndianness<T>(this T[] Value, bool SwapToggle = true)
            where T: struct
        {
            if (!SwapToggle)
                return Value;

            Value.Transform(x => x.SwapEndianness(SwapToggle));
            return Value;
        }
    }
}

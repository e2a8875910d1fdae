/*
 * Converts between raw bytes and structs by their marshaled layout. It reads structs from streams,
 * turns byte arrays into structs and back, and reinterprets one struct or array type as another.
 * GetBytes and GetStructure are the base pair; PutBytes pads bytes to the target size and can
 * reverse them. The Convert overloads, ConvertArray and GetArrayBytes build on these and on raw
 * block copies.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvabex.Generics.Extensions
{
    public static class StructureExtensions
    {
        /// <summary>
        /// General facility to convert data bytes from a sequential stream to structures.
        /// </summary>
        public static T? ReadStructure<T>(this System.IO.Stream Source, int Offset = 0)
            where T : struct
        {
            if (Source == null)
                return null;

            // Marshal.SizeOf gives the marshaled size, which can differ from the managed size.
            int lTypeSize = Marshal.SizeOf(typeof(T));
            byte[] buffer = new byte[lTypeSize];
            // Offset is a number of bytes to skip in the stream from its current position.
            // Returns null when the stream ends before a whole structure is read.
            if (Offset != 0)
                Source.Seek(Offset, SeekOrigin.Current);
            int lRead = 0, lCount;
            // Read may return fewer bytes than asked, so it repeats until the buffer is full or
            // the stream ends.
            while (lRead < lTypeSize && (lCount = Source.Read(buffer, lRead, lTypeSize - lRead)) > 0)
                lRead += lCount;
            if (lRead != lTypeSize)
                return null;

            // Pinning keeps the buffer's address fixed while PtrToStructure reads from it.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// General facility to convert data bytes structures.
        /// </summary>
        public static T GetStructure<T>(this byte[] Source)
            where T : struct
        {
            // PtrToStructure reads SizeOf(T) bytes from this copy, so Source needs at least that
            // many.
            IntPtr lPtr = Marshal.AllocHGlobal(Source.Length);
            Marshal.Copy(Source, 0, lPtr, Source.Length);
            try
            {
                return (T)Marshal.PtrToStructure(lPtr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(lPtr);
            }
        }

        public static byte[] GetBytes<T>(this T Source)
            where T : struct
        {
            byte[] lBufferRead = new byte[Marshal.SizeOf(Source)];
            GCHandle lGC = new GCHandle();
            try
            {
                lGC = GCHandle.Alloc(lBufferRead, GCHandleType.Pinned);
                // The buffer is new, so there is no old content for StructureToPtr to release.
                Marshal.StructureToPtr(Source, lGC.AddrOfPinnedObject(), false);
            }
            finally
            {
                if (lGC.IsAllocated)
                    lGC.Free();
            }
            return lBufferRead;
        }

        public static T PutBytes<T>(this byte[] Source, bool SwapEndianness)
        where T : struct
        {
            int lSizeStructure = typeof(T) == typeof(char) ? 1 : System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            // The check requires Source to be no longer than T. On a little-endian machine, bytes
            // {1,2} as an int give 0x0201; with the swap, {1,2,0,0} becomes {0,0,2,1}, giving
            // 0x01020000.
            Validations.IsTrue(lSizeStructure >= Source.Length, new ArgumentOutOfRangeException());
            byte[] lTempSizedBytes = new byte[lSizeStructure];
            Array.Copy(Source, lTempSizedBytes, Source.Length);
            if (SwapEndianness)
                Array.Reverse(lTempSizedBytes);
            return lTempSizedBytes.GetStructure<T>();
        }

        /// <summary>
        /// Facility to convert any source structure to any target structure
        /// </summary>
        public static TTarget Convert<TSource, TTarget>(this TSource Source, bool SwapEndianness)
            where TSource : struct
            where TTarget : struct
        {
            // Through PutBytes, a short becomes an int with zero upper bytes, while an int into a
            // short fails the size check.
            return Source.GetBytes().PutBytes<TTarget>(SwapEndianness);
        }

        public static TTarget Convert<TSource, TTarget>(this TSource[] Source, bool SwapToggle = false)
            where TSource : struct
            where TTarget : struct
        {
            if (SwapToggle)
            {
                // The swap reverses element order on a copy, not the bytes within elements, so
                // ushort {1,2} reads as {2,1} and the caller's array is untouched.
                Source = (TSource[])Source.Clone();
                Array.Reverse(Source);
            }
            var lSourceBytes = GetArrayBytes<TSource>(Source, false);
            var lTargetBytes = new byte[Marshal.SizeOf(typeof(TTarget))];
            // Source bytes are cut or zero-padded to the size of TTarget.
            Array.Copy(lSourceBytes, lTargetBytes, System.Math.Min(lSourceBytes.Length, lTargetBytes.Length));
            return lTargetBytes.GetStructure<TTarget>();
        }

        /// <summary>
        /// Facility to convert arrays of strctures to binary compatible structure arrays.
        /// </summary>
        public static TTarget[] ConvertArray<TSource, TTarget>(this TSource[] Source, bool SwapToggle = false)
            where TSource : struct
            where TTarget : struct
        {
            bool isCharSource = typeof(TSource) == typeof(char);
            int lSourceBytesSize = Marshal.SizeOf(typeof(TSource)) * Source.Length;
            int lTargetItemSize = Marshal.SizeOf(typeof(TTarget));

            // The count rounds up, so 5 source bytes into ints give 2 ints, the last holding 1
            // source byte and 3 zeros; Buffer.BlockCopy accepts only arrays of primitive types.
            TTarget[] lTargetItems = new TTarget[(int)System.Math.Ceiling((double)lSourceBytesSize / lTargetItemSize)];
            if (!isCharSource)
                Buffer.BlockCopy(Source, 0, lTargetItems, 0, lSourceBytesSize);
            else
                Buffer.BlockCopy(Source.Transform<TSource, Byte>(), 0, lTargetItems, 0, lSourceBytesSize);
            // Each element goes through SwapEndianness with the flag; with false, each comes back
            // unchanged.
            lTargetItems.Transform(x => x.SwapEndianness(SwapToggle));
            return lTargetItems;
        }

        /// <summary>
        /// Facility to convert arrays to byte sequence
        /// </summary>
        public static byte[] GetArrayBytes<T>(this T[] Source, bool SwapToggle = false)
            where T : struct
        {
            Source.SwapEndianness(SwapToggle);
            // ConvertArray to byte gives the array's raw memory, SizeOf(T) bytes per element.
            return ConvertArray<T, byte>(Source);
        }
    }
}

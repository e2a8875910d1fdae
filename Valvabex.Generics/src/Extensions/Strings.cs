using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Valvabex.Generics.Extensions
{
    /// <summary>
    /// String (and TimeSpan to string) extensions.
    /// </summary>
    public static class Strings
    {
        public static bool IsNullOrEmpty(this string ToCheck)
        {
            return string.IsNullOrEmpty(ToCheck);
        }

        /// <summary>The first Length characters, followed by Suffix when the text was cut.</summary>
        public static string Left(this string ToCut, int Length, string Suffix = "")
        {
            if (ToCut == null || ToCut.Length <= Length) return ToCut;
            return ToCut.Substring(0, Length) + Suffix;
        }

        /// <summary>The last Length characters, preceded by Prefix when the text was cut.</summary>
        public static string Right(this string ToCut, int Length, string Prefix = "")
        {
            if (ToCut == null || ToCut.Length <= Length) return ToCut;
            return Prefix + ToCut.Substring(ToCut.Length - Length);
        }

        /// <summary>Replaces the characters a file name can't hold with '_'.</summary>
        public static string ToSafeFilename(this string Filename)
        {
            Validations.NotNullNorWhiteSpace(Filename, "Filename");
            var Invalid = Path.GetInvalidFileNameChars();
            return new string(Filename.Select(c => Invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>Each character as two hex digits of its 8-bit code, e.g. "AB" gives "4142".</summary>
        public static string ToHex(this string Text)
        {
            var sb = new StringBuilder();
            foreach (var c in Text)
                sb.Append(((byte)c).ToString("X2"));
            return sb.ToString();
        }

        /// <summary>Reverse of ToHex: every two hex digits give one character.</summary>
        public static string HexToString(this string Hex)
        {
            var sb = new StringBuilder();
            for (int i = 0; i + 1 < Hex.Length; i += 2)
                sb.Append((char)Convert.ToByte(Hex.Substring(i, 2), 16));
            return sb.ToString();
        }

        /// <summary>Binary digits of a hex number, padded on the left with '0' to Width digits when Pad is set.</summary>
        public static string HexToBinary(this string Hex, bool Pad = false, int Width = 0)
        {
            var Binary = Convert.ToString(Convert.ToInt64(Hex, 16), 2);
            return Pad ? Binary.PadLeft(Width, '0') : Binary;
        }

        /// <summary>One flag per binary digit, least significant bit first (index = bit number).</summary>
        public static IEnumerable<bool> BinaryToBitmask(this string Binary)
        {
            return Binary.Reverse().Select(c => c == '1');
        }

        /// <summary>
        /// The ID of a position split into its axes: letter runs as upper-case strings and digit
        /// runs as numbers, e.g. "B12" gives { "B", 12 }.
        /// </summary>
        public static object[] ToAxesCollection(this string PositionID)
        {
            return Regex.Matches(PositionID, @"[A-Za-z]+|\d+").Cast<Match>()
                .Select(m => char.IsDigit(m.Value[0]) ? (object)int.Parse(m.Value) : m.Value.ToUpperInvariant())
                .ToArray();
        }

        /// <summary>
        /// The full path of an existing file named by the text, looked up as given and then on the
        /// PATH; null when no such file exists.
        /// </summary>
        public static string GetAsFullPath(this string Filename)
        {
            if (string.IsNullOrWhiteSpace(Filename)) return null;
            var Name = Filename.Trim().Trim('"');
            try
            {
                if (File.Exists(Name)) return Path.GetFullPath(Name);
                if (Path.IsPathRooted(Name)) return null;
                foreach (var Dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
                {
                    var Candidate = Path.Combine(Dir.Trim(), Name);
                    if (File.Exists(Candidate)) return Path.GetFullPath(Candidate);
                }
            }
            catch (ArgumentException) { }
            return null;
        }

        /// <summary>
        /// Short form such as "1d 2h 3m 4s", leaving out zero parts; milliseconds are added when
        /// IncludeMilliseconds is set.
        /// </summary>
        public static string ToCompactString(this TimeSpan Span, bool IncludeMilliseconds = false)
        {
            var Parts = new List<string>();
            if (Span < TimeSpan.Zero) { Parts.Add("-"); Span = Span.Negate(); }
            if (Span.Days > 0) Parts.Add(Span.Days + "d");
            if (Span.Hours > 0) Parts.Add(Span.Hours + "h");
            if (Span.Minutes > 0) Parts.Add(Span.Minutes + "m");
            if (Span.Seconds > 0 || (!IncludeMilliseconds && Parts.Count(p => p != "-") == 0)) Parts.Add(Span.Seconds + "s");
            if (IncludeMilliseconds && (Span.Milliseconds > 0 || Parts.Count(p => p != "-") == 0)) Parts.Add(Span.Milliseconds + "ms");
            return string.Join(" ", Parts).Replace("- ", "-");
        }

        /// <summary>"indefinitely" for an infinite time-out, else the compact form.</summary>
        public static string ToIndefiniteAwareString(this TimeSpan Span)
        {
            return Span == Timeout.InfiniteTimeSpan ? "indefinitely" : Span.ToCompactString(true);
        }
    }
}

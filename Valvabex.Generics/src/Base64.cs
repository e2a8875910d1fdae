/*
 * Encodes bytes, text and files as Base64 in which '=' becomes '_' and '/' becomes '-', and
 * decodes that form back; '+' is left unchanged. The static constructor builds the forward map and
 * derives the reverse map from it, and every encode and decode passes through one of the two.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Valvabex.Generics
{
	public static class Base64
	{
		static Dictionary<char, char> StandardToOurs;
		static Dictionary<char, char> OursToStandard;
		static Base64()
		{
			StandardToOurs = new Dictionary<char, char>();
			OursToStandard = new Dictionary<char, char>();

			// Example: the byte 0xFF encodes as standard '/w==' and is returned as '-w__'.
			StandardToOurs.Add('=', '_');
			StandardToOurs.Add('/', '-');

			foreach (char c in StandardToOurs.Keys)
				OursToStandard.Add(StandardToOurs[c], c);

		}

		private static string ToOurBase64(string ToConvert)
		{
			StringBuilder Standard = new StringBuilder(ToConvert);
			foreach (char Char in StandardToOurs.Keys)
				Standard.Replace(Char, StandardToOurs[Char]);

			return Standard.ToString();
		}

		private static string ToStandardBase64(string ToConvert)
		{
			StringBuilder Ours = new StringBuilder(ToConvert);
			foreach (char Char in OursToStandard.Keys)
				Ours.Replace(Char, OursToStandard[Char]);

			return Ours.ToString();
		}

		public static string Encode(byte[] bytes)
		{
			return ToOurBase64(Convert.ToBase64String(bytes));
		}

		public static string Encode(string text)
		{
			// Null or empty text yields an empty string; EncodeFile and DecodeAsString likewise
			// return an empty string for missing input.
			return string.IsNullOrEmpty(text) ? string.Empty : Encode(Encoding.UTF8.GetBytes(text));
		}

		public static string EncodeFile(string path)
		{
			return string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path) ? string.Empty : Encode(System.IO.File.ReadAllBytes(path));
		}

		public static byte[] Decode(string base64)
		{
			return Convert.FromBase64String(ToStandardBase64(base64));
		}

		public static string DecodeAsString(string base64)
		{
			return string.IsNullOrEmpty(base64) ? string.Empty : Encoding.UTF8.GetString(Decode(base64));
		}

		public static void DecodeToFile(string base64, string path)
		{
			System.IO.File.WriteAllBytes(path, Convert.FromBase64String(ToStandardBase64(base64)));
		}
	}
}

using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace Valvabex.Generics
{
	public static class Compression
	{
		/// <summary>
		/// Format is UTF-8 XML, then gzip, then Base64; Unpack reverses these steps in the opposite
		/// order.
		/// </summary>
		public static string Pack(this object ToPack)
		{
			return Base64.Encode(Compression.Deflate(System.Text.Encoding.UTF8.GetBytes(Serialization.ToXML(ToPack))));
		}

		/// <summary>
		/// With PerformanceOverMemory the file holds plain DataContract XML, otherwise gzip wrapped
		/// in Base64; UnpackVolatile must be called with the same flag.
		/// </summary>
		public static string PackVolatile(this object ToPack, bool TargetIsFile = false, string TargetPath = null, bool PerformanceOverMemory = true)
		{
			string temporary_filename = string.IsNullOrWhiteSpace(TargetPath)
				? System.IO.Path.GetTempFileName()
				: System.IO.Path.Combine(TargetPath, System.IO.Path.GetRandomFileName());

			DataContractSerializer serializer = new DataContractSerializer(ToPack.GetType());
			using (FileStream output = System.IO.File.OpenWrite(temporary_filename))
			{
				if (PerformanceOverMemory)
				{
					serializer.WriteObject(output, ToPack);
				}
				else
				{
					// Inner streams dispose first, so the gzip footer reaches the Base64 transform
					// before it flushes its final block.
					using (CryptoStream crypto_stream = new CryptoStream(output, new ToBase64Transform(), CryptoStreamMode.Write))
					using (GZipStream gzip_stream = new GZipStream(crypto_stream, CompressionMode.Compress))
						serializer.WriteObject(gzip_stream, ToPack);
				}
			}

			// With TargetIsFile the caller owns the file and must delete it.
			if (TargetIsFile)
				// return just the filename
				return temporary_filename;
			else
			{
				// return the file content, aggressively cleaning up temporary file
				string file_content = System.IO.File.ReadAllText(temporary_filename);
				// A failed delete is ignored, since the content has already been read.
				try { System.IO.File.Delete(temporary_filename); }
				catch { }

				return file_content;
			}
		}

		public static string PackTemp(this object ToPack, string TargetPath = null, string Extension = null)
		{
			// get a temporary filename to hold our data
			string temp_filename = string.IsNullOrWhiteSpace(TargetPath)
				? System.IO.Path.GetTempFileName()
				: System.IO.Path.Combine(TargetPath, System.IO.Path.GetRandomFileName());

			if (!string.IsNullOrWhiteSpace(Extension))
				temp_filename = System.IO.Path.ChangeExtension(temp_filename, Extension);

			DataContractSerializer serializer = new DataContractSerializer(ToPack.GetType());
			using (FileStream output = System.IO.File.OpenWrite(temp_filename))
				serializer.WriteObject(output, ToPack);

			return temp_filename;
		}

		/// <summary>
		/// Source is deleted by default; a failed delete does not lose the result.
		/// </summary>
		public static TUnpacked UnpackTemp<TUnpacked>(this string Source, bool AndDelete = true)
		{
			DataContractSerializer serializer = new DataContractSerializer(typeof(TUnpacked));

			TUnpacked unpacked = default(TUnpacked);

			using (var input = System.IO.File.OpenRead(Source))
				unpacked = (TUnpacked)serializer.ReadObject(input);

			try { if (AndDelete) System.IO.File.Delete(Source); }
			catch { }

			return unpacked;
		}

		public static TUnpacked Unpack<TUnpacked>(this string ToUnpack)
		{
			return Serialization.FromXML<TUnpacked>(Compression.Inflate(Base64.Decode(ToUnpack)));
		}

		/// <summary>
		/// Unpacks a fully serialized object and performs appropriate deserialization
		/// </summary>
		/// <typeparam name="TUnpacked">Type of object being unpacked from the packed data</typeparam>
		/// <param name="Source">Data source of the packed object, can be file or string, requires opposite flag defaults</param>
		/// <param name="SourceIsFile">Chooses one of passing data as "string" or "filename"</param>
		/// <returns>Unpacked object</returns>
		public static TUnpacked UnpackVolatile<TUnpacked>(this string Source, bool SourceIsFile = false, bool PerformanceOverMemory = true)
		{
			DataContractSerializer serializer = new DataContractSerializer(typeof(TUnpacked));
			TUnpacked unpacked = default(TUnpacked);

			// String sources go through a temporary file so both formats share one reading path.
			// When SourceIsFile, Source itself is deleted at the end.
			string temporary_filename = SourceIsFile
				? Source
				: System.IO.Path.GetTempFileName();

			// make sure deserialization works by trying both possible ways first.
			// first try old style, since it's probably the more likely
			try
			{
				// write to disk
				if (!SourceIsFile)
					System.IO.File.WriteAllText(temporary_filename, Source);

				// read from disk
				using (FileStream input = System.IO.File.OpenRead(temporary_filename))
				{
					// The flag must match the one used when packing; a mismatch throws, and string
					// sources then fall back to the Base64 format of Unpack.
					if (PerformanceOverMemory)
					{
						unpacked = (TUnpacked)serializer.ReadObject(input);
					}
					else
					{
						using (CryptoStream crypto_stream = new CryptoStream(input, new FromBase64Transform(), CryptoStreamMode.Read))
						using (GZipStream gzip_stream = new GZipStream(crypto_stream, CompressionMode.Decompress))
							unpacked = (TUnpacked)serializer.ReadObject(gzip_stream);
					}
				}
			}
			catch
			{
				// was new style, can't do it 
				Validations.IsTrue(false == SourceIsFile, "Deserialization Failure");

				// string version try (may set value!)
				unpacked = Source.Unpack<TUnpacked>();
			}

			// try and delete the temporary file
			try { System.IO.File.Delete(temporary_filename); }
			catch { }

			return unpacked;
		}


		public static byte[] Deflate(string ToCompress)
		{
			return Deflate(System.Text.Encoding.UTF8.GetBytes(ToCompress));
		}

		public static byte[] Deflate(byte[] ToCompress)
		{
			using (MemoryStream out_stream = new MemoryStream())
			{
				// leaveOpen keeps out_stream usable; ToArray runs only after the gzip stream is
				// disposed, because the footer is written then.
				using (GZipStream gzip = new GZipStream(out_stream, CompressionMode.Compress, true))
					gzip.Write(ToCompress, 0, ToCompress.Length);
				return out_stream.ToArray();
			}
		}

		public static string InflateIntoString(byte[] ToDecompress)
		{
			return System.Text.Encoding.UTF8.GetString(Inflate(ToDecompress));
		}

		public static byte[] Inflate(byte[] ToDecompress)
		{
			using (GZipStream gStream = new GZipStream(new MemoryStream(ToDecompress), CompressionMode.Decompress))
			{
				// Output size is unknown, so it is read in 4096-byte chunks until Read returns 0.
				byte[] buffer = new byte[4096];
				using (MemoryStream deflate_stream = new MemoryStream())
				{
					int read = 0;
					do
					{
						read = gStream.Read(buffer, 0, buffer.Length);
						if (read > 0)
							deflate_stream.Write(buffer, 0, read);
					} while (read > 0);

					return deflate_stream.ToArray();
				}
			}
		}
	}
}

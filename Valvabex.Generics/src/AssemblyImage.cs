/*
 * An AssemblyRef that carries the assembly file itself, gzip-compressed in Payload, with the
 * assembly's simple name in PayloadTypeName, so a serialized instance can load the assembly
 * without the file. Load falls back to the file-based base behaviour when no payload is set,
 * reuses an already-loaded assembly, and otherwise loads the inflated bytes.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class AssemblyImage : AssemblyRef
	{
		[DataMember]
		public byte[] Payload { get; set; }

		[DataMember]
		public string PayloadTypeName { get; set; }

		public void Image(string AssemblyFilename)
		{
			if (!System.IO.File.Exists(AssemblyFilename))
				throw new FileNotFoundException(AssemblyFilename);

			// Reading the name with LoadFrom also loads the file into the current AppDomain.
			PayloadTypeName = Assembly.LoadFrom(AssemblyFilename).GetName().Name;
			Payload = Compression.Deflate(System.IO.File.ReadAllBytes(AssemblyFilename));
		}

		public void Image(Assembly ToImage)
		{
			Image(ToImage.Location);
		}

		public override void Load()
		{
			if (null == Payload)
			{
				base.Load();
				return;
			}

			if (IsLoaded)
			{
				// load from memory image image
				ActiveAssembly = Assemblies.GetByName(string.IsNullOrEmpty(PayloadTypeName) ? Name : PayloadTypeName);
				return;
			}

			// load from binary image
			ActiveAssembly = AppDomain.CurrentDomain.Load(Compression.Inflate(Payload));
		}

		public override bool IsLoaded
		{
			get
			{
				return string.IsNullOrEmpty(PayloadTypeName)
					? base.IsLoaded
					: Assemblies.IsLoaded(PayloadTypeName);
			}
		}
	}
}

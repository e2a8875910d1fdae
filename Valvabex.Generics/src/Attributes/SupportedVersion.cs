/*
 * Attribute that carries a major, minor and build number, taken either from a given Version or
 * from the calling or entry assembly's version. It offers short and long text forms, and ordering
 * operators built on a single packed number.
 */
namespace Valvabex.Generics.Attributes {
	using System;
	using System.Runtime.Serialization;
	using System.Reflection;
	[DataContract( Namespace = "" )]
	public class SupportedVersion : Attribute {
		public SupportedVersion( Version version ) {
			MajorVersion = (UInt16)version.Major;
			MinorVersion = (UInt16)version.Minor;
			BuildNumber = (UInt16)version.Build;
		}
		/// <summary>
		/// With OfEntryAssembly true the entry assembly's version is used; otherwise the version of
		/// the assembly that called this constructor is used.
		/// </summary>
		public SupportedVersion( Boolean OfEntryAssembly = false ) {
			Version _AssemblyVersion = OfEntryAssembly ? Assembly.GetEntryAssembly().GetName().Version : Assembly.GetCallingAssembly().GetName().Version;
			MajorVersion = (UInt16)_AssemblyVersion.Major;
			MinorVersion = (UInt16)_AssemblyVersion.Minor;
			BuildNumber = (UInt16)_AssemblyVersion.Build;
		}
		[DataMember]
		public UInt16 MajorVersion { get; set; }
		[DataMember]
		public UInt16 MinorVersion { get; set; }
		[DataMember]
		public UInt16 BuildNumber { get; set; }
		public override string ToString() {
			return String.Format( "v{0}.{1}", MajorVersion, MinorVersion );
		}
		public string ToLongString() {
			return String.Format( "v{0}.{1}.{2}", MajorVersion, MinorVersion, BuildNumber );
		}
		/// <summary>
		/// Packs the three parts into one number, with major at bit 32 and up, minor at bits 16 to
		/// 31 and build below. For example, v1.2.3 gives 4294967296 + 131072 + 3, so comparing
		/// Composite orders by major, then minor, then build.
		/// </summary>
		internal UInt64 Composite {
			get { return (UInt64)( ( (UInt64)MajorVersion << 32 ) + ( (UInt64)MinorVersion << 16 ) + BuildNumber ); }
		}
		/// <summary>
		/// For both operators, a null baseline compares as true and a null other compares as false.
		/// </summary>
		public static bool operator >=( SupportedVersion baseline, SupportedVersion other ) {
			if ( baseline == null )
				return true;
			if ( other == null )
				return false;
			if ( baseline.Composite >= other.Composite )
				return true;
			else
				return baseline.Composite >= other.Composite;
		}
		public static bool operator <=( SupportedVersion baseline, SupportedVersion other ) {
			if ( baseline == null )
				return true;
			if ( other == null )
				return false;
			if ( baseline.Composite <= other.Composite )
				return true;
			else
				return baseline.Composite <= other.Composite;
		}

	}
}

/*
 * Filter-set kinds as flags; each member is a distinct power of two, so kinds combine, and Unknown
 * is 0, the empty set.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
	[Flags]
	[DataContract(Namespace="")]
	public enum FilterSetType
	{
		[EnumMember]Fluorescence			= 1,
		[EnumMember]Absorbance				= 2,
		[EnumMember]FilteredLuminescence	= 4,
		[EnumMember]BRET					= 8,
		[EnumMember]Excitation				= 16,
		[EnumMember]Unknown					= 0,
	}
}

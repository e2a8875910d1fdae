/*
 * Kinds of data event, serialized with an empty contract namespace; ReadingAvailable and
 * ParameterAvailable are unmarked aliases for values 1 and 2.
 */
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
	[DataContract(Namespace="")]
	public enum DataEventType
	{
		[EnumMember]Undefined			= 0,
		[EnumMember]DataReadingResult	= 1,
		[EnumMember]DataParameter		= 2,
		ReadingAvailable				= DataReadingResult,
		ParameterAvailable				= DataParameter,
	}
}

/*
 * Serializable kinds of reading, each named with its unit (RLU, OD, RFU); Unknown is 0.
 */
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
	[DataContract(Namespace="")]
	public enum ReadingType
	{
		[EnumMember]Unknown				= 0,
		[EnumMember]LuminescenceInRLU	= 1,
		[EnumMember]AbsorbanceInOD		= 2,
		[EnumMember]FluorescenceInRFU	= 3,
	}
}

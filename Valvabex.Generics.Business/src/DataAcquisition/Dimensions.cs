/*
 * Serializable width, length and height of an item in millimetres, each stored as a double data
 * member.
 */
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
	[DataContract(Namespace="")]
	public struct Dimensions
	{
		[DataMember]
		public double WidthInMM;
		[DataMember]
		public double LenghtInMM;
		[DataMember]
		public double HeightInMM;
	}
}

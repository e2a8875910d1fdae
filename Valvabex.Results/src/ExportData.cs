/*
 * Serializable contract that pairs a name with a raw byte payload, the value an export returns.
 */
using System.Runtime.Serialization;

namespace Valvabex.Results
{
	[DataContract]
	public class ExportData
	{
		//--------------------------------------------------------------------------------

		[DataMember]
		public string Name
		{
			get;
			set;
		}

		[DataMember]
		public byte[] Data
		{
			get;
			set;
		}
	}
}

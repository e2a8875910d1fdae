using System.Runtime.Serialization;

namespace Valvabex.Generics
{
	/// <summary>
	/// Minimum and maximum values to validate uppon
	/// </summary>
	[DataContract(Namespace = "")]
	public class ValidationRange
	{
		/// <summary>
		/// A plain data contract; nothing enforces MinValue &lt;= MaxValue.
		/// </summary>
		[DataMember]
		public double MinValue { get; set; }

		[DataMember]
		public double MaxValue { get; set; }
	}
}

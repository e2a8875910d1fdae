/*
 * Audit result with two serialized values; SUCCESS, Pass and FAILURE are unmarked aliases sharing
 * those values.
 */
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business {
	[DataContract(Namespace="")]
	public enum AuditItemOperationResult {
		[EnumMember] Success,
		[EnumMember] Failure,
		SUCCESS = Success,
		Pass = Success,
		FAILURE = Failure,
	}
}

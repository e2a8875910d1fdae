using System.Runtime.Serialization;
namespace Valvabex.Results
{
	/// <summary>
	/// GSP Upload Status Enums definition
	/// </summary>
	///
	[DataContract]
	public enum UploadStatus
	{
		/// <summary>
		/// Member names are the wire values, so renaming one breaks existing data.
		/// </summary>
		[EnumMember]
		Success,
		[EnumMember]
		Failure,
		[EnumMember]
		Notuploaded
	}
}

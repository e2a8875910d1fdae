/*
 * Serializable record of one result's upload state: which result it is, its status, when it was
 * recorded, and by whom. The serialized form requires all four members.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Results
{
	[DataContract(Namespace="")]
	public class GspUploadStatus
	{
		//--------------------------------------------------------------------------------

		private Guid m_ResultID;
		[DataMember(IsRequired = true)]
		public Guid ResultID
		{
			get
			{
				return m_ResultID;
			}
			set
			{
				m_ResultID = value;
			}
		}

		//--------------------------------------------------------------------------------

		private UploadStatus m_GspUploadStatus = UploadStatus.Notuploaded;
		/// <summary>
		/// Starts as Notuploaded for instances built by the constructor; deserialization skips
		/// field initializers and takes the value from the data.
		/// </summary>
		[DataMember(IsRequired = true)]
		public UploadStatus UploadStatus
		{
			get
			{
				return m_GspUploadStatus;
			}
			set
			{
				m_GspUploadStatus = value;
			}
		}
		//--------------------------------------------------------------------------------

		private DateTime m_UploadDateTime = DateTime.UtcNow;
		/// <summary>
		/// The default is the UTC time at construction, not the time of any upload.
		/// </summary>
		[DataMember(IsRequired = true)]
		public DateTime UploadDateTime
		{
			get
			{
				return m_UploadDateTime;
			}
			set
			{
				m_UploadDateTime = value;
			}
		}

		//--------------------------------------------------------------------------------

		private string m_UserName;
		/// <summary>
		/// Stays null until it is assigned.
		/// </summary>
		[DataMember(IsRequired = true)]
		public string UserName
		{
			get
			{
				return m_UserName;
			}
			set
			{
				m_UserName = value;
			}
		}
	}
}

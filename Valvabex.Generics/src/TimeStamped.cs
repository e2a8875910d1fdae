/*
 * Base for serialized items that carry a creation time, which is stored in UTC and returned in
 * local time.
 */
using Valvabex.Generics.Extensions;
using System;
using System.Runtime.Serialization;
using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class TimeStamped : ITimeStamped, ICloneable
	{
		DateTime m_TimeStamp = DateTime.UtcNow;

		[DataMember]
		public virtual DateTime TimeStamp
		{
			// The stored value is converted on every read, so the serialized member and ToString
			// both show local time.
			get { return m_TimeStamp.ToLocalTime(); }
			protected set { m_TimeStamp = value; }
		}

		public override string ToString()
		{
			// Only the time of day is shown, for example 09:05:03.007, and the date is dropped.
			return String.Format("{0:00}:{1:00}:{2:00}.{3:000}", TimeStamp.Hour, TimeStamp.Minute, TimeStamp.Second, TimeStamp.Millisecond);
		}

		#region ICloneable Members

		public virtual object Clone()
		{
			return this.MemberwiseClone();
		}

		#endregion
	}
}

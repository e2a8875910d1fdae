/*
 * Adds a message text to a time-stamped item and puts it after the time in ToString.
 */
using Valvabex.Generics.Extensions;
using System;
using System.Runtime.Serialization;
using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class TimeStampedMessage : TimeStamped, ICloneable
	{
		protected String MessageBuffer;

		public TimeStampedMessage(String Message)
		{
			// The public constructor rejects a message through NotNullNorEmpty, while the internal
			// setter applies no such check.
			this.MessageBuffer = Message.NotNullNorEmpty("Message");
		}

		#region PROPERTIES
		[DataMember]
		public virtual String Message
		{
			get { return this.MessageBuffer; }
			internal set { this.MessageBuffer = value; }
		}

		#endregion

		#region OVERRIDES
		public override String ToString()
		{
			// Produces, for example, "09:05:03.007 Done".
			return String.Format("{0} {1}", base.ToString(), Message);
		}

		#region ICloneable Members

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
		#endregion
		#endregion
	}
}

/*
 * Carries the result of a remote call under the same Guid ID as the request it answers.
 */
using System;
using System.Runtime.Serialization;
using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class TimeStampedRPCReply : TimeStamped, ICloneable
	{
		public TimeStampedRPCReply()
		{
		}

		public TimeStampedRPCReply(TimeStampedRPC ToWaitOn) 
		{
			// Only the ID is copied from the request, and Reply stays null until it is assigned.
			this.ID = ToWaitOn.ID;
		}

		public TimeStampedRPCReply(Guid ID)
		{
			this.ID = ID;
		}

		[DataMember]
		public Guid ID { get; set; }

		[DataMember]
		public Object Reply { get; set; }

		#region ICloneable Members

		public override object Clone()
		{
			// The copy is shallow, so the clone shares the same Reply object.
			return this.MemberwiseClone();
		}

		#endregion

		public override string ToString()
		{
			return String.Format("RPC '{0}' reply", ID);
		}
	}
}

/*
 * Progress snapshot that carries step counts, a start time, an estimated remaining time and a
 * percentage. Nothing in this class derives one of these values from the others, so callers must
 * keep them consistent.
 */
using Valvabex.Generics.Extensions;
using System;
using System.Runtime.Serialization;

using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;

namespace Valvabex.Generics
{
	[DataContract(Namespace = "")]
	public class TimeStampedProgress : TimeStamped, ICloneable, IProgress
	{
		Int32 m_PercentageComplete;

		/// <summary>
		/// With the defaults the total is Int32.MaxValue and the count is 0.
		/// </summary>
		public TimeStampedProgress(Int32 StepCountTotal = Int32.MaxValue, Int32 StepCount = 0)
		{
			this.StepCountTotal = StepCountTotal;
			this.StepCount = StepCount;
		}
		
		#region PROPERTIES

		[DataMember]
		public virtual Int32 StepCountTotal { get; set; }

		[DataMember]
		public virtual Int32 StepCount { get; set; }

		[DataMember]
		public virtual DateTime StartedAt { get; set; }

		[DataMember]
		public virtual TimeSpan EndingIn { get; set; }

		[DataMember]
		public virtual Int32 PercentageComplete
		{
			get { return m_PercentageComplete; }
			// Values are clamped to the range 0 to 100, so 150 is stored as 100 and -5 as 0.
			set { m_PercentageComplete = System.Math.Max(0, System.Math.Min(100, value)); }
		}
		
		public virtual String EndingInLabel
		{
			get { return Extensions.Strings.ToCompactString(this.EndingIn, false); }
		}
		#endregion

		#region OVERRIDES

		#region ToString
		public override string ToString()
		{
			// The remaining time is shown through EndingInLabel, for example "09:05:03.007 40% -
			// <label> to complete".
			return String.Format("{0} {1}% - {2} to complete", base.ToString(), PercentageComplete, EndingInLabel);
		}
		#endregion

		#region ICloneable Members

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
		#endregion
		#endregion
	}
}

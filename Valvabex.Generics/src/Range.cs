using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics
{
	/// <summary>
	/// Interval on which to quantify magnitudes
	/// </summary>
	[DataContract(Namespace = "")]
	public class Range<TType> : IRange<TType> where TType : IComparable
	{
		/// <summary>
		/// Initiializes an instance using an array of minimun and maximum
		/// </summary>
		public Range ( TType [] RangeValues, RangeType Definition = RangeType.EdgeExclusive)
		{
			Validations.NotNull(RangeValues, "RangeValues");
			// The array form requires exactly two elements: min, then max.
			Validations.IsTrue(RangeValues.Length == 2, "RangeValues");

			this.Min = RangeValues [0];
			this.Max = RangeValues [1];
			this.Type = Definition;
		}

		/// <summary>
		/// Initializes an instance
		/// </summary>
		public Range(TType RangeMin, TType RangeMax, RangeType Definition = RangeType.EdgeExclusive)
		{
			// Min is not checked against Max. With Min above Max, no value is in range.
			this.Min = RangeMin;
			this.Max = RangeMax;
			this.Type = Definition;
		}
        
		/// <summary>
		/// Blanl initializer
		/// </summary>
		public Range()
		{

		}

		/// <summary>
		/// Minimum restraint
		/// </summary>
		[DataMember]
		public TType Min { get; set; }

		/// <summary>
		/// Maximum restraint
		/// </summary>
		[DataMember]
		public TType Max { get; set; }

		/// <summary>
		/// How the limits are evaluated
		/// </summary>
		[DataMember]
		public RangeType Type { get; set; }

		/// <summary>
		/// Whether a given input is within range
		/// </summary>
		/// <param name="Value"></param>
		/// <returns></returns>
		public bool CompareWith(TType Value)
		{
			Validations.NotNull(Value, "Value");

			// Each bound's inclusivity comes from its own flag. With only MinInclusive on 1 and 5,
			// 1 is in range and 5 is not.
			bool _MinimumPassed = Type.HasFlag(RangeType.MinInclusive) ?
				//minimum passed
				(Min.CompareTo(Value) <= 0) :
				(Min.CompareTo(Value) < 0);

			//maximum passed
			bool _MaximumPassed = Type.HasFlag(RangeType.MaxInclusive) ?
				(Value.CompareTo(Max) <= 0) :
				(Value.CompareTo(Max) < 0);

			return _MinimumPassed && _MaximumPassed;
		}

		/// <summary> 
		/// Compares and returns -1, 1 if Less than or greater than recpectively, 0 if EqualTo
		/// </summary> 
		public int Compare (TType Value)
		{
			Validations.NotNull (Value, "Value");

			bool _MinimumPassed = Type.HasFlag(RangeType.MinInclusive) ?
				//minumum passed
				Min.CompareTo(Value) <= 0 :
				//minimum passed
				Min.CompareTo(Value) < 0;

			// The minimum is checked first, so a value failing both bounds returns -1.
			if (!_MinimumPassed)
				return -1;

			bool _MaximumPassed = Type.HasFlag(RangeType.MaxInclusive) ?
				//maximum passed
				Value.CompareTo(Max) <= 0 :
				//maximum passed
				Value.CompareTo(Max) < 0;
			if (!_MaximumPassed)
				return 1;

			return 0;
		}

		/// <summary>
		/// Mathematically correct range description
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Min 1 and Max 5 with both bounds inclusive print "[1:5]".
			return string.Format("{0}{1}:{2}{3}",
				Type.HasFlag(RangeType.MinInclusive) ? "[" : "(",
				Min, Max,
				Type.HasFlag(RangeType.MaxInclusive) ? "]" : ")");
		}
	}
}

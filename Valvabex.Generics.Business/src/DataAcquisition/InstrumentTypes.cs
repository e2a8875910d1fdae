using System;

namespace Valvabex.Generics.Business.DataAcquisition
{
	public enum DataChannelType
	{
		Unknown = 0,
		DC = 1,
		ADC = 2,
		ADCorCounter = 3,
		/// <summary>
		/// The simulator's names for the same channel types.
		/// </summary>
		ADCSingleEnded = DC,
		ADCDifferential = ADC,
		PhotoncountOrCurrent = ADCorCounter
	}

	/// <summary>
	/// Count is 0, so it cannot be tested with HasFlag; it is always reported as set.
	/// </summary>
	[Flags]
	public enum IntegrationMode
	{
		Count = 0,
		Current = 1,
		Dual = 2
	}
}

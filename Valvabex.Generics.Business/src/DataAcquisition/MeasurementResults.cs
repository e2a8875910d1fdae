/*
 * Serializable enums that describe a measurement: its kind (single, kinetics or scan) and a
 * qualifier attached to its result.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business.DataAcquisition
{
	[DataContract(Namespace="")]
	public enum MeasurementType
	{
		[EnumMember]Unknown		= 0,
		[EnumMember]Single		= 1,
		[EnumMember]Kinetics	= 2,
		[EnumMember]Scan		= 3,
	}

	[DataContract(Namespace="")]
	public enum ResultQualifier
	{
		[EnumMember]None					= 0,
		[EnumMember]DryRun					= 1,
		[EnumMember]ValidCount				= 2,
		[EnumMember]ValidSlope				= 3,
		[EnumMember]ValidSlopeSaturation	= 4,
		/// <summary>
		/// Values are explicit and not contiguous (0 to 4, 101 to 106, then 24 and 122), so code
		/// that casts or compares integers must use these exact numbers.
		/// </summary>
		[EnumMember]SlopeSaturation			= 101,
		[EnumMember]CountSaturation			= 102,
		[EnumMember]OverCount				= 103,
		[EnumMember]Underslope				= 104,
		[EnumMember]NegativeLimit			= 105,
		[EnumMember]DCVoltageLimit			= 106,
		[EnumMember]ValidDualPMT			= 24,
		[EnumMember]DualPMTOverload			= 122,
	}
}

/*
 * Serializable description of a sample device: its name, dimensions, position map, lid flag and
 * display name, plus an ID derived from the name.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics.Math;

namespace Valvabex.Generics.Business.DataAcquisition
{
	[DataContract(Namespace="")]
	public class SampleDevice : IIdentifiableName
	{
		public SampleDevice(string name)
		{
			Name = name;
			// The ID is computed once from the type and the name, and both setters are private, so
			// Name and ID stay paired after construction.
			ID = GuidFactory.FromString(typeof(SampleDevice), name);
		}

		[DataMember]
		public String Name { get; private set; }
		[DataMember]
		public Guid	ID	{ get; private set; }
		[DataMember]
		public Dimensions Dimensions {	get; set; }
		[DataMember]
		public PositionMap PositionMap { get; set; }
		[DataMember]
		public bool HasLid { get; set; }
		[DataMember]
		public string DisplayName { get; set; }
	}
}

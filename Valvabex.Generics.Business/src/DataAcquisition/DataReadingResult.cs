/*
 * Groups the outcome of one read: the owner and sequence that produced it, the entity and read
 * positions it came from, the result parameters and a free-text tag. Also defines a list type that
 * can be built from any sequence of results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valvabex.Generics.Business.Inventory;

namespace Valvabex.Generics.Business.DataAcquisition
{
	[DataContract(Namespace = "")]
  [KnownType(typeof(DataReading))]
  [KnownType(typeof(ParameterList))]
  public class DataReadingResult
	{
		/// <summary>
		/// Results starts as an empty list, so a new instance does not expose it as null unless the
		/// setter later replaces it.
		/// </summary>
		public DataReadingResult()
		{
			this.Results = new ParameterList();
		}

		[DataMember]
		public Guid OwnerID { get; set; }

		[DataMember]
		public Int32 SequenceID { get; set; }

		[DataMember]
		public string EntityPositionID { get; set; }

		[DataMember]
		public string ReadPositionID { get; set; }

		[DataMember]
		public ParameterList Results { get; set; }

		[DataMember]
		public string Tag { get; set; }

		public override string ToString()
		{
			return String.Format("OwnerID={0} SequenceID={1} Entity={2} ReadPositionID={3} ResultParameters={4}, Tag={5}",
				OwnerID, SequenceID, EntityPositionID, ReadPositionID, Results, Tag);
		}
	}

	[CollectionDataContract(Namespace = "")]
	public class DataReadingResultList : List<DataReadingResult>
	{
		public DataReadingResultList()
		{
		}

		public DataReadingResultList(IEnumerable<DataReadingResult> collection)
			:
		  base(collection)
		{ }
	}
}

/*
 * Serializable named resource with a byte payload and parameters. Its ID is not a data member; it
 * is recomputed from Name by GetID each time Name is set, including during deserialization.
 */
using System;
using System.Runtime.Serialization;

using Valvabex.Generics;

namespace Valvabex.Results
{
	[DataContract ( Namespace = "" )]
	[KnownType ( typeof(ParameterList ) )]						// 'Parameters'
	public class ExporterResource :
		IIdentifiableName
	{
		public ExporterResource ()
		{
			// Deserialization does not run constructors, so after a read Parameters holds whatever
			// the stream supplied.
			Parameters = new ParameterList ();
		}

		public static Guid GetID ( string ExporterResourceName )
		{
			return GuidFactory.FromString ( typeof ( ExporterResource ), ExporterResourceName );
		}

		#region IIdentifiableName Members

		public Guid ID { get; set; }

		#region INameable Members

		private string m_Name;
		[DataMember]
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				// The ID is updated before the name is stored, and any ID assigned directly is
				// replaced the next time Name is set.
				ID = GetID ( value );
				m_Name = value;
			}
		}

		#endregion


		[DataMember]
		public byte [] Data
		{
			get; set;
		}

		[DataMember]
		public IParameters Parameters
		{
			get;
			private set;
		}
		#endregion

	}
}

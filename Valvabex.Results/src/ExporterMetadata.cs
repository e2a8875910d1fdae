/*
 * Serializable description of one exporter: a name, an optional display name and file extension,
 * and a type name. The ID is computed from the name by GuidFactory.
 */
using System;
using System.Runtime.Serialization;

using Valvabex.Generics;

namespace Valvabex.Results
{
	[DataContract ( Namespace = "" )]
	public class ExporterMetadata :
		IIdentifiableName
	{
		//--------------------------------------------------------------------------------------

		public ExporterMetadata ()
		{
			// This constructor leaves ID at Guid.Empty and sets placeholder values for Name and
			// TypeName.
			Name = "Untitled";
			TypeName = typeof ( object ).FullName;
		}

		//--------------------------------------------------------------------------------------

		public ExporterMetadata ( string name, string typeName, string displayName = null, string fileExtension = null )
		{
			Name = name;
			TypeName = typeName;
			DisplayName = displayName;
			FileExtension = fileExtension;
			// The ID is computed only here. Because the setters are private, Name and ID change
			// after construction only through deserialization.
			ID = GuidFactory.FromString ( typeof ( ExporterMetadata ), name );
		}

		#region IIdentifiableName Members

		[DataMember]
		public Guid ID
		{
			get;
			private set;
		}

		[DataMember]
		public string Name
		{
			get;
			private set;
		}

		[DataMember]
		public string DisplayName
		{
			get;
			private set;
		}

		[DataMember]
		public string FileExtension
		{
			get;
			private set;
		}

		#endregion

		//--------------------------------------------------------------------------------------

		[DataMember]
		public string TypeName
		{
			get;
			set;
		}
	}
}

using System;
using System.Threading;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Metadata;
using Valvabex.Generics.Business;
using Valvabex.Protocols;

namespace Valvabex.Results
{
	/// <summary>
	/// This object is used by mobile devices which may not have resolvable schema/knowledge of
	/// the structure of the result.  Additionally, it does not perform as well as Xaml.
	/// </summary>
	//--------------------------------------------------------------------------------
	//instructions on how to serialize the data
	//there are as many IResult implementations as there are known "products". We need to add to the list the product
	//specific types that we know; that's the only way to instruct the serializer on how to do its job.
	[DataContract ( Namespace = "" )]

	//because Parameters property of "Result" class changes type across the versions, we need to instruct the serializer on
	//how to serialize, and hence the known types must be there.
	[KnownType ( typeof ( Valvabex.Metadata.Result ) )]

	//because Protocol property of "Result" class changes type across the versions, we need to instruct the serializer on
	//how to serialize, and hence the known types must be there.
	[KnownType ( typeof ( Valvabex.Protocols.Protocol ) )]

	//because DataReadingResults property of "Result" class changes type across the versions, we need to instruct the serializer on
	//how to serialize, and hence the known types must be there.
	[KnownType ( typeof ( Valvabex.Generics.ParameterList ) )]
	public class Result :
		IResult
	{
		//--------------------------------------------------------------------------------
		private byte [] m_Protocol;
		/// <summary>
		/// Defaults give a usable empty result: a new random ID, an empty name and empty
		/// collections.
		/// </summary>
		private Guid m_ProtocolID = Guid.Empty;
		private Guid m_ID = Guid.NewGuid ();
		private string m_Name = string.Empty;
		private SystemInfo m_SystemInfo = new SystemInfo ();
		private Valvabex.Metadata.Result m_Metadata = new Valvabex.Metadata.Result ();
		private DataReadingResultList m_dataResultList = new DataReadingResultList ();
		private ParameterList m_dataParameters = new ParameterList ();

		/// <summary>
		/// Events are not data members and are recreated on every construction, but a deserialized
		/// instance skips constructors and initializers, so they stay null.
		/// </summary>
		public AutoResetEvent OnUpdate = new AutoResetEvent ( false );
		public AutoResetEvent OnComplete = new AutoResetEvent ( false );

		public Result ()
		{

		}

		/// <summary>
		/// Uses the script ID unless the executed protocol carries a PresetResultID parameter.
		/// </summary>
		Guid ResolveResultID ( IProtocol Executed, Scripting.IScript ForScript )
		{
			Guid retValue = ForScript.ID;
			// see if the user has selected to overwrite the previously set/stored result
			try
			{
				IParameter tmp;
				if ( Executed.MetaData.Execution.RequiredParameters.TryGetValue ( "PresetResultID", out tmp ) )
					retValue = tmp.AsValueTypeOf<Guid> ();
			}
			catch
			{
			}

			return retValue;
		}

		public Result ( IProtocol Executed, Scripting.IScript ForScript )
		{
			Validations.NotNull ( Executed, "Executed" );
			Validations.NotNull ( ForScript, "ForScript" );

			// The protocol bytes are not captured here, only the protocol ID.
			m_Protocol = null;

			m_ProtocolID = Executed.ID;
			m_ID = ResolveResultID ( Executed, ForScript );

			// Copies the protocol's execution settings into this result's own metadata.
			m_Metadata.Execution = new ExecutionResult ( Executed.MetaData.Execution );
			m_Name = string.Format ( "Result container for protocol '{0}'", Executed.Name );
			m_dataResultList = new DataReadingResultList ();
			m_dataParameters = new ParameterList ();
		}

		/// <summary>
		/// ProtocolID, ID, Name and Metadata are required, so incoming data without them is
		/// rejected.
		/// </summary>
		[DataMember ( IsRequired = true )]
		public Guid ProtocolID
		{
			get
			{
				return m_ProtocolID;
			}
			set
			{
				m_ProtocolID = value;
			}
		}

		[DataMember ( IsRequired = true )]
		public Guid ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		[DataMember ( IsRequired = true )]
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		[DataMember ( IsRequired = false )]
		public SystemInfo SystemInfo
		{
			get
			{
				return m_SystemInfo;
			}
			set
			{
				m_SystemInfo = value;
			}
		}

		[DataMember ( IsRequired = false )]
		public byte [] Protocol
		{
			get
			{
				return m_Protocol;
			}
			set
			{
				m_Protocol = value;
			}
		}

		//--------------------------------------------------------------------------------
		[DataMember ( IsRequired = true )]
		public Valvabex.Metadata.Result Metadata
		{
			get
			{
				return m_Metadata;
			}
			set
			{
				m_Metadata = value;
			}
		}

		[DataMember]
		public DataReadingResultList DataReadingResults
		{
			get
			{
				return m_dataResultList;
			}
			set
			{
				m_dataResultList = value;
			}
		}

		[DataMember]
		public ParameterList DataParameters
		{
			get
			{
				return m_dataParameters;
			}
			set
			{
				m_dataParameters = value;
			}
		}

		#region IOptimizeable Members

		public void Optimize ()
		{
			if ( this.Metadata != null )
			{
				this.Metadata.Optimize ();
			}
		}

		#endregion

	}
}

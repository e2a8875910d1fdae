/*
 * Execution metadata for a result, pairing an ExecutionResult with an EventLog. Both are created
 * with the object and serialized under the 'Metadata' namespace, and Optimize passes work to the
 * event log only.
 */
using System.Runtime.Serialization;

using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace Valvabex.Metadata
{
	[DataContract ( Namespace = "Metadata" )]
	public class Result :
		IOptimizeable
	{
		//--------------------------------------------------------------------------------

		private ExecutionResult m_Execution = new ExecutionResult ();
		
		[DataMember]
		public ExecutionResult Execution
		{ 
			get
			{
				return m_Execution;
			}
			set
			{
				m_Execution = value;
			}
		}

		//--------------------------------------------------------------------------------

		private EventLog m_EventLog = new EventLog ();
		
		[DataMember]
		public EventLog EventLog
		{ 
			get
			{
				return m_EventLog;
			}
			set
			{
				m_EventLog = value;
			}
		}

		//--------------------------------------------------------------------------------

		#region IOptimizeable Members
	
		public void Optimize ()
		{
			// The setter and deserialization can leave EventLog null, hence the guard; Execution
			// is never optimized.
			if ( EventLog != null )
			{
				EventLog.Optimize ();
			}
		}
		
		#endregion
	}
}

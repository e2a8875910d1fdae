using System;
using System.Collections.Generic;
using log4net;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Scripting;
using Valvabex.Instruments;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Simulator IO controller
	/// </summary>
	public class IOControllerSimulator : IIOController
	{
		/// <summary>
		/// Hosting instrument
		/// </summary>
		internal InstrumentProxy Proxy = null;
		/// <summary>
		/// Default ctor
		/// </summary>
		internal IOControllerSimulator()
		{
			// Only the parameterless constructor seeds port 5; the proxy constructor starts with
			// an empty map.
			portDataDictionary.Add(5,0xFFFF);
		}
		/// <summary>
		/// Construction by tagging instrument proxy
		/// </summary>
		/// <param name="HostProxy"></param>
		public IOControllerSimulator(InstrumentProxy HostProxy)
		{
			// Unlike IOController, a null proxy is accepted here and only fails later in Validate.
			Proxy = HostProxy;
		}

		#region IIOController Members

		Dictionary<int,int> portDataDictionary = new Dictionary<int, int>();

		/// <summary>
		/// GetPortData
		/// </summary>
		public int GetPortData(int PortNumber)
		{
			// Ports never set read back as zero.
			if (this.portDataDictionary.ContainsKey(PortNumber))
			{
				return this.portDataDictionary[PortNumber];
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Overload with output id
		/// </summary>
		public int GetPortData(int PortNumber, int OutputID)
		{
			// Output-specific reads are not simulated and always return zero.
			return 0;
		}
		/// <summary>
		/// SetPortData
		/// </summary>
		public void SetPortData(int PortNumber, int PortData)
		{
			// Stores any port number, with no range check, so a later read returns exactly what
			// was written.
			if (this.portDataDictionary.ContainsKey(PortNumber))
			{
				this.portDataDictionary[PortNumber] = PortData;
			}
			else
			{
				this.portDataDictionary.Add(PortNumber, PortData);
			}
		}

		/// <summary>
		/// Overload with outputid
		/// </summary>
		/// <param name="portNumber"></param>
		/// <param name="outputId"></param>
		/// <param name="outputValue"></param>
		public void SetPortData(int portNumber, int outputId, int outputValue)
		{
			// Only validates the proxy; output-specific writes are not stored, so reading them
			// back gives zero.
			Validate();
		}

		/// <summary>
		/// Set Negative Edge Enable Mask (for Port 1-32)
		/// </summary>
		/// <param name="PortNumber"></param>
		/// <param name="Mask"></param>
		public void SetPortNegativeEdgeEnableMask(int PortNumber,int Mask)
		{
			Validate();
		}

		/// <summary>
		/// Set Positive Edge Enable Mask (for Port 1-32)
		/// </summary>
		/// <param name="PortNumber"></param>
		/// <param name="Mask"></param>
		public void SetPortPositiveEdgeEnableMask(int PortNumber,int Mask)
		{
			Validate();
		}
		#endregion

		#region IValidate Members

		/// <summary>
		/// Validate
		/// </summary>
		public void Validate()
		{
			if (Proxy == null)
				throw new ArgumentException("Missing active instrument proxy","Proxy");
			Proxy.Validate();
		}

		#endregion

		#region IInitializable Members

		public void Initialize()
		{
		}

		public void Sleep(params object[] Parameters)
		{
		}

		public void Shutdown()
		{
		}
		#endregion

		#region IComponent Members

		public ComponentErrorHandling ErrorHandling
		{
			get;
			set;
		}

		#endregion
	}
}

using System;

using Valvabex.Generics;
using Valvabex.Communication.Structures;
using Valvabex.Instruments;

namespace Valvabex.Instruments
{
	/// <summary>
	/// RFID readers addressed by index.
	/// </summary>
	public interface IRFIDController: IValidate, IComponent, IInitializable
	{
		/// <summary>
		/// Get RFID data.
		/// </summary>
		/// <param name="RFIDIndex">index of RFID reader</param>
		/// <returns>The information structure in string</returns>
		String GetRFIDData( int RFIDIndex );
		
		/// <summary>
		/// Get RFID memory data
		/// </summary>
		/// <param name="ToGet">object contains all required parameters</param>
		/// <returns>Data read from the RFID tags</returns>
		String GetRFIDMemoryData( RFIDOperationParameters ToGet );

		/// <summary>
		/// Set RFID memory data
		/// </summary>
		/// <param name="ToSet">Object containing data to write</param>
		/// <returns>Status value read after successful programming. This should be and empty tag or card here</returns>
		String SetRFIDMemoryData( RFIDOperationParameters ToSet );

		/// <summary>
		/// An accessor to the payload mechanism for RFID
		/// </summary>
		IRFIDPayload Payload
		{
			// Payload helper layered over raw memory reads and writes.
			get;
		}

		/// <summary>
		/// Provision an RFID reader with all the components required by the instrument class component needs: tags,
		/// submodule ids and provisioned cart tests.
		/// </summary>
		String ProvisionRFIDReader( Int32 RFIDIndex );
	}

	/// <summary>
	/// A layer to hide implementation specific to the RFID reader and
	/// collect important data, <see cref="Valvabex.Instruments.ISIDController.SIDPayloads"/>
	/// </summary>
	public interface IRFIDPayload
	{
		/// <summary>
		/// set data to an RFID reader with all the components required by the instrument class component needs: tags,
		/// submodule ids and provisioned cart tests.
		/// </summary>
		void Set( Int32 RFIDIndex, String toWrite);

		/// <summary>
		/// get data from an rfid reader with all the components such as data, submodule ids, and provisioned cart tests.
		/// </summary>
		/// <param name="rfidMemoryData">the data expected</param>
		/// <exception cref="Exception">Throws exception when timeout occurs</exception>
		void Get(Int32 RFIDIndex, out String rfidMemoryData);
		
		/// <summary>
		/// program the RFID reader with any necessary components needed by the instrument class components.
		/// </summary>
		void ProgramRFIDReader(Int32 RFIDIndex);		
	}
}

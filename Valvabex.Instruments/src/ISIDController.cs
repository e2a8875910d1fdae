using System;
using Valvabex.Generics;
using Valvabex.Instruments;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Devices on a single-wire bus; Enumerate must run before SIDs and SIDCount mean anything.
	/// </summary>
	public interface ISIDController: IValidate, IComponent, IInitializable
	{
        #region Enumeration API

        /// <summary>
        /// Enumerate any SID present in SID chain
        /// </summary>
        void Enumerate();

        /// <summary>
        /// Get the count of SIDs on the Bus.
        /// </summary>
        Int32 SIDCount
        {
            // Count from the last enumeration.
            get;
        }

        /// <summary>
        /// Will retrieve the list of SIDs enumerated
        /// so far for current chain
        /// </summary>
        String[] SIDs
        {
            // IDs found by the last enumeration.
            get;
        }
        #endregion

        #region I/O API

        /// <summary>
        /// Get the current description of a device
        /// <see cref="SIDDesc"/>
        /// </summary>
        /// <param name="SID">The SID device to return descriptor for</param>
        /// <returns>The object containing current SID information</returns>
        SIDDesc DescOf( String SID );

        /// <summary>
        /// Plurals API on SID value.
        /// <see cref="ControlNotificationID.SIDValueChanged"/> to download values from
        /// a particular chain.
        /// </summary>
        /// <param name="SID">The address to read</param>
        /// <exception cref="EndOfStreamException">If there is an error in
        /// transmission</exception>
        /// <returns>An array of bytes with the data read</returns>
        Byte[] this [ String SID ]
        {
            get; set;
        }

        /// <summary>
        /// <see cref="SIDPayload"/>
        /// </summary>
        ParameterList SIDPayloads
        {
            // Parsed payloads keyed by SID.
            get;
        }
        #endregion
	}
}

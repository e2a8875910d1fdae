using System;

using Valvabex.Generics;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Reading component; results arrive through events as well as report calls.
	/// </summary>
	public interface IAcquisitionController: IComponent, IInitializable, IValidate
	{
        /// <summary>
        /// This event will be fired by instrument indicating that a control notification
        /// was emitted for this acquisition controller
        /// </summary>
		event ControlNotificationEventHandler ControlNotificationReceived;

        /// <summary>
        /// This event will be fired by instrument stack indicating that we have received a result from the device
        /// </summary>
		event ReadResultEventHandler ReadResultReceived;

		/// <summary>
		/// Will return the channel type for a channel index
        /// <see cref="Valvabex.Communication.Structures.ChannelType"/>
		/// </summary>
		/// <param name="channel">The index for the channel between 0 and 3</param>
		/// <returns>The channel type</returns>
		int GetChannelType( int channel );

        /// <summary>
        /// Will report an instrument reading result into results collection
        /// </summary>
        /// <param name="result">The result container for a reading operation</param>
		void ReportDataReading( DataReadingResult result );

        /// <summary>
        /// Will report a control of the instrument that it is functioning as antecipated
        /// </summary>
        /// <param name="key">The key for the parameter</param>
        /// <param name="value">And the value of the parameter</param>
		void ReportDataParameter( String key, Object value );

        /// <summary>
        /// Will send a command for which the response is the result of the read buffer
        /// </summary>
        /// <param name="command">The command to send</param>
		void SendCommandAndReadResultBuffer( ICommand command );

        /// <summary>
        /// Will send a command which response is not necessarily the result of the read buffer
        /// </summary>
        /// <param name="command">The command to send</param>
		void SendCommand( ICommand command );
	}
}

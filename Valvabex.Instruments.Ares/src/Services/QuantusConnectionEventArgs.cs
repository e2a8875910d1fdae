using System;

namespace Valvabex.Instruments.Ares.Services
{
    ///<summary>
    /// Event arguments holding the connection state of the Quantus instrument.
    ///</summary>
    public class QuantusConnectionEventArgs : EventArgs
    {
        ///<summary>
        /// Gets or sets whether the Quantus instrument is connected.
        ///</summary>
        public bool IsConnected { get; set; }
    };
}

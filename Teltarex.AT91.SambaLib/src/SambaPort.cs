using System;
using System.IO.Ports;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Serial port set up for the boot monitor (115200 8N1) whose open and close report failure
    /// instead of throwing.
    /// </summary>
    class SambaPort : SerialPort
    {
        internal SambaPort()
        {
            BaudRate = 115200;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            ReadTimeout = 500;
            WriteTimeout = 500;
        }

        internal bool TryOpen()
        {
            try
            {
                Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal bool TryClose()
        {
            try
            {
                Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

/*
 * Builds a command that forwards a firmware command string to a device on a numbered serial port.
 * PeripheralParameters names the port, and PeripheralOperationParameters carries the command and
 * an optional timeout. OperationPeripheral validates both and encodes them into sq0.
 */
using System;
using System.IO.Ports;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;


namespace Valvabex.Communication.Structures
{
    [Contains(Key = "SerialPortNumber", Type = typeof(int))]
    public class PeripheralParameters : ParameterList
    {
        public PeripheralParameters()
            : base() { }

        public PeripheralParameters(int serialPortNo)
        {
            AddOrReplace(new Parameter { Name = "SerialPortNumber", Value = serialPortNo });
        }     
    }

    [Contains(Key = "FirmwareCommand", Type = typeof(string))]
    [Contains(Key = "TimeoutMs", Type = typeof(int), Optional = true)]
    public class PeripheralOperationParameters : ParameterList
    {
        public PeripheralOperationParameters()
            : base() { }

        /// <summary>
        /// TimeoutMs is always stored, defaulting to 0, even though the key is optional.
        /// </summary>
        public PeripheralOperationParameters( string fwCommand, int timeoutMS = 0)
        {
            AddOrReplace(new Parameter { Name = "FirmwareCommand", Value = fwCommand });
            AddOrReplace(new Parameter { Name = "TimeoutMs", Value = timeoutMS });
        }
    }

    public class OperationPeripheral : Operation
    {
        public OperationPeripheral(PeripheralParameters peripheralParams, PeripheralOperationParameters peripheralOpParams)
        {
            peripheralParams.Validate();
            peripheralOpParams.Validate();
            // The OnTheDeck and RFID ports produce the same form: the port, then B and the
            // timeout, then X and the quoted command. For example, a timeout of 500 gives
            // ...B500X"cmd". Any other port omits the timeout and puts C before the quoted
            // command.
            if (peripheralParams["SerialPortNumber"].AsInt == (int)SerialPortNumber.OnTheDeck)
            {
                sq0 = "dS" + peripheralParams["SerialPortNumber"].AsInt
                    + "B" + peripheralOpParams["TimeoutMs"].AsInt
                    + "X\"" + peripheralOpParams["FirmwareCommand"].AsString + "\"";
            }
            else if (peripheralParams["SerialPortNumber"].AsInt == (int)SerialPortNumber.RFID)
            {
                sq0 = "dS" + peripheralParams["SerialPortNumber"].AsInt
                   + "B" + peripheralOpParams["TimeoutMs"].AsInt
                   + "X\"" + peripheralOpParams["FirmwareCommand"].AsString + "\"";
            }
            else
            {
                sq0 = "dS" + peripheralParams["SerialPortNumber"].AsInt
                   + "C\"" + peripheralOpParams["FirmwareCommand"].AsString + "\"";
            }
            go = 1;
        }        
    }
}

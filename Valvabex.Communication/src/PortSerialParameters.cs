/*
 * Builds the parameter set for a serial port. The parameterless constructor adds only the three
 * optional timeouts that the Contains attributes mark Optional. The named constructor chains to it
 * and then adds the required line settings. PortFactory creates one of these for each serial
 * device name the system reports.
 */
using System;
using System.IO.Ports;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Communication
{
    /// <summary>
    /// Port serial parameter compositions
    /// </summary>
    /// <example>
    /// <code source="Valvabex.Communication.Test/cs/Channel/TestChannel.cs" region="ChannelParameters" />
    /// </example>
    [Contains(Key = "Name", Type = typeof(String))]
    [Contains(Key = "Baud", Type = typeof(int))]
    [Contains(Key = "Parity", Type = typeof(Parity))]
    [Contains(Key = "DataBits", Type = typeof(int))]
    [Contains(Key = "StopBits", Type = typeof(StopBits))]
    [Contains(Key = "ReadTimeout", Type = typeof(TimeSpan), Optional = true)]
    [Contains(Key = "WriteTimeout", Type = typeof(TimeSpan), Optional = true)]
    [Contains(Key = "CooloffTimeout", Type = typeof(TimeSpan), Optional = true)]
    public sealed class PortSerialParameters : PortParameters
    {
        public PortSerialParameters()
        {
            // Read and write timeouts both default to one second, and CooloffTimeout is also one
            // second, written as 1000 ms.
            Add(new Parameter { Name = "ReadTimeout", Value = TimeSpan.FromSeconds(1) });
            Add(new Parameter { Name = "WriteTimeout", Value = TimeSpan.FromSeconds(1) });
            Add(new Parameter { Name = "CooloffTimeout", Value = TimeSpan.FromMilliseconds(1000) });
        }
        public PortSerialParameters(string PortName)
            : this()
        {
            Add(new Parameter { Name = "Name", Value = PortName });
            // Together these defaults describe a 9600 baud line with 8 data bits, no parity and
            // one stop bit.
            Add(new Parameter { Name = "Baud", Value = 9600 });
            Add(new Parameter { Name = "Parity", Value = Parity.None });
            Add(new Parameter { Name = "DataBits", Value = 8 });
            Add(new Parameter { Name = "StopBits", Value = StopBits.One });
        }
    }
}

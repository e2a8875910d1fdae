using Valvabex.Generics.FW.Ports;
using Valvabex.Generics.FW.Devices;

namespace Valvabex.Generics.FW.Channels
{
    //events are delegates
    public delegate void ProgressDelegate(bool IsValid, double PercentComplete, string Message, out bool Abort);

    //define our interface implementation
    public interface IChannelFW
    {
        //properties and methods..
        IPortFW Port { get; }
        IDeviceFW Device { get; }
        /// <summary>
        /// Holds flags that control how writing and booting behave.
        /// </summary>
        ChannelFWAttributes Attributes { get; set; }

        //methods for the protocol
        bool ToggleLock(bool DoLock);
        bool EraseAll();
        /// <summary>
        /// Returns true only when the port reaches the expected controller; discovery relies on
        /// this.
        /// </summary>
        bool Probe();
        /// <summary>
        /// Each of these protocol calls reports success as a bool rather than throwing.
        /// </summary>
        bool Program(byte[] Data);
        bool QueueBootFromFlash();

        //event
        event ProgressDelegate OnProgress;
    }    
}

using System;

namespace Valvabex.Generics.FW.Ports
{
    //define our interface implementation
    public interface IPortFW : IDisposable
    {
        //methods
        void Open();

        bool IsOpen { get; }

        void Close();

        //data properties require get and set
        string Name { get; set; }

        /// <summary>
        /// Discards pending data so later reads start clean.
        /// </summary>
        void FlushInputBuffer();
        void FlushOutputBuffer();

        void Write(byte[] Buffer, int Offset, int BytesToWrite);
        /// <summary>
        /// Reads at most MaxBytesToRead bytes into Buffer and returns how many it got, which can be
        /// fewer.
        /// </summary>
        int ReadBytes(byte[] Buffer, int MaxBytesToRead);
    }
}

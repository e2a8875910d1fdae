/*
 * Wraps a USB communication channel, giving callers connect and disconnect calls, two flash-access
 * commands that choose what the device does on disconnect, and a firmware/FPGA version query.
 * Connect must run first, because every other method uses the Channel it stores. Each method turns
 * any exception into UsbConnectionException, keeping only the message text and not the inner
 * exception.
 */
using log4net;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using System;
using System.Text;
namespace Valvabex.Generics.FW
{
    public class UsbConnectionException : Exception
    {
        public UsbConnectionException(string message):base(message)
        {
        }
    }
    public class UsbConnection
    {
        private readonly ILog m_logger = Log.Initialize();
        public Channel Channel { get; private set; }

        public void Connect()
        {
            try
            {
                // On failure Channel keeps its previous value, which is null if no connection has
                // succeeded yet.
                Channel = ChannelFactory.Connect("USB", ConnectionAttributes.SyncAllResults);
            }
            catch (Exception e)
            {
                throw new UsbConnectionException("Failed to connect: " + e.Message);
            }
        }

        public void Disconnect()
        {
            try
            {
                // The null-conditional call makes Disconnect a no-op before any successful
                // Connect.
                Channel?.Disconnect();
            }
            catch (Exception e)
            {
                throw new UsbConnectionException("Failed to disconnect: " + e.Message);
            }
        }

        public void SetRestartFirmwareOnDisconnect()
        {
            try
            {
                SetFlashAccess fa = new SetFlashAccess(SetFlashAccess.FlashAccessType.RestartFirmware);
                // Before Connect, Channel is null, so this call throws and the exception is
                // rewrapped below.
                Channel.SendAndWaitForCompletion(fa);
            }
            catch (Exception e)
            {
                throw new UsbConnectionException("Failed to set restart firmware mode: " + e.Message);
            }
        }

        public void SetFirmwareLoaderModeOnDisconnect()
        {

            try
            {
                SetFlashAccess fa = new SetFlashAccess(SetFlashAccess.FlashAccessType.FirmwareLoader);
                Channel.SendAndWaitForCompletion(fa);
            }
            catch (Exception e)
            {
                throw new UsbConnectionException("Failed to set firmware loader mode: " + e.Message);
            }
        }

        public string ReadVersionInformation()
        {
            ResultBufferParsedParameters bufToDequeue = null; 
            try 
            {
                GetNonVolatileStorage gs = new GetNonVolatileStorage();
                Channel.SendAndWaitForCompletion(gs);
                // The typed queue stays locked until the finally block, so every exit path must
                // reach Unlock.
                bufToDequeue = ((ResultBuffer)Channel.ResultQueue).GetAndLockQueueByType(ResultBufferParserType.FWParameters);
                ResultBufferFWParametersParser item;
                StringBuilder ver = new StringBuilder();
                while ((item = bufToDequeue.Dequeue() as ResultBufferFWParametersParser) != null)
                {
                    // Clearing on each item means only the last parsed entry is returned, and an
                    // empty queue returns an empty string.
                    ver.Clear();
                    ver.AppendLine("R Firmware Id  = '" + item.FWid + "'");
                    ver.AppendLine("R Firmware Rev = '" + item.FWrev + "'");
                    ver.AppendLine("R FPGA Id      = '" + item.FPGAid + "'");
                    ver.Append("R FPGA Rev     = '" + item.FPGArev + "'");
                }
                m_logger.Info(ver.ToString());
                return ver.ToString();
            }
            catch (Exception e)
            {
                throw new UsbConnectionException("Failed to read firmware versions: " + e.Message);
            }
            finally 
            {
                // Null here means the failure came before the queue was locked, so there is
                // nothing to release.
                bufToDequeue?.Unlock();
            }
        }
    }
}

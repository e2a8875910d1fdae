using System;
using System.IO;

using log4net;

using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics.FW.Channels;
using Valvabex.Generics.FW.Devices;

namespace Valvabex.Generics.FW
{
    /// <summary>
    /// Firmware and FPGA programming of the instrument, and the version query. Progress and reboot
    /// requests go to the static events.
    /// </summary>
    public static class Manager
    {
        static ILog m_Log = Log.Initialize();

        /// <summary>
        /// Characters of one FPGA image page; with its storage command it stays within the 520
        /// characters of a sequence.
        /// </summary>
        const int FPGAPageLength = 500;

        public static event ProgressDelegate OnProgress;

        /// <summary>
        /// Raised when the instrument has to be rebooted by hand; returns when the user is done.
        /// </summary>
        public static event WaitOnRebootDelegate OnRebootRequest;

        static void Progress(bool IsValid, double PercentComplete, string Message, out bool Abort)
        {
            Abort = false;
            if (OnProgress != null)
                OnProgress(IsValid, PercentComplete, Message, out Abort);
        }

        /// <summary>
        /// Asks the instrument to start the given loader when its session ends; false (logged) when
        /// it does not accept.
        /// </summary>
        public static bool TrySetFWLoader(Channel Channel, SetFlashAccess.FlashAccessType AccessType)
        {
            try
            {
                Channel.SendAndWaitForCompletion(new SetFlashAccess(AccessType));
                return true;
            }
            catch (Exception ex)
            {
                m_Log.WarnFormat("Instrument did not accept flash access '{0}': {1}", AccessType, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends the instrument on the channel into the embedded loader by ending its session (when it
        /// cannot, the user is asked to reboot it) and finds the loader device.
        /// </summary>
        public static IChannelFW Discover(IDeviceFW Device, Channel Channel = null)
        {
            if (Channel != null && TrySetFWLoader(Channel, SetFlashAccess.FlashAccessType.Embedded))
                ChannelFactory.Disconnect(Channel);
            else if (OnRebootRequest != null)
                OnRebootRequest();

            return ChannelFWFactory.Discover(Device);
        }

        /// <summary>
        /// Writes a firmware image through the loader: unlock, erase (when the channel erases on
        /// write), program, lock, and boot from flash when the channel is set to.
        /// </summary>
        public static bool Program(IChannelFW FWChannel, string Path)
        {
            bool done = Program(FWChannel, File.ReadAllBytes(Path));
            m_Log.InfoFormat("Firmware '{0}' {1}", Path, done ? "programmed" : "failed");
            return done;
        }

        public static bool Program(IChannelFW FWChannel, byte[] Image)
        {
            FWChannel.OnProgress += Progress;
            try
            {
                bool done = FWChannel.ToggleLock(false);
                if (done && FWChannel.Attributes.HasFlag(ChannelFWAttributes.EraseAllOnWrite))
                    done = FWChannel.EraseAll();
                done = done && FWChannel.Program(Image) && FWChannel.ToggleLock(true);
                if (done && FWChannel.Attributes.HasFlag(ChannelFWAttributes.BootFromFlash))
                    done = FWChannel.QueueBootFromFlash();
                return done;
            }
            finally
            {
                FWChannel.OnProgress -= Progress;
            }
        }

        /// <summary>
        /// Hands an FPGA image to the instrument: Base64 pages in the external software storage from
        /// index 1, then the firmware loader is chosen for the next start, which loads it.
        /// </summary>
        public static bool Program(Channel Channel, string Path)
        {
            string image = Base64.Encode(File.ReadAllBytes(Path));
            int pages = (image.Length + FPGAPageLength - 1) / FPGAPageLength;

            for (int page = 0; page < pages; page++)
            {
                string data = image.Substring(page * FPGAPageLength, System.Math.Min(FPGAPageLength, image.Length - page * FPGAPageLength));
                Channel.SendAndWaitForCompletion(new SetNonVolatileStorageData(
                    new NonVolatileStorageID(Section.ExternalSoftwareStorage, page + 1), data));

                bool abort;
                Progress(true, (double)(page + 1) / pages, "Programming FPGA", out abort);
                if (abort)
                    return false;
            }

            return TrySetFWLoader(Channel, SetFlashAccess.FlashAccessType.FirmwareLoader);
        }

        /// <summary>
        /// Firmware and FPGA identity of the instrument (FWID, FWRev, FPGAID, FPGARev). Without a
        /// channel the USB instrument is connected for the query; Disconnect ends the channel after.
        /// </summary>
        public static IParameters Query(bool Disconnect, Channel Channel = null)
        {
            if (Channel == null)
                Channel = ChannelFactory.Connect("USB", ConnectionAttributes.SyncAllResults);

            try
            {
                Channel.SendAndWaitForCompletion(new GetNonVolatileStorage());

                ParameterList result = new ParameterList();
                ResultBufferParsedParameters queue = Channel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.FWParameters);
                try
                {
                    ResultBufferFWParametersParser item;
                    while ((item = queue.Dequeue() as ResultBufferFWParametersParser) != null)
                    {
                        result.AddOrReplace(new Parameter { Name = "FWID", Value = item.FWid });
                        result.AddOrReplace(new Parameter { Name = "FWRev", Value = item.FWrev });
                        result.AddOrReplace(new Parameter { Name = "FPGAID", Value = item.FPGAid });
                        result.AddOrReplace(new Parameter { Name = "FPGARev", Value = item.FPGArev });
                    }
                }
                finally
                {
                    queue.Unlock();
                }
                return result;
            }
            finally
            {
                if (Disconnect)
                    ChannelFactory.Disconnect(Channel);
            }
        }

        /// <summary>
        /// What the loader reports: its port, device and chip identity.
        /// </summary>
        public static IParameters Query(IChannelFW FWChannel)
        {
            ParameterList result = new ParameterList();
            result.AddOrReplace(new Parameter { Name = "Port", Value = FWChannel.Port.Name });
            result.AddOrReplace(new Parameter { Name = "Device", Value = FWChannel.Device.Name });
            if (FWChannel is ChannelFWTeltarex)
                result.AddOrReplace(new Parameter { Name = "ChipID", Value = ((ChannelFWTeltarex)FWChannel).ChipID.ToString("X8") });
            return result;
        }
    }
}

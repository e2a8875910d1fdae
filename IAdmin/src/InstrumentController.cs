/*
 * Manages one connection to an instrument at a device path and runs service operations over it.
 * Initialize must be called before anything else, because Channel and NVSManager stay null until
 * it opens a channel and builds an NVSManager on it. The read and print methods send requests on
 * that channel and write the replies to the console. The firmware and FPGA methods first require
 * the service account, then validate the image file, program it, and add an audit record. The FPGA
 * path calls Initialize again afterwards, so the controller ends up holding a new channel.
 */
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.FW;
using Valvabex.Generics.FW.Channels;
using Valvabex.Generics.FW.Devices;
using Valvabex.Security.Accounts;
using Valvabex.Utilities.Common;
using Valvabex.Utilities.IAdmin.Properties;
using System;
using System.Linq;

namespace Valvabex.Utilities.IAdmin
{
    /// <summary>
    /// Holds the path given at construction and at most one open channel at a time; Initialize
    /// replaces the channel and NVSManager together.
    /// </summary>
    class InstrumentController : IDisposable
    {
        readonly string path;

        public Channel Channel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the channel is connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                // When no channel exists, the null-conditional comparison yields false instead of
                // throwing.
                return Channel?.Status == ChannelStatus.Connected;
            }
        }

        /// <summary>
        /// Gets the NVS manager.
        /// </summary>
        /// <value>
        /// The NVS manager.
        /// </value>
        public NVSManager NVSManager { get; private set; }

        /// <summary>
        /// Normal constructor
        /// </summary>
        /// <param name="path"></param>
        public InstrumentController([NotNull] string path)
        {
            Validations.NotNull(path, "Invalid device path");

            this.path = path;
        }

        public void Disconnect()
        {
            // Does nothing when no channel is open, so Initialize and Dispose can call it without
            // checking first.
            if (Channel == null) return;

            try
            {
                ChannelFactory.Disconnect(Channel);
            }
            catch (Exception e)
            {
                LogManager.Log.Warn("Error while disconnecting from device", e);
            }
            finally
            {
                // Cleared in finally so that even a failed disconnect leaves the controller
                // disconnected, and the next Initialize opens a fresh channel.
                Channel = null;
            }
        }

        public void Dispose()
        {
            Disconnect();
            Channel?.Dispose();
        }


        public void Initialize()
        {
            // Any previous channel is closed first, so calling Initialize again, as WriteFPGA
            // does, swaps channels instead of keeping two open.
            Disconnect();

            LogManager.Log.InfoFormat("Initializing instrument controller for '{0}'", path);
            Channel = ChannelFactory.Connect(path, ConnectionAttributes.DisableChannelIOValidation);
            // Rebuilt on every connect so the manager works on the channel just opened.
            NVSManager = new NVSManager(Channel);
        }       

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns></returns>
        public IParameters GetParameters()
        {
            return Manager.Query(false, Channel);       // Querying the firmware
        }

        /// <summary>
        /// Prints all the results in queue.
        /// </summary>
        public void PrintResult()
        {
            // Throws unless the current account passes the service-account check; nothing is sent
            // before that.
            AccountManager.AssertValvabexServiceAccount();

            ResponseResult faultResult = null;
            // Keeps requesting results until one comes back null or with an empty string, printing
            // one line per pass, so the last line printed is always 'R 'empty''.
            do
            {
                Request result = new RequestResult();
                // Set on every pass to 750 ms, replacing any earlier parameter of the same name.
                Parameter timeout = new Parameter() { Name = "ChannelRequestToMonitorMatchTimeout", Value = TimeSpan.FromMilliseconds(750) };
                Channel.Parameters.AddOrReplace(timeout);
                Response response = Channel.SendAndWaitForCompletion(ref result, ref result);

                // A null first response ends the loop after 'empty' is printed; otherwise the
                // result is read through a further request.
                faultResult = response != null ? new ResponseResult(Channel.SendAndWaitForCompletion(ref result, ref result)) : null;

                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine($"R '{((faultResult == null || string.IsNullOrEmpty(faultResult.ResultString)) ? "empty" : faultResult.ResultString)}'");
                Console.ForegroundColor = ConsoleColor.White;

            } while (faultResult?.ResultString != null && !string.IsNullOrEmpty(faultResult.ResultString));
        }

        /// <summary>
        /// Prints the firmware levels.
        /// </summary>
        public void PrintFirmwareVersions()
        {
            ResultBufferParsedParameters resultBufferParsed = null;

            try
            {
                // Reading non-volatile storage fills the channel's result queue; the
                // firmware-parameter entries are then taken from it while it is locked.
                Channel.SendAndWaitForCompletion(new GetNonVolatileStorage());

                // Parse result and find firmware parameters
                resultBufferParsed = (ResultBufferParsedParameters)Channel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.FWParameters);
                ResultBufferFWParametersParser response;

                // Drains every queued entry of that type, and the as cast also stops the loop at
                // the first entry of another type.
                while ((response = resultBufferParsed.Dequeue() as ResultBufferFWParametersParser) != null)
                {
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.WriteLine($"R Firmware Id  = '{response.FWid}'");
                    Console.WriteLine($"R Firmware Rev = '{response.FWrev}'");
                    Console.WriteLine($"R FPGA Id      = '{response.FPGAid}'");
                    Console.WriteLine($"R FPGA Rev     = '{response.FPGArev}'");
                    Console.ForegroundColor = ConsoleColor.White;
                }
            }
            finally
            {
                // Unlocked in finally so that an exception while printing does not leave the queue
                // locked; the variable is still null if the send or lookup threw first.
                resultBufferParsed?.Unlock();
            }
        }

        /// <summary>
        /// Sends microscript command to the instrument.
        /// </summary>
        /// <param name="command">The command.</param>
        public void SendCommand(string command)
        {
            AccountManager.AssertValvabexServiceAccount();

            var execute = new Operation() { sq0 = command, go = 1 };
            Console.WriteLine($"W '{execute.sq0}'");

            // Cleared first, so the responses listed below do not include ones left over from an
            // earlier send.
            Channel.Responses.Clear();
            Channel.SendAndWaitForCompletion<Operation>(execute);

            // Null entries are skipped, and each response is printed through its ToString.
            foreach (Response r in from r in Channel.Responses.AsList where r != null select r) Console.WriteLine(r);
        }

        /// <summary>
        /// Writes the firmware.
        /// </summary>
        /// <param name="path">The path.</param>
        public void WriteFirmware([NotNull] string path)
        {
            AccountManager.AssertValvabexServiceAccount();

            Validations.NotNullNorWhiteSpace(path, "Invalid firmware file path");
            // Both checks run before the try, so a bad path throws without writing an audit
            // record.
            Validations.IsTrue(System.IO.File.Exists(path), "Firmware file path does not exist");

            try
            {
                Console.WriteLine("Programming firmware image, please wait;");
                // Programming uses a channel discovered from the current one, and the parameters
                // printed next are queried from that same discovered channel.
                var fwChannel = Manager.Discover(new DeviceTeltarex(), Channel);
                bool programmed = Manager.Program(fwChannel, path);
                if (programmed)
                {
                    Console.WriteLine("FW update completed successfully;");
                }
                var fwParameters = Manager.Query(fwChannel);
                foreach (IParameter v in fwParameters.Values)
                {
                    Console.WriteLine("{0} = {1}", v.Name, v.AsString);
                }

                // Records success or failure from Program's result; if anything above throws, the
                // catch records a failure instead and rethrows.
                AuditRecordManager.Create(Resources.AuditOperationFWUpdate, path, programmed ? AuditItemOperationResult.Success : AuditItemOperationResult.Failure);
            }

            catch(Exception)
            {
                AuditRecordManager.Create(Resources.AuditOperationFWUpdate, path, AuditItemOperationResult.Failure);
                throw;
            }
        }

        /// <summary>
        /// Writes the FPGA image, then reconnect to device.
        /// </summary>
        /// <param name="path">The path.</param>
        public void WriteFPGA([NotNull] string path)
        {
            AccountManager.AssertValvabexServiceAccount();

            Validations.NotNullNorWhiteSpace(path, "Invalid FPGA file path");
            Validations.IsTrue(System.IO.File.Exists(path), "FPGA file path does not exist");

            Console.WriteLine("Programming FPGA image, please wait;");
            // The FPGA image is programmed over the current channel directly.
            if (Manager.Program(Channel, path))
            {
                Console.WriteLine("FPGA update completed successfully;");
                AuditRecordManager.Create(Resources.AuditOperationFPGAUpdate, path, AuditItemOperationResult.Success);
            }

            else
                AuditRecordManager.Create(Resources.AuditOperationFPGAUpdate, path, AuditItemOperationResult.Failure);



            // To see the FPGA changes is necessary to close connection and open it again
            // Fpga changes are applied for real after a reset
            Initialize();
        }
    }

}

namespace Valvabex.Utilities.IAdmin 
{

using System;
using System.Linq;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.FW;
using Valvabex.Generics.FW.Channels;
using Valvabex.Generics.FW.Devices;
using Valvabex.Security.Accounts;
using Valvabex.Utilities.Common;
using Valvabex.Utilities.IAdmin.Properties;

/// <summary>
/// Instrument controller for Valvabex GSS instruments
/// </summary>
class InstrumentController
{
    /// <summary>
    /// Port name where instrument is attached
    /// </summary>
    private readonly string port;

    /// <summary>
    /// Communication channel
    /// </summary>
    private Valvabex.Communication.Channel channel;

    /// <summary>
    /// Connection status
    /// </summary>
    public bool Connected
    {
        // Connected is false both before Initialize and after Disconnect, because the channel is
        // null then.
        get
        {
            return (channel?.Status == ChannelStatus.Up);
        }
    }

    /// <summary>
    /// Non-Volatile Storage Manager
    /// </summary>
    public NVSManager NVSManager { get; private set; }

    /// <summary>
    /// Constructs an instance
    /// </summary>
    /// <param name="port"></param>
    public InstrumentController(string port)
	{
        // Only null is rejected; an empty or unknown port name fails later, in
        // ChannelFactory.Connect.
        Validations.NotNull(port, "Invalid channel port");

        this.port = port;
    }

    /// <summary>
    /// Prints a query of firmware and hardware parameters
    /// </summary>
    /// <returns></returns>
    public IParameters GetParameters()
    {
        // The channel is passed as it is, so calling this before Initialize passes a null channel.
        return Manager.Query(false, channel);
    }

    /// <summary>
    /// Disconnects from channel
    /// </summary>
    public void Disconnect()
    {
        // Safe to call more than once; calls made after the first do nothing.
        if (channel == null) return;

        try
        {
            // Disconnect
            ChannelFactory.Disconnect(this.channel);
        }
        catch (Exception ex)
        {
            LogManager.Log.Warn("Error while disconnecting from device", ex);
        }
        finally
        {
            // The channel is cleared even when disconnecting fails, so a retry never reuses the
            // old channel.
            this.channel = null;
        }
    }

    /// <summary>
    /// Initializes the channel parameters
    /// </summary>
    public void Initialize()
    {        
        // Disconnect if channel is instantiated
        Disconnect();

        // Connect
        this.channel = ChannelFactory.Connect(this.port, ConnectionAttributes.BypassProtocolManager);
        // The NVS manager is rebuilt on every connect so that it never holds a channel that has
        // been disconnected.
        NVSManager = new NVSManager(this.channel);

        Console.WriteLine($"Connected to port '{this.port}'");
    }

    /// <summary>
    /// Prints the Result queue content to console
    /// </summary>
    public void PrintResult()
    {
        // Authorization required
        AccountManager.AssertValvabexServiceAccount();

        // Read result responses
        var resultString = null as string;
        // The loop keeps reading results until an empty or missing result string is returned.
        var resultResponse = null as ResponseResult;
        do
        {
            resultResponse = null;

            // Query response
            Request request = new RequestResult();

            // Tie request timeout
            var requestToMonitorMatchTimeout = new Generics.Parameter() { Name = "ChannelRequestToMonitorMatchTimeout", Value = TimeSpan.FromMilliseconds(750) };
            // A 750 ms match timeout keeps each poll short, so an empty queue ends the loop
            // quickly.
            this.channel.Parameters.AddOrReplace(requestToMonitorMatchTimeout);

            // Query
            var timeoutResponse = channel.SendAndWaitForCompletion(ref request);
            if (timeoutResponse != null)
            {
                // The request is sent a second time here, and that second response is the one
                // parsed.
                resultResponse = new ResponseResult(channel.SendAndWaitForCompletion(ref request));
            }

            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine($"R '{(resultResponse == null || string.IsNullOrEmpty(resultResponse.ResultString) ? "empty" : resultResponse.ResultString)}'");
            Console.ForegroundColor = ConsoleColor.White;

            resultString = resultResponse?.ResultString;
        }
        while (!string.IsNullOrEmpty(resultString));
    }

    /// <summary>
    /// Retrieve the FW/HW id / versions
    /// </summary>
    public void PrintFirmwareVersions()
    {
        // The queue is locked while it is read and unlocked in finally, even when reading throws.
        var queue = null as ResultBufferParsedParameters;
        try
        {
            // Query id/versions with 'gnv'
            var request = new GetNonVolatileStorage();
            // The firmware and FPGA versions arrive in the result queue and not in the return
            // value.
            this.channel.SendAndWaitForCompletion(request);

            // Fetch result from queue
            queue = channel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.ProtocolManagerGetNonVolatileStorageFWParameters);

            // Print
            while (queue.Dequeue() is ResultBufferFWParametersParser fwParameters)
            {
                Console.ForegroundColor = ConsoleColor.Gray;
                Console.WriteLine($"R Firmware Id  = '{fwParameters.FWid}'");
                Console.WriteLine($"R Firmware Rev = '{fwParameters.FWrev}'");
                Console.WriteLine($"R FPGA Id      = '{fwParameters.FPGAid}'");
                Console.WriteLine($"R FPGA Rev     = '{fwParameters.FPGArev}'");
                Console.ForegroundColor = ConsoleColor.White;
            }
        }
        finally
        {
            queue?.Unlock();
        }
    }
    
    /// <summary>
    /// Sends command to instrument
    /// </summary>
    /// <param name="command"></param>
    public void SendCommand(string command)
    {
        // Authorization required
        AccountManager.AssertValvabexServiceAccount();

        // Create operation with command sq0
        var operation = new Operation() { sq0 = command, go = 1 };

        // Send
        Console.WriteLine($"W '{operation.sq0}'");

        // Clear response queue
        this.channel.Responses.Clear();

        // Responses is cleared before sending, so only the replies to this command are printed.
        this.channel.SendAndWaitForCompletion(operation);
        foreach(var response in this.channel.Responses.AsList.Where(r => r != null))
        {
            Console.WriteLine(response);
        }
    }

    /// <summary>
    /// Write firmware valid image from path
    /// </summary>
    /// <param name="path"></param>
    public void WriteFirmware(string path)
    {
        // Validations
        Validations.NotNullNorWhiteSpace(path, "Invalid firmware file path");
        Validations.IsTrue(System.IO.File.Exists(path), "Firmware file path does not exist");

        // Authorization required
        AccountManager.AssertValvabexServiceAccount();

        // Reboot into firmware
        Console.ForegroundColor = ConsoleColor.Gray;
        Console.WriteLine($"Rebooting firmware");
        Console.ForegroundColor = ConsoleColor.White;

        // The instrument reboots into firmware mode, so the normal channel is dropped, and the 3
        // second wait gives the device time to come back before discovery.
        this.Disconnect();
        System.Threading.Thread.Sleep(3000);

        // Discover firmware channel
        var channelTELTAREX = Manager.Discover(new DeviceTeltarex(), null);

        Console.ForegroundColor = ConsoleColor.Gray;
        Console.WriteLine($"Programming firmware image, please wait;");
        Console.ForegroundColor = ConsoleColor.White;

        // A failed programming run prints nothing here; the query below still runs.
        if (Manager.Program(channelTELTAREX, path))
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine($"FW update completed successfully;");
            Console.ForegroundColor = ConsoleColor.White;
        }

        // Fw info
        Console.ForegroundColor = ConsoleColor.Gray;
        // The query runs on the firmware channel, and this controller's own channel stays null
        // afterwards.
        var parameters = Manager.Query(channelTELTAREX);
        foreach (var parameter in parameters.Values)
        {
            Console.WriteLine("{0} = {1}", parameter.Name, parameter.AsString);
        }
        Console.ForegroundColor = ConsoleColor.White;
    }

    /// <summary>
    /// Writes FPGA valid image from file path
    /// </summary>
    /// <param name="path"></param>
    public void WriteFPGA(string path)
    {
        // Validations
        Validations.NotNullNorWhiteSpace(path, "Invalid FPGA file path");
        Validations.IsTrue(System.IO.File.Exists(path), "FPGA file path does not exist");

        // Authorization required
        AccountManager.AssertValvabexServiceAccount();

        Console.ForegroundColor = ConsoleColor.Gray;
        Console.WriteLine($"Programming fpga image, please wait;");
        Console.ForegroundColor = ConsoleColor.White;

        // FPGA programming reuses the open channel, unlike firmware programming, which finds a new
        // one.
        if (Manager.Program(this.channel, path))
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine($"FPGA update completed successfully;");
            Console.ForegroundColor = ConsoleColor.White;

            // Audit record
            AuditRecordManager.Create(Resources.AuditOperationFPGAUpdate, path, Generics.Business.AuditItemOperationResult.Success);
        }
        else
        {
            // Audit record
            AuditRecordManager.Create(Resources.AuditOperationFPGAUpdate, path, Generics.Business.AuditItemOperationResult.Failure);
        }

        // Must reconnect
        this.Initialize();
    }
}
}

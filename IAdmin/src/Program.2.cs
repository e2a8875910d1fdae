/*
 * Runs the iAdmin command-line tool: Main allows one running instance per assembly name, hooks
 * console close, checks the switches with Args, then hands them to ParseCommands. ParseCommands
 * either opens MainWindow on the chosen port or builds the shared static InstrumentController,
 * connects it and runs each requested action in a fixed order: firmware image, NVS reset,
 * microscript, result queue, NVS writes, NVS reads and export, firmware versions, FPGA image, NVS
 * import. NVS reads and writes print through PrintNVSField, which labels each storage id with
 * GetNVSFieldDescription. Whatever happens, Main disconnects the controller before the instance
 * mutex is released.
 */
namespace Valvabex.Utilities.IAdmin 
{
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Valvabex.ClientCore;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.FW;
using Valvabex.Generics.FW.Channels;
using Valvabex.Generics.FW.Devices;
using Valvabex.Security.Accounts;
using Valvabex.Utilities.Common;
using Valvabex.Utilities.IAdmin.Properties;
using Valvabex.Utilities.IAdmin.UI;

/// <summary>
/// Application entry point
/// </summary>
internal class Program
{
    /// <summary>
    /// Protocol Manager helper
    /// </summary>
    internal readonly static ProtocolHelper protocolHelper = new ProtocolHelper();

    /// <summary>
    /// Console events callback signature
    /// </summary>
    private delegate bool ConsoleEventDelegate(int eventType);

    /// <summary>
    /// Console events callback instance
    /// </summary>
    static private ConsoleEventDelegate OnExit;

    /// <summary>
    /// Win32 call that adds or removes a handler for console control events such as Ctrl+C or
    /// closing the console window.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true)]
    private static extern bool SetConsoleCtrlHandler(ConsoleEventDelegate callback, bool add);

    /// <summary>
    /// Instrument controller
    /// </summary>
    static private InstrumentController instrument = null;

    /// <summary>
    /// Callback for Console events hook
    /// </summary>
    /// <param name="eventType"></param>
    /// <returns></returns>
    static private bool ConsoleEventCallback(int eventType)
    {
        // Close
        if (eventType == 2)
        {
            // Event type 2 is the console close event; on close the local Protocol Manager service
            // is started again through the shared ProtocolHelper.
            try
            {
                protocolHelper.StartLocalService();
            }
            catch (Exception e)
            {
                // A failure here is only logged, because the process is already closing and
                // nothing could act on the error.
                LogManager.Log.Warn("Error while restarting Protocol Manager", e);
            }
        }

        // Returning false lets the next registered handler, and finally the default handling, deal
        // with the event.
        return false;
    }

    /// <summary>
    /// Returns string description for Non-Volatile Storage identifier
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    static private string GetNVSFieldDescription(Communication.Structures.NonVolatileStorageID id)
    {
        // Stays empty for the Application section and for the GPS instrument variables, so those
        // fields print with an empty description.
        string result = "";

        switch (id.Section)
        {
            case Communication.Structures.Section.ProtocolManager:
                {
                    // The raw index is read as a Protocol Manager variable only inside this
                    // section; the same number means an instrument variable in the core section.
                    switch ((Communication.Structures.ProtocolManagerVariable)id.Index)
                    {
                        case Communication.Structures.ProtocolManagerVariable.CommunicationTimeout:
                            result = "Timeout";
                            break;

                        default:
                            // An id that has no label here throws, so PrintNVSField fails for that
                            // id and the error reaches the catch in Main.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                break;

            case Communication.Structures.Section.InstrumentCore:
                {
                    switch ((Communication.Structures.InstrumentVariable)id.Index)
                    {
                        case Communication.Structures.InstrumentVariable.SerialNumber:
                            result = "Serial Number";
                            break;
                        case Communication.Structures.InstrumentVariable.InstrumentName:
                            result = "Instrument Name";
                            break;
                        case Communication.Structures.InstrumentVariable.RuntimeFlags:
                            result = "Runtime Flags";
                            break;
                        case Communication.Structures.InstrumentVariable.ServiceDate:
                            result = "Service Date";
                            break;
                        case Communication.Structures.InstrumentVariable.DataBootCRC:
                            result = "Payload CRC";
                            break;
                        case Communication.Structures.InstrumentVariable.DataBootPages:
                            result = "Payload Pages";
                            break;
                        case Communication.Structures.InstrumentVariable.PartNumber:
                            result = "Part Number";
                            break;

                        // These GPS variables are known but have no label, so they fall through
                        // with the empty result instead of throwing.
                        case Communication.Structures.InstrumentVariable.GPSInitXyzSet:
                        case Communication.Structures.InstrumentVariable.GPSLongitudeA:
                        case Communication.Structures.InstrumentVariable.GPSLongitudeB:
                        case Communication.Structures.InstrumentVariable.GPSLongitudeC:
                        case Communication.Structures.InstrumentVariable.GPSLongitudeD:
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                break;

            case Communication.Structures.Section.Application:
                break;

            case Communication.Structures.Section.DataPage:
                {
                    // Data pages are labelled by their index, so a data page id with index 3 gives
                    // "Page #3".
                    result = $"Page #{id.Index}";
                }
                break;

            case Communication.Structures.Section.All:
                {
                    // The All section marks the id returned by a full NVS reset.
                    result = "Reset All";
                }
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        return result;
    }

    /// <summary>
    /// Parse commands
    /// </summary>
    /// <param name="args"></param>
    static private void ParseCommands(Args args)
    {
        // Records the parsed switches so each run can be traced in the log.
        LogManager.Log.Info($"Initiated, {args}");

        // With no -port value the instrument is reached over "USB"; a port such as COM3 comes from
        // "-port COM3".
        var localChannelPort = (args.IsSetWithValue(Switches.PORT) ? args[Switches.PORT] : "USB");

        // Run UI
        if (args.IsSet(Switches.UI) && ! args.IsSet(Switches.EXPORT) && ! args.IsSet(Switches.IMPORT))
        {
            // Plain -ui opens the GUI on the port and returns without creating the controller, so
            // Main has nothing to disconnect; -ui with -export or -import falls through to the
            // console path below.
            var window = new MainWindow(localChannelPort);
            window.ShowDialog();
            return;
        }

        // Connect
        instrument = new InstrumentController(localChannelPort);
        // Connects before any action, so every later call uses the channel and NVSManager this
        // creates.
        instrument.Initialize();
        // Progress and reboot prompts from Manager are routed to the console for the firmware and
        // FPGA programming below.
        Manager.OnProgress += Manager_PrintProgress;
        Manager.OnRebootRequest += Manager_PrintRebootRequest;

        // Firmware program
        if (args.IsSetWithValue(Switches.FW))
        {
            if (!args.IsSetWithValue(Switches.FW))
            {
                throw new ArgumentException("Missing firmware file path");
            }
            // Programming firmware disconnects the controller and works on the newly discovered
            // channel, so the run ends here and none of the later switches are handled.
            instrument.WriteFirmware(args[Switches.FW]);
            return;
        }

        // Reset NVS
        if (args.IsSet(Switches.RESET))
        {
            // The reset returns the id it cleared, which is printed as a write with an empty
            // value.
            PrintNVSField(instrument.NVSManager.Reset(),"", true);
        }

        // Send op
        if (args.IsSet(Switches.OP))
        {
            if (!args.IsSetWithValue(Switches.OP))
            {
                throw new ArgumentException("Missing firmware command value");
            }
            // The microscript runs before -res is handled, so "-op <script> -res" prints the
            // result queue the script produced.
            instrument.SendCommand(args[Switches.OP]);
        }

        // Print Result
        if (args.IsSet(Switches.RES))
        {
            // Needs a service account and the channel from Initialize; prints entries until an
            // empty one comes back.
            instrument.PrintResult();
        }

        //
        // NVS Parsers
        //

        // Write NVS storage entries
        if (args.IsSet(Switches.SET))
        {
            // Writes run before reads, so -set together with -get would read back the new values;
            // the syntax checks mark the two as exclusive.
            ParseNVSSetCommands(args);
        }

        // Read NVS storage entries
        if (args.IsSet(Switches.GET))
        {
            ParseNVSGetCommands(args);
        }

        // Firmware version
        if (args.IsSet(Switches.FW))
        {
            // Reached for -fw without a value; -fw with an image path returned earlier after
            // programming.
            instrument.PrintFirmwareVersions();
        }

        // FPGA program
        if (args.IsSet(Switches.FPGA))
        {
            if (!args.IsSetWithValue(Switches.FPGA))
            {
                throw new ArgumentException("Missing FPGA file path");
            }
            // WriteFPGA reconnects the controller when it ends, so the version query below runs on
            // a fresh channel.
            instrument.WriteFPGA(args[Switches.FPGA]);

            // Refresh firmware version and info
            instrument.PrintFirmwareVersions();
        }
        
        // Import NVS file
        if (args.IsSet(Switches.IMPORT))
        {
            // Without a file name the path stays null and is passed that way to Import along with
            // the -ui flag.
            var importFilePath = (string)null;
            if (args.IsSetWithValue(Switches.IMPORT))
            {
                importFilePath = args[Switches.IMPORT];
            }
            // An optional -data value is handed to Import as the data path, or null without one.
            var dataPath = (args.IsSetWithValue(Switches.DATA) ? args[Switches.DATA] : null);

            instrument.NVSManager.Import(args.IsSet(Switches.UI), importFilePath, dataPath);
        }

    }

    /// <summary>
    /// Parse commands
    /// </summary>
    /// <param name="args"></param>
    static private void ParseNVSGetCommands(Args args)
    {
        // Data path
        var dataPath = (args.IsSetWithValue(Switches.DATA) ? args[Switches.DATA] : null);
        // Filled by each single-field getter through its out parameter and then used to label the
        // printed value.
        var id = (Communication.Structures.NonVolatileStorageID)null;

        // All
        if (args.IsSet(Switches.ALL))
        {
            // -all takes the place of every single-field switch below; the -data value is still
            // passed as the data path.
            var all = instrument.NVSManager.GetAll(dataPath);
            foreach (var item in all)
            {
                PrintNVSField(item.Key, item.Value, false);
            }
        }
        else
        {
            // Timeout
            if (args.IsSet(Switches.TIMEOUT))
            {
                // Each getter returns the stored value and sets id to that field's storage id.
                var value = instrument.NVSManager.GetTimeout(out id);
                PrintNVSField(id, value, false);
            }

            // Serial number
            if (args.IsSet(Switches.SN))
            {
                var value = instrument.NVSManager.GetSerialNumber(out id);
                PrintNVSField(id, value, false);
            }

            // Instrument name
            if (args.IsSet(Switches.NAME))
            {
                var value = instrument.NVSManager.GetName(out id);
                PrintNVSField(id, value, false);
            }

            // Instrument runtime
            if (args.IsSet(Switches.RUNTIME))
            {
                var value = instrument.NVSManager.GetRuntime(out id);
                PrintNVSField(id, value, false);
            }

            // Service date
            if (args.IsSet(Switches.SERVICE))
            {
                var value = instrument.NVSManager.GetServiceDate(out id);
                PrintNVSField(id, value, false);
            }

            // Data
            if (args.IsSet(Switches.DATA))
            {
                // CRC
                {
                    // -data prints the payload CRC and page count before the data entries
                    // themselves.
                    var value = instrument.NVSManager.GetPayloadCRC(out id);
                    PrintNVSField(id, value, false);
                }

                // Data pages
                {
                    var value = instrument.NVSManager.GetDataPageCount(out id);
                    PrintNVSField(id, value, false);
                }

                // Read data
                var entries = instrument.NVSManager.GetData(dataPath);
                // Each entry pairs a storage id with its value and is printed as a read.
                foreach (var item in entries)
                {
                    PrintNVSField(item.Key, item.Value, false);
                }
            }

            // Part number
            if (args.IsSet(Switches.PARTNO))
            {
                var value = instrument.NVSManager.GetPartNumber(out id);
                PrintNVSField(id, value, false);
            }
        }

        // Export NVS file
        if (args.IsSet(Switches.EXPORT))
        {
            // Export runs after the reads whether or not -all was given; a missing file name is
            // passed on as null.
            var exportFilePath = null as string;
            if (args.IsSetWithValue(Switches.EXPORT))
            {
                exportFilePath = args[Switches.EXPORT];
            }

            // Export NVS file
            instrument.NVSManager.Export(args.IsSet(Switches.UI), exportFilePath);
        }
    }

    /// <summary>
    /// Parse set commands
    /// </summary>
    static private void ParseNVSSetCommands(Args args)
    {
        // Must be authorized to write
        AccountManager.AssertValvabexServiceAccount();

        // Serial number
        if (args.IsSet(Switches.SN))
        {
            // Every write switch must carry a value; a bare switch throws before anything is
            // written.
            if (!args.IsSetWithValue(Switches.SN))
            {
                throw new ArgumentException("Missing serial number value");
            }
            // Each setter returns the id it wrote, which is printed with the value given on the
            // command line.
            PrintNVSField(instrument.NVSManager.SetSerialNumber(args[Switches.SN]), args[Switches.SN], true);
        }

        // Instrument name
        if (args.IsSet(Switches.NAME))
        {
            if (!args.IsSetWithValue(Switches.NAME))
            {
                throw new ArgumentException("Missing name value");
            }
            PrintNVSField(instrument.NVSManager.SetName(args[Switches.NAME]), args[Switches.NAME], true);
        }

        // Data pages
        if (args.IsSet(Switches.DATAPAGES))
        {
            if (!args.IsSetWithValue(Switches.DATAPAGES))
            {
                throw new ArgumentException("Missing data page count value");
            }
            // Convert.ToInt32 throws on text that is not a number; writes done earlier in this
            // method stay in place.
            var value = Convert.ToInt32(args[Switches.DATAPAGES]);
            PrintNVSField(instrument.NVSManager.SetDataPageCount(value), value, true);
        }

        // Data
        if (args.IsSet(Switches.DATA))
        {
            // The data pages are written with no value from the command line, so a value given
            // with -data is refused.
            if (args.IsSetWithValue(Switches.DATA))
            {
                throw new ArgumentException("Setting NVS data value is not allowed");
            }

            var entries = instrument.NVSManager.SetData();
            foreach (var item in entries)
            {
                // Each id written by SetData is printed with the value 0.
                PrintNVSField(item, 0, true);
            }
        }

        // ServiceDate
        if (args.IsSet(Switches.SERVICE))
        {
            if (!args.IsSetWithValue(Switches.SERVICE))
            {
                throw new ArgumentException("Missing service date value");
            }
            // Parsed with the current culture's date rules, so the same text can give different
            // dates on machines with other settings.
            var value = Convert.ToDateTime(args[Switches.SERVICE]);
            PrintNVSField(instrument.NVSManager.SetServiceDate(value), value, true);
        }

        // Runtime flags
        if (args.IsSet(Switches.RUNTIME))
        {
            if (!args.IsSetWithValue(Switches.RUNTIME))
            {
                throw new ArgumentException("Missing run time flags value");
            }
            // Must fit an unsigned 32-bit number; "-1" or "4294967296" makes Convert throw an
            // OverflowException.
            var value = Convert.ToUInt32(args[Switches.RUNTIME]);
            PrintNVSField(instrument.NVSManager.SetRuntime(value), value, true);
        }

        // part number
        if (args.IsSet(Switches.PARTNO))
        {
            if (!args.IsSetWithValue(Switches.PARTNO))
            {
                throw new ArgumentException("Missing part number value");
            }
            PrintNVSField(instrument.NVSManager.SetPartNumber(args[Switches.PARTNO]), args[Switches.PARTNO], true);
        }

        // Timeout
        if (args.IsSet(Switches.TIMEOUT))
        {
            if (!args.IsSetWithValue(Switches.TIMEOUT))
            {
                throw new ArgumentException("Missing timeout value");
            }
            // Must fit a 16-bit signed number, so "40000" throws an OverflowException since the
            // highest allowed value is 32767.
            var value = Convert.ToInt16(args[Switches.TIMEOUT]);
            PrintNVSField(instrument.NVSManager.SetTimeout(value), value, true);
        }
    }

    /// <summary>
    /// Writes one line per field: "W" in red for writes, "R" in gray for reads, then the section
    /// and index, the value and the description, and restores white afterwards.
    /// </summary>
    static private void PrintNVSField(Communication.Structures.NonVolatileStorageID id, object value, bool write)
    {
        // Read/Write field
        Console.ForegroundColor = (write ? ConsoleColor.Red : System.ConsoleColor.Gray);
        // GetNVSFieldDescription throws for ids it has no case for, so the line is not printed for
        // them.
        Console.WriteLine($"{(write ? "W" : "R")} '{id.Section}.{id.Index}' = '{value}' ({GetNVSFieldDescription(id)})");
        Console.ForegroundColor = ConsoleColor.White;
    }

    /// <summary>
    /// Runs the main thread in a single-threaded COM apartment, which the MainWindow dialog shown
    /// from ParseCommands runs on.
    /// </summary>
    [STAThread]
    /// <summary>
    /// Starting point for command line, iAdmin.exe
    /// </summary>
    /// <param name="args"></param>
    static void Main(string[] args)
    {
        // Prevent multiple instances
        var owned = false;
        // The mutex name is the executing assembly's full name, so a second copy of the same build
        // finds the mutex already owned.
        using (var m = new Mutex(true, System.Reflection.Assembly.GetExecutingAssembly().FullName, out owned))
        {
            // The one-second pause leaves the message on screen before the second instance exits.
            if (!owned)
            {
                LogManager.DebugConsole(LogManager.Log, "Program is already running", "! ", ConsoleColor.Red);
                Thread.Sleep(TimeSpan.FromSeconds(1));
                return;
            }

            // Attach interrupt handler
            OnExit = new ConsoleEventDelegate(ConsoleEventCallback);
            // OnExit is kept in a static field so the delegate handed to native code is not
            // garbage collected while the handler is registered.
            SetConsoleCtrlHandler(OnExit, true);

            // Arguments instance
            var argsUtility = new Args(args);

            // Add syntax check
            AddSyntaxChecks(argsUtility);

            // Validate syntax
            if (argsUtility.CheckSyntax(write: true))
            {
                // Any exception from the actions is shown by message only and ends the run;
                // actions already done stay done.
                try
                {
                    // Parse commands
                    ParseCommands(argsUtility);
                }
                catch (Exception ex)
                {
                    // Display message
                    LogManager.DebugConsole(LogManager.Log, $"Error during execution: {ex.Message}", "! ", ConsoleColor.Red);
                    // Gives time to read the error before the console closes.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
                finally
                {
                    // Disconnect
                    instrument?.Disconnect();
                }
            }
            else
            {
                // Argument errors lead to the usage text rather than to any instrument action.
                PrintSyntax(null);
            }
        }
    }

    /// <summary>
    /// Abort is always set to false, so progress reports never cancel programming.
    /// </summary>
    private static void Manager_PrintProgress(bool IsValid, double PercentComplete, string Message, out bool Abort)
    {
        Abort = false;
        
        Console.ForegroundColor = ConsoleColor.Gray;
        // PercentComplete is a fraction; 0.425 becomes (int)42.5 = 42, so with the message
        // "Writing" the text is "Writing - 42% complete;".
        var result = $"{Message} - {(int)(PercentComplete * 100)}% complete;";
        // One backspace per character moves the cursor back to where the text began, so the next
        // report overwrites this one on the same line.
        result += new String('\b', result.Length);
        Console.Write(result);
        Console.ForegroundColor = ConsoleColor.White;
    }

    private static void Manager_PrintRebootRequest()
    {
        Console.ForegroundColor = ConsoleColor.Yellow;
        // Blocks until a key is pressed, so programming waits until the user has rebooted the
        // instrument.
        Console.WriteLine("Reboot your instrument, then press any key");
        Console.ReadKey();
        Console.ForegroundColor = ConsoleColor.White;
    }

    private static void AddSyntaxChecks(Args args)
    {
        // Lists the switches that can start a command; options such as -port or -get's read
        // switches qualify one of these.
        args.SetRootCommands(new string[] { Switches.FPGA, Switches.FW, Switches.GET, Switches.IMPORT, Switches.OP, Switches.RESET, Switches.SET, Switches.UI });

        // -set
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.DATA, Args.Syntax.TerminateOnMatch);
        // Inside -set every field switch needs a value except -data, which ends matching and must
        // stand bare, matching the checks in ParseNVSSetCommands.
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.DATAPAGES, Args.Syntax.RequiredValue);
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.NAME, Args.Syntax.RequiredValue);
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.PARTNO, Args.Syntax.RequiredValue);
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.RUNTIME, Args.Syntax.RequiredValue);
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.SERVICE, Args.Syntax.RequiredValue);
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.SN, Args.Syntax.RequiredValue);
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.TIMEOUT, Args.Syntax.RequiredValue);
        // Marks -set and -get as not to be used together.
        args.AddSyntaxCheck(Switches.SET, Args.Syntax.RequiredParameter, Switches.GET, Args.Syntax.Exclusive);

        // -fw -get
        args.AddSyntaxCheck(Switches.FW, Args.Syntax.RequiredParameter | Args.Syntax.RequiredValue, Switches.GET, Args.Syntax.Exclusive);
        // -fw is marked exclusive with -get, -set and -op.
        args.AddSyntaxCheck(Switches.FW, Args.Syntax.RequiredParameter | Args.Syntax.RequiredValue, Switches.SET, Args.Syntax.Exclusive);
        args.AddSyntaxCheck(Switches.FW, Args.Syntax.RequiredParameter | Args.Syntax.RequiredValue, Switches.OP, Args.Syntax.Exclusive);

        // -import
        args.AddSyntaxCheck(Switches.IMPORT, Args.Syntax.RequiredParameter | Args.Syntax.TerminateOnMatch, Switches.UI, Args.Syntax.RequiredParameter);

        // Options
        args.AddSyntaxCheck(Switches.PORT, Args.Syntax.RequiredValue);
        // -op and -fpga must carry a value, as -port does.
        args.AddSyntaxCheck(Switches.OP, Args.Syntax.RequiredValue);
        args.AddSyntaxCheck(Switches.FPGA, Args.Syntax.RequiredValue);
    }

    /// <summary>
    /// Prints command line arguments syntax
    /// </summary>
    /// <param name="message"></param>
    static private void PrintSyntax(string message)
    {
        // Header
        Console.ForegroundColor = ConsoleColor.Yellow;
        // The version shown is read from the entry assembly at run time.
        Console.WriteLine($"iAdmin v{System.Reflection.Assembly.GetEntryAssembly().GetName().Version} // Valvabex Instrument Administrator");
        Console.ForegroundColor = ConsoleColor.White;
        // Usage text listing every command and option; it has to be kept in step with Switches and
        // AddSyntaxChecks by hand.
        Console.WriteLine(@"
 iAdmin -fpga|-fw|-get|-import|-op|-reset|-set|-ui [-port <USB|COMx>]

 Control:
    -op <microscript> [-res]            run microscript
    -port <USB|COMx>                    specify instrument port
    -ui*                                open fw programming GUI
    
    * optionally combine with -import or -export
        
 Firmware/FPGA:
    -fw                                 list firmware versions
    -fw <fwimage.bin>                   program firmware
    –fpga <fpgaimage.rpd>               program fpga

 Read:            
    -get [Read Options]                 read instrument storage

 Read Options: 
    -all                                retrieve all storage content
    -data                               retrieve instrument data       
    -export [<filename.nvs>] [-ui]      save instrument storage to disk
    -name                               retrieve instrument name      
    -pn                                 retrieve instrument part #
    -runtime                            retrieve instrument runtime flags  
    -servicedate                        retrieve instrument service date
    -sn                                 retrieve instrument serial #
    -timeout                            retrieve instrument timeout

 Write:   
    -import <filename.nvs> [-ui]        write file to instrument storage  
    -reset                              reset the instrument
    -set [Write Options]                write to instrument storage params

 Write Options:    
    -datapages <value>                  set instrument data
    -name <value>                       set instrument name  
    -pn <value>                         set instrument part # 
    -runtime <value>                    set instrument runtime flags  
    -servicedate <value>                set instrument service date
    -sn <value>                         set instrument serial #
    -timeout <value>                    set instrument timeout");
    }

}
}

/*
 * Entry point of the instrument administration tool. With no arguments it opens the window on the
 * USB port. With arguments it registers syntax rules, validates them, and then runs ParseCommands,
 * which connects the static instrument once and carries out the requested commands in a fixed
 * order. A named mutex permits only one running instance, and a console control handler starts the
 * local protocol service again. StartApp wraps every run, turning exceptions into console messages
 * and disconnecting the instrument at the end. Storage reads and writes are printed through
 * PrintNVSField, which labels each field through GetNVSFieldDescription.
 */
using System;
using System.Linq;
using System.Reflection;
using Valvabex.Generics;
using Valvabex.Utilities.Common;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics.FW;
using Valvabex.Utilities.IAdmin.UI;
using Valvabex.Security.Accounts;
using Valvabex.ClientCore;
using System.Security.Principal;
using Valvabex.Utilities.IAdmin.Properties;
using System.Runtime.InteropServices;
using Valvabex.Generics.FW.Channels;
using Valvabex.Generics.FW.Devices;
using Valvabex.Generics.Business;

namespace Valvabex.Utilities.IAdmin
{
    class Program
    {
        /// <summary>
        /// Used in this file only by the console event handler, to start the local service again.
        /// </summary>
        internal static readonly ProtocolHelper protocolHelper = new ProtocolHelper();
        /// <summary>
        /// Assigned only by ParseCommands and read by StartApp's finally block; it stays null in
        /// window mode, so that disconnect does nothing there.
        /// </summary>
        private static InstrumentController instrument = null;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetConsoleCtrlHandler(ConsoleEventDelegate callback, bool add);
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable, and is not
        /// garbage-collected, while Windows may still call it.
        /// </summary>
        static ConsoleEventDelegate OnExit;
        delegate bool ConsoleEventDelegate(int eventType);
        /// <summary>
        /// Registered in Main; acts only for event type 2, by starting the local protocol service.
        /// </summary>
        static bool ConsoleEventCallback(int eventType)
        {
            if (eventType == 2) // console event
            {
                // Restart local service
                try
                {
                    protocolHelper.StartLocalService();
                }
                catch (Exception e)
                {
                    // Restart failures are logged as warnings and swallowed, so the handler still
                    // returns normally.
                    LogManager.Log.Warn("Error while restarting Protocol Manager", e);
                }
            }
            return false; // continue going down the event chain.
        }
        /// <summary>
        /// Gets the description of the NVS field.
        /// </summary>
        /// <param name="id">The field identifier.</param>
        /// <returns>A string with the user-friendly description of the NVS field.</returns>
        private static string GetNVSFieldDescription(NonVolatileStorageID id)
        {
            // Maps a storage id to the label printed beside its value. Fields with no label (the
            // counters and flags listed first, and every initialization script) get an empty
            // string. Any section or index not handled throws ArgumentOutOfRangeException, which
            // then propagates out of PrintNVSField.
            string str = "";
            switch (id.Section)
            {
                case Section.CommunicationParameters:
                    // This section has only index 0; any other index throws.
                    if (id.Index == 0)
                    {
                        str = "Timeout";
                    }
                    else throw new ArgumentOutOfRangeException();
                    break;

                case Section.InstrumentVariables:
                    // The index is read as an InstrumentVariable; a value outside the listed cases
                    // reaches default and throws.
                    switch ((InstrumentVariable)id.Index)
                    {
                        // These fields are recognised but print with an empty description.
                        case InstrumentVariable.BootCount:
                        case InstrumentVariable.HoursOn:
                        case InstrumentVariable.FlashCount:
                        case InstrumentVariable.BrownoutFlag:
                        case InstrumentVariable.SessionTimeoutFlag:
                            break;

                        case InstrumentVariable.SerialNumber:
                            str = "Serial Number";
                            break;

                        case InstrumentVariable.InstrumentName:
                            str = "Instrument Name";
                            break;

                        case InstrumentVariable.RuntimeFlags:
                            str = "Runtime Flags";
                            break;

                        case InstrumentVariable.ServiceDue:
                            str = "Service Date";
                            break;

                        case InstrumentVariable.PayloadCRC:
                            str = "Payload CRC";
                            break;

                        case InstrumentVariable.PayloadPages:
                            str = "Payload Pages";
                            break;

                        case InstrumentVariable.PartNumber:
                            str = "Part Number";
                            break;

                        case InstrumentVariable.GspSetFlag:
                            str = "GSP Set Flag";
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;

                case Section.SoftwareStorage:
                    // Every index in this section is a data page; for example index 3 gives 'Page
                    // #3'.
                    str = string.Format("Page #{0}", id.Index);
                    break;

                case Section.SettingNVSDefaults:
                    // Every index in this section gets the same label.
                    str = "Reset All";
                    break;

                case Section.InitializationScripts:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            return str;
        }

        //Get usb HID ID of USB devices
        private static void ListUSBDevices()
        {
            // Discovers HID ports, then opens a separate controller on each one in turn to read
            // its name and part number.
            IPortIDList list = null;

            // The discovered list is kept and iterated after the discovery object has been
            // disposed.
            using (IPortDiscovery driverDiscovery = new PortUSBHIDDiscovery(new PortUSBHIDParameters(0x23C5, 1, "USB", false), null, null))
            {
                driverDiscovery.Reset();
                list = driverDiscovery.Discovered;
            }

            // A null list and an empty list both print the 'No devices discovered' message.
            if (list != null && list.Count > 0)
            {
                Console.WriteLine("Discovered USB devices:");
                foreach (IPortID port in list)
                {
                    Console.WriteLine($"\tClass: '{port.ClassName}'\n\tPath: '{port.Name}'\n\tID: '{port.ID}'");
                    LogManager.Log.InfoFormat("Discovered '{0}' device '{1}' ('{2}')", port.ClassName, port.Name, port.ID);

                    // A local controller for each port, separate from the static instrument, so
                    // StartApp's disconnect does not involve it; the using block disposes it
                    // before the next port.
                    using (var instrument = new InstrumentController(port.Name))
                    {
                        // Initialize communication
                        instrument.Initialize();

                        // Try read instrument info
                        NonVolatileStorageID nvsId = null;
                        // Only the returned values are printed; nvsId is overwritten by the second
                        // call and not shown.
                        string name = instrument.NVSManager.GetName(out nvsId);
                        string partNumber = instrument.NVSManager.GetPartNumber(out nvsId);

                        Console.WriteLine($"\tName: '{name}'\n\tPart Number: '{partNumber}'");
                        LogManager.Log.InfoFormat("Device at '{0}' instrument name is '{1}'", port.Name, name);

                        // Disconnected explicitly before the next port is opened.
                        instrument.Disconnect();
                        Console.WriteLine();
                    }
                }
            }
            else Console.WriteLine("No devices discovered");
        }

        /// <summary>
        /// Parses the commands.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        private static void ParseCommands(Args args)
        {
            // Log command line
            LogManager.Log.Info($"Initiated, {args}");

            // Parse common commands
            string path = args.IsSetWithValue(Switches.PORT) ? args[Switches.PORT] : "USB";

            // -list runs first and does not end the method, so other commands given with it still
            // run against the port from -port, which defaults to 'USB'.
            if (args.IsSet(Switches.LIST))
            {
                ListUSBDevices();
            }

            // Show UI
            if (args.IsSet(Switches.UI) && !args.IsSet(Switches.EXPORT) && !args.IsSet(Switches.IMPORT))
            {
                // The window opens only when neither -export nor -import is given. With either of
                // them, the console path below runs and the -ui flag is passed to Import or Export
                // instead. This branch returns before any instrument is created.
                ShowWindow(path);
                return;
            }

            // Init instrument controller
            instrument = new InstrumentController(path);
            // The static instrument is connected once here and used by every command below;
            // StartApp disconnects it when the run ends.
            instrument.Initialize();

            // Progress reports and reboot prompts raised by Manager during programming go to the
            // console through these handlers.
            Manager.OnProgress += Manager_PrintProgress;
            Manager.OnRebootRequest += Manager_PrintRebootRequest;

            // Write firmware
            if (args.IsSetWithValue(Switches.FW))
            {
                // With a file value, -fw programs the image and returns, so no later command runs.
                // Without a value it skips this and reaches the version print further down. For
                // example '-fw image.bin' only programs, while '-fw' only prints versions.
                instrument.WriteFirmware(args[Switches.FW]);
                return;
            }

            // Reset instrument
            if (args.IsSet(Switches.RESET))
            {
                // Reset returns the id it acted on, which is printed in red as a write.
                PrintNVSField(instrument.NVSManager.Reset(), null, true); // refreshes connection
            }

            // Send microscript
            if (args.IsSet(Switches.OP))
            {
                // Throws with its own message when -op is given with no value.
                if (!args.IsSetWithValue(Switches.OP)) throw new ArgumentException("Missing firmware command value");

                instrument.SendCommand(args[Switches.OP]);
            }

            // Print firmware response (probably soft suspend)
            if (args.IsSet(Switches.RES))
            {
                // Handled after -op, so results of a microscript sent in the same run are read
                // after it has been sent.
                instrument.PrintResult();
            }

            // SET parameters command
            if (args.IsSet(Switches.SET))
            {
                // Writes are handled before reads, and the syntax rules pair -set with -get being
                // absent.
                ParseNVSSetCommands(args);
            }

            // GET parameters command
            if (args.IsSet(Switches.GET))
            {
                ParseNVSGetCommands(args);
            }

            // Print current firmware level
            if (args.IsSet(Switches.FW))
            {
                instrument.PrintFirmwareVersions();
            }

            // Write FPGA
            if (args.IsSet(Switches.FPGA))
            {
                if (!args.IsSetWithValue(Switches.FPGA)) throw new ArgumentException("Missing FPGA file path");

                instrument.WriteFPGA(args[Switches.FPGA]);

                // Versions are printed after WriteFPGA has reconnected, so they are read over the
                // new channel.
                instrument.PrintFirmwareVersions();
            }

            // Import NVS
            if (args.IsSet(Switches.IMPORT))
            {
                // -import without a value leaves filepath null, and a -data value, if given, is
                // passed along as data.
                string filepath = null;
                if (args.IsSetWithValue(Switches.IMPORT)) filepath = args[Switches.IMPORT];

                string data = args.IsSetWithValue(Switches.DATA) ? args[Switches.DATA] : null;

                instrument.NVSManager.Import(args.IsSet(Switches.UI), filepath, data);
            }
        }

        /// <summary>
        /// Kept apart from ParseCommands so the console commands run where WPF cannot be loaded
        /// (Mono compiles a whole method, and every type it names, before running it).
        /// </summary>
        private static void ShowWindow(string path)
        {
            new MainWindow(path).ShowDialog();
        }

        /// <summary>
        /// Parses NVS get commands.
        /// </summary>
        /// <param name="args">The args.</param>
        private static void ParseNVSGetCommands(Args args)
        {
            // A -data value, if any, is passed to GetAll and GetData; nvsId receives the id of
            // each single-field read so it can be printed with its value.
            string data = args.IsSetWithValue(Switches.DATA) ? args[Switches.DATA] : null;
            NonVolatileStorageID nvsId = null;

            // Read all
            if (args.IsSet(Switches.ALL))
            {
                // -all replaces every single-field read below, but export still runs afterwards.
                foreach (var item in instrument.NVSManager.GetAll(data))
                {
                    PrintNVSField(item.Key, item.Value, false);
                }
            }
            else
            {
                // Read NVS
                if (args.IsSet(Switches.TIMEOUT))
                {
                    short value = instrument.NVSManager.GetTimeout(out nvsId);
                    PrintNVSField(nvsId, value, false);
                }
                if (args.IsSet(Switches.SN))
                {
                    string value = instrument.NVSManager.GetSerialNumber(out nvsId);
                    PrintNVSField(nvsId, value, false);
                }
                if (args.IsSet(Switches.NAME))
                {
                    string value = instrument.NVSManager.GetName(out nvsId);
                    PrintNVSField(nvsId, value, false);
                }
                if (args.IsSet(Switches.RUNTIME))
                {
                    uint value = instrument.NVSManager.GetRuntime(out nvsId);
                    PrintNVSField(nvsId, value, false);
                }
                if (args.IsSet(Switches.SERVICE))
                {
                    DateTime value = instrument.NVSManager.GetServiceDate(out nvsId);
                    PrintNVSField(nvsId, value, false);
                }
                // -data prints the payload CRC, then the page count, then each entry returned by
                // GetData, in that order.
                if (args.IsSet(Switches.DATA))
                {
                    long crc = instrument.NVSManager.GetPayloadCRC(out nvsId);
                    PrintNVSField(nvsId, crc, false);

                    int pages = instrument.NVSManager.GetDataPageCount(out nvsId);
                    PrintNVSField(nvsId, pages, false);

                    foreach (var item in instrument.NVSManager.GetData(data))
                    {
                        PrintNVSField(item.Key, item.Value, false);
                    }
                }
                if (args.IsSet(Switches.PARTNO))
                {
                    string value = instrument.NVSManager.GetPartNumber(out nvsId);
                    PrintNVSField(nvsId, value, false);
                }
            }

            // Export NVS
            if (args.IsSet(Switches.EXPORT))
            {
                // Export runs after the reads whether or not -all was given; with no value,
                // filepath is null.
                string filepath = args.IsSetWithValue(Switches.EXPORT) ? args[Switches.EXPORT] : null;

                instrument.NVSManager.Export(args.IsSet(Switches.UI), filepath);
            }
        }

        /// <summary>
        /// Parses NVS set commands.
        /// </summary>
        /// <param name="args">The args.</param>
        /// 
        private static void ParseNVSSetCommands(Args args)
        {
            // The check runs before any field is written, so a failed check leaves storage
            // untouched.
            AccountManager.AssertValvabexServiceAccount(); // Temporarily enforce service account to prevent accidental overwrite                                

            // Set NVS
            if (args.IsSet(Switches.SN))
            {
                // Each option below needs a value and throws ArgumentException without one, which
                // stops the remaining writes while keeping those already made. Fields are written
                // in this order: serial number, name, data page count, data, service date, runtime
                // flags, part number, timeout.
                if (!args.IsSetWithValue(Switches.SN)) throw new ArgumentException("Missing serial number value");

                PrintNVSField(instrument.NVSManager.SetSerialNumber(args[Switches.SN]), args[Switches.SN], true);
            }
            if (args.IsSet(Switches.NAME))
            {
                if (!args.IsSetWithValue(Switches.NAME)) throw new ArgumentException("Missing name value");

                PrintNVSField(instrument.NVSManager.SetName(args[Switches.NAME]), args[Switches.NAME], true);
            }
            if (args.IsSet(Switches.DATAPAGES))
            {
                if (!args.IsSetWithValue(Switches.DATAPAGES)) throw new ArgumentException("Missing data page count value");

                // Convert.ToInt32 throws FormatException for non-numeric text and
                // OverflowException outside the Int32 range, before anything is written for this
                // field.
                var value = Convert.ToInt32(args[Switches.DATAPAGES]);
                PrintNVSField(instrument.NVSManager.SetDataPageCount(value), value, true);
            }
            if (args.IsSet(Switches.DATA))
            {
                // -data under -set must carry no value; SetData takes no input, and each id it
                // returns is printed with 0 as its value.
                if (args.IsSetWithValue(Switches.DATA)) throw new ArgumentException("Setting NVS data value is not allowed");

                foreach (var item in instrument.NVSManager.SetData())
                {
                    PrintNVSField(item, 0, true);
                }
            }
            if (args.IsSet(Switches.SERVICE))
            {
                if (!args.IsSetWithValue(Switches.SERVICE)) throw new ArgumentException("Missing service date value");

                // Parsed with Convert.ToDateTime, so the accepted format follows the current
                // culture.
                var value = Convert.ToDateTime(args[Switches.SERVICE]);
                PrintNVSField(instrument.NVSManager.SetServiceDate(value), value, true);
            }
            if (args.IsSet(Switches.RUNTIME))
            {
                if (!args.IsSetWithValue(Switches.RUNTIME)) throw new ArgumentException("Missing run time flags value");

                var value = Convert.ToUInt32(args[Switches.RUNTIME]);
                PrintNVSField(instrument.NVSManager.SetRuntime(value), value, true);
            }
            if (args.IsSet(Switches.PARTNO))
            {
                if (!args.IsSetWithValue(Switches.PARTNO)) throw new ArgumentException("Missing part number value");

                PrintNVSField(instrument.NVSManager.SetPartNumber(args[Switches.PARTNO]), args[Switches.PARTNO], true);
            }
            if (args.IsSet(Switches.TIMEOUT))
            {
                if (!args.IsSetWithValue(Switches.TIMEOUT)) throw new ArgumentException("Missing timeout value");

                // The value must fit in Int16: '-timeout 40000' exceeds 32767 and throws
                // OverflowException before the write.
                var value = Convert.ToInt16(args[Switches.TIMEOUT]);
                PrintNVSField(instrument.NVSManager.SetTimeout(value), value, true);
            }
        }


        /// <summary>
        /// Prints one field as R 'Section.Index' = 'value' (label), in red for writes and gray for
        /// reads, then resets the colour to white.
        /// </summary>
        private static void PrintNVSField(NonVolatileStorageID id, Object value, bool write)
        {
            Console.ForegroundColor = write ? ConsoleColor.Red : ConsoleColor.Gray;
            Console.WriteLine($"R '{id.Section.ToString()}.{id.Index}' = '{value}' ({GetNVSFieldDescription(id)})");
            Console.ForegroundColor = ConsoleColor.White;
        }

        [STAThread] // Required for clipboard access
        static void Main(string[] args)
        {

            // Single instance
            bool createdNew;
            // The mutex is named after the assembly's full name, and createdNew is false when
            // another process already holds it. The using spans the whole run, so the mutex stays
            // held until Main returns.
            using (var mutex = new System.Threading.Mutex(true, Assembly.GetExecutingAssembly().FullName, out createdNew))
            {
                if (!createdNew)
                {
                    LogManager.DebugConsole(LogManager.Log, "Program is already running", "! ", ConsoleColor.Red);
                    // The one-second pause keeps the message visible before the process exits.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                    return;
                }

                // Set exit event
                OnExit = ConsoleEventCallback;
                // Registered before either mode starts.
                SetConsoleCtrlHandler(OnExit, true);


                // UI Mode
                if (args.Length == 0)
                {
                    // With no arguments the window opens on the 'USB' port, and no syntax check
                    // runs.
                    StartApp(() =>
                    {
                        new MainWindow("USB").ShowDialog();
                    });
                    return;
                }


                // Command line mode

                var parsed = new Args(args);
                // Rules are added before CheckSyntax runs; if the check fails, usage is printed
                // and no connection is made.
                AddSyntaxChecks(parsed);
                if (parsed.CheckSyntax(true))
                {
                    StartApp(() =>
                    {
                        ParseCommands(parsed);
                    });
                }
                else PrintSyntax(null);
            }
        }

        /// <summary>
        /// Runs one mode and turns any exception into a red console message plus a one-second pause
        /// instead of a crash. The static instrument is disconnected afterwards, even after an
        /// error.
        /// </summary>
        private static void StartApp(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                LogManager.DebugConsole(LogManager.Log, $"Error during execution: {e.Message}", "! ", ConsoleColor.Red);
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
            }
            finally
            {
                // close connection to instrument
                instrument?.Disconnect();
            }
        }

        /// <summary>
        /// Prints the progress.
        /// </summary>
        /// <param name="isValid">The is valid.</param>
        /// <param name="percentComplete">The percent complete.</param>
        /// <param name="message">The message.</param>
        /// <param name="Abort">The abort.</param>
        private static void Manager_PrintProgress(bool isValid, double percentComplete, string message, out bool Abort)
        {
            // Abort is always false, so this handler never cancels programming. percentComplete is
            // scaled by 100 and truncated: 0.456 gives (int)45.6 = 45 and the text 'message - 45%
            // complete;'.
            Abort = false;
            Console.ForegroundColor = ConsoleColor.Gray;
            string text = message + $" - {(int)(100 * percentComplete)}% complete;";
            // One backspace per character moves the cursor back to where the text began, so the
            // next report overwrites it on the same line.
            text += new string('\b', text.Length); // backsapce the text
            Console.Write(text);
            Console.ForegroundColor = ConsoleColor.White;
        }

        /// <summary>
        /// Prints the reboot response.
        /// </summary>
        private static void Manager_PrintRebootRequest()
        {
            // Blocks until a key is pressed on the console.
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("Reboot your instrument, then press any key");
            Console.ReadKey();
            Console.ForegroundColor = ConsoleColor.White;
        }

        /// <summary>
        /// Adds the syntax checks.
        /// </summary>
        /// <param name="args">The args.</param>
        private static void AddSyntaxChecks(Args args)
        {
            // Commands
            args.SetRootCommands(new string[]
               {
                    Switches.FPGA,
                    Switches.FW,
                    Switches.GET,
                    Switches.IMPORT,
                    Switches.OP,
                    Switches.RESET,
                    Switches.SET,
                    Switches.UI,
                    Switches.LIST,
               });
            // SET
            args.AddSyntaxCheck(Switches.SET, Args.Syntax.SwitchRequired,
                Switches.DATA, Args.Syntax.ValueMissing);

            // Each rule pairs a condition on one switch with a condition on another. Under -set,
            // the value options such as -datapages are marked ValueRequired, while -data is marked
            // ValueMissing, matching the checks in ParseNVSSetCommands.
            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.DATAPAGES, Args.Syntax.ValueRequired);                

            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.NAME, Args.Syntax.ValueRequired);

            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.PARTNO, Args.Syntax.ValueRequired);

            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.RUNTIME, Args.Syntax.ValueRequired);

            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.SERVICE, Args.Syntax.ValueRequired);

            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.SN, Args.Syntax.ValueRequired);

            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.TIMEOUT, Args.Syntax.ValueRequired);

            // Pairs -set with -get marked SwitchMissing.
            args.AddSyntaxCheck(
                Switches.SET, Args.Syntax.SwitchRequired,
                Switches.GET, Args.Syntax.SwitchMissing);

            // FW
            args.AddSyntaxCheck(
                Switches.FW, Args.Syntax.SwitchRequired | Args.Syntax.ValueRequired,
                Switches.GET, Args.Syntax.SwitchMissing);
            // The -fw rules mark -get, -set and -op each as SwitchMissing.
            args.AddSyntaxCheck(
                Switches.FW, Args.Syntax.SwitchRequired | Args.Syntax.ValueRequired,
                Switches.SET, Args.Syntax.SwitchMissing);
            args.AddSyntaxCheck(
                Switches.FW, Args.Syntax.SwitchRequired | Args.Syntax.ValueRequired,
                Switches.OP, Args.Syntax.SwitchMissing);

            // IMPORT
            args.AddSyntaxCheck(
                Switches.IMPORT, Args.Syntax.SwitchRequired | Args.Syntax.ValueMissing,
                Switches.UI, Args.Syntax.SwitchRequired);

            // VALUES
            args.AddSyntaxCheck(Switches.PORT, Args.Syntax.ValueRequired);
            // Like -port, these switches are marked ValueRequired on their own, without a paired
            // switch.
            args.AddSyntaxCheck(Switches.OP, Args.Syntax.ValueRequired);
            args.AddSyntaxCheck(Switches.FPGA, Args.Syntax.ValueRequired);
        }

        /// <summary>
        /// Prints the syntax.
        /// </summary>
        /// <param name="message">The message.</param>
        private static void PrintSyntax(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            // The version shown is read from the entry assembly's metadata.
            Console.WriteLine($"iAdmin v{Assembly.GetEntryAssembly().GetName().Version} // Valvabex Instrument Administrator");
            Console.ForegroundColor = ConsoleColor.White;
            // The usage text is printed verbatim, so it has to be edited by hand when Switches or
            // AddSyntaxChecks change.
            Console.WriteLine(@"
 iAdmin -fpga|-fw|-get|-import|-list|-op|-reset|-set|-ui [-port <USB|COMx|path>]

 Control:
    -op <microscript> [-res]            run microscript
    -list                               list USB devices
    -port <USB|COMx|path>               specify instrument port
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

/*
 * Command-line entry point that validates switches, then drives a ClientManager through device
 * listing, session creation or connection, task control, protocol execution and result retrieval.
 * Main registers the syntax rules and either runs ParseCommands or prints usage. ParseCommands
 * dispatches to the session, protocol and task-data helpers in a fixed order and disconnects the
 * manager at the end. The static clientManager is created once per run and shared by every helper.
 * Errors during command handling are printed in red rather than propagated, and Main returns 0
 * whether or not the commands succeeded.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Protocols;
using Valvabex.Utilities.PAdmin.Managers;
using Valvabex.Results;
using Valvabex.ResultManager;
using Valvabex.Sessions;
using Valvabex.StorageManager;
using Valvabex.Utilities.Common;
using Valvabex.Security.Accounts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Threading.Tasks;
using Valvabex.Products;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.StorageManager.Contracts;
using Valvabex.StorageManager.Retrievers;
using System.IO;


namespace Valvabex.Utilities.PAdmin
{
    /// <summary>
    /// Controls a system
    /// </summary>
    internal class Program
    {
        #region Private Members
        /// <summary>
        /// Set in ParseCommands before any helper runs; it stays null if the role check throws.
        /// </summary>
        private static ClientManager clientManager;
        #endregion

        #region Private Methods

        /// <summary>
        /// Exports a task result by first storing it as an object under the product's class name
        /// and then asking the result manager to export that stored item. The exporter is looked up
        /// by name in the storage client's volume, and the returned bytes are written to path,
        /// replacing any existing file. Any failure is rethrown as an InvalidOperationException
        /// whose message is "Export failed: " followed by the cause's message.
        /// </summary>
        private static void ExportTaskData(String export_identifier, String path, Product product, Result result)
        {
            Validations.NotNullNorWhiteSpace(export_identifier, "Invalid export identifier");
            Validations.NotNullNorWhiteSpace(path, "Invalid export path");

            // Declare these outside the try so we can close them if we need to, otherwise
            //      we would never know if we need them.
            StorageManager.Client storage_client = null;
            ResultManager.Client result_client = null;
            StoredItem si = null;
            try
            {
                // Store the result properly, via storage manager as an object
                storage_client = new StorageManager.Client(product.ClassName);
                si = new StoredItem(result, StoredItemAttributes.Default);
                storage_client.Store(si);

                // Next, connect to the result manager
                result_client = new ResultManager.Client();

                // Find the export identifier
                ExporterMetadata se = new StoredExporter(export_identifier, storage_client.VolumeName);
                Validations.NotNull<ExporterMetadata>(se, String.Format("Exporter '{0}' not found in volume '{1}'", export_identifier, storage_client.VolumeName), true);

                // Export the result
                ExportData export_data = result_client.Export(product, se.ID, si.TypeID, si.ID);

                // Write the exported data to disk
                File.WriteAllBytes(path, export_data.Data);

                LogManager.DebugConsole(LogManager.Log, String.Format("Exported successfully to '{0}'", path));
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Export failed: " + e.Message, e);
            }
            finally
            {
                // Remove anything we just stored for export
                try { if (si != null) storage_client?.Remove(si.ID); } catch { }
                storage_client?.Disconnect();
                result_client?.Disconnect();
            }
        }

        /// <summary>
        /// Returns 0 in every path shown: after running commands, after a command error, and after
        /// printing usage when the syntax check fails.
        /// </summary>
        private static int Main(String[] args)
        {
            // Parse parameters  
            Args parameters = new Args(args);

            // Add syntax checks
            AddSyntaxChecks(parameters);

            // Check the syntax
            if (parameters.CheckSyntax(true))
                ParseCommands(parameters);
            else Syntax(null);

            // Exit
            return 0;
        }
        
        /// <summary>
        /// Runs the root commands in the order refresh, device listing, session, so "-refresh
        /// -device" lists devices after rediscovery. The role assertion comes before the client is
        /// created, so an account without the ProtocolAdministrator role never connects. When an
        /// exception occurs it is printed, and the finally block still handles -term and
        /// disconnects. Disconnect may block while a -listen wait is pending.
        /// </summary>
        private static void ParseCommands(Args args)
        {
            LogManager.Log.Info("Initiated, " + args);

            // Create the client manager before command checks so any Discovery exceptions
            //      are raised
            try
            {
                // Assert the minimal role
                AccountManager.AssertMinimalRole(ValvabexRoles.ProtocolAdministrator);

                // Fixes the listening and verbosity flags for the whole run; the listener is
                // active from the start only with -listen.
                clientManager = new ClientManager(args.IsSet(Switches.LISTEN), args.IsSet(Switches.VERBOSE));

                if (args.IsSet(Switches.REFRESH))
                    clientManager.Refresh();
                if (args.IsSet(Switches.DEVICE))
                    Program.PrintDevices();
                if (args.IsSet(Switches.SESSION))
                    Program.ParseSessionCommands(args);
            }
            catch (Exception ex)
            {
                LogManager.DebugConsole(LogManager.Log, ex.Message, "! ", ConsoleColor.Red);
            }
            finally
            {
                // With a session value, -term terminates that session by name or id. Without one,
                // it terminates only the session this run connected to, if there is one.
                try
                {
                    // Did we just own this session? If we were asked to terminate it,
                    //      do that now
                    if (args.IsSet(Switches.TERMINATE))
                    {
                        // If a session, use that, otherwise use the current
                        if (args.IsSetWithValue(Switches.SESSION))
                            clientManager.Sessions.Terminate(args[Switches.SESSION]);
                        else if (clientManager.Sessions.Connected)
                            clientManager.Sessions.Terminate();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.DebugConsole(LogManager.Log, ex.Message, "! ", ConsoleColor.Red);
                }
                finally
                {
                    // Runs even if termination failed, and joins any outstanding wait threads
                    // before closing the client.
                    clientManager?.Disconnect();
                }
            }
        }

        /// <summary>
        /// Loads the named protocol for the current product and overlays every param=value switch
        /// as a required parameter, replacing a parameter of the same name. It then executes the
        /// protocol and records the new task id.
        /// </summary>
        private static void ParseProtocolCommands(Args args)
        {
            Protocol protocol = new StoredProtocol(args[Switches.EXECUTE], clientManager.Product.ClassName);
            Validations.NotNull<Protocol>(protocol, String.Format("Protocol specified in '{0}' as '{1}' not found", Switches.EXECUTE, args[Switches.EXECUTE]), true);

            // Add the parameters
            foreach (IParameter p in args.Values.Values)
                protocol.MetaData.Execution.RequiredParameters.AddOrReplace(p);

            // With -sync this blocks until the task finalizes; otherwise it returns once the task
            // is queued. The id is then stored as -task, which cannot be combined with -exec on
            // the command line, so ParseTaskDataCommands applies -result and -remove to this new
            // task.
            Guid task_id = clientManager.ExecuteProtocol(protocol, args.IsSet(Switches.SYNC));

            // Store the task for future reference
            args.StoreSwitch(Switches.TASK, task_id.ToString());
        }

        /// <summary>
        /// Connects to the session named by -session, or creates one from -product and -vol; with
        /// neither, it only lists the sessions. After connecting it runs task commands and
        /// subscribes to task, exception, status, data, progress and protocol-state events. It then
        /// executes, retrieves task data and optionally waits, in that order, so the subscription
        /// is in place before a protocol runs.
        /// </summary>
        private static void ParseSessionCommands(Args args)
        {
            if (args.IsSetWithValue(Switches.SESSION))
                clientManager.Sessions.Connect(args[Switches.SESSION]);
            else if (args.IsSetWithValue(Switches.PRODUCT))
                clientManager.Sessions.Create(args[Switches.PRODUCT], args[Switches.VOLUME]);
            else
            {
                // List the sessions
                PrintSessions();
                // Listing sessions ends the session command; no task or execution switches are
                // processed.
                return;
            }

            // Make sure we connected
            Validations.IsTrue(clientManager.Sessions.Connected, "Failed to connect to a session");

            // Check for task targeting
            if (args.IsSetWithValue(Switches.TASK))
            {
                // The raw switch value, either a name or a Guid, is passed to each task command.
                String task_id = args[Switches.TASK];

                // Gets the task id from the name, if it was not a GUID.
                clientManager.SetCurrentTask(task_id);

                // See if we need to send any commands
                if (args.IsSet(Switches.ABORT))
                    clientManager.Tasks.Abort(task_id);
                // Abort, pause and continue are registered as mutually exclusive in
                // AddSyntaxChecks, so normally only one of them is sent.
                if (args.IsSet(Switches.PAUSE))
                    clientManager.Tasks.Pause(task_id);
                if (args.IsSet(Switches.CONTINUE))
                    clientManager.Tasks.Continue(task_id);
                if (args.IsSetWithValue(Switches.MESSAGE))
                    clientManager.Tasks.SendMessage(task_id, args[Switches.MESSAGE]);
            }
            // List out all the tasks for the session, we are yet to do anything and the /task switch
            //  is present, we must just need to list them
            else if(args.IsSet(Switches.TASK))
                clientManager.Tasks.PrintTasks();

            // Start listening
            clientManager.Listen(EventType.Task | EventType.Exception | EventType.Status | EventType.Data | EventType.Progress | EventType.ProtocolState);

            // Execute a protocol?
            if (args.IsSetWithValue(Switches.EXECUTE))
                Program.ParseProtocolCommands(args);

            // Do we need to retrieve any task data
            if (args.IsSetWithValue(Switches.TASK))
                Program.ParseTaskDataCommands(args);

            // Wait for the session to end?
            if (args.IsSet(Switches.LISTEN))
                clientManager.WaitForSession();
        }

        /// <summary>
        /// Fetches the result of the task named by -task. "-result file" writes it to the file,
        /// "-result file -export name" writes the exporter's output there instead, and a bare
        /// "-result" prints the XML to the console. -remove then deletes the task even when no
        /// result was requested.
        /// </summary>
        private static void ParseTaskDataCommands(Args args)
        {
            if (args.IsSet(Switches.RESULT))
            {
                Result result = null;
                // The name is resolved here because RetrieveResult needs the Guid.
                Guid task_id = clientManager.Tasks.GetID(args[Switches.TASK]);

                // Retrieve results
                result = clientManager.RetrieveResult(task_id);

                // If we were asked to export these results, save them to the file
                //      specified and do not write to the console, otherwise just
                //      serialize to the console
                if (args.IsSetWithValue(Switches.RESULT))
                {
                    // The exporter chosen by -export turns the result into the file contents;
                    // without it, the XML form is written as text.
                    if (args.IsSetWithValue(Switches.EXPORT))
                        Program.ExportTaskData(args[Switches.EXPORT], args[Switches.RESULT], clientManager.Product as Product, result);
                    else
                    {
                        File.WriteAllText(args[Switches.RESULT], result.ToXML());
                        LogManager.DebugConsole(LogManager.Log, String.Format("Task '{0}' result written into '{1}'", task_id, args[Switches.RESULT]));
                    }

                }
                else
                {
                    // The XML is printed before the heading line logged below it.
                    Console.WriteLine(result.ToXML());
                    LogManager.DebugConsole(LogManager.Log, String.Format("Task '{0}' result container:", task_id));
                }
            }

            // Remove task when done
            if(args.IsSet(Switches.REMOVE))
                clientManager.Tasks.Remove(args[Switches.TASK]);
        }

        /// <summary>
        /// Print the devices present
        /// </summary>
        private static void PrintDevices()
        {
            // Lists each enumerated device with its id, class name and name, then its properties,
            // and finally the discovery report when that report has entries.
            DeviceList devices = clientManager.EnumerateDevices();

            LogManager.DebugConsole(LogManager.Log, String.Format("There are {0} connected device(s).", devices.Count));
            LogManager.DebugConsole(LogManager.Log, String.Format("{0} connected device(s).", devices.Count));

            foreach (Device d in devices)
            {
                // Device lines use a cyan "= " prefix and property lines a gray "- " prefix.
                LogManager.DebugConsole(LogManager.Log, String.Format("{0} : {1} : {2} =", d.ID, d.ClassName, d.Name), "= ", ConsoleColor.Cyan);
                LogManager.DebugConsole(LogManager.Log, d.Properties.ToString(), "- ", ConsoleColor.Gray);

                if (d.Properties.Count > 0)
                    LogManager.DebugConsole(LogManager.Log, d.Properties.ToString(), "- ", ConsoleColor.Gray);
            }

            // Print the discovery report if any
            IParameters report = clientManager.DeviceReport();

            // A null or empty report prints nothing.
            if (report != null && report.Count > 0)
                LogManager.DebugConsole(LogManager.Log, report.ToString(), "- ", ConsoleColor.White);
        }

        /// <summary>
        /// Prints every active session with its id and managed product, the creating user, the
        /// creation date and time, and the product's runtime properties.
        /// </summary>
        private static void PrintSessions()
        {
            LogManager.Log.Debug("Attempting to enumerate sessions");

            // Print the current sessions
            SessionContexts sessions = clientManager.Sessions.Enumerate();

            LogManager.DebugConsole(LogManager.Log, String.Format("There are {0} active sessions.", sessions.Count));

            foreach (Guid id in sessions.Keys)
            {
                ISession session = sessions[id];

                LogManager.DebugConsole(LogManager.Log, String.Format("Session {0} : {1} =", id.ToString(), session.Properties.ManagedProduct.Name), "= ", ConsoleColor.Cyan);
                LogManager.DebugConsole(LogManager.Log, String.Format("by {0}", session.UserIdentity.Name));
                LogManager.DebugConsole(LogManager.Log, String.Format("on {0} // {1}", session.Created.ToLongDateString(), session.Created.ToLongTimeString()));
                LogManager.DebugConsole(LogManager.Log, String.Format("{0}", session.Properties.ManagedProduct.RuntimeProperties), "- ", ConsoleColor.Gray);
            }
        }

        /// <summary>
        /// Registers the rules that CheckSyntax applies: which switches may start a command, which
        /// need -session, which pairs exclude or require each other, and which are checked for
        /// empty values.
        /// </summary>
        private static void AddSyntaxChecks(Args args)
        {
            // Only -device, -refresh and -session may act as root commands.
            args.SetRootCommands(new String[] { Switches.DEVICE, Switches.REFRESH, Switches.SESSION });

            // Add the syntax checks
            args.AddSyntaxCheck(Switches.SESSION, Args.Syntax.Mandatory, Switches.PRODUCT, Args.Syntax.Forbidden);
            args.AddSyntaxCheck(Switches.PRODUCT, Args.Syntax.Mandatory, Switches.SESSION, Args.Syntax.Ignored);

            // These all must require a session selection
            String[] session_dependent_switches = new String[] { Switches.ABORT, Switches.CONTINUE, Switches.EXECUTE, Switches.EXPORT, Switches.LISTEN, Switches.MESSAGE,
                Switches.PAUSE, Switches.PRODUCT, Switches.REMOVE, Switches.RESULT, Switches.SYNC, Switches.TASK, Switches.TERMINATE, Switches.VOLUME, Switches.VERBOSE };
            // Each listed switch is tied to -session, so a line such as "-exec name" without
            // -session fails CheckSyntax and prints usage.
            foreach (String switch_a in session_dependent_switches)
                args.AddSyntaxCheck(switch_a, Args.Syntax.Present, Switches.SESSION, Args.Syntax.Present);

            // Execute cannot be combined with a task selection
            args.AddSyntaxCheck(Switches.EXECUTE, Args.Syntax.Present, Switches.TASK, Args.Syntax.Forbidden);

            // Task dependent tasks
            args.AddSyntaxCheck(Switches.ABORT, Args.Syntax.Present, Switches.CONTINUE, Args.Syntax.Forbidden);
            args.AddSyntaxCheck(Switches.ABORT, Args.Syntax.Present, Switches.PAUSE, Args.Syntax.Forbidden);
            args.AddSyntaxCheck(Switches.ABORT, Args.Syntax.Present, Switches.REMOVE, Args.Syntax.Forbidden);
            args.AddSyntaxCheck(Switches.CONTINUE, Args.Syntax.Present, Switches.PAUSE, Args.Syntax.Forbidden);
            args.AddSyntaxCheck(Switches.CONTINUE, Args.Syntax.Present, Switches.REMOVE, Args.Syntax.Forbidden);
            args.AddSyntaxCheck(Switches.PAUSE, Args.Syntax.Present, Switches.REMOVE, Args.Syntax.Forbidden);
            // Abort, continue and pause also need -task, and -export needs -result to name its
            // output file.
            args.AddSyntaxCheck(Switches.ABORT, Args.Syntax.Present, Switches.TASK, Args.Syntax.Mandatory);
            args.AddSyntaxCheck(Switches.CONTINUE, Args.Syntax.Present, Switches.TASK, Args.Syntax.Mandatory);
            args.AddSyntaxCheck(Switches.EXPORT, Args.Syntax.Present, Switches.RESULT, Args.Syntax.Mandatory);
            args.AddSyntaxCheck(Switches.PAUSE, Args.Syntax.Present, Switches.TASK, Args.Syntax.Mandatory);

            // Sync is dependent on execution
            args.AddSyntaxCheck(Switches.SYNC, Args.Syntax.Present, Switches.EXECUTE, Args.Syntax.Mandatory);

            // Check for provision of an argument with an empty value
            args.AddSyntaxCheck(Switches.EXECUTE, Args.Syntax.Empty);
            args.AddSyntaxCheck(Switches.EXPORT, Args.Syntax.Empty);
            args.AddSyntaxCheck(Switches.MESSAGE, Args.Syntax.Empty);
            args.AddSyntaxCheck(Switches.PRODUCT, Args.Syntax.Empty);
            args.AddSyntaxCheck(Switches.VOLUME, Args.Syntax.Empty);

            // Finally, we should have one action
            args.AddSyntaxCheck(Switches.DEVICE, Args.Syntax.Empty, Switches.DEVICE, Args.Syntax.Unique);
        }

        /// <summary>
        /// With a message, prints only that message in red followed by a blank line. With a null or
        /// whitespace message, prints a banner carrying the entry assembly's version, followed by
        /// the full usage text.
        /// </summary>
        private static void Syntax(String message)
        {
            // Print error queue messages
            if (!String.IsNullOrWhiteSpace(message))
            {
                LogManager.DebugConsole(LogManager.Log, String.Format("{0}!" + Environment.NewLine, message), "! ", ConsoleColor.Red);
                return;
            }

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(String.Format("pAdmin v{0} // Valvabex Protocol Administrator", Assembly.GetEntryAssembly().GetName().Version));
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine(@"
 pAdmin -device|-refresh|-session

 Session Init (choose one):
    -session <name*>                    obtain existing session
    -session -product <name*>           create new session
   
 Session Actions:
    -exec <name*> [param=<value>**]     execute a protocol
    -task                               list tasks
    -task <name*> [Task Options]        retrieve a specific task
    
  ** any number of parameters are allowed

 Session Options:
    -listen [-verbose]                  wait till session closes
    -term                               terminate session when done
    -vol <name>                         specify an instrument type

 Task Options:
    -abort                              abort task
    -continue                           continue paused task
    -message <content>                  send a message to a task
    -pause                              pause task     
    -remove                             remove task when done
    -result [<file>] [-export <name*>]  export results to file
    -stop                               stop task
    -sync                               wait for task to finish
    
   * you may provide a guid instead of a name");

        }

        #endregion

    }

    /// <summary>
    /// Spellings of the command-line switches, shared by the syntax rules, the dispatch code and
    /// the usage text.
    /// </summary>
    internal class Switches
    {
        public const String PRODUCT = "-product";
        public const String EXECUTE = "-exec";
        public const String TERMINATE = "-term";
        public const String TASK = "-task";
        public const String ABORT = "-abort";
        public const String MESSAGE = "-message";
        public const String PAUSE = "-pause";
        public const String CONTINUE = "-continue";
        public const String SESSION = "-session";
        public const String LISTEN = "-listen";
        public const String REMOVE = "-remove";
        public const String REFRESH = "-refresh";
        public const String DEVICE = "-device";
        public const String RESULT = "-result";
        public const String EXPORT = "-export";
        public const String SYNC = "-sync";
        public const String VOLUME = "-vol";
        public const String VERBOSE = "-verbose";
    }
}

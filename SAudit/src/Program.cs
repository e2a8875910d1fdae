/*
 * Lists the audit records on a storage volume that were modified within a time window, printing
 * them to the console or writing them to a file. Main registers the switch rules and runs DoAudit
 * only when the command line passes the check, otherwise it prints the usage text. DoAudit calls
 * AccountManager.AssertMinimalRole, opens a Client on the volume, and turns -this or -from/-to
 * into a start and end time for DoListAudit. DoListAudit widens that window by the shared static
 * grace span, enumerates matching IDs, fetches the records in pages of 64 and writes them as
 * sorted pipe-separated lines. DoAudit's finally block disconnects the client once the listing
 * ends or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;
using Valvabex.Security.Accounts;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Valvabex.Utilities.Common;


namespace SAudit
{
    class Program
    {
        private const string switchEXPORT = "-export";
        private const string switchTHIS = "-this";
        private const string switchFROM = "-from";
        private const string switchTO = "-to";
        private const string switchGRACE = "-grace";
        private const string switchVOL = "-vol";

        /// <summary>
        /// DoAudit may overwrite this from -grace, parsed by TimeSpan.Parse (for example "00:10:00"
        /// for ten minutes), before DoListAudit subtracts it from the start and adds it to the end.
        /// </summary>
        static TimeSpan grace = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Registers the rules that CheckSyntax in Main applies: -this is paired against -from and
        /// -to, and -to against -from.
        /// </summary>
        static void AddSyntaxChecks(Args args)
        {
            args.AddSyntaxCheck(switchVOL, Args.Syntax.Requires);

            args.AddSyntaxCheck(switchTHIS, Args.Syntax.Requires, switchFROM, Args.Syntax.NotAllowed);
            args.AddSyntaxCheck(switchTHIS, Args.Syntax.Requires, switchTO, Args.Syntax.NotAllowed);
            args.AddSyntaxCheck(switchEXPORT, Args.Syntax.Optional);
            args.AddSyntaxCheck(switchFROM, Args.Syntax.Optional);
            args.AddSyntaxCheck(switchGRACE, Args.Syntax.Optional);
            args.AddSyntaxCheck(switchTHIS, Args.Syntax.Optional);
            args.AddSyntaxCheck(switchTO, Args.Syntax.Requires, switchFROM, Args.Syntax.Requires);
            args.AddSyntaxCheck(switchTHIS, Args.Syntax.NotAllowed, switchFROM, Args.Syntax.Requires);
        } 

        /// <summary>
        /// Last stop before exiting.  Shows syntax.
        /// If a message is passed in, it will precede the syntax with an error message.
        /// </summary>
        static void Syntax(string message) 
        {
            // A non-blank message prints only the error line, and a blank or null message prints
            // the version banner and usage text instead.
            if (!string.IsNullOrWhiteSpace(message))
            {
                Console.WriteLine(string.Format("oops: {0}!{1}", message, Environment.NewLine));
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(string.Format("sAudit v{0} // Valvabex Auditor", 
                    Assembly.GetEntryAssembly().GetName().Version));
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine(@"
 sAudit -vol <name> <Filter> [-export <filename>] [-grace <time>]   

 Filter (choose one):
   -this year|month|week|day|hour       preset period
   -from <date1> [-to <date2>]          specific period

 Options:
   -export <filename>                   export to file
   -grace <time>                        leniency when filtering by time");
            }
        }

        static void DoListAudit(Args args, DateTime start, DateTime end, ref Client client)
        {
            StoredIDList ids;
            var listCrit = new EnumerationCriteria();
            // With the default five minutes, "-this hour" run at 14:37 gives start 14:00 and end
            // 14:37, so the filter covers 13:55 to 14:42.
            listCrit.ModifiedAfter = start - grace;
            listCrit.ModifiedBefore = end + grace;
            listCrit.TypeIDs = new Valvabex.Metadata.IdentifiableList()
            {
                StoredItem.GetTypeID(typeof(AuditRecord))
            };
            // The criteria are validated before Enumerate uses them.
            listCrit.Validate();
            client.Enumerate(listCrit, out ids);
            Console.WriteLine(string.Format("{0} audit records found.", ids.Count));
            // The keys are copied into an array so they can be sliced by index into pages.
            var idArray = ids.Keys.ToArray();
            var q = 0;
            var batchSize = 64;
            var batch = 0;
            var outp = args.IsSetWithValue(switchEXPORT) ? new System.IO.StreamWriter(args[switchEXPORT]) : null;
            try
            {
                var lines = new List<string>();
                do
                {
                    StoredIDList thislot = new StoredIDList();
                    // Page q takes indices 64*q through 64*q+63 and stops early at the end of the
                    // array. For example, 130 IDs load as pages of 64, 64 and 2, and the loop ends
                    // once 64*q reaches 192.
                    for (var i = 0; i < batchSize && idArray.Length > batchSize * q + i; i++)
                    {
                        thislot.Add(new StoredID() { ID = idArray[i + (batchSize * q)] });
                    }
                    // With no IDs the body runs once and builds an empty lot, so retrieval is
                    // skipped and the while condition ends the loop.
                    if (thislot.Count > 0)
                    {
                        StoredItemList items;
                        client.RetrieveBatch(thislot, out items);
                        foreach (StoredItem item in items.Values)
                        {
                            StringBuilder line = new StringBuilder();
                            AuditRecord audit = item.As<AuditRecord>();
                            // Each line starts with a fixed-width local timestamp plus zero-padded
                            // milliseconds, which is what lines.Sort orders the lines by.
                            line.AppendFormat(@"{0}.{1:d3}|", audit.TimeStamp.ToLocalTime().ToString("s"), audit.TimeStamp.Millisecond);
                            // These column widths of 8, 24 and 48 match the header that is built
                            // for file output.
                            line.AppendFormat("{0,-8}|", audit.Result);
                            line.AppendFormat("{0,-24}|", audit.Identity.Name);
                            line.AppendFormat("{0,-48}|", audit.Operation);
                            line.AppendFormat("{0}|", audit.Message);
                            line.Append(audit.ID.ToString());
                            batch++;
                            lines.Add(line.ToString());
                        }
                        ++q;
                        Console.WriteLine(string.Format("Page #{0} loaded;", q));
                    }
                }
                while (idArray.Length > batchSize * q);

                lines.Sort();
                // The header and dashed separator rows are inserted after sorting, so they stay at
                // the top, and they appear only in the exported file. Console output gets a blank
                // line instead.
                if (outp != null)
                {
                    lines.Insert(0, string.Format("{0,-23}|{1,-8}|{2,-24}|{3,-48}|Context / Message", "Date",
                        "Status", "Operator", "Operation"));
                    lines.Insert(1, string.Format("{0}|{1}|{2}|{3}|{4}", "".PadRight(23, '-'), "".PadRight(8, '-'),
                        "".PadRight(24, '-'), "".PadRight(48, '-'), "".PadRight(96, '-')));
                }
                else
                {
                    Console.WriteLine();
                }
                foreach(var line in lines)
                {
                    if (outp == null)
                    {
                        Console.WriteLine(line);
                    }
                    else
                    {
                        outp.WriteLine(line);
                    }
                }
            }
            finally
            {
                // The export file is closed even when enumeration or retrieval throws.
                if (outp != null)
                    outp.Close();
            }
        }

        static void DoAudit(Args args)
        {
            Client client = null;
            try
            {
                LogManager.Log.Info(string.Format("Initiated, {0}", args));
                AccountManager.AssertMinimalRole(Valvabex.Security.Accounts.ValvabexRoles.StorageManager);
                client = new Client(args.IsSetWithValue(switchVOL) ? args[switchVOL] : string.Empty);
                DateTime start = DateTime.MinValue;
                // The end defaults to the current local time, so "-from" without "-to" runs up to
                // now.
                DateTime end = DateTime.Now;
                if (args.IsSetWithValue(switchGRACE))
                {
                    grace = TimeSpan.Parse(args[switchGRACE]);
                }
                // At least one of the filter switches must carry a value.
                Validations.IsTrue(args.IsSetWithValue(switchTHIS) || args.IsSetWithValue(switchFROM) || args.IsSetWithValue(switchTO),
                    "Missing -this, -from, or -to", true);
                if (args.IsSet(switchTHIS))
                {
                    Validations.IsTrue(args.IsSetWithValue(switchTHIS), "-this missing required value");
                    // Each preset moves the start back to the beginning of the current period and
                    // keeps the end at now. For example, "month" on the 17th at 09:30 starts on
                    // the 1st at 00:00.
                    switch (args[switchTHIS].ToLower())
                    {
                        case @"year": start = new DateTime(end.Year, 1, 1, 0, 0, 0); break;
                        case @"month": start = new DateTime(end.Year, end.Month, 1, 0, 0, 0); break;
                        case @"week": start = end.StartOfWeek(DayOfWeek.Monday); break;
                        case @"day": start = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0); break;
                        case @"hour": start = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0); break;
                        // An unsupported preset throws, and the catch block below reports it.
                        default: throw new ArgumentException("-this contains an unsupported setting");
                    }

                }
                else
                {
                    if (args.IsSetWithValue(switchFROM))
                    {
                        // DateTime.Parse reads the date using the current culture's formats.
                        start = DateTime.Parse(args[switchFROM]);
                    }
                    if (args.IsSetWithValue(switchTO))
                    {
                        end = DateTime.Parse(args[switchTO]);
                    }
                }
                DoListAudit(args, start, end, ref client);
            }
            catch (Exception e)
            {
                // Any failure, including a parse error or a failed role check, is passed to
                // CLI.WriteLine along with the Syntax callback and the log.
                CLI.WriteLine(e, Syntax, LogManager.Log);
            }
            finally
            {
                // The client may still be null if the failure happened before it was created.
                if (client != null)
                    client.Disconnect();
            }
        }
        static void Main(string[] args)
        {
            var cmdline = new Args(args);
            AddSyntaxChecks(cmdline);
            // DoAudit receives a fresh Args built from the raw arguments, not the instance whose
            // syntax was just checked.
            if (cmdline.CheckSyntax(true))
                DoAudit(new Args(args));
            else
                Syntax(null);
        }
    }
}

/*
 * Runs a command-line administration tool. Main registers the switch rules in Args, prints the
 * usage text when the syntax check fails, and otherwise hands the parsed switches to ParseCommands
 * once the UAC check allows it. ParseCommands logs the command line with secret values masked,
 * then acts in a fixed order: it removes user groups, sets up accounts or shows service
 * credentials, changes roles, builds an archive or protocol package, and exports system event
 * logs. Service credentials and the service role are only reached through ValidateHint, which
 * compares a hint against a value built from the machine name and today's date.
 */
using Valvabex.Utilities.Common;

using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Valvabex.Security;
using Valvabex.Security.Accounts;

using Valvabex.StorageManager.Contracts;
using StoredItem = Valvabex.StorageManager.Contracts.StoredItem;
using Package = Valvabex.StorageManager.Contracts.Package;

using Valvabex.Protocols;
using Valvabex.Protocols.Sequencer;

using Valvabex.Instruments;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Utilities.FAdmin
{
    #region Program

    /// <summary>
    /// All members are static and nothing creates an instance, so Main is the only way in.
    /// </summary>
    abstract class Program
    {
        #region Command-line Switch Constants

        const string switchUSER = "-u";
        const string switchADMIN = "-a";
        const string switchSERVICE = "-s";
        const string switchINSTALL = "-install";
        const string switchUNINSTALL = "-uninstall";
        const string switchROLES = "-roles";
        const string switchASSIGN = "-assign";
        const string switchREVOKE = "-revoke";
        const string switchGRANT = "-grant";
        const string switchRECYCLE = "-recycle";
        const string switchARCHIVE = "-archive";
        const string switchCOMPRESS = "-compress";
        const string switchRECURSE = "-recurse";
        const string switchUAC = "-uac";
        const string switchFILTER = "-filter";
        const string switchSYSLOGS = "-syslogs";
        const string switchPACKAGE = "-package";
        const string switchVERSION = "-ver";
        const string switchPRODUCT = "-product";
        const string switchPASS = "-pass";

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads a serialized StoredItem from path. Only items whose TypeName is Protocol or
        /// StyledProtocol are changed: they get the Export attribute and, when version parses, a
        /// supported baseline version. Every other item is returned exactly as it was loaded.
        /// </summary>
        static StoredItem AddFileToPackage(string path, string version = null)
        {
            Validations.NotNull(path, "Invalid file path");

            StoredItem item = Serialization.FromFile<StoredItem>(path, default(string));
            Protocol protocol = null;

            switch (item.TypeName)
            {
                case "Valvabex.Protocols.Protocol":
                    protocol = item.As<Protocol>();
                    break;

                    case "Valvabex.Protocols.Sequencer.StyledProtocol":
                    protocol = item.As<StyledProtocol>();
                    break;

                default: 
                    break;
            }

            if (protocol != null)
            {
                // The Export attribute is added with |=, so the protocol's other attributes stay
                // set.
                protocol.Attributes |= ProtocolAttributes.Export;

            
                Version v;
                // A version that fails to parse, such as "v2", is skipped without any message;
                // "2.1" parses and is applied.
                if (!String.IsNullOrEmpty(version) && Version.TryParse(version, out v))
                {
                    protocol.MetaData.Versioning.SupportedBaselineVersion = new SupportedVersion(v);
                    Console.WriteLine("Updating protocol '{0}' to version: '{1}'", protocol.Name, v);
                }

                // The item is refreshed from the changed protocol, so the Export flag and version
                // are stored in the packaged item and its tags.
                item.UpdateData(protocol);
                item.PopulateTags(protocol);
            }

            return item;
        }

        /// <summary>
        /// Declares the command switches and the pairings between them that CheckSyntax uses. The
        /// -install/-uninstall and -compress/-package pairs are the ones marked Ambiguous; the
        /// usage text presents each of these pairs as alternatives.
        /// </summary>
        private static void AddSyntaxChecks (Args args)
        {
            args.SetRootCommands (switchARCHIVE, switchGRANT, switchINSTALL, 
                                  switchROLES, switchRECYCLE, switchSYSLOGS, 
                                  switchUNINSTALL);

            args.AddSyntaxCheck (switchPACKAGE, Args.Syntax.Optional, 
                                 switchARCHIVE, Args.Syntax.Optional);

            args.AddSyntaxCheck (switchCOMPRESS, Args.Syntax.Optional, 
                                 switchARCHIVE, Args.Syntax.Optional);

            //
            // configuring roles...
            //
            args.AddSyntaxCheck (switchADMIN, Args.Syntax.Optional, switchROLES, Args.Syntax.Optional);
            args.AddSyntaxCheck (switchASSIGN, Args.Syntax.Optional, switchROLES, Args.Syntax.Optional);
            args.AddSyntaxCheck (switchUSER, Args.Syntax.Optional, switchROLES, Args.Syntax.Optional);
            args.AddSyntaxCheck (switchREVOKE, Args.Syntax.Optional, switchROLES, Args.Syntax.Optional);
            args.AddSyntaxCheck (switchSERVICE, Args.Syntax.Optional, switchROLES, Args.Syntax.Optional);

            //
            //  further refinement...
            //

            args.AddSyntaxCheck (switchPRODUCT, Args.Syntax.Optional, 
                                 switchPACKAGE, Args.Syntax.Optional);

            args.AddSyntaxCheck (switchVERSION, Args.Syntax.Optional,
                                 switchPACKAGE, Args.Syntax.Optional);

            args.AddSyntaxCheck (switchINSTALL, Args.Syntax.Optional, switchUNINSTALL, Args.Syntax.Ambiguous);
            args.AddSyntaxCheck (switchCOMPRESS, Args.Syntax.Optional, switchPACKAGE, Args.Syntax.Ambiguous);

            //
            //  simple conditionals...
            //
            args.AddSyntaxCheck (switchARCHIVE, Args.Syntax.Conditional);
            args.AddSyntaxCheck (switchPACKAGE, Args.Syntax.Conditional);

            args.AddSyntaxCheck (switchPRODUCT, Args.Syntax.Conditional);
            args.AddSyntaxCheck (switchPASS, Args.Syntax.Conditional);
            args.AddSyntaxCheck (switchVERSION, Args.Syntax.Conditional);
        }

        /// <summary>
        /// Builds a role mask from -a, -s and -u, logs on as the user named by -roles when that
        /// switch has a value, and then assigns and/or revokes the mask for that account. With no
        /// role switches, or with neither -assign nor -revoke, the method only prints the
        /// identity's roles.
        /// </summary>
        private static void ConfigureRoles(Args args)
        {
            ValvabexRoles role = ValvabexRoles.None;

            if (args.IsSet (switchADMIN))
                role |= ValvabexRoles.Admin;

            if (args.IsSet (switchSERVICE)) {
                // The hint is checked before the service bit is added; a wrong hint throws, so no
                // role is changed.
                ValidateHint (args.IsSetWithValue (switchSERVICE) ? args [switchSERVICE] : null);
                role |= ValvabexRoles.Service;
            }

            if (args.IsSet (switchUSER))
                role |= ValvabexRoles.User;

            //
            // let's go to work on the roles...
            //
            Identity identity = new Identity ();

            if (args.IsSetWithValue (switchROLES)) {

                FormLogon logon = new FormLogon (args [switchROLES],
                                                 Environment.MachineName,
                                                 "Logon...",
                                                 CharacterCasing.Normal,
                                                 '#');
                logon.ShowDialog ();

                // The identity is passed by ref and replaced with the one that logged on; without
                // a -roles value, the new Identity() created above is used.
                IdentityUtils.Logon (logon.Username, logon.Domain, logon.Password, ref identity);
            }

            // Only the part after the last backslash is kept, so "MACHINE\operator" becomes
            // "operator".
            string username = identity.Name.Split('\\').Last();

            if (role != ValvabexRoles.None) {
                if (args.IsSet (switchASSIGN))
                    AccountManager.AssignRole (username, role);

                // When both -assign and -revoke are given, both calls run with the same mask,
                // assign first.
                if (args.IsSet (switchREVOKE))
                    AccountManager.RevokeRole (username, role);
            }

            StringBuilder sb = new StringBuilder (identity.Name);
            sb.Append ("'s roles: " + identity.Roles);

            Console.WriteLine (sb);
        }

        internal static void ExportArchive (string destination, string source_dir, string filter = "*.*", bool recurse = false)
        {
            Archive archive = new Archive(source_dir, filter, recurse);
            archive.Save (destination);
        }

        /// <summary>
        /// Packages every file directly inside source; subfolders are not searched. A file that
        /// fails to load is logged and skipped, and the package is still written. For package_path
        /// "out\kit.pkg", the package is named "kit" and is saved to folder "out" with extension
        /// ".pkg".
        /// </summary>
        internal static void ExportPackage (string source, string package_path, string password = null, string version = null, string product = null)
        {
            Validations.NotNull ( source, "Invalid package source directory");
            Validations.NotNull ( package_path, "Invalid package destination path");

            Package package = new Package ();
    
            if (!String.IsNullOrWhiteSpace (version))
                package.Version = version;

            if (!String.IsNullOrWhiteSpace (product))
                package.ParentContext = GuidFactory.FromString (typeof (InstrumentProxy), product);

            package.Name = Path.GetFileNameWithoutExtension (package_path);

            foreach (string file in Directory.GetFiles(source))
            {
                try
                {
                    StoredItem item = AddFileToPackage(file, version);
                    if (item != null)
                    {
                        package.Add(item);
                        Console.WriteLine("Successfully added '{0}' to package", Path.GetFileName(file));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log.Warn(String.Format("Failed to add file '{0}' to package", file), ex);
                    Console.WriteLine("Failed to add file '{0}' to package", Path.GetFileName(file));
                }
            }

            string result = null;
            string folder = Path.GetDirectoryName (package_path);

            package.Serialize (out result, folder, Path.GetExtension (package_path), !String.IsNullOrWhiteSpace(version), password);

            if (package.Items != null)
                Console.WriteLine (String.Format ("'{0}' created with {1} items.", result, package.Items.Count));

        }

        internal static void ExportSystemEventLogs(string path)
        {
            Validations.NotNull(path, "Invalid logs export path");
            // Only the last 60 days of events, counted back from now, are written.
            Generics.Windows.SystemEventLogs.WriteEventLogs(path, DateTime.Now - TimeSpan.FromDays(60d), false);
            Console.WriteLine("System event logs written to '{0}'", path);
        }

        /// <summary>
        /// Waits at most 30 seconds. Wait returning false when the time runs out is reported as
        /// "Failed to Initialize Accounts".
        /// </summary>
        internal static void InitializeAccounts ()
        {
            Validations.IsTrue (
                AccountManager.CreateDefaultConfiguration (silenceErrors: true).Wait(TimeSpan.FromSeconds(30.0d)),
                "Failed to Initialize Accounts");
        }

        /// <summary>
        /// Any exception from the checks or the commands is caught and printed in red, and the
        /// process then ends normally.
        /// </summary>
        static void Main (string[] args)
        {
            Args commandline = new Args (args);
            AddSyntaxChecks (commandline);

            //
            // show command-line syntax and bail if necessary
            //

            if (!commandline.CheckSyntax (true)) {
                PrintSyntax ();
                return;
            }

            try
            {
                // Commands run only when AssertElevatedPrivileges returns false; -uac only turns
                // off its error messages.
                if (!UAC.AssertElevatedPrivileges(args, showErrorMessages: !commandline.IsSet(switchUAC)))
                    ParseCommands(commandline);
            }
            catch (Exception ex)
            {
                LogManager.DebugConsole(LogManager.Log, String.Format("Error while executing fAdmin: {0}", ex.Message), "! ", ConsoleColor.Red, ConsoleColor.Black);
            }
        }

        /// <summary>
        /// The order of blocks matters: -uninstall runs first, so "-install -uninstall" removes the
        /// groups and then recreates them. -grant, -install and -recycle exclude each other, in
        /// that order of precedence. The remaining blocks then run in turn.
        /// </summary>
        private static void ParseCommands(Args args)
        {
            string commandline = args.ToString();
            // Masking replaces every occurrence of the value text, so "-pass abc" is logged as
            // "-pass ****", and "abc" is also masked anywhere else in the line.
            foreach (string secret in new[] { switchPASS, switchGRANT, switchSERVICE })
                if (args.IsSetWithValue(secret) && !String.IsNullOrEmpty(args[secret]))
                    commandline = commandline.Replace(args[secret], "****");

            LogManager.Log.Info(String.Concat("Initiated, ", commandline));
            LogManager.Log.Info(UAC.ToString());

            Validations.IsTrue (UAC.IsProcessElevated, "Access Denied - Elevated privileges required");

            if (args.IsSet (switchUNINSTALL)) {
                AccountManager.DeleteValvabexGroups ();
            }

            if (args.IsSet (switchGRANT)) {
                ShowServiceCredentials (args);
            }
            else if (args.IsSet (switchINSTALL)) {
                InitializeAccounts ();
            }
            else if (args.IsSet (switchRECYCLE)) {
                // -recycle logs account setup errors as warnings instead of letting them reach
                // Main's handler.
                try {
                    InitializeAccounts ();
                }
                catch (Exception ex) {
                    LogManager.Log.Warn ("Error while initializing accounts", ex);
                }
            }

            if (args.IsSet (switchROLES)) {
                ConfigureRoles (args);
            }

            if (args.IsSet (switchARCHIVE))
            {
                // With -package this value is the source directory; with -compress it is the
                // destination file. With neither switch, nothing is written.
                string archve = args[switchARCHIVE];

                if (args.IsSet(switchPACKAGE))
                {
                    string password = args.IsSetWithValue(switchPASS) ? args[switchPASS] : default(string);
                    string version = args.IsSetWithValue(switchVERSION) ? args[switchVERSION] : default(string);
                    string product = args.IsSetWithValue(switchPRODUCT) ? args[switchPRODUCT] : default(string);

                    ExportPackage(archve, args[switchPACKAGE], password, version, product);
                }
                else if (args.IsSet(switchCOMPRESS))
                {
                    // Defaults are the current directory and "*.*"; without -recurse, subfolders
                    // are not included.
                    string dir = args.IsSetWithValue(switchCOMPRESS) ? args[switchCOMPRESS] : Directory.GetCurrentDirectory();
                    string filter = args.IsSetWithValue(switchFILTER) ? args[switchFILTER] : "*.*";
                    bool recurse = args.IsSet(switchRECURSE);

                    ExportArchive(archve, dir, filter, recurse);
                }
            }

            if (args.IsSet(switchSYSLOGS))
                ExportSystemEventLogs(args.IsSetWithValue(switchSYSLOGS) ? args[switchSYSLOGS] : "SystemEvents.log");
        }

        /// <summary>
        /// When a message is given, only that message is printed and the usage text is skipped.
        /// </summary>
        private static void PrintSyntax (string message = null)
        {
            if (!String.IsNullOrWhiteSpace (message)) {
                Console.WriteLine (String.Format ("oops: {0}!{1}", message, Environment.NewLine));
                return;
            }

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine ("fAdmin v{0} // Valvabex Framework Administrator", Assembly.GetEntryAssembly().GetName().Version);
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine (@"
 fAdmin -archive|-grant|-recycle|-roles|-syslogs [-install|-uninstall]

 Archival and Packaging:
    -archive <filename> [-compress <path> [-filter <mask>][-recurse]]
    -archive <path> -package <name> [-product <classname>] [-ver <version>] 
                                    [-pass <phrase>]
    -syslogs [<filename>] 

 Roles:
    -grant [<hint>]                     display service account credentials
    -install                            install default valvabex user groups
    -recycle                            install user groups but squelch errors
    -roles                              list current user's roles
    -roles <username> [Role Options]    modify user roles
    -uninstall                          uninstall default valvabex user groups
    
 Role Options:
    -assign                             assign a role
    -revoke                             revoke a role
    -a                                  assign/revoke admin role
    -s [<hint>]                         assign/revoke service role
    -u                                  assign/revoke user role

   * encapsulate by replacing '-' with '+'    
  ** may also reference an Environment.SpecialFolder enumeration value");
        }

        /// <summary>
        /// An account setup error is only logged, but a wrong hint throws before the decrypted
        /// service password is shown.
        /// </summary>
        static void ShowServiceCredentials (Args args)
        {
            try {
                Console.WriteLine("Initializing accounts, please wait...");
                InitializeAccounts ();
            }
            catch (Exception ex) {
                LogManager.Log.Warn ("Error while initializing accounts", ex);
            }

            ValidateHint (args.IsSetWithValue (switchGRANT) ? args [switchGRANT] : null);

            ValvabexServiceUser valvabexUser = new ValvabexServiceUser ();
            FormInfo form = new FormInfo (String.Format (@"{0}\" + AccountManager.ValvabexService, Environment.MachineName),
                                          valvabexUser.DecryptedPassword);
            form.ShowDialog ();
        }

        /// <summary>
        /// With no hint given, the logon dialog's password field is used as the hint, with typing
        /// forced to upper case. The expected value is the machine name, a dot, and today's short
        /// date in the current culture with only '/' removed, so separators such as '.' or '-' stay
        /// in.
        /// </summary>
        internal static void ValidateHint (string hint)
        {
            if (String.IsNullOrWhiteSpace (hint)) {
                FormLogon logon = new FormLogon (AccountManager.ValvabexService, 
                                                 Environment.MachineName, 
                                                 "Access Token",
                                                 CharacterCasing.Upper);
                logon.ShowDialog ();
                hint = logon.Password;
            }

            string checksum = Environment.MachineName + "." + DateTime.Today.ToShortDateString().Replace ("/", "");

            // The comparison is ordinal and case-sensitive.
            if (hint != checksum)
                throw new ArgumentException ("Aborted: supplied hint is invalid.");
        }
        #endregion
    }
    #endregion
}

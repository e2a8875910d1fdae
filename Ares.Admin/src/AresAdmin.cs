/*
 * Command-line admin tool that sets up Ares storage items. Main requires at least one argument,
 * and DoAdmin adds default Name and PortName parameters when they are missing. DoAdmin then runs
 * pack, uninstall, install and the path-bins update in that fixed order, each one only when its
 * switch is set, so several can run in one call. Install and pack both take product packages from
 * install DLLs under the -src directory (or the current directory) and keep only the names
 * AresDefaultDeployments allows. Install also loads method package files opened with a passphrase.
 * Errors inside each action go to the console through Syntax.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Valvabex.Generics;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Valvabex.Instruments.Ares.Installables;
using Valvabex.Products;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Holds the package names that install and pack may use. The presets package is always listed,
    /// and the service package is listed only when requested.
    /// </summary>
    class AresDefaultDeployments : List<string>
    {
        /// <summary>
        /// When true, Contains accepts every key no matter what the list holds.
        /// </summary>
        bool m_Override;

        internal AresDefaultDeployments(bool IncludeServicePackages = false, bool DeployAll = false)
        {
            m_Override = DeployAll;

            Add(new AresPresetsPackage().Name);

            if (IncludeServicePackages)
                Add(new AresServicePackage().Name);
        }

        /// <summary>
        /// This hides List.Contains rather than overriding it. It applies only through an
        /// AresDefaultDeployments reference, as the callers in this class use it.
        /// </summary>
        internal bool Contains(string Key)
        {
            return m_Override == true ? true : base.Contains(Key);
        }
    }

    public class AresAdmin
    {
        const string switchALL          = "-all";
        const string switchBINS         = "-bins";
        const string switchSERVICE      = "-service";
        const string switchNOVERSION    = "-noversion";
        const string switchPRODUCT      = "-product";
        const string switchPROTOCOLS    = "-protocols";
        const string switchKITS         = "-kits";
        const string switchSOURCE       = "-src";
        const string switchINSTALL      = "-install";
        const string switchREINSTALL    = "-reinstall";
        const string switchUNINSTALL    = "-uninstall";
        const string switchPACK         = "-pack";
        const string switchDEV          = "-dev";

        const string defaultAresName        = "Ares";
        const string defaultAresPortName    = "USB";

        /// <summary>
        /// Process exit codes: Syntax for no arguments, Failure for an exception that reaches
        /// DoAdmin.
        /// </summary>
        internal enum ReturnCodes
        {
            Syntax  = -2,
            Failure = -1,
            Success = 0
        }

        static log4net.ILog          m_Logger = Valvabex.Generics.Log.Initialize();

        /// <summary>
        /// A non-blank message is printed with an "oops:" prefix and the method returns. A null or
        /// blank message prints the full usage text instead. The action methods use this path to
        /// report caught exceptions.
        /// </summary>
        static void Syntax(string message)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                Console.Write(string.Format("oops: {0}" + Environment.NewLine, message));
                return;
            }

            Console.WriteLine
            (
@"
Install:

  Ares.Admin [name=value,..] -all [-reinstall] [-src <path>] [-service]
  Ares.Admin [name=value,..] -product [-reinstall] [-src <path>] [-service]
  Ares.Admin [name=value,..] -protocols [-reinstall] [-src <path>] [-service]
  Ares.Admin [name=value,..] -kits [-reinstall] [-src <path>] [-service]

Parameterized:

  Ares.Admin Name=MyAres PortName=USB -all
  Ares.Admin Name=OtherAres PortName=PortSim -all

Uninstall:

  Ares.Admin -uninstall

Package:

  Ares.Admin [name=value,..] -pack [path] [-src <path>]"
            );
        }

        static void OnInstallEventHandler(IIdentifiableName Item)
        {
            Console.WriteLine("{0}, {1}", Item.Name, Item.ID);
        }

        static void OnUninstallEventHandler(IIdentifiableName Item)
        {
            Console.WriteLine("{0}, {1}", Item.Name, Item.ID);
        }

        /// <summary>
        /// Starts from All when -all is set, otherwise from None, then ORs in each specific switch.
        /// For example, -product -kits gives Product|Kits = 5. With -all set the ORs change
        /// nothing, because All already covers those bits. If no switch is set the result is None,
        /// and Deployment.Install then installs nothing.
        /// </summary>
        static DeploySelection GetSelected(Args args)
        {
            DeploySelection selected = (DeploySelection)(args.IsSet(switchALL) ? DeploySelection.All : DeploySelection.None);

            if (args.IsSet(switchPROTOCOLS))
                selected |= DeploySelection.Protocols;

            if (args.IsSet(switchPRODUCT))
                selected |= DeploySelection.Product;

            if (args.IsSet(switchKITS))
                selected |= DeploySelection.Kits;

            return selected;
        }

        /// <summary>
        /// Searches recursively for install DLLs. -src only counts when it has a value, otherwise
        /// the current directory is used.
        /// </summary>
        static Dictionary<string, Package> GetPackages(Args args)
        {
            return PackageFactory.Create<ProductPackage>(args.IsSetWithValue(switchSOURCE) ? args[switchSOURCE] : Directory.GetCurrentDirectory(), @"AresCSC48.Install*.dll", SearchOption.AllDirectories);
        }

        /// <summary>
        /// Directory.GetFiles without a SearchOption looks only at the top directory, unlike
        /// GetPackages. If any file fails to open, the exception leaves the loop and no list is
        /// returned.
        /// </summary>
        static IEnumerable<Package> GetMethodPackages(Args args)
        {
            string[]  files = Directory.GetFiles(args.IsSetWithValue(switchSOURCE) ? args[switchSOURCE] : Directory.GetCurrentDirectory(), @"AresCSC48*.package");
            List<Package>    methods = new List<Package>();

            foreach (var file in files)
                methods.Add(Package.FromFile(file, AresConstants.MethodPackagePassphrase));

            return methods;
        }

        /// <summary>
        /// Product packages are filtered by the allowed names, but every method package is
        /// installed. Exceptions are reported and swallowed, so DoAdmin still returns Success.
        /// </summary>
        static void DoInstall(Args args)
        {
            try
            {
                AresDefaultDeployments allowed = new AresDefaultDeployments(args.IsSet(switchSERVICE), args.IsSet(switchDEV));

                foreach (var package in GetPackages(args).Values)
                {
                    if (allowed.Contains(package.Name))
                        InstallPackage(args, package);
                }

                // Method packages install after the product packages, and with the same
                // switch-based selection.
                foreach (var package in GetMethodPackages(args))
                    InstallPackage(args, package);

                Console.WriteLine($"Done.");
            }
            catch (Exception ex)
            {
                Syntax(ex.Message);
            }
        }

        static void InstallPackage(Args args, Package package)
        {
            Console.WriteLine($"{Environment.NewLine}Installing '{package.Name}', {package.Items.Count} items;");
 
            // args.Values already holds the Name and PortName defaults that DoAdmin added.
            Deployment  deployment = new Deployment(args.Values, package);

            deployment.OnSetup += new StorageSetup.SetupEventHandler(OnInstallEventHandler);
            // -reinstall forces reinstallation. Which item types get installed depends on -all,
            // -product, -protocols and -kits.
            deployment.Install(args.IsSet(switchREINSTALL), GetSelected(args));
        }

        /// <summary>
        /// Writes one serialized file for each allowed product package. Nothing is installed here.
        /// </summary>
        static void DoPack(Args args)
        {
            try
            {
                AresDefaultDeployments  allowed = new AresDefaultDeployments(args.IsSet(switchSERVICE), args.IsSet(switchDEV));
                Dictionary<string, Package> packages = GetPackages(args);

                foreach (var key in packages.Keys)
                {
                    var             package = packages[key];

                    if (allowed.Contains(package.Name))
                    {
                        Deployment      deployment = new Deployment(args.Values, package);
                        Package         installables = deployment.Installables;
                        // Without a -pack value the path is empty. The resulting location is then
                        // left to Serialize.
                        string          path = args.IsSetWithValue(switchPACK) ? args[switchPACK] : string.Empty;
                        string          name = string.Empty;

                        // The version is put into the output unless -noversion is set. The file
                        // name actually created comes back through fileName.
                        installables.Serialize(out string fileName, path, name, !args.IsSet(switchNOVERSION), package.ClassName);

                        Console.WriteLine($"{fileName} created.");
                    }
                }
            }
            catch (Exception ex)
            {
                Syntax(ex.Message);
            }
        }

        static void DoUninstall(Args args)
        {
            try
            {
                // The parameterless constructor uses the default deploy name and no items.
                // Uninstall therefore targets that name, whatever Name value was given on the
                // command line.
                Deployment      deployment = new Deployment();

                deployment.OnSetup += new StorageSetup.SetupEventHandler(OnUninstallEventHandler);
                deployment.Uninstall(deployment.Name);
                Console.WriteLine($"Done.");
            }
            catch (Exception ex)
            {
                Syntax(ex.Message);
            }
        }

        static void DoUpdatePathBins(Args args)
        {
            // This check runs outside the try, so whatever it raises is not handled here but in
            // DoAdmin.
            Validations.IsTrue(args.IsSetWithValue(switchBINS), "Must supply a PathBins value.");

            try
            {
                Client              client = new Client(AresConstants.VolumeName);

                client.Connect();

                // Finds every stored Product by type name, then fetches all of them in one batch.
                EnumerationCriteria finder = new EnumerationCriteria(typeof(Product).FullName);
                client.Enumerate(finder, out StoredIDList found);
                client.RetrieveBatch(found, out StoredItemList items);

                foreach (KeyValuePair<Guid, IStoredItem> item in items)
                {
                    StoredItem              storedItem = (StoredItem)item.Value;
                    Product                 product = (Product)storedItem.As<Product>();

                    // Only products that already have a DefaultPathBins runtime property get the
                    // new value. Other items are left as retrieved.
                    if ((product != null) && product.RuntimeProperties.TryGetValue("DefaultPathBins", out IParameter r))
                    {
                        product.RuntimeProperties.AddOrReplace((IParameter)new Parameter() { Name = "DefaultPathBins", Value = args[switchBINS] });
                        storedItem.UpdateData(product);
                    }
                }

                // Every retrieved item is stored back, changed or not. If an exception occurs
                // first, Disconnect is skipped.
                client.StoreBatch(items);
                client.Disconnect();
            }
            catch (Exception ex)
            {
                Syntax(ex.Message);
                m_Logger.Error(ex);
            }
        }

        static int DoAdmin(Args args)
        {
            try
            {
                m_Logger.DebugFormat("Executing with '{0}'", args.ToString());
                m_Logger.DebugFormat("Current Directory is '{0}'", Environment.CurrentDirectory);
                m_Logger.DebugFormat("Assembly Directory is '{0}'", Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

                // Defaults are added before dispatch so that install and pack always see a product
                // name and port. For example, "Ares.Admin -all -install" runs with Name=Ares and
                // PortName=USB.
                if (!args.Values.ContainsKey(Deployment.ProductName))
                        args.Values.Add(new Parameter() { Name = Deployment.ProductName, Value = defaultAresName });

                if (!args.Values.ContainsKey(Deployment.ProductPortName))
                    args.Values.Add(new Parameter() { Name = Deployment.ProductPortName, Value = defaultAresPortName });

                if (args.IsSet(switchPACK))
                    DoPack(args);

                if (args.IsSet(switchUNINSTALL))
                    DoUninstall(args);

                // -reinstall on its own also runs the install, and forces reinstallation inside
                // InstallPackage.
                if (args.IsSet(switchREINSTALL) || args.IsSet(switchINSTALL))
                    DoInstall(args);

                if (args.IsSet(switchBINS))
                    DoUpdatePathBins(args);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                m_Logger.Error(ex);
                return (int)ReturnCodes.Failure;
            }

            return (int)ReturnCodes.Success;
        }

        /// <summary>
        /// With no arguments this prints usage and returns -2. Otherwise the exit code comes from
        /// DoAdmin.
        /// </summary>
        static int Main(string[] args)
        {
            if (!(args.Length > 0))
            {
                Syntax(null);
                return (int)ReturnCodes.Syntax;
            }

            return DoAdmin(new Args(args));
        }
    }
}

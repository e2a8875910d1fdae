/*
 * Builds and initializes instrument proxies three ways: from a concrete generic type, by scanning
 * one assembly file for an exported proxy class, or by walking the assemblies a product lists
 * under its binary path. The product overload turns each name into a file path and delegates to
 * the file overload. The file overload returns the first matching type after calling its
 * three-argument Initialize. Failures are logged through one shared logger and rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using log4net;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Scripting;

namespace Valvabex.Instruments
{
    public static class InstrumentProxyFactory
    {
        /// <summary>
        /// One logger shared by every Create overload, created once when the class is first used.
        /// </summary>
        private static ILog m_Log = Log.Initialize();

        /// <summary>
        /// General factory interface
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="RuntimeContext"></param>
        /// <param name="Profiler"></param>
        /// <returns></returns>
        static public TInstrument Create<TInstrument>(IScriptContext Context, IScriptContextRuntime RuntimeContext, IProfiler Profiler) where TInstrument : InstrumentProxy
        {
            // Validation, construction and initialization share one try block, so any failure is
            // logged with the requested type name before it propagates unchanged.
            try
            {
                Validations.NotNull(Context, "Context");
                Validations.NotNull(RuntimeContext, "RuntimeContext");

                var Bootstrap = (TInstrument)Activator.CreateInstance(typeof(TInstrument));
                // Initialize runs before the proxy is returned because it builds the proxy context
                // and controllers that the accessors read; the profiler reaches the instance here,
                // not through the constructor.
                Bootstrap.Initialize(Context, RuntimeContext, Profiler);
                return Bootstrap;
            }
            catch (ReflectionTypeLoadException ex)
            {
                // ReflectionTypeLoadException is caught ahead of the general handler so each
                // LoaderExceptions message is logged as well; throw; keeps the original stack
                // trace.
                m_Log.ErrorFormat("Failed to create a new instrument proxy for {0} : {1}", typeof(TInstrument).Name, ex.Message);
                foreach (var e in ex.LoaderExceptions)
                    m_Log.ErrorFormat("Loader Exception: {0}", e.Message);
                throw;
            }
            catch (Exception ex)
            {
                m_Log.ErrorFormat("Failed to create a new instrument proxy for {0} : {1}",typeof(TInstrument).Name, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// General factory interface
        /// </summary>
        /// <param name="AssemblyFilename"></param>
        /// <param name="Context"></param>
        /// <param name="RuntimeContext"></param>
        /// <param name="Profiler"></param>
        /// <param name="Product"></param>
        /// <returns></returns>
        /// <remarks>
        /// This is a general purpose factory.  If supplied with a product, 
        /// the factory will use the assembly reference field to create
        /// the instrument as specified, otherwise, any instrument assembly will do.
        /// </remarks>
        static public InstrumentProxyBase Create(String AssemblyFilename, IScriptContext Context, IScriptContextRuntime RuntimeContext, IProfiler Profiler, IProduct Product = null)
        {
            // An exception from validation or from the type scan is logged with the assembly path
            // and rethrown; finishing the type loop without a match falls through to return null
            // instead.
            try
            {
                Validations.NotNull(Context, "Context");
                Validations.NotNull(RuntimeContext, "RuntimeContext");
                // A path that names no existing file raises an ArgumentException before
                // Assembly.LoadFrom is attempted.
                Validations.NotNullNorEmpty(AssemblyFilename, "AssemblyPath");

                // Traverse assemblies to find a proxy
                if (!File.Exists(AssemblyFilename))
                    throw new ArgumentException(String.Format("Assembly load failure, '{0}' not found", AssemblyFilename ));

                // Load the assembly
                var Source = System.Reflection.Assembly.LoadFrom(AssemblyFilename);
                // GetTypes throws ReflectionTypeLoadException when some types cannot be loaded,
                // which the first catch logs. Types are tried in the order GetTypes gives them,
                // and the first one that passes every filter is the one returned.
                foreach (Type T in Source.GetTypes())
                {
                    // Evaluate and select proxy class
                    if (!T.IsSubclassOf(typeof(InstrumentProxy)) && !T.IsSubclassOf(typeof(InstrumentProxyBase)))
                        continue;
                    // A null attribute result skips the type, so a proxy class needs
                    // ExportedContainer to be found; an empty set leaves Take true.
                    var TypeAttributes = AttributeFactory.GetForType<ExportedContainer>(T);
                    if (TypeAttributes == null)
                        continue;

                    // Determine if this is the correct module
                    bool Take = true;
                    // InstrumentProxy attributes are checked one by one. InternalOnly clears Take.
                    // When a product is given, a non-empty Label sets Take to whether the trimmed
                    // label equals the trimmed ClassName, so ' Reader ' matches 'Reader'.
                    // Deprecated only logs a warning.
                    foreach (var A in TypeAttributes)
                    {
                        if (A.InternalOnly)
                            Take = false;
                        if (A.Deprecated)
                            m_Log.WarnFormat("Using deprecated instrument proxy '{0}'", T.Name);
                        if (!String.IsNullOrEmpty(A.Label) && Product != null)
                            Take = (A.Label.Trim() == Product.ClassName.Trim());
                    }
                    if (!Take)
                        continue;

                    // This one is it.
                    InstrumentProxyBase P = (InstrumentProxyBase)Activator.CreateInstance(T);
                    // The log line that follows is written only if Initialize returns normally.
                    P.Initialize(Context, RuntimeContext, Profiler);
                    m_Log.DebugFormat("Instrument proxy '{0}' initialized successfully from {1}", T.Name, AssemblyFilename);

                    return P;
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                m_Log.ErrorFormat("Failed to create a new instrument proxy for {0} : {1}", AssemblyFilename, ex.Message);
                foreach (var e in ex.LoaderExceptions)
                    m_Log.ErrorFormat("Loader Exception: {0}", e.Message);
                throw;
            }
            catch (Exception ex)
            {
                m_Log.ErrorFormat("Failed to create a new instrument proxy for {0} : {1}", AssemblyFilename , ex.Message);
                throw;
            }
            // Too bad, failure
            return null;
        }

        /// <summary>
        /// Opproinated interface
        /// </summary>
        /// <param name="Context"></param>
        /// <param name="RuntimeContext"></param>
        /// <param name="Profiler"></param>
        /// <param name="Product"></param>
        /// <returns></returns>
        static public InstrumentProxyBase Create(IScriptContext Context, IScriptContextRuntime RuntimeContext, IProfiler Profiler, IProduct Product)
        {
            // Initiator OP
            Validations.NotNull(Context, "Context");
            // Product is not null-checked. Its PathBins and its 'Assemblies' runtime property
            // drive the search.
            Validations.NotNull(RuntimeContext, "RuntimeContext");

            // check co-operands
            String Path = Product.PathBins;
            // The value is cast to String[], so any other type fails the cast; names are tried in
            // array order.
            String[] Filenames = (String[])Product.RuntimeProperties["Assemblies"].Value;
            InstrumentProxyBase Proxy = null;

            // Attempt creation
            foreach (String Filename in Filenames)
            {
                String FullPath;
                // A blank PathBins means each name is used as a full path as is; otherwise an
                // extension is added.
                if (String.IsNullOrWhiteSpace(Path))
                    FullPath = Filename;
                else
                {
                    // Example: PathBins 'Bins' and name 'Reader' try Bins\Reader.dll, then
                    // Bins\Reader.exe; if neither exists, the name is skipped after two warnings.
                    FullPath = String.Format("{0}\\{1}.dll",Path, Filename);
                    if (!File.Exists(FullPath))
                    {
                        m_Log.WarnFormat("Assembly '{0}' not found", FullPath);
                        FullPath = String.Format("{0}\\{1}.exe", Path, Filename);
                        if (!File.Exists(FullPath))
                        {
                            m_Log.WarnFormat("Assembly '{0}' not found", FullPath);
                            continue;
                        }
                    }
                }
                // An assembly with no matching proxy returns null and the loop moves on; an
                // exception from that overload ends the search and propagates.
                Proxy = Create(FullPath, Context, RuntimeContext, Profiler, Product);
                if (Proxy != null)
                    return Proxy;
            }

            // Fail through
            return Validations.NotNull(Proxy, "Configuration Failure: Proxy not found",true);
        }

    }
}

/*
 * Lets the runtime load assemblies that ordinary probing cannot find by reading them from
 * compressed resources inside the executing assembly. Attach subscribes ResolveAssembly to the
 * current domain's AssemblyResolve event. The handler then tries four things in order: a cache of
 * names that failed before, the assemblies already loaded, the embedded resources, and, for
 * retargetable names, Assembly.Load. The static constructor fills two lookup tables before any
 * member runs. One maps lower-cased names to assembly resources and the other to optional symbol
 * resources. The failure cache is shared between calls and guarded by a lock.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Globalization;
namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache so that concurrent resolve events do not read and write the dictionary
        /// at the same time.
        /// </summary>
        private static object nullCacheLock = new Object();
        /// <summary>
        /// Holds the full requested display names that could not be resolved; only the presence of
        /// a key matters, since the stored value is always true.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lower-cased simple name, prefixed with the culture name for satellite assemblies,
        /// to the manifest resource that holds that assembly's image.
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as assemblyNames but points to symbol resources; a name with no entry
        /// here is loaded without symbols.
        /// </summary>
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Can be called any number of times: Interlocked.Exchange stores 1 and returns the old
        /// value, so only the first caller, even among racing threads, subscribes the handler.
        /// </summary>
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Keys must be lower case because ReadFromEmbeddedResources lower-cases the requested name
        /// before the lookup; Dictionary.Add throws on a repeated key, so each name can be
        /// registered only once.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("teltarex.at91.sambalib", "costura.teltarex.at91.sambalib.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("ionic.zip", "costura.ionic.zip.dll.compressed");
            assemblyNames.Add("ironpython", "costura.ironpython.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("microsoft.dynamic", "costura.microsoft.dynamic.dll.compressed");
            assemblyNames.Add("microsoft.scripting", "costura.microsoft.scripting.dll.compressed");
            assemblyNames.Add("microsoft.scripting.metadata", "costura.microsoft.scripting.metadata.dll.compressed");
            assemblyNames.Add("valvabex.clientcore", "costura.valvabex.clientcore.dll.compressed");
            symbolNames.Add("valvabex.clientcore", "costura.valvabex.clientcore.pdb.compressed");
            assemblyNames.Add("valvabex.communicationchannel", "costura.valvabex.communicationchannel.dll.compressed");
            symbolNames.Add("valvabex.communicationchannel", "costura.valvabex.communicationchannel.pdb.compressed");
            assemblyNames.Add("valvabex.communicationsyntax", "costura.valvabex.communicationsyntax.dll.compressed");
            symbolNames.Add("valvabex.communicationsyntax", "costura.valvabex.communicationsyntax.pdb.compressed");
            assemblyNames.Add("valvabex.generics.business", "costura.valvabex.generics.business.dll.compressed");
            symbolNames.Add("valvabex.generics.business", "costura.valvabex.generics.business.pdb.compressed");
            assemblyNames.Add("valvabex.generics", "costura.valvabex.generics.dll.compressed");
            assemblyNames.Add("valvabex.generics.fw", "costura.valvabex.generics.fw.dll.compressed");
            symbolNames.Add("valvabex.generics.fw", "costura.valvabex.generics.fw.pdb.compressed");
            symbolNames.Add("valvabex.generics", "costura.valvabex.generics.pdb.compressed");
            assemblyNames.Add("valvabex.generics.services", "costura.valvabex.generics.services.dll.compressed");
            symbolNames.Add("valvabex.generics.services", "costura.valvabex.generics.services.pdb.compressed");
            assemblyNames.Add("valvabex.generics.threading", "costura.valvabex.generics.threading.dll.compressed");
            symbolNames.Add("valvabex.generics.threading", "costura.valvabex.generics.threading.pdb.compressed");
            assemblyNames.Add("valvabex.instruments", "costura.valvabex.instruments.dll.compressed");
            symbolNames.Add("valvabex.instruments", "costura.valvabex.instruments.pdb.compressed");
            assemblyNames.Add("valvabex.instruments.platform", "costura.valvabex.instruments.platform.dll.compressed");
            symbolNames.Add("valvabex.instruments.platform", "costura.valvabex.instruments.platform.pdb.compressed");
            assemblyNames.Add("valvabex.interop", "costura.valvabex.interop.dll.compressed");
            symbolNames.Add("valvabex.interop", "costura.valvabex.interop.pdb.compressed");
            assemblyNames.Add("valvabex.producteditor", "costura.valvabex.producteditor.dll.compressed");
            symbolNames.Add("valvabex.producteditor", "costura.valvabex.producteditor.pdb.compressed");
            assemblyNames.Add("valvabex.products", "costura.valvabex.products.dll.compressed");
            symbolNames.Add("valvabex.products", "costura.valvabex.products.pdb.compressed");
            assemblyNames.Add("valvabex.protocolengine", "costura.valvabex.protocolengine.dll.compressed");
            symbolNames.Add("valvabex.protocolengine", "costura.valvabex.protocolengine.pdb.compressed");
            assemblyNames.Add("valvabex.protocolmanager.client", "costura.valvabex.protocolmanager.client.dll.compressed");
            symbolNames.Add("valvabex.protocolmanager.client", "costura.valvabex.protocolmanager.client.pdb.compressed");
            assemblyNames.Add("valvabex.protocolmanager.contracts", "costura.valvabex.protocolmanager.contracts.dll.compressed");
            symbolNames.Add("valvabex.protocolmanager.contracts", "costura.valvabex.protocolmanager.contracts.pdb.compressed");
            assemblyNames.Add("valvabex.protocols", "costura.valvabex.protocols.dll.compressed");
            symbolNames.Add("valvabex.protocols", "costura.valvabex.protocols.pdb.compressed");
            assemblyNames.Add("valvabex.protocolsequencer", "costura.valvabex.protocolsequencer.dll.compressed");
            symbolNames.Add("valvabex.protocolsequencer", "costura.valvabex.protocolsequencer.pdb.compressed");
            assemblyNames.Add("valvabex.results", "costura.valvabex.results.dll.compressed");
            symbolNames.Add("valvabex.results", "costura.valvabex.results.pdb.compressed");
            assemblyNames.Add("valvabex.scripting", "costura.valvabex.scripting.dll.compressed");
            symbolNames.Add("valvabex.scripting", "costura.valvabex.scripting.pdb.compressed");
            assemblyNames.Add("valvabex.security", "costura.valvabex.security.dll.compressed");
            symbolNames.Add("valvabex.security", "costura.valvabex.security.pdb.compressed");
            assemblyNames.Add("valvabex.sessions", "costura.valvabex.sessions.dll.compressed");
            symbolNames.Add("valvabex.sessions", "costura.valvabex.sessions.pdb.compressed");
            assemblyNames.Add("valvabex.storagemanager.client", "costura.valvabex.storagemanager.client.dll.compressed");
            symbolNames.Add("valvabex.storagemanager.client", "costura.valvabex.storagemanager.client.pdb.compressed");
            assemblyNames.Add("valvabex.storagemanager.contracts", "costura.valvabex.storagemanager.contracts.dll.compressed");
            symbolNames.Add("valvabex.storagemanager.contracts", "costura.valvabex.storagemanager.contracts.pdb.compressed");
            assemblyNames.Add("valvabex.utilities.common", "costura.valvabex.utilities.common.dll.compressed");
            symbolNames.Add("valvabex.utilities.common", "costura.valvabex.utilities.common.pdb.compressed");
        }

        /// <summary>
        /// Turns a null culture into the empty string, so a missing culture and the invariant
        /// culture (whose Name is empty) compare as equal.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in chunks of up to 81920 bytes until Read returns 0, which marks the end of the
        /// source.
        /// </summary>
        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Fully inflates resources whose name ends in ".compressed" into a MemoryStream, so the
        /// caller gets a seekable stream with a known Length, which ReadStream relies on; other
        /// names are returned as the raw resource stream.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var compressedStream = thisAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    // This stream is deliberately kept out of the using blocks because it is
                    // returned and the caller disposes it.
                    var memStream = new MemoryStream();

                    CopyTo(deflateStream, memStream);

                    // Rewinds past the bytes just written, so the reader starts at the first
                    // decompressed byte.
                    memStream.Position = 0;

                    return memStream;
                }
            }

            return thisAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the table has no entry for the name; callers read that as "not
        /// embedded".
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length and fills it with one Read call.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];

            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        /// <summary>
        /// Builds the lookup key and loads the assembly with its symbols when both are present. For
        /// example, simple name "Foo.Resources" with culture "de" gives the key "de.foo.resources";
        /// the culture part is not lower-cased.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var name = requestedAssemblyName.Name.ToLowerInvariant();

            if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = requestedAssemblyName.CultureInfo.Name + "." + name;
            }

            byte[] assemblyData;

            // Without an assembly resource the method returns null straight away, and the symbol
            // table is never consulted.
            using (var stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional: when present, the image and the symbol bytes are loaded
            // together, otherwise the image alone.
            using (var stream = LoadStream(symbolNames, name))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);

                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Returning null tells the runtime that this handler could not supply the assembly, so the
        /// load fails as it would without the handler.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The cache is keyed on the exact requested string, so requests that differ only in
            // version or token are tracked separately.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            // Returning the assembly that is already loaded avoids loading a second copy of it
            // from bytes.
            var existingAssembly = ReadExistingAssembly(name);

            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

            if (assembly == null)
            {
                // Records the failure before any further load attempt, so later requests for the
                // same name skip the resource lookup.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // Because the failure is already cached, a nested resolve raised by this
                // Assembly.Load for the same name returns null instead of recursing.
                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    return Assembly.Load(name);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Stays 0 until the first Attach call, then 1; it is an int so that Interlocked.Exchange
        /// can update it atomically.
        /// </summary>
        static int isAttached;
    }
}

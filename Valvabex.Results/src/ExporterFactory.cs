/*
 * Creates one ExportProxy per product ID and caches it. On a cache miss it reads the product's
 * Assemblies runtime property and loads each named DLL from the product's bin path in order. It
 * keeps the first type found that derives from ExportProxy. The lookup runs under a lock on the
 * cache, so concurrent callers for one product share a single instance. A failed lookup is not
 * cached, so the next call tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using System.IO;
using System.Reflection;
using Valvabex.Generics;
using Valvabex.Products;

namespace Valvabex.Results
{
	public static class ExporterFactory
	{
		private static readonly ILog Logger = Generics.Log.Initialize();

		/// <summary>
		/// Represents a cache of individually created Exporter Proxies.
		/// </summary>
		static Dictionary<Guid, ExportProxy> m_ProxyCache = new Dictionary<Guid,ExportProxy> ();

		/// <summary>
		/// Provided that the product has been installed correctly,
		/// will resolve the exporter proxy and create an instance of
		/// the class.
		/// </summary>
		/// <param name="ForProduct"></param>
		/// <returns></returns>
		public static ExportProxy CreateProxy ( IProduct ForProduct )
		{
			lock ( m_ProxyCache )
			{
				ExportProxy retValue;
				if ( m_ProxyCache.TryGetValue ( ForProduct.ID, out retValue ) )
				{
					return retValue;
				}

				var factoryPathBin = ForProduct.PathBins;
				// Cast to ParameterList to use its string indexer; the entries are file names
				// without the .dll extension.
				var assemblies = ( ( ParameterList ) ForProduct.RuntimeProperties ) ["Assemblies"].AsTypeOf<string []> ();
				foreach ( var proxyAssemblyFileName in assemblies )
				{
					// For example, bin path 'bin' and name 'Exp' give 'bin\Exp.dll'.
					var proxyAssemblyFilePath = string.Format ( "{0}\\{1}.dll", factoryPathBin, proxyAssemblyFileName );
					retValue = CreateProxyFromAssembly ( proxyAssemblyFilePath );
					// A null result, from an assembly with no matching type or with type-load
					// errors, moves on to the next name; a missing file throws and ends the loop.
					if ( retValue != null )
						break;
				}

				// Throws when no listed assembly yielded a proxy, so nothing is cached for this
				// product.
				Validations.NotNull ( retValue, "Failed to create Exporter, Type not found", true );

				retValue.Product = ForProduct;

				m_ProxyCache.Add ( ForProduct.ID, retValue );

				return retValue;
			}
		}

		private static ExportProxy CreateProxyFromAssembly ( string assemblyFilePath )
		{
			try
			{
				Logger.DebugFormat ( "Resolving Exporter Proxy from '{0}'", assemblyFilePath );
				Validations.NotNullNorEmpty ( assemblyFilePath, "assemblyFilePath" );

				if ( !File.Exists ( assemblyFilePath ) )
					throw new ArgumentException (
						string.Format ( "Assembly load failure, '{0}' not found", assemblyFilePath ) );

				var loadedAssembly = Assembly.LoadFrom ( assemblyFilePath );
				// Returns an instance of the first type, in GetTypes order, that derives from
				// ExportProxy at any depth.
				foreach ( var classReference in loadedAssembly.GetTypes () )
				{
					if ( classReference.IsSubclassOf ( typeof ( ExportProxy ) ) )
					{
						var proxyInstance = ( ExportProxy ) Activator.CreateInstance ( classReference );
						Logger.InfoFormat ( "Instrument proxy '{0}' initialized successfully from {1}", classReference.Name, assemblyFilePath );

						return proxyInstance;
					}
				}
			}
			catch ( ReflectionTypeLoadException ex )
			{
				// Type-load failures are logged along with each loader exception and end in a null
				// return, so the caller tries the next assembly.
				Logger.ErrorFormat ( "Failed to create a new instrument proxy for {0} : {1}", assemblyFilePath, ex.Message );
				foreach ( var reason in ex.LoaderExceptions )
				{
					Logger.ErrorFormat ( "Loader Exception: {0}", reason.Message );
				}
			}
			catch ( Exception ex )
			{
				Logger.ErrorFormat ( "Failed to create a new instrument proxy for {0} : {1}", assemblyFilePath, ex.Message );
				// Other failures are logged and rethrown, including the missing-file
				// ArgumentException above.
				throw;
			}

			return null;
		}
	}
}

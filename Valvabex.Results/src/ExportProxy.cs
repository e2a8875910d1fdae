/*
 * Base class for product-specific exporters: ExporterFactory finds a type deriving from it in a
 * product assembly, creates it through its parameterless constructor, sets Product, caches it, and
 * callers then run Initialize or Export on that instance.
 */
using System;
using Valvabex.Products;
using Valvabex.Generics;

namespace Valvabex.Results
{
	public interface IExportProxy
	{
		ExportData Export ( Guid ExporterID, Guid SourceTypeID, Guid SourceObjectID , 
			ParameterList ExportParameters = null );
	}

	public abstract class ExportProxy : 
		IExportProxy, 
		IInitializable
	{
		#region IExportProxy Members

		public abstract ExportData Export ( Guid ExporterID, Guid SourceTypeID, Guid SourceObjectID, ParameterList ExportParameters = null );

		#endregion

		/// <summary>
		/// ExporterFactory assigns this after construction, so it is still null inside a subclass
		/// constructor.
		/// </summary>
		public IProduct Product
		{
			get;
			set;
		}

		#region IInitializable Members

		public virtual void Initialize ()
		{

		}

		#endregion
	}
}

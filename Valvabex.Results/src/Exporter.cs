using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Globalization;
using Valvabex.Generics;
using Valvabex.Products;

namespace Valvabex.Results
{
	[ServiceContract]
	public interface IExporter
	{
		void Initialize ( Product ForProduct );
		ExportData Export ( 
			Product ForProduct, 
			Guid ExporterID, 
			Guid SourceTypeID, 
			Guid SourceObjectID,
			ParameterList ExportParameters = null );
	}

	public class Exporter : 
		IExporter
	{
		#region IExporterFactory Members

		private static readonly log4net.ILog Logger = Valvabex.Generics.Log.Initialize();

		/// <summary>
		/// Errors are logged as warnings, so one product's failing exporter does not stop the
		/// caller.
		/// </summary>
		public void Initialize ( Product ForProduct )
		{
			try
			{
				Logger.InfoFormat("Initializing '{0}' Exporter Proxy", ForProduct.Name);

				ExporterFactory.CreateProxy ( ForProduct ).Initialize ();
			}
			catch (Exception ex)
			{
				Logger.Warn(string.Format("Product '{0}' failed to register an exporter", ForProduct.Name), ex);
			}
			finally
			{
				Logger.Debug("Initialization Complete");
			}

		}

		/// <summary>
		/// Handles the process of resolving the proxy registration, mapping to the Instrument product on which the
		/// endpoint will execute accordingly and invoking the appropriate result exporter method.
		/// </summary>
		/// <param name="ForProduct"></param>
		/// <param name="ExporterID"></param>
		/// <param name="SourceTypeID"></param>
		/// <param name="SourceObjectID"></param>
		/// <param name="ExportParameters"></param>
		/// <returns></returns>
		public ExportData Export ( Product ForProduct, Guid ExporterID, Guid SourceTypeID, Guid SourceObjectID, ParameterList ExportParameters = null )
		{
			Validations.NotNull ( ForProduct, "ForProduct" );
			Validations.NotEmptyGuid ( ExporterID, "ExporterID" );
			Validations.NotEmptyGuid ( SourceTypeID, "SourceTypeID" );
			Validations.NotEmptyGuid ( SourceObjectID, "SourceObjectID" );

			ExportData retValue = null;
			Exception error = null;
			AutoResetEvent evt = new AutoResetEvent ( false );

			// The export runs on its own STA thread so that its culture and apartment state do not
			// affect the calling service thread.
			var thread = new Thread ( () =>
			{
				try
				{
					// support for localization since we have long strings for measurements which evaluate to
					// invalid numbers on cutlures which use comma in numbers instead of periods.
					if ( ExportParameters != null )
					{
						var tmp2 = ExportParameters.FirstOrDefault ( pair => pair.Key == "CultureName" );
						// Numbers are formatted by the requested culture's rules. Without a
						// CultureName entry, the new thread's default culture is used.
						if ( tmp2.Value != null )
							System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo ( tmp2.Value.AsString );
					}

					// Discards cached time zone data so exports pick up current system time zone
					// settings.
					TimeZoneInfo.ClearCachedData ();

					var proxy = ExporterFactory.CreateProxy ( ForProduct );
					retValue = proxy.Export ( ExporterID, SourceTypeID, SourceObjectID, ExportParameters );
				}
				catch ( Exception ex )
				{
					Logger.Error ( "Failed to export report", ex );
					error = ex;
					return;
				}
				finally
				{
					// Signals in finally so the waiting caller is released on success and on
					// failure alike.
					evt.Set ();
				}
			} );

			thread.SetApartmentState ( ApartmentState.STA );
			thread.Start ();
			// Blocks with no timeout. A hung exporter blocks the caller indefinitely.
			evt.WaitOne ();

			// Rethrowing here resets the exception's stack trace, though the original is logged
			// above.
			if ( error != null )
				throw error;

			return retValue;
		}

		#endregion
	}
}

using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Communication.Structures;
using Valvabex.Products;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Defines a component that will handle Non Volatile Memory
    /// device aggregated in an instrument.
    /// </summary>
	public interface INVSController: 
        IValidate, 
        IComponent, 
        IInitializable, 
        IInstrumentStatus
    {
        /// <summary>
        /// Return the hardware device information container to aggregate
        /// </summary>
        InstrumentInfoParameters InstrumentInfo { get; }

        /// <summary>
        /// Return the firmware device information container to aggregate
        /// </summary>
        FirmwareInfoParameters FirmwareInfo { get; }

        /// <summary>
        /// The 'external' serial number used on shipments
        /// </summary>
        String SerialNumber { get; set; }

        /// <summary>
        /// The name of the instrument
        /// </summary>
		String InstrumentName { get; set; }

        /// <summary>
        /// A part number to track modifications form initial instrument
        /// </summary>
        String PartNumber {get; set;}

        /// <summary>
        /// Some instruments can implement a different type of device as NVS
        /// a good example is the Omega, which also stores seroal number in the plate
        /// </summary>
        String ExternalNVSData { get; set; }

        /// <summary>
        /// Determines when the service is due by the time now and instrument next
        /// activation day
        /// </summary>
		DateTime ServiceDue
        {
            // Service due date derived from the current time and the next activation day.
            get;
            set;
        }

        /// <summary>
        /// Gets a handle of the instrument payloads
        /// </summary>
        INVSPayload Payload
        {
            // Payload access; Set and Clear change memory only until Commit is called.
            get;
        }

        /// <summary>
        /// Get NVS Data from the instrument controller
        /// </summary>
        /// <param name="ToGet">The address to read</param>
        /// <returns>The read string data</returns>
		String GetData( NonVolatileStorageID ToGet );

        /// <summary>
        /// Set data to the instrument controller NVS
        /// </summary>
        /// <param name="ToSet">The object SP NVS model to Set</param>
		void SetData( SetNonVolatileStorageData ToSet );

        /// <summary>
        /// The connection parameter that is passed from the instrument to the driver, for GSP devices this is the plateID
        /// which identifies an egg/plate uniquely.
        /// </summary>
        String GspDeviceConnectionString { get; set; }
	}

    /// <summary>
    /// A collection of payloads that an instrument stores data
    /// to old programs with newer software deployments
    /// </summary>
    public interface INVSPayload
    {
        /// <summary>
        /// Clears the instrument non volatile storage
        /// without emitting any commit operation
        /// </summary>
        void Clear();

        /// <summary>
        /// Sets a product payload in its on memory area without committing.
        /// <see cref="Valvabex.Generics.Business.INVSHandler"/>
        /// </summary>
        void Set<TPayload>( TPayload Payload ) where TPayload: IProduct;

        /// <summary>
        /// Tries to get a product from NVS payload set, if the data can't be
        /// converted into a payload, returns false. It will not attempt to import
        /// so calling code must do it, if said code requires it. <see cref="Valvabex.Generics.Business.INVSHandler"/>
        /// </summary>
        /// <param name="Payload">The payload returned</param>
        Boolean Get<TPayload>( out TPayload Payload ) where TPayload: IProduct;

        /// <summary>
        /// Will get the payload from NVS paying as a side effect fetching the
        /// data from the instrument. Returns null if the payload cannot be
        /// retrieved from the NVS. This method will attempt to import data in payload.
        /// </summary>
        TPayload Get<TPayload>() where TPayload: IProduct;

        /// <summary>
        /// Collects the data that represents the payload
        /// </summary>
        String Data
        {
            // Raw data, CRC and page count describe the stored payload.
            get;
        }

        /// <summary>
        /// Collects the CRC associated with the payload
        /// </summary>
        UInt32 PayloadCRC
        {
            get;
        }

        /// <summary>
        /// Collects the count of pages to use to determine instrument
        /// interactions for this payload
        /// </summary>
        Int32 PayloadPageCount
        {
            get;
        }

        /// <summary>
        /// Refresh the payload object from instrument NVS
        /// </summary>
        /// <typeparam name="TPayload">The type fo the payload data to Refresh</typeparam>
        /// <param name="Payload">The payload container to create standard data in</param>
        ProductDeviation Refresh<TPayload>( ref TPayload Payload ) where TPayload: IProduct;

        /// <summary>
        /// Imports payload data from NVS with some degree of success.
        /// </summary>
        ProductDeviation Import();

        /// <summary>
        /// Commits the payload head to NVS
        /// </summary>
        void Commit();
    }
}

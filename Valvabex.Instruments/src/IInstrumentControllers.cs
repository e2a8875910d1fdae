namespace Valvabex.Instruments
{
    /// <summary>
    /// A collection of objects represents how an instrument
    /// is built as a hardware composite object
    /// </summary>
	public interface IInstrumentControllers
	{
		/// <summary>
		/// Provides a <see cref="IMotionController"/> for for
        /// control motion.
		/// </summary>
		IMotionController Motion
        {
            // Each controller property exposes one hardware part; an instrument may not have every
            // part.
            get;
        }

        /// <summary>
        /// Provides a <see cref="IIOController"/> to be
        /// used for IO control.
        /// </summary>
		IIOController IO
        {
            get;
        }

        /// <summary>
        /// Provides a <see cref="IAcquisitionController"/> that takes readings from an instrument.
        /// </summary>
		IAcquisitionController Acquisition
        {
            get;
        }

        /// <summary>
        /// Provides a <see cref="ISystemController"/> with from the instrument: tells about current levels
        /// and firmware position.
        /// </summary>
		ISystemController Sys
        {
            get;
        }

        /// <summary>
        /// Provides a <see cref="INVSController"/> to handle NVS access.
        /// </summary>
		INVSController NVS
        {
            // Non-volatile storage access, including serial number and payloads.
            get;
        }

        /// <summary>
        /// Provides a <see cref="ISIDController"/> that reports about single-wire bus protocol
        /// devices
        /// </summary>
		ISIDController SID
        {
            get;
        }

        /// <summary>
        /// Provides a <see cref="IRFIDController"/> that abstract handling of an RFID reader.
        /// </summary>
		IRFIDController RFID
        {
            get;
        }

        /// <summary>
        /// Provides a <see cref="IBarcodeController"/> to reads barcodes
        /// </summary>
		IBarcodeController Barcode
        {
            get;
        }

        /// <summary>
        /// Will return an object to collecto peripherals through u(driven)
        /// serial bus
        /// </summary>
        IPeripheralController Peripheral
        {
            // Peripherals reached over the serial bus, indexed by peripheral ID.
            get;
        }

        /// <summary>
        /// Will return a machine vision controller to
        /// handle machine vision submodule commands.
        /// </summary>
        IMachineVisionController MachineVision
        {
            get;
        }
    }
}

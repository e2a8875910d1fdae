namespace Valvabex.Generics.Imaging
{
    /// <summary>
    /// Exception codes indicating capture device failures
    /// (initialization failure, general failure or timeout)
    /// </summary>
    public enum CaptureDeviceExceptionCode
    {
        /// <summary>
        /// The codes are negative, and the IPC master attaches them by name as strings.
        /// </summary>
        CaptureDeviceInitializationFailure = -1000,
        CaptureDeviceFailure = -1001,
        CaptureDeviceTimeout = -1002
    }
}

namespace Valvabex.Generics.Imaging.Interfaces
{
    /// <summary>
    /// A capture to run: the device configuration together with the exposure.
    /// </summary>
    public interface ICaptureDeviceRequest : ICaptureDeviceConfiguration, IExposureStreaming
    {
    }
}

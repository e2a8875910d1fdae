namespace Valvabex.Generics.Imaging.Interfaces
{
    public interface IExposureStreaming : IExposure
    {
        /// <summary>
        /// How many of each exposure to capture
        /// </summary>
        int FrameCount { get; set; }
    }
}

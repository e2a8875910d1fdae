using System;

namespace Valvabex.Generics.Imaging.Interfaces
{
    public interface IExposure
    {
        /// <summary>
        /// How long for each sample exposure
        /// </summary>
        TimeSpan Duration { get; set; }

        /// <summary>
        /// How long between each sample exposure
        /// </summary>
        TimeSpan Interval { get; set; }
    }
}

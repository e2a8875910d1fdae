/*
 * Timing of a streamed capture with a readable summary: 100 ms, 1 s and 5 frames give "duration
 * 00:00:00.1000000, interval 00:00:01, 5 frame(s)".
 */
using System;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging
{
    /// <summary>
    /// FrameCount exposures of Duration each, Interval apart.
    /// </summary>
    public class ExposureStreaming : IExposureStreaming
    {
        public TimeSpan Duration { get; set; }

        public TimeSpan Interval { get; set; }

        public int FrameCount { get; set; }

        public override string ToString()
        {
            return string.Format("duration {0}, interval {1}, {2} frame(s)", Duration, Interval, FrameCount);
        }
    }
}

/*
 * Tracks a step count and a running time. Both are reset to zero by Initialize, which the
 * constructor calls. Copy takes both values from another instance, and IsValid requires at least
 * one step.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
    [DataContract]
    public class ProfiledMetrics : IInitializable
    {
        public ProfiledMetrics()
        {
            Initialize();
        }

        [DataMember]
        public int StepCount { get; set; }

        /// <summary>
        /// Fixed thresholds shared by all instances; as static members they are not serialized.
        /// </summary>
        public static TimeSpan MinimalStepTime { get { return TimeSpan.FromMilliseconds(500); } }
        public static TimeSpan IndefinitePauseStepTime { get { return TimeSpan.FromMinutes(3); } }

        [DataMember]
        public TimeSpan RunningTime { get; set; }

        public void Initialize()
        {
            StepCount = 0;
            RunningTime = TimeSpan.FromSeconds(0);
        }

        public void Copy(ProfiledMetrics Other)
        {
            StepCount = Other.StepCount;
            RunningTime = Other.RunningTime;
        }

        public bool IsValid
        {
            get { return StepCount > 0; }
        }

    }
}

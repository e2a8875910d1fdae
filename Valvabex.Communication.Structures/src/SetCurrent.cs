using System.Collections.Generic;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Motor current of the controller, "sC&lt;level&gt;[A&lt;current&gt;][B&lt;axis&gt;]": a preset
    /// level, a level with its current from the presets, or a custom current (level Current) for one
    /// axis.
    /// </summary>
    public class SetCurrent : Operation
    {
        /// <summary>
        /// Current levels; the numbers are what the controller receives. Unchanged (0) leaves the
        /// current as it is.
        /// </summary>
        public enum Level
        {
            Unchanged = 0,
            Speed_0 = 1,
            Idle = 2,
            Low = 3,
            Normal = 4,
            Run = 5,
            Current = 6,
            Speed_1500to5000 = 7,
            Speed_5000to20000 = 8,
            Speed_20000 = 9,
            Low_Current = 10,
            messageCurrentLevelLow = 11,
            Speed_Around30000 = 12,
        }

        public SetCurrent(Level level)
        {
            sq0 = FirmwareCommand + (int)level;
            go = 1;
        }

        /// <summary>
        /// The level's current from the presets is sent with it when the presets hold one.
        /// </summary>
        public SetCurrent(Level level, CurrentLevelPresets presets)
            : this(level)
        {
            if (presets != null && presets.ContainsKey(level))
                sq0 += "A" + presets[level];
        }

        public SetCurrent(int current, int axisId)
        {
            sq0 = FirmwareCommand + (int)Level.Current + "A" + current + "B" + axisId;
            go = 1;
        }

        public const string FirmwareCommand = "sC";
    }

    /// <summary>
    /// Current of each level.
    /// </summary>
    public class CurrentLevelPresets : Dictionary<SetCurrent.Level, int>
    {
    }

    /// <summary>
    /// Puts one axis to sleep by idling its motor current.
    /// </summary>
    public class SleepMotionAxis : Operation
    {
        public SleepMotionAxis(int axisId)
        {
            sq0 = SetCurrent.FirmwareCommand + (int)SetCurrent.Level.Idle + "B" + axisId;
            go = 1;
        }
    }
}

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Configuration class for the instrument. Members are to be structured in a 1:1 match with the appSettings configuration file
    /// </summary>
    [Contains(Key = "DoorInterlockDisabled", Type = typeof(bool), Optional = true)]
    [Contains(Key = "TouchSensorInterlockDisabled", Type = typeof(bool), Optional = true)]
    public class AresInstrumentConfig : ParameterList
    {
        /// <summary>
        /// Looks up a boolean setting by key. A key that is missing yields false, whatever Default
        /// is passed.
        /// </summary>
        private bool FetchBooleanByKeyDefaultedTo(string Key, bool Default = false)
        {
            if (!TryGetValue(Key, out IParameter Source)) return false;
            return Source.AsBoolean;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AresInstrumentConfig"/> class.
        /// </summary>
        public AresInstrumentConfig()
        {
            // Both interlock flags are seeded as false so that a configuration file that omits
            // them leaves the interlocks enabled.
            Parameter DoorInterlockDisabled = new Parameter()
            {
                Name = "DoorInterlockDisabled",
                Value = false
            };

            Parameter TouchSensorInterlockDisabled = new Parameter()
            {
                Name = "TouchSensorInterlockDisabled",
                Value = false
            };

            // These entries are added before any configuration is retrieved into this list, so
            // retrieved values can override them.
            Add(DoorInterlockDisabled);
            Add(TouchSensorInterlockDisabled);
        }

        /// <summary>
        /// 'DoorInterlockDisabled'.
        /// </summary>
        public bool IsDoorInterlockDisabled
        {
            get { return FetchBooleanByKeyDefaultedTo("DoorInterlockDisabled"); }
        }

        public bool IsTouchSensorInterlockDisabled
        {
            get { return FetchBooleanByKeyDefaultedTo("TouchSensorInterlockDisabled"); }
        }
    }
}

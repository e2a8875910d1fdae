/*
 * Holds optional motion settings for an axis as named parameters and translates between those
 * names and single-letter firmware keys. Two static dictionaries, filled once in the static
 * constructor, map each letter to a name and each name back to its letter. Motion reads the
 * name-to-letter map to encode a command, and Merge uses the letter-to-name map to decode values
 * reported by firmware. Constructors chain from fewest to most arguments, and the Set methods
 * return the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Communication.Structures
{
    [Contains(Key = "SyncDivider", Type = typeof(byte), Optional = true)]
    [Contains(Key = "Speed", Type = typeof(int), Optional = true)]
    [Contains(Key = "TargetPosition", Type = typeof(int), Optional = true)]
    [Contains(Key = "SpeedChangedPosition", Type = typeof(int), Optional = true)]
    [Contains(Key = "SpeedChangedTo", Type = typeof(int), Optional = true)]
    [Contains(Key = "Acceleration", Type = typeof(int), Optional = true)]
    [Contains(Key = "ReferenceErrorMargin", Type = typeof(byte), Optional = true)]
    [Contains(Key = "CurrentPosition", Type = typeof(int), Optional = true)]
    [Contains(Key = "ReferencePosition", Type = typeof(int), Optional = true)]
    [Contains(Key = "Control", Type = typeof(int), Optional = true)]
    [Contains(Key = "Backlash", Type = typeof(int), Optional = true)]
    [Contains(Key = "MinimumSpeed", Type = typeof(int), Optional = true)]
    [Contains(Key = "UnderrunThreshold", Type = typeof(int), Optional = true)]
    public class MotionParameters : ParameterList
    {
        #region maps
        /// <summary>
        /// Shared by all instances. Both maps must stay exact inverses, which RegisterMap keeps by
        /// adding to both at once.
        /// </summary>
        internal static Dictionary<char, string> FWtoParamMap;
        internal static Dictionary<string, char> ParamMaptoFW;
        /// <summary>
        /// Dictionary.Add throws on a repeated letter or name, so a duplicate registration fails
        /// the static constructor and with it any use of the class.
        /// </summary>
        private static void RegisterMap(char FW, string Name)
        {
            FWtoParamMap.Add(FW, Name);
            ParamMaptoFW.Add(Name, FW);
        }

        static MotionParameters()
        {
            FWtoParamMap = new Dictionary<char, string>();
            ParamMaptoFW = new Dictionary<string, char>();
            RegisterMap('A', "SyncDivider");
            RegisterMap('B', "Speed");
            RegisterMap('C', "TargetPosition");
            RegisterMap('D', "SpeedChangedPosition");
            RegisterMap('E', "SpeedChangedTo");
            RegisterMap('F', "Acceleration");
            RegisterMap('G', "ReferenceErrorMargin");
            RegisterMap('H', "CurrentPosition");
            RegisterMap('I', "ReferencePosition");
            RegisterMap('J', "Control");
            RegisterMap('K', "Backlash");
            RegisterMap('M', "MinimumSpeed");
            RegisterMap('N', "UnderrunThreshold");
        }
        #endregion

        public MotionParameters()
            : base()
        { }

        public MotionParameters(ParameterList Parameters)
            : this()
        {
            this.Merge(Parameters);
        }

        public MotionParameters(int TargetPosition)
            : this()
        {
            this.AddOrReplace(new Parameter() { Name = "TargetPosition", Value = TargetPosition });
        }

        /// <summary>
        /// A Speed of 0 is left out entirely rather than stored, so Motion emits no B entry for it.
        /// </summary>
        public MotionParameters(int TargetPosition, int Speed)
            : this(TargetPosition)
        {
            if (Speed != 0)
                this.AddOrReplace(new Parameter() { Name = "Speed", Value = Speed });
        }

        public MotionParameters(int CurrentPosition, int TargetPosition, int Speed)
            : this(TargetPosition, Speed)
        {
            this.AddOrReplace(new Parameter() { Name = "CurrentPosition", Value = CurrentPosition });
        }

        /// <summary>
        /// Chains through the three-, two- and one-argument constructors first, so a Speed of 0 is
        /// still omitted here. ReferenceErrorMargin, SpeedChangedPosition, SpeedChangedTo and
        /// UnderrunThreshold are not set by this constructor.
        /// </summary>
        public MotionParameters(byte SyncDivider, int Speed, int Acceleration,
            int CurrentPosition, int TargetPosition, int ReferencePosition, int Control, int Backlash, int MinimumSpeed)
            : this(CurrentPosition, TargetPosition, Speed)
        {

            this.AddOrReplace(new Parameter() { Name = "SyncDivider", Value = SyncDivider });
            this.AddOrReplace(new Parameter() { Name = "Acceleration", Value = Acceleration });

            this.AddOrReplace(new Parameter() { Name = "Control", Value = Control });
            this.AddOrReplace(new Parameter() { Name = "Backlash", Value = Backlash });
            this.AddOrReplace(new Parameter() { Name = "MinimumSpeed", Value = MinimumSpeed });
            this.SetReferencePosition(ReferencePosition);
        }

        public MotionParameters SetUnderrunThreshold(int UnderrunThreshold)
        {
            AddOrReplace(new Parameter() { Name = "UnderrunThreshold", Value = UnderrunThreshold });
            return this;
        }

        public MotionParameters SetReferencePosition(int ReferencePoint)
        {
            AddOrReplace(new Parameter() { Name = "ReferencePosition", Value = ReferencePoint });
            return this;
        }

        public MotionParameters SetReferenceErrorMargin(byte ReferenceErrorMargin)
        {
            AddOrReplace(new Parameter() { Name = "ReferenceErrorMargin", Value = ReferenceErrorMargin});
            return this;
        }

        public MotionParameters SetAcceleration(int Acceleration)
        {
            AddOrReplace(new Parameter() { Name = "Acceleration", Value = Acceleration });
            return this;
        }

        /// <summary>
        /// Each entry is one letter followed by a decimal integer: "C1200" sets TargetPosition to
        /// 1200 and "B-5" sets Speed to -5. An unknown letter, an empty entry, a non-numeric or
        /// out-of-range value, or a null list all throw inside the try and surface as an
        /// ArgumentException. Entries processed before the failing one stay applied.
        /// </summary>
        public void Merge(List<string> FirmwareParameters)
        {
            try
            {
                foreach (string fwKeyValue in FirmwareParameters) //errors are handled by callers
                {
                    string key = FWtoParamMap[fwKeyValue[0]];
                    int val = Convert.ToInt32(fwKeyValue.Remove(0, 1));

                    AddOrReplace(new Parameter() { Name = key, Value = val });
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid firmware parameter collection", ex);
            }
        }

        /// <summary>
        /// Gives instance-level access to the shared static name-to-letter map.
        /// </summary>
        internal Dictionary<string, char> ParameterMapToFW
        {
            get
            {
                return ParamMaptoFW;
            }
        }
    }
}

/*
 * Holds the orbital shake inputs as named parameter lists: one setting of seven values, numbered
 * stages of time and speed, and a container that pairs a setting with its stage list. The setting
 * and the stage each keep static letter maps built the same way as those of MotionParameters.
 * OperationOrbitalShakeParam encodes a setting through its map, while OperationOrbitalShakeStaging
 * reads the stage values by name and writes its own T and S letters.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Communication.Structures
{
    [Contains(Key = "SinAxis", Type = typeof(uint))]
    [Contains(Key = "SinAxisAmplitude", Type = typeof(int))]
    [Contains(Key = "CosineAxis", Type = typeof(uint))]
    [Contains(Key = "CosineAxisAmplitude", Type = typeof(int))]
    [Contains(Key = "LinearSegments", Type = typeof(int))]
    [Contains(Key = "AngularSpeed", Type = typeof(int))]
    [Contains(Key = "RevolutionsForAcceleration", Type = typeof(int))]

    public class OrbitalShakeSetting : ParameterList
    {
        #region maps
        internal static Dictionary<char, string> FWtoParamMap;
        internal static Dictionary<string, char> ParamMaptoFW;
        private static void RegisterMap(char FW, string Name)
        {
            FWtoParamMap.Add(FW, Name);
            ParamMaptoFW.Add(Name, FW);
        }


        /// <summary>
        /// All seven setting names are registered, so every value the constructor adds gets
        /// encoded.
        /// </summary>
        static OrbitalShakeSetting()
        {
            FWtoParamMap = new Dictionary<char, string>();
            ParamMaptoFW = new Dictionary<string, char>();

            RegisterMap('A', "SinAxis");
            RegisterMap('B', "SinAxisAmplitude");
            RegisterMap('C', "CosineAxis");
            RegisterMap('D', "CosineAxisAmplitude");
            RegisterMap('E', "LinearSegments");
            RegisterMap('F', "AngularSpeed");
            RegisterMap('G', "RevolutionsForAcceleration");

           
        }
        #endregion

        /// <summary>
        /// All seven values are added with Add, and Validate runs before the constructor returns.
        /// </summary>
        public OrbitalShakeSetting(uint sinAxis, int sinAxisAmplitude, uint cosineAxis, int cosineAxisAmplitude,
            int linearSegment, int angularSpeed, int revolution)
        {

            Add(new Parameter() { Name = "SinAxis", Value = sinAxis });
            Add(new Parameter() { Name = "SinAxisAmplitude", Value = sinAxisAmplitude });
            Add(new Parameter() { Name = "CosineAxis", Value = cosineAxis });
            Add(new Parameter() { Name = "CosineAxisAmplitude", Value = cosineAxisAmplitude });
            Add(new Parameter() { Name = "LinearSegments", Value = linearSegment });
            Add(new Parameter() { Name = "AngularSpeed", Value = angularSpeed });
            Add(new Parameter() { Name = "RevolutionsForAcceleration", Value = revolution });

            Validate();
        }

        /// <summary>
        /// Gives instance-level access to the shared static map; OperationOrbitalShakeParam uses
        /// it.
        /// </summary>
        internal Dictionary<string, char> ParameterMapToFW
        {
            get
            {
                return ParamMaptoFW;
            }
        }
      
    }

     [Contains(Key = "StageNumber", Type = typeof(uint))]
     [Contains(Key = "ShakeTime", Type = typeof(int))]
     [Contains(Key = "ShakeSpeed", Type = typeof(int))]

    public class OrbitalShakeStage : ParameterList
    {
        #region maps
        internal static Dictionary<char, string> FWtoParamMap;
        internal static Dictionary<string, char> ParamMaptoFW;
        private static void RegisterMap(char FW, string Name)
        {
            FWtoParamMap.Add(FW, Name);
            ParamMaptoFW.Add(Name, FW);
        }


        /// <summary>
        /// Only ShakeTime and ShakeSpeed have letters. StageNumber has none and is written by the
        /// staging builder right after its own mE prefix.
        /// </summary>
        static OrbitalShakeStage()
        {
            FWtoParamMap = new Dictionary<char, string>();
            ParamMaptoFW = new Dictionary<string, char>();

            RegisterMap('T', "ShakeTime");
            RegisterMap('S', "ShakeSpeed");
        }
        #endregion
        public OrbitalShakeStage(uint stageNumber, int shakeTime, int shakeSpeed)
        {
            Add(new Parameter() { Name = "StageNumber", Value = stageNumber });
            Add(new Parameter() { Name = "ShakeTime", Value = shakeTime });
            // Speed is scaled by 10/60, multiplying first and then using integer division: 120
            // becomes 1200/60 = 20, and 5 becomes 50/60 = 0.
            Add(new Parameter() { Name = "ShakeSpeed", Value = shakeSpeed*10/60 });
        }

  

        internal Dictionary<string, char> ParameterMapToFW
        {
            get
            {
                return ParamMaptoFW;
            }
        }
    }


    /// <summary>
    /// Both entries are required; OperationOrbitalShake reads them back by these exact key names
    /// and types.
    /// </summary>
    [Contains(Key = "OrbitalShakeSetting", Type = typeof(OrbitalShakeSetting))]
    [Contains(Key = "OrbitalShakeStages", Type = typeof(List<OrbitalShakeStage>))]
    public class OrbitalShakeParameters : ParameterList
    {
        public OrbitalShakeParameters(OrbitalShakeSetting orbitalShakeSetting, List<OrbitalShakeStage> orbitalShakeStages)
        {
            Add(new Parameter() { Name = "OrbitalShakeSetting", Value = orbitalShakeSetting});
            Add(new Parameter() { Name = "OrbitalShakeStages", Value = orbitalShakeStages });
            Validate();
        }

    }
}

/*
 * Parses and formats the mE orbital shake stage command: a stage number followed by one or more
 * lettered values. TryParse fills StageNumber and Param, and the simulator's shake action reads T
 * from Param. ToString instead builds the text from Parameters through its ParameterMapToFW
 * letters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class OrbitalShakeStagingCommand : Command
    {
        #region Member variables

        Dictionary<string, int> param 
            = new Dictionary<string, int>();
        #endregion

        #region Public Properties and Methods

        public int StageNumber { get; set; }
        public OrbitalShakeStage Parameters { get; set; }
        public Dictionary<string, int> Param { get { return param; } }

        public override string RegularExpressionPattern
        {
            get { return @"^mE(\d+)([A-Z]\d+)+$"; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            char ParameterCommandValue;

            sb.AppendFormat("mE{0}",StageNumber);
            // Parameters must be set first, since TryParse does not fill it.
            foreach (Parameter parameter in Parameters.Values)
            {
                if (Parameters.ParameterMapToFW.TryGetValue(parameter.Name,out ParameterCommandValue))
                {
                    sb.Append(ParameterCommandValue);
                    sb.Append(parameter.Value);
                }
            }

            return sb.ToString();
        }

        public override bool TryParse(string ToParse)
        {
            Match match;
            if (!this.TryMatch(ToParse, out match))
                return false;

            // Example: mE2T30 gives stage 2 and Param T = 30, which CommandOrbitalShakeAction adds
            // to its pending shake time in seconds.
            StageNumber = int.Parse(match.Groups[1].Value);
            foreach (Capture capture in match.Groups[2].Captures)
            {
                string code = capture.Value.Substring(0, 1);
                int data = int.Parse(capture.Value.Substring(1));

                // A repeated letter makes Add throw ArgumentException.
                this.Param.Add(code, data);
            }
            return true;
        }

        public override void Validate()
        {
        }
        #endregion
    }
}

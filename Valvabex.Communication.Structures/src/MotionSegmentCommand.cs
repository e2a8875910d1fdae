/*
 * Motion segment command for one axis, written as mB{axis} followed by letter-value pairs.
 * ToString builds the pairs from Parameters, keeping only parameters whose name has a letter in
 * ParameterMapToFW. TryParse stores parsed pairs in the separate Param dictionary, keyed by
 * letter. Because the two directions use different stores, parsing text does not change what
 * ToString writes.
 */
namespace Valvabex.Communication.Structures
{
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Linq;

    using Valvabex.Generics;

    public class MotionSegmentCommand : Command
    {
        #region Methods

        public override string ToString()
        {
            StringBuilder resultBuffer = new StringBuilder();
            resultBuffer.AppendFormat("mB{0}", this.Axis);

            // Parameters is never assigned in this class, so it must be set before ToString is
            // called.
            foreach (Parameter parameter in Parameters.Values)
            {
                char motionChar;
                // Parameters whose name has no letter in the map are skipped without notice; AsInt
                // gives the number written after the letter.
                if (Parameters.ParameterMapToFW.TryGetValue(parameter.Name, out motionChar))
                {
                    resultBuffer.Append(motionChar);
                    resultBuffer.Append(parameter.AsInt);
                }
            }

            return resultBuffer.ToString();
        }

        public override string RegularExpressionPattern
        {
            // Each pair is one uppercase letter and an optionally negative number, e.g.
            // mB2A100C-50 gives axis 2 with A=100 and C=-50.
            get { return @"^mB(\d+)([A-Z]-?\d+)*$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            this.Axis = int.Parse(matchAttempt.Groups[1].Value);

            // Clear existing params
            this.Param.Clear();

            foreach (Capture capture in matchAttempt.Groups[2].Captures)
            {
                string parArg = capture.Value.Substring(0, 1);
                int parValue = int.Parse(capture.Value.Substring(1));

                // Param was cleared above, so a duplicate can only come from the same text:
                // mB0A1A2 makes Dictionary.Add throw ArgumentException instead of TryParse
                // returning false.
                this.Param.Add(parArg, parValue);                
            }

            return true;
        }

        public override void Validate()
        {
            throw new System.NotImplementedException();
        }

        #endregion

        #region Properties
        public int Axis { get; set; }

        public MotionParameters Parameters { get; set; }

        /// <summary>
        /// Filled only by TryParse and exposed without a setter through Param.
        /// </summary>
        private Dictionary<string, int> param = new Dictionary<string, int>();

        public Dictionary<string, int> Param
        {
            get { return param; }
        }

        #endregion
    }
}

/*
 * Reads a machine-vision reply of the form sV{index}/{value} into MachineVisionIndex and Value.
 */
using System;

using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class ResultBufferMachineVisionDataParser : ResultBufferParser
    {
        public ResultBufferMachineVisionDataParser()
            : base(ResultBufferParserType.MachineVision)
        {
        }

        public int MachineVisionIndex
        {
            get;
            protected set;
        }

        public int Label
        {
            get;
            protected set;
        }

        public string Value
        {
            get;
            protected set;
        }

        public override string RegularExpressionPattern
        {
            // The lazy first alternative is stretched by $ to the rest of the line, so any text
            // without a line break is accepted as the value; sV2/OK 12 gives index 2 and value OK
            // 12.
            get { return @"^sV(\d+)/(.*?|[A-Za-z0-9\.?\d*\/\+_\-\`@]*)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }

            MachineVisionIndex = Convert.ToInt32(MatchAttempt.Groups[1].Value);
            Value = MatchAttempt.Groups[2].Value;

            return true;
        }
    }
}

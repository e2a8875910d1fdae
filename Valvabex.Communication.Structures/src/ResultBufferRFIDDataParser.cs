/*
 * Reads an RFID reply, sR{index} with an optional address part and then /{value}, into RFIDIndex,
 * RFIDAddress and Value.
 */
using System;

using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class ResultBufferRFIDDataParser : ResultBufferParser
    {
        public ResultBufferRFIDDataParser()
            : base(ResultBufferParserType.RFID)
        {
        }

        public int RFIDIndex
        {
            get;
            protected set;
        }

        public string RFIDAddress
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
            // The address part is R3 followed by one or more of 1 to 5 or f; without it
            // RFIDAddress is empty. sR0R31/abc gives index 0, address R31 and value abc.
            get { return @"^sR(\d+)(R3[12345f]+)?/(.*)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }

            RFIDIndex = Convert.ToInt32(MatchAttempt.Groups[1].Value);
            RFIDAddress = MatchAttempt.Groups[2].Value;
            Value = MatchAttempt.Groups[3].Value;

            return true;
        }
    }
}

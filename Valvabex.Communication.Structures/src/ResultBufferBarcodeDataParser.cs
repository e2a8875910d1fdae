/*
 * Parses a barcode reply line of the form sS{index}A{label}/{value} into BarcodeIndex, Label and
 * Value, reading the groups from MatchAttempt once base.TryParse has succeeded.
 */
using System;

using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class ResultBufferBarcodeDataParser : ResultBufferParser
    {
        public ResultBufferBarcodeDataParser()
            : base(ResultBufferParserType.Barcode)
        {
        }

        public int BarcodeIndex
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
            // The value may be empty and may hold letters, digits and / + _ - { ' : }; sS1A7/AB-12
            // gives index 1, label 7 and value AB-12.
            get { return @"^sS(\d+)A(\d+)/([A-Za-z0-9\/\+_\-{':}]*)$"; }
        }

        public override bool TryParse(string ToParse)
        {
            if (!base.TryParse(ToParse))
            {
                return false;
            }

            // The groups hold only digits here, but values beyond the int range make
            // Convert.ToInt32 throw OverflowException.
            BarcodeIndex = Convert.ToInt32(MatchAttempt.Groups[1].Value);
            Label = Convert.ToInt32(MatchAttempt.Groups[2].Value);
            Value = MatchAttempt.Groups[3].Value;

            return true;
        }
    }
}

/*
 * Parameter list of product signatures with typed accessors for the Info, Firmware and Calibration
 * numbers. Each accessor reads 0 when its key is missing. CompareTo checks this list against
 * another and sets one ProductDeviation flag per differing signature. It also sets NonPlatform
 * when any other parameter is missing from either side or differs in its string form.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Products
{
    [CollectionDataContract(Namespace="")]
    [Contains(Key = "Info", Type=typeof(uint), Optional=true)]
    [Contains(Key = "Firmware", Type=typeof(uint), Optional=true)]
    [Contains(Key = "Calibration", Type=typeof(uint), Optional=true)]
    public class ProductSignatures : ParameterList
    {
        public uint Info
        {
            // A missing key reads as 0, which CompareTo treats as "not set" for Info and Firmware.
            get { return (ContainsKey("Info")) ? this["Info"].AsValueTypeOf<uint>() : 0; }
            set { AddAsParameter("Info", value); }
        }
        public uint Firmware
        {
            get { return (ContainsKey("Firmware")) ? this["Firmware"].AsValueTypeOf<uint>() : 0; }
            set { AddAsParameter("Firmware", value); }
        }
        public uint Calibration
        {
            get { return (ContainsKey("Calibration")) ? this["Calibration"].AsValueTypeOf<uint>() : 0; }
            set { AddAsParameter("Calibration", value); }
        }

        public ProductDeviation CompareTo(ProductSignatures Other)
        {
            ProductDeviation deviation = ProductDeviation.Identical;

            // A difference counts only when this side is non-zero. With this.Info 0 and Other.Info
            // 5 no flag is set; with this.Firmware 3 and Other.Firmware 4, Firmware is set.
            if (Info != Other.Info && Info != 0)
                deviation |= ProductDeviation.Info;

            if (Firmware != Other.Firmware && Firmware != 0)
                deviation |= ProductDeviation.Firmware;

            // Unlike Info and Firmware, any Calibration difference counts, including when this
            // side is 0.
            if (Calibration != Other.Calibration)
                deviation |= ProductDeviation.Calibration;

            // This pass catches parameters that this list has but Other lacks or holds with
            // different text. One mismatch sets NonPlatform and ends the pass.
            foreach (var param in Values)  // this is comparing other
            {
                if (param.Name == "Info" || param.Name == "Firmware"
                    || param.Name == "Calibration")
                    continue;

                IParameter theother;

                if (!Other.TryGetValue(param.Name, out theother) || theother.AsString != param.AsString)
                {
                    deviation |= ProductDeviation.NonPlatform;
                    break;
                }
            }

            // The reverse pass catches parameters found only in Other, which the first pass cannot
            // see.
            foreach (var theother in Other.Values)
            {
                if (theother.Name == "Info" || theother.Name == "Firmware"
                    || theother.Name == "Calibration")
                    continue;

                IParameter param;

                if (!TryGetValue(theother.Name, out param) || param.AsString != theother.AsString)
                {
                    deviation |= ProductDeviation.NonPlatform;
                    break;
                }
            }
            return deviation;
        }
    }
}

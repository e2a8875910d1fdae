/*
 * A temperature stored in Celsius that only its factory methods can set, with Fahrenheit and
 * scaled integer voltage conversions.
 */
using System;

namespace Valvabex.Generics.Business
{
    public class Temperature : ValueObject<Temperature>
    {

        private Temperature()
        {
        }

        //Well, you can create your factory methods: 

        public static Temperature FromF(double tempInF)
        {
            return new Temperature { InC = (tempInF - 32) * (5d / 9) };
        }

        public static Temperature FromVoltage(int voltage, double scalingInF, double divider = 1)
        {
            // Voltage divided by scaling and divider is read as Fahrenheit: 1000 with scaling 10
            // and divider 2 gives 50°F, which is 10°C. ToVoltage multiplies back, giving 1000
            // again up to rounding.
            return Temperature.FromF( voltage/scalingInF / divider );
        }

        public static Temperature FromC(double tempInC)
        {
            return new Temperature { InC = tempInC  };
        }        

        public double InC { get; private set; }

        public double InF { get { return InC * 1.8d + 32; } }

        public int ToVoltage(double scalingInF, double divider = 1)
        {
            return (int)System.Math.Round(InF * scalingInF * divider);    
        }
    }
}

/*
 * Polynomial fit of degree 5 by default whose D, E and F read coefficients 3, 4 and 5; if the list
 * holds fewer than six entries, reading F throws ArgumentOutOfRangeException. Evaluation is passed
 * unchanged to PolynomialFit.
 */
#region


#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    public class QuinticCurve : PolynomialFit
    {
        public QuinticCurve(double[] xdata, double[] ydata, int degree = 5)
            : base(xdata, ydata, degree) {}

        public double D
        {
            get { return Coefficients[3]; }
        }

        public double E
        {
            get { return Coefficients[4]; }
        }

        public double F
        {
            get { return Coefficients[5]; }
        }

        public override double YatX(double x)
        {
            return base.YatX(x);
        }

        public override double XatY(double y)
        {
            return base.XatY(y);
        }
    }
}

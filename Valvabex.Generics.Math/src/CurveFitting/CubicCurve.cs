namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   y = a*x^3 + b*x^2 + c*x + d, coefficients lowest power first.
    /// </summary>
    public class CubicCurve : PolynomialFit
    {
        public CubicCurve(double[] xdata, double[] ydata)
            : base(xdata, ydata, 3) {}

        public override int MinimumRequiredDataCount
        {
            get { return 4; }
        }

        public double D
        {
            get { return Coefficients[3]; }
        }
    }
}

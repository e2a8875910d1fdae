/*
 * Fits curves to data generated from known formulas and checks that each model recovers their
 * parameters. BaseFit.Create picks the model, and the result is cast to that model's type. It also
 * checks IC50 interpolation, the Z′ factor and the minimum number of points.
 */
using System;
using System.Linq;
using Valvabex.Generics.Math.CurveFitting;
using Valvabex.Generics.Math.Extensions;
using Xunit;

namespace Devices.Tests
{
	public class MathTests
	{
		static readonly double[] X = { 1, 2, 3, 4, 5, 6, 7, 8 };

		[Fact]
		public void FitsRecoverTheCurvesTheDataCameFrom()
		{
			var linear = (LinearFit)BaseFit.Create(FittingModel.Linear, X, X.Select(x => 2 * x - 3).ToArray());
			Assert.Equal(2, linear.Slope, 6);
			Assert.Equal(-3, linear.Intercept, 6);
			Assert.Equal(1, linear.R2, 6);
			// XatY inverts the line: 2x − 3 = 5 gives x = 4.
			Assert.Equal(4, linear.XatY(5), 6);

			var quadratic = (PolynomialFit)BaseFit.Create(FittingModel.Quadratic, X, X.Select(x => 0.5 * x * x - x + 2).ToArray());
			Assert.Equal(0.5, quadratic.A, 6);
			Assert.Equal(-1, quadratic.B, 6);
			Assert.Equal(2, quadratic.C, 6);
			// 0.5 · 36 − 6 + 2 = 14, so y = 14 maps back to x = 6.
			Assert.Equal(6, quadratic.XatY(14), 4);

			// Data follow y = Bmax·x / (Kd + x) with Bmax 10 and Kd 2.
			var binding = (TwoParameterFit)BaseFit.Create(FittingModel.TwoParameter, X, X.Select(x => 10 * x / (2 + x)).ToArray());
			Assert.Equal(10, binding.Bmax, 3);
			Assert.Equal(2, binding.Kd, 3);

			var doses = new[] { 0.1, 0.3, 1, 3, 10, 30, 100, 300 };
			// A logistic falling from 95 to 5 with midpoint 10 and slope 1.5; its halfway value, 5
			// + 90 / 2 = 50, lies at x = 10.
			var logistic = (FourParameterFit)BaseFit.Create(FittingModel.FourParameterSimple, doses, doses.Select(x => 5 + (95 - 5) / (1 + Math.Pow(x / 10, 1.5))).ToArray());
			Assert.Equal(10, logistic.HalfMaximalConcentration, 2);
			Assert.Equal(95, logistic.Top, 2);
			Assert.Equal(5, logistic.Bottom, 2);
			Assert.Equal(10, logistic.XatY(50), 2);
		}

		[Fact]
		public void IC50AndZPrimeFactor()
		{
			var doses = new[] { 1.0, 2, 4, 8, 16, 32 };
			var response = new[] { 100.0, 90, 70, 40, 20, 10 };
			// Half way between 100 and 10 is 55, between the responses at 4 (70) and 8 (40): 4 + 4 * 15 / 30.
			Assert.Equal(6, MathExtend.IC50Prediction(doses, response), 6);

			var z = new ZPrimeFactor(doses, response, new[] { 19.0, 20, 21 }, new[] { 7.0, 8, 9 });
			// Means 20 and 8 with standard deviation 1 each give 1 − 3 · (1 + 1) / |20 − 8| = 0.5.
			Assert.Equal(0.5, z.ZPrime, 6);
			Assert.Equal(1, z.StdDev1, 6);
		}

		[Fact]
		public void ZPrimeFactorSkipsAMissingReading()
		{
			// Skipping the NaN leaves 19, 20, 21, which gives the same 0.5.
			var z = new ZPrimeFactor(X, X, new[] { 19.0, double.NaN, 20, 21 }, new[] { 7.0, 8, 9 });
			Assert.Equal(0.5, z.ZPrime, 6);
		}

		[Fact]
		public void NonlinearFitR2IsTheCoefficientOfDetermination()
		{
			// Alternating noise of ±0.3 keeps R2 below 1, so the comparison with 1 − SSE / SST
			// tests the formula.
			var y = X.Select((x, i) => 10 * x / (2 + x) + (i % 2 == 0 ? 0.3 : -0.3)).ToArray();
			var fit = (TwoParameterFit)BaseFit.Create(FittingModel.TwoParameter, X, y);
			double mean = y.Average();
			double sse = X.Select((x, i) => Math.Pow(y[i] - fit.YatX(x), 2)).Sum();
			double sst = y.Sum(v => (v - mean) * (v - mean));
			Assert.Equal(1 - sse / sst, fit.R2, 6);
		}

		[Fact]
		public void FourParameterFitNeedsFourPoints()
		{
			// Three points are too few for the four-parameter model, while two points are enough
			// for a line.
			var e = Assert.Throws<ArgumentException>(() => BaseFit.Create(FittingModel.FourParameterSimple, new[] { 1.0, 2, 3 }, new[] { 1.0, 2, 3 }));
			Assert.Equal("xdata", e.ParamName);
			Assert.NotNull(BaseFit.Create(FittingModel.Linear, new[] { 1.0, 2 }, new[] { 1.0, 2 }));
		}
	}
}

// Stands in for CenterSpace NMath Analysis (CenterSpace.NMath.Analysis): only the members Valvabex.Generics.Math
// calls, the work handed on to MathNet.Numerics.
using System;
using System.Linq;
using CenterSpace.NMath.Core;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace CenterSpace.NMath.Analysis
{
	public class OneVariableFunction
	{
		private readonly Func<double, double> function;

		public OneVariableFunction(Func<double, double> function) { this.function = function; }

		public double Evaluate(double x) { return function(x); }

		public static implicit operator OneVariableFunction(Func<double, double> function) { return new OneVariableFunction(function); }

		public static implicit operator Func<double, double>(OneVariableFunction f) { return f.function; }
	}

	public abstract class RootFinderBase
	{
		protected RootFinderBase(double tolerance) { Tolerance = tolerance; }

		public double Tolerance { get; private set; }

		public bool ToleranceMet { get; protected set; }

		/// <summary>Root of f between lower and upper (the interval is widened when it does not bracket one).</summary>
		public double Find(OneVariableFunction f, double lower, double upper)
		{
			try
			{
				double root = MathNet.Numerics.RootFinding.Brent.FindRootExpand(f, lower, upper, Tolerance, 100, 1.6, 50);
				ToleranceMet = true;
				return root;
			}
			catch (Exception ex)
			{
				ToleranceMet = false;
				throw new NMathException("Root not found: " + ex.Message, ex);
			}
		}
	}

	/// <summary>
	/// Both root finders in this stub run Brent's method through Find, whichever class is used; the
	/// real secant and Ridders finders use the secant method and Ridders' method, so the iterations
	/// and the root reached within tolerance can differ.
	/// </summary>
	public class SecantRootFinder : RootFinderBase
	{
		public SecantRootFinder(double tolerance) : base(tolerance) { }
	}

	public class RiddersRootFinder : RootFinderBase
	{
		public RiddersRootFinder(double tolerance) : base(tolerance) { }
	}

	public class LeastSquaresSolution
	{
		internal LeastSquaresSolution(DoubleVector residuals) { Residuals = residuals; }

		public DoubleVector Residuals { get; private set; }
	}

	public class PolynomialLeastSquares
	{
		public PolynomialLeastSquares(int degree, DoubleVector x, DoubleVector y)
		{
			FittedPolynomial = new Polynomial(new DoubleVector(MathNet.Numerics.Fit.Polynomial(x.ToArray(), y.ToArray(), degree)));
			LeastSquaresSolution = new LeastSquaresSolution(y - FittedPolynomial.Evaluate(x));
		}

		public Polynomial FittedPolynomial { get; private set; }

		public LeastSquaresSolution LeastSquaresSolution { get; private set; }
	}

	public interface INonlinearLeastSqMinimizer
	{
		double FinalResidual { get; }

		DoubleVector Minimize(Func<DoubleVector, double, double> f, DoubleVector x, DoubleVector y, DoubleVector start);
	}

	/// <summary>Levenberg-Marquardt; FinalResidual is the 2-norm of the residuals at the solution.</summary>
	public class LevenbergMarquardtMinimizer : INonlinearLeastSqMinimizer
	{
		public double FinalResidual { get; private set; }

		public DoubleVector Minimize(Func<DoubleVector, double, double> f, DoubleVector x, DoubleVector y, DoubleVector start)
		{
			// Parameters the model cannot be evaluated at (NaN) count as a very poor fit, so the minimizer steps back.
			Func<Vector<double>, double, double> modelFunction = (p, xi) =>
			{
				double v = f(new DoubleVector(p.ToArray()), xi);
				return double.IsNaN(v) || double.IsInfinity(v) ? 1e150 : v;
			};
			var model = ObjectiveFunction.NonlinearModel(modelFunction,
				Vector<double>.Build.DenseOfArray(x.ToArray()), Vector<double>.Build.DenseOfArray(y.ToArray()), null, 2);
			var result = new MathNet.Numerics.Optimization.LevenbergMarquardtMinimizer(maximumIterations: 1000)
				.FindMinimum(model, start.ToArray(), null, null, null, null);
			var solution = new DoubleVector(result.MinimizingPoint.ToArray());
			FinalResidual = Math.Sqrt(x.Zip(y, (xi, yi) => yi - f(solution, xi)).Sum(r => r * r));
			return solution;
		}
	}

	public class OneVariableFunctionFitter<M> where M : INonlinearLeastSqMinimizer, new()
	{
		private readonly Func<DoubleVector, double, double> function;

		public OneVariableFunctionFitter(Func<DoubleVector, double, double> function)
		{
			this.function = function;
			Minimizer = new M();
		}

		public M Minimizer { get; private set; }

		public DoubleVector Fit(DoubleVector x, DoubleVector y, DoubleVector start)
		{
			return Minimizer.Minimize(function, x, y, start);
		}
	}

	public static class AnalysisFunctions
	{
		/// <summary>y = p3 + (p0 - p3) / (1 + (x/p2)^p1)</summary>
		public static readonly Func<DoubleVector, double, double> FourParameterLogisticFunc =
			(p, x) => p[3] + (p[0] - p[3]) / (1 + Math.Pow(x / p[2], p[1]));

		/// <summary>y = p0 * e^(p1*x) + p2</summary>
		public static readonly Func<DoubleVector, double, double> ThreeParameterExponentialFunc =
			(p, x) => p[0] * Math.Exp(p[1] * x) + p[2];

		/// <summary>y = p0 * sin(p1*x + p2)</summary>
		public static readonly Func<DoubleVector, double, double> ThreeParameterSineFunc =
			(p, x) => p[0] * Math.Sin(p[1] * x + p[2]);
	}
}

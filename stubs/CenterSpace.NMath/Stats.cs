// Stands in for CenterSpace NMath Stats (CenterSpace.NMath.Stats): only the members Valvabex.Generics.Math calls,
// the work handed on to MathNet.Numerics.
using System.Linq;
using CenterSpace.NMath.Core;

namespace CenterSpace.NMath.Stats
{
	/// <summary>Ordinary least squares; with an intercept, Parameters[0] is the intercept.</summary>
	public class LinearRegression
	{
		public LinearRegression(DoubleMatrix a, DoubleVector obs, bool addIntercept)
		{
			Observations = obs;
			double[][] rows = Enumerable.Range(0, a.Rows).Select(r => a.columns.Select(c => c[r]).ToArray()).ToArray();
			Parameters = new DoubleVector(MathNet.Numerics.Fit.MultiDim(rows, obs.ToArray(), addIntercept));
			int first = addIntercept ? 1 : 0;
			Predicted = new DoubleVector(rows.Select(r => (addIntercept ? Parameters[0] : 0) + r.Select((x, i) => x * Parameters[first + i]).Sum()));
		}

		public DoubleVector Parameters { get; private set; }

		internal DoubleVector Observations { get; private set; }

		internal DoubleVector Predicted { get; private set; }
	}

	public class LinearRegressionAnova
	{
		public LinearRegressionAnova(LinearRegression regression)
		{
			RSquared = MathNet.Numerics.GoodnessOfFit.CoefficientOfDetermination(regression.Predicted, regression.Observations);
		}

		public double RSquared { get; private set; }
	}

	public static class StatsFunctions
	{
		/// <summary>Mean ignoring NaN values.</summary>
		public static double NaNMean(double[] data) { return MathNet.Numerics.Statistics.Statistics.Mean(data.Where(d => !double.IsNaN(d))); }

		/// <summary>Sample standard deviation ignoring NaN values.</summary>
		public static double NaNStandardDeviation(double[] data) { return MathNet.Numerics.Statistics.Statistics.StandardDeviation(data.Where(d => !double.IsNaN(d))); }
	}
}

// Stands in for CenterSpace NMath (CenterSpace.NMath.Core): only the members Valvabex.Generics.Math calls,
// the work handed on to MathNet.Numerics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CenterSpace.NMath.Core
{
	public class NMathException : Exception
	{
		public NMathException(string message, Exception inner = null) : base(message, inner) { }
	}

	public class DoubleVector : IEnumerable<double>
	{
		internal readonly double[] data;

		public DoubleVector(params double[] values) { data = (double[])values.Clone(); }

		public DoubleVector(IEnumerable<double> values) { data = values.ToArray(); }

		public int Length { get { return data.Length; } }

		public double this[int i] { get { return data[i]; } set { data[i] = value; } }

		public double TwoNormSquared() { return data.Sum(v => v * v); }

		public double[] ToArray() { return (double[])data.Clone(); }

		public static DoubleVector operator -(DoubleVector v, double s) { return new DoubleVector(v.data.Select(d => d - s)); }

		/// <summary>
		/// Vectors of different lengths give a result as long as the shorter one in this stub,
		/// unlike NMath, which throws on mismatched lengths.
		/// </summary>
		public static DoubleVector operator -(DoubleVector a, DoubleVector b) { return new DoubleVector(a.data.Zip(b.data, (x, y) => x - y)); }

		public IEnumerator<double> GetEnumerator() { return ((IEnumerable<double>)data).GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return data.GetEnumerator(); }

		public override string ToString() { return "[" + string.Join(",", data) + "]"; }
	}

	/// <summary>Column-major matrix; built from a vector it is one column.</summary>
	public class DoubleMatrix
	{
		internal readonly double[][] columns;

		public DoubleMatrix(DoubleVector column) { columns = new[] { column.ToArray() }; }

		public int Rows { get { return columns[0].Length; } }
	}

	public static class NMathConfiguration
	{
		/// <summary>Selects MathNet's managed provider (the native kernels are not used here).</summary>
		public static void Init() { MathNet.Numerics.Control.UseManaged(); }
	}

	public static class NMathFunctions
	{
		public static double SumOfSquares(DoubleVector v) { return v.TwoNormSquared(); }

		public static double Mean(DoubleVector v) { return MathNet.Numerics.Statistics.Statistics.Mean(v.data); }
	}

	/// <summary>Polynomial with coefficients lowest power first.</summary>
	public class Polynomial
	{
		public Polynomial(DoubleVector coeff) { Coeff = coeff; }

		public DoubleVector Coeff { get; private set; }

		public double Evaluate(double x) { return MathNet.Numerics.Evaluate.Polynomial(x, Coeff.data); }

		public DoubleVector Evaluate(DoubleVector x) { return new DoubleVector(x.data.Select(Evaluate)); }

		public string ToString(string format)
		{
			var terms = new List<string>();
			for (int i = Coeff.Length - 1; i >= 0; i--)
			{
				string c = Coeff[i].ToString(format);
				terms.Add(i == 0 ? c : i == 1 ? c + "x" : c + "x^" + i);
			}
			return string.Join(" + ", terms);
		}

		public override string ToString() { return ToString(null); }
	}
}

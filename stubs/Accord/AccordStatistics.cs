// Stand-in for Accord.NET Accord.Statistics (analyses, contrast functions, linear regression), which NuGet does not
// serve here. Only what src/DT/Proc/Maths uses: principal component analysis on top of the singular value
// decomposition of MathNet.Numerics (centre, optional whitening, Learn/Transform/Revert), FastICA (deflation with the
// log-cosh contrast), the linear map that both Learn, and the analyses that the project only constructs.
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Models.Regression.Linear
{
    /// <summary>y = x W + b, one sample a row.</summary>
    public class MultivariateLinearRegression
    {
        /// <summary>Inputs x outputs.</summary>
        public double[][] Weights { get; set; }
        public double[] Intercepts { get; set; }

        public MultivariateLinearRegression(double[][] weights, double[] intercepts)
        {
            Weights = weights;
            Intercepts = intercepts;
        }

        public double[][] Transform(double[][] input)
        {
            var w = Matrix<double>.Build.DenseOfRowArrays(Weights);
            var y = Matrix<double>.Build.DenseOfRowArrays(input).Multiply(w);
            for (int i = 0; i < y.RowCount; i++)
                for (int j = 0; j < y.ColumnCount; j++)
                    y[i, j] += Intercepts[j];
            return y.ToRowArrays();
        }

        /// <summary>The map back: x = (y - b) W+, W+ the pseudo-inverse of W.</summary>
        public MultivariateLinearRegression Inverse()
        {
            var winv = Matrix<double>.Build.DenseOfRowArrays(Weights).PseudoInverse();
            var b = -Vector<double>.Build.DenseOfArray(Intercepts) * winv;
            return new MultivariateLinearRegression(winv.ToRowArrays(), b.ToArray());
        }
    }
}

namespace Accord.Statistics.Analysis
{
    using Accord.Statistics.Analysis.ContrastFunctions;
    using Accord.Statistics.Models.Regression.Linear;

    public enum PrincipalComponentMethod
    {
        Center
    }

    public enum AnalysisMethod
    {
        Center
    }

    public enum IndependentComponentAlgorithm
    {
        Deflation
    }

    internal static class Data
    {
        /// <summary>Column means, weighted when weights are given.</summary>
        public static double[] Means(double[][] x, double[] weights)
        {
            int d = x[0].Length;
            var m = new double[d];
            double total = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double w = weights == null ? 1 : weights[i];
                total += w;
                for (int j = 0; j < d; j++) m[j] += w * x[i][j];
            }
            for (int j = 0; j < d; j++) m[j] /= total;
            return m;
        }

        /// <summary>The centred samples, each row scaled by the square root of its weight.</summary>
        public static Matrix<double> Centered(double[][] x, double[] means, double[] weights)
        {
            var c = Matrix<double>.Build.DenseOfRowArrays(x);
            for (int i = 0; i < c.RowCount; i++)
            {
                double s = weights == null ? 1 : System.Math.Sqrt(weights[i]);
                for (int j = 0; j < c.ColumnCount; j++) c[i, j] = (c[i, j] - means[j]) * s;
            }
            return c;
        }

        /// <summary>The divisor of the covariance: samples (or total weight) less one.</summary>
        public static double Dof(double[][] x, double[] weights)
        {
            return (weights == null ? x.Length : weights.Sum()) - 1;
        }

        /// <summary>The map x W + b with b = -mean W, so that it centres before it projects.</summary>
        public static MultivariateLinearRegression Map(Matrix<double> w, double[] means)
        {
            var b = -Vector<double>.Build.DenseOfArray(means) * w;
            return new MultivariateLinearRegression(w.ToRowArrays(), b.ToArray());
        }
    }

    /// <summary>Principal components from the SVD of the centred data X = U S V^T: the components are the columns of V.</summary>
    public class PrincipalComponentAnalysis
    {
        public PrincipalComponentMethod Method { get; private set; }
        public bool Whiten { get; set; }
        /// <summary>0 keeps every component.</summary>
        public int NumberOfOutputs { get; set; }
        public double[] Means { get; private set; }
        /// <summary>Variance along each component (S^2 / (n - 1)).</summary>
        public double[] Eigenvalues { get; private set; }
        /// <summary>One component a row.</summary>
        public double[][] ComponentVectors { get; private set; }

        MultivariateLinearRegression map;

        public PrincipalComponentAnalysis(PrincipalComponentMethod method = PrincipalComponentMethod.Center, bool whiten = false, int numberOfOutputs = 0)
        {
            Method = method;
            Whiten = whiten;
            NumberOfOutputs = numberOfOutputs;
        }

        /// <summary>Learns from one sample a row; returns the map from data to component scores.</summary>
        public virtual MultivariateLinearRegression Learn(double[][] x, double[] weights = null)
        {
            Means = Data.Means(x, weights);
            var c = Data.Centered(x, Means, weights);
            var svd = c.Svd(true);
            double dof = System.Math.Max(1, Data.Dof(x, weights));
            int k = System.Math.Min(svd.S.Count, c.ColumnCount);
            if (NumberOfOutputs > 0) k = System.Math.Min(k, NumberOfOutputs);
            var v = svd.VT.Transpose().SubMatrix(0, c.ColumnCount, 0, k);
            Eigenvalues = svd.S.Take(k).Select(s => s * s / dof).ToArray();
            ComponentVectors = v.Transpose().ToRowArrays();
            var w = v.Clone();
            if (Whiten)
                for (int j = 0; j < k; j++)
                    w.SetColumn(j, w.Column(j) / System.Math.Sqrt(Eigenvalues[j]));
            map = Data.Map(w, Means);
            return map;
        }

        public virtual double[][] Transform(double[][] input)
        {
            if (map == null) throw new InvalidOperationException("The analysis has not learned yet.");
            return map.Transform(input);
        }

        /// <summary>From component scores back to the data space (exact when every component is kept).</summary>
        public virtual double[][] Revert(double[][] input)
        {
            if (map == null) throw new InvalidOperationException("The analysis has not learned yet.");
            var v = Matrix<double>.Build.DenseOfRowArrays(ComponentVectors);
            var y = Matrix<double>.Build.DenseOfRowArrays(input);
            if (Whiten)
                for (int j = 0; j < y.ColumnCount; j++)
                    y.SetColumn(j, y.Column(j) * System.Math.Sqrt(Eigenvalues[j]));
            var x = y.Multiply(v);
            for (int i = 0; i < x.RowCount; i++)
                for (int j = 0; j < x.ColumnCount; j++) x[i, j] += Means[j];
            return x.ToRowArrays();
        }
    }

    /// <summary>
    /// FastICA: the centred data are whitened through the eigenvalue decomposition of their covariance, then one
    /// unmixing vector after the other is found by the fixed-point iteration w = E{z g(w'z)} - E{g'(w'z)} w, each kept
    /// orthogonal to those found before (deflation).
    /// </summary>
    public class IndependentComponentAnalysis
    {
        public AnalysisMethod Method { get; private set; }
        public IndependentComponentAlgorithm Algorithm { get; private set; }
        public IContrastFunction Contrast { get; set; } = new Logcosh();
        public int Iterations { get; set; } = 1000;
        public double Tolerance { get; set; } = 1e-6;
        public double[] Means { get; private set; }

        MultivariateLinearRegression demix;

        public IndependentComponentAnalysis(AnalysisMethod method = AnalysisMethod.Center, IndependentComponentAlgorithm algorithm = IndependentComponentAlgorithm.Deflation)
        {
            Method = method;
            Algorithm = algorithm;
        }

        /// <summary>Learns from one sample a row; returns the demixing map from data to sources.</summary>
        public virtual MultivariateLinearRegression Learn(double[][] x, double[] weights = null)
        {
            Means = Data.Means(x, weights);
            var c = Data.Centered(x, Means, weights);
            int n = c.RowCount, d = c.ColumnCount;

            // Whitening: z = xc E D^-1/2 has unit covariance.
            var cov = c.TransposeThisAndMultiply(c) / System.Math.Max(1, Data.Dof(x, weights));
            var evd = cov.Evd(Symmetricity.Symmetric);
            var whiten = Matrix<double>.Build.Dense(d, d);
            for (int j = 0; j < d; j++)
            {
                double ev = evd.EigenValues[j].Real;
                if (ev > 1e-12)
                    whiten.SetColumn(j, evd.EigenVectors.Column(j) / System.Math.Sqrt(ev));
            }
            var z = c.Multiply(whiten);

            var b = Matrix<double>.Build.Dense(d, d);
            var random = new Random(0);
            for (int p = 0; p < d; p++)
            {
                var w = Vector<double>.Build.Dense(d, i => random.NextDouble() - 0.5);
                w = Orthogonalize(w, b, p);
                w = w.Normalize(2);
                for (int iter = 0; iter < Iterations; iter++)
                {
                    var u = z.Multiply(w);
                    var g = u.Map(Contrast.Derivative, MathNet.Numerics.LinearAlgebra.Zeros.Include);
                    double gd = u.Map(Contrast.SecondDerivative, MathNet.Numerics.LinearAlgebra.Zeros.Include).Sum() / n;
                    var wNew = z.TransposeThisAndMultiply(g) / n - gd * w;
                    wNew = Orthogonalize(wNew, b, p).Normalize(2);
                    double conv = System.Math.Abs(System.Math.Abs(wNew.DotProduct(w)) - 1);
                    w = wNew;
                    if (conv < Tolerance) break;
                }
                b.SetRow(p, w);
            }

            demix = Data.Map(whiten.Multiply(b.Transpose()), Means);
            return demix;
        }

        static Vector<double> Orthogonalize(Vector<double> w, Matrix<double> found, int count)
        {
            for (int q = 0; q < count; q++)
            {
                var r = found.Row(q);
                w = w - w.DotProduct(r) * r;
            }
            return w;
        }

        public virtual double[][] Transform(double[][] input)
        {
            if (demix == null) throw new InvalidOperationException("The analysis has not learned yet.");
            return demix.Transform(input);
        }
    }

    /// <summary>Only constructed by the project (DSDescriptiveAnalysis).</summary>
    public class DescriptiveAnalysis
    {
        public string[] ColumnNames { get; set; }

        public DescriptiveAnalysis() { }
        public DescriptiveAnalysis(string[] columnNames) { ColumnNames = columnNames; }
    }

    /// <summary>Only constructed by the project (DSDistributionAnalysis).</summary>
    public class DistributionAnalysis
    {
        public DistributionAnalysis() { }
    }

    /// <summary>Only constructed by the project (DSLinearDiscriminantAnalysis).</summary>
    public class LinearDiscriminantAnalysis
    {
        public LinearDiscriminantAnalysis() { }
    }

    /// <summary>Only constructed by the project (DSLinearRegressionAnalysis).</summary>
    public class MultipleLinearRegressionAnalysis
    {
        public bool Intercept { get; set; }

        public MultipleLinearRegressionAnalysis(bool intercept = false) { Intercept = intercept; }
    }
}

namespace Accord.Statistics.Analysis.ContrastFunctions
{
    /// <summary>The non-quadratic function G of FastICA, through its first and second derivatives.</summary>
    public interface IContrastFunction
    {
        double Derivative(double u);
        double SecondDerivative(double u);
    }

    /// <summary>G(u) = log(cosh(a u)) / a: g(u) = tanh(a u), g'(u) = a (1 - tanh^2(a u)).</summary>
    public class Logcosh : IContrastFunction
    {
        public double Alpha { get; set; }

        public Logcosh() : this(1) { }
        public Logcosh(double alpha) { Alpha = alpha; }

        public double Derivative(double u) { return System.Math.Tanh(Alpha * u); }

        public double SecondDerivative(double u)
        {
            double t = System.Math.Tanh(Alpha * u);
            return Alpha * (1 - t * t);
        }
    }
}

// Named only in `using` directives of src/; a namespace needs a type to exist in metadata.
namespace Accord.MachineLearning { internal static class NamespaceHolder { } }
namespace Accord.Statistics.Distributions.Fitting { internal static class NamespaceHolder { } }
namespace Accord.Statistics.Distributions.Univariate { internal static class NamespaceHolder { } }
namespace Accord.Statistics.Filters { internal static class NamespaceHolder { } }
namespace Accord.Statistics.Models.Regression.Fitting { internal static class NamespaceHolder { } }
namespace Accord.Statistics.Testing { internal static class NamespaceHolder { } }

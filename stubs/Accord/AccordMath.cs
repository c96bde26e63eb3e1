// Stand-in for Accord.NET (Accord.Math, Accord.Math.Transforms, Accord.Math.Decompositions), which NuGet does not
// serve here. Only the members that src/ calls (DSMatrix, DSArray, DTFFT), doing the mathematics for real:
// matrix products, pseudo-inverse, norms, SVD, eigenvalue decomposition and FFT are handed on to MathNet.Numerics;
// element-wise work, slicing and the convolution are written here from their callers.
using System;
using System.Linq;
using Complex = System.Numerics.Complex;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Math
{
    public enum MatrixOrder
    {
        CRowMajor = 1,
        FortranColumnMajor = 0
    }

    internal static class MN
    {
        public static Matrix<double> M(double[,] a) { return Matrix<double>.Build.DenseOfArray(a); }
        public static Matrix<double> M(decimal[,] a)
        {
            var m = Matrix<double>.Build.Dense(a.GetLength(0), a.GetLength(1));
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    m[i, j] = (double)a[i, j];
            return m;
        }
        public static decimal[,] Dec(Matrix<double> m)
        {
            var d = new decimal[m.RowCount, m.ColumnCount];
            for (int i = 0; i < m.RowCount; i++)
                for (int j = 0; j < m.ColumnCount; j++)
                    d[i, j] = (decimal)m[i, j];
            return d;
        }
        public static double[] Map(double[] a, Func<double, double> f)
        {
            var r = new double[a.Length];
            for (int i = 0; i < a.Length; i++) r[i] = f(a[i]);
            return r;
        }
        public static double[,] Map(double[,] a, Func<double, double> f)
        {
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = f(a[i, j]);
            return r;
        }
        public static double[] Zip(double[] a, double[] b, Func<double, double, double> f)
        {
            if (a.Length != b.Length) throw new DimensionMismatchException("b");
            var r = new double[a.Length];
            for (int i = 0; i < a.Length; i++) r[i] = f(a[i], b[i]);
            return r;
        }
        public static double[,] Zip(double[,] a, double[,] b, Func<double, double, double> f)
        {
            if (a.GetLength(0) != b.GetLength(0) || a.GetLength(1) != b.GetLength(1)) throw new DimensionMismatchException("b");
            var r = new double[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = f(a[i, j], b[i, j]);
            return r;
        }
    }

    public class DimensionMismatchException : ArgumentException
    {
        public DimensionMismatchException(string paramName) : base("Array dimensions must match.", paramName) { }
    }

    public static class Elementwise
    {
        public static double[] Add(double[] a, double[] b) { return MN.Zip(a, b, (x, y) => x + y); }
        public static double[,] Add(double[,] a, double[,] b) { return MN.Zip(a, b, (x, y) => x + y); }
        public static double[] Add(double[] a, double b) { return MN.Map(a, x => x + b); }
        public static double[,] Add(double[,] a, double b) { return MN.Map(a, x => x + b); }
        public static double[] Add(double a, double[] b) { return MN.Map(b, x => a + x); }
        public static double[,] Add(double a, double[,] b) { return MN.Map(b, x => a + x); }

        public static double[] Subtract(double[] a, double[] b) { return MN.Zip(a, b, (x, y) => x - y); }
        public static double[,] Subtract(double[,] a, double[,] b) { return MN.Zip(a, b, (x, y) => x - y); }
        public static double[] Subtract(double[] a, double b) { return MN.Map(a, x => x - b); }
        public static double[,] Subtract(double[,] a, double b) { return MN.Map(a, x => x - b); }
        public static double[] Subtract(double a, double[] b) { return MN.Map(b, x => a - x); }
        public static double[,] Subtract(double a, double[,] b) { return MN.Map(b, x => a - x); }

        public static double[] Multiply(double[] a, double[] b) { return MN.Zip(a, b, (x, y) => x * y); }
        public static double[,] Multiply(double[,] a, double[,] b) { return MN.Zip(a, b, (x, y) => x * y); }
        public static double[] Multiply(double[] a, double b) { return MN.Map(a, x => x * b); }
        public static double[,] Multiply(double[,] a, double b) { return MN.Map(a, x => x * b); }
        public static double[] Multiply(double a, double[] b) { return MN.Map(b, x => a * x); }
        public static double[,] Multiply(double a, double[,] b) { return MN.Map(b, x => a * x); }

        public static double[] Divide(double[] a, double[] b) { return MN.Zip(a, b, (x, y) => x / y); }
        public static double[,] Divide(double[,] a, double[,] b) { return MN.Zip(a, b, (x, y) => x / y); }
        public static double[] Divide(double[] a, double b) { return MN.Map(a, x => x / b); }
        public static double[,] Divide(double[,] a, double b) { return MN.Map(a, x => x / b); }
        public static double[] Divide(double a, double[] b) { return MN.Map(b, x => a / x); }
        public static double[,] Divide(double a, double[,] b) { return MN.Map(b, x => a / x); }
        public static decimal[,] Divide(decimal[,] a, decimal[,] b)
        {
            if (a.GetLength(0) != b.GetLength(0) || a.GetLength(1) != b.GetLength(1)) throw new DimensionMismatchException("b");
            var r = new decimal[a.GetLength(0), a.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[i, j] = a[i, j] / b[i, j];
            return r;
        }

        public static double[] Abs(double[] a) { return MN.Map(a, System.Math.Abs); }
        public static double[,] Abs(double[,] a) { return MN.Map(a, System.Math.Abs); }
        public static double[] Sqrt(double[] a) { return MN.Map(a, System.Math.Sqrt); }
        public static double[,] Sqrt(double[,] a) { return MN.Map(a, System.Math.Sqrt); }
        public static double[] Pow(double[] a, double y) { return MN.Map(a, x => System.Math.Pow(x, y)); }
        public static double[,] Pow(double[,] a, double y) { return MN.Map(a, x => System.Math.Pow(x, y)); }
    }

    public static class Vector
    {
        public static double[] Copy(double[] a) { return (double[])a.Clone(); }
    }

    public static class Jagged
    {
        public static double[][] ColumnVector(double[] a) { return a.Select(x => new[] { x }).ToArray(); }
        public static double[][] RowVector(double[] a) { return new[] { (double[])a.Clone() }; }
    }

    public static class Norm
    {
        public static double SquareEuclidean(double[] a)
        {
            double s = 0;
            foreach (double x in a) s += x * x;
            return s;
        }

        /// <summary>Squared norm of each column (dimension 0) or of each row (dimension 1).</summary>
        public static double[] SquareEuclidean(double[,] a, int dimension)
        {
            return Matrix.Sum(Elementwise.Multiply(a, a), dimension);
        }

        public static double Frobenius(double[,] a) { return MN.M(a).FrobeniusNorm(); }
    }

    public static class Matrix
    {
        public static double Sum(double[] a) { return a.Sum(); }
        public static double Sum(double[,] a) { return a.Cast<double>().Sum(); }

        /// <summary>Dimension 0 sums down the rows (one value per column); dimension 1 along each row.</summary>
        public static double[] Sum(double[,] a, int dimension) { return Reduce(a, dimension, 0, (s, x) => s + x); }

        public static double Product(double[] a) { return a.Aggregate(1.0, (p, x) => p * x); }
        public static double Product(double[,] a) { return a.Cast<double>().Aggregate(1.0, (p, x) => p * x); }
        public static double[] Product(double[,] a, int dimension) { return Reduce(a, dimension, 1, (p, x) => p * x); }

        static double[] Reduce(double[,] a, int dimension, double seed, Func<double, double, double> f)
        {
            int rows = a.GetLength(0), cols = a.GetLength(1);
            if (dimension != 0 && dimension != 1) throw new ArgumentOutOfRangeException("dimension");
            var r = new double[dimension == 0 ? cols : rows];
            for (int k = 0; k < r.Length; k++) r[k] = seed;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    if (dimension == 0) r[j] = f(r[j], a[i, j]);
                    else r[i] = f(r[i], a[i, j]);
            return r;
        }

        public static double[,] Transpose(double[] a) { return ColumnVector(a); }
        public static decimal[,] Transpose(decimal[] a) { return ColumnVector(a); }
        public static double[,] Transpose(double[,] a) { return Transpose<double>(a); }
        public static decimal[,] Transpose(decimal[,] a) { return Transpose<decimal>(a); }
        static T[,] Transpose<T>(T[,] a)
        {
            var r = new T[a.GetLength(1), a.GetLength(0)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    r[j, i] = a[i, j];
            return r;
        }
        public static double[][] Transpose(double[][] a)
        {
            if (a.Length == 0) return new double[0][];
            int cols = a[0].Length;
            var r = new double[cols][];
            for (int j = 0; j < cols; j++)
            {
                r[j] = new double[a.Length];
                for (int i = 0; i < a.Length; i++) r[j][i] = a[i][j];
            }
            return r;
        }

        public static double[] Reshape(double[,] a, MatrixOrder order)
        {
            int rows = a.GetLength(0), cols = a.GetLength(1);
            var r = new double[rows * cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    r[order == MatrixOrder.CRowMajor ? i * cols + j : j * rows + i] = a[i, j];
            return r;
        }

        public static double[,] Reshape(double[] a, int rows, int cols, MatrixOrder order)
        {
            if (rows * cols != a.Length) throw new DimensionMismatchException("a");
            var r = new double[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    r[i, j] = a[order == MatrixOrder.CRowMajor ? i * cols + j : j * rows + i];
            return r;
        }

        public static double[,] Zeros(int rows, int columns) { return new double[rows, columns]; }
        public static double[,] Ones(int rows, int columns) { return MN.Map(new double[rows, columns], x => 1.0); }

        public static double[,] Dot(double[,] a, double[,] b) { return MN.M(a).Multiply(MN.M(b)).ToArray(); }
        /// <summary>
        /// Multiplies in double and casts the product back to decimal, so it keeps only double
        /// precision, and a NaN or out-of-range entry makes the cast throw OverflowException;
        /// Accord's decimal overload multiplies in decimal arithmetic.
        /// </summary>
        public static decimal[,] Dot(decimal[,] a, decimal[,] b) { return MN.Dec(MN.M(a).Multiply(MN.M(b))); }
        public static double Dot(double[] a, double[] b) { return Vector<double>.Build.DenseOfArray(a).DotProduct(Vector<double>.Build.DenseOfArray(b)); }
        public static double[] Dot(double[,] a, double[] b) { return MN.M(a).Multiply(Vector<double>.Build.DenseOfArray(b)).ToArray(); }
        public static double[] Dot(double[] a, double[,] b) { return MN.M(b).TransposeThisAndMultiply(Vector<double>.Build.DenseOfArray(a)).ToArray(); }

        public static double[] Cross(double[] a, double[] b)
        {
            if (a.Length != 3 || b.Length != 3) throw new DimensionMismatchException("b");
            return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        public static double Trace(double[,] a) { return MN.M(a).Trace(); }

        public static double[] Diagonal(double[,] a) { return MN.M(a).Diagonal().ToArray(); }

        /// <summary>Indexes that put the values in ascending order (stable among equal values).</summary>
        public static int[] ArgSort(double[] a)
        {
            return Enumerable.Range(0, a.Length).OrderBy(i => a[i]).ToArray();
        }

        public static double[,] ColumnVector(double[] a) { return ColumnVector<double>(a); }
        public static decimal[,] ColumnVector(decimal[] a) { return ColumnVector<decimal>(a); }
        static T[,] ColumnVector<T>(T[] a)
        {
            var r = new T[a.Length, 1];
            for (int i = 0; i < a.Length; i++) r[i, 0] = a[i];
            return r;
        }
        public static double[,] RowVector(double[] a) { return RowVector<double>(a); }
        public static decimal[,] RowVector(decimal[] a) { return RowVector<decimal>(a); }
        static T[,] RowVector<T>(T[] a)
        {
            var r = new T[1, a.Length];
            for (int i = 0; i < a.Length; i++) r[0, i] = a[i];
            return r;
        }

        public static T[][] ToJagged<T>(T[,] a, bool transpose = false)
        {
            int rows = a.GetLength(0), cols = a.GetLength(1);
            var r = new T[transpose ? cols : rows][];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new T[transpose ? rows : cols];
                for (int j = 0; j < r[i].Length; j++)
                    r[i][j] = transpose ? a[j, i] : a[i, j];
            }
            return r;
        }

        // Sub-matrices: every "end" index is exclusive.
        public static double[] Get(double[] a, int start, int end)
        {
            var r = new double[end - start];
            Array.Copy(a, start, r, 0, r.Length);
            return r;
        }

        public static double[,] Get(double[,] a, int startRow, int endRow, int startColumn, int endColumn)
        {
            return Get(a, Enumerable.Range(startRow, endRow - startRow).ToArray(), Enumerable.Range(startColumn, endColumn - startColumn).ToArray());
        }
        public static double[,] Get(double[,] a, int[] rowIndexes, int startColumn, int endColumn)
        {
            return Get(a, rowIndexes, Enumerable.Range(startColumn, endColumn - startColumn).ToArray());
        }
        public static double[,] Get(double[,] a, int startRow, int endRow, int[] columnIndexes)
        {
            return Get(a, Enumerable.Range(startRow, endRow - startRow).ToArray(), columnIndexes);
        }
        static double[,] Get(double[,] a, int[] rows, int[] cols)
        {
            var r = new double[rows.Length, cols.Length];
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < cols.Length; j++)
                    r[i, j] = a[rows[i], cols[j]];
            return r;
        }

        public static double[][] Get(double[][] a, int startRow, int endRow, int startColumn, int endColumn)
        {
            return Get(a, Enumerable.Range(startRow, endRow - startRow).ToArray(), Enumerable.Range(startColumn, endColumn - startColumn).ToArray());
        }
        /// <summary>The rows picked by index, columns start to end; the rows are always new arrays.</summary>
        public static double[][] Get(double[][] a, int[] rowIndexes, int startColumn, int endColumn, bool reuseMemory = false)
        {
            return Get(a, rowIndexes, Enumerable.Range(startColumn, endColumn - startColumn).ToArray());
        }
        public static double[][] Get(double[][] a, int startRow, int endRow, int[] columnIndexes)
        {
            return Get(a, Enumerable.Range(startRow, endRow - startRow).ToArray(), columnIndexes);
        }
        static double[][] Get(double[][] a, int[] rows, int[] cols)
        {
            var r = new double[rows.Length][];
            for (int i = 0; i < rows.Length; i++)
            {
                r[i] = new double[cols.Length];
                for (int j = 0; j < cols.Length; j++) r[i][j] = a[rows[i]][cols[j]];
            }
            return r;
        }

        public static double[] GetRow(double[,] a, int index) { return MN.M(a).Row(index).ToArray(); }
        public static double[] GetRow(double[][] a, int index) { return (double[])a[index].Clone(); }
        public static double[] GetColumn(double[,] a, int index) { return MN.M(a).Column(index).ToArray(); }
        public static double[] GetColumn(double[][] a, int index) { return a.Select(row => row[index]).ToArray(); }

        public static double[,] PseudoInverse(double[,] a) { return MN.M(a).PseudoInverse().ToArray(); }
        public static decimal[,] PseudoInverse(decimal[,] a) { return MN.Dec(MN.M(a).PseudoInverse()); }
    }

    public static class FourierTransform
    {
        public enum Direction
        {
            Forward = 1,
            Backward = -1
        }

        /// <summary>
        /// In-place discrete Fourier transform of any length. Forward: X[k] = sum x[n] e^(-2 pi i k n / N);
        /// Backward: the same with e^(+...), unscaled (the callers divide by N when they want to).
        /// </summary>
        public static void FFT(Complex[] data, Direction direction)
        {
            if (direction == Direction.Forward)
                Fourier.Forward(data, FourierOptions.NoScaling);
            else
                Fourier.Inverse(data, FourierOptions.NoScaling);
        }
    }
}

namespace Accord.Math.Transforms
{
    using Accord.Math;

    public static class FourierTransform2
    {
        /// <summary>In-place transform of a signal held as separate real and imaginary parts (same convention as FourierTransform.FFT).</summary>
        public static void FFT(double[] real, double[] imag, FourierTransform.Direction direction)
        {
            if (real.Length != imag.Length) throw new DimensionMismatchException("imag");
            var data = new Complex[real.Length];
            for (int i = 0; i < data.Length; i++) data[i] = new Complex(real[i], imag[i]);
            FourierTransform.FFT(data, direction);
            for (int i = 0; i < data.Length; i++)
            {
                real[i] = data[i].Real;
                imag[i] = data[i].Imaginary;
            }
        }

        /// <summary>
        /// Circular convolution of two complex signals over the length of the result arrays (the inputs are cut or
        /// padded with zeros to it): result = IFFT(FFT(x) * FFT(y)) / N. A result as long as both inputs together
        /// less one gives their linear convolution.
        /// </summary>
        public static void Convolve(double[] xre, double[] xim, double[] yre, double[] yim, double[] resultRe, double[] resultIm)
        {
            // The inputs are cut or padded to the result length here. Accord instead requires all
            // six arrays to have one length and throws ArgumentException when they differ.
            int n = resultRe.Length;
            var x = new double[2][] { new double[n], new double[n] };
            var y = new double[2][] { new double[n], new double[n] };
            Array.Copy(xre, x[0], System.Math.Min(n, xre.Length));
            Array.Copy(xim, x[1], System.Math.Min(n, xim.Length));
            Array.Copy(yre, y[0], System.Math.Min(n, yre.Length));
            Array.Copy(yim, y[1], System.Math.Min(n, yim.Length));
            FFT(x[0], x[1], FourierTransform.Direction.Forward);
            FFT(y[0], y[1], FourierTransform.Direction.Forward);
            for (int i = 0; i < n; i++)
            {
                double re = x[0][i] * y[0][i] - x[1][i] * y[1][i];
                double im = x[0][i] * y[1][i] + x[1][i] * y[0][i];
                resultRe[i] = re;
                resultIm[i] = im;
            }
            FFT(resultRe, resultIm, FourierTransform.Direction.Backward);
            for (int i = 0; i < n; i++)
            {
                resultRe[i] /= n;
                resultIm[i] /= n;
            }
        }
    }
}

namespace Accord.Math.Decompositions
{
    public class SingularValueDecomposition
    {
        /// <summary>U (rows x rows).</summary>
        public double[,] LeftSingularVectors { get; private set; }
        /// <summary>V, not transposed (columns x columns).</summary>
        public double[,] RightSingularVectors { get; private set; }
        /// <summary>The singular values, in decreasing order.</summary>
        public double[] Diagonal { get; private set; }

        public SingularValueDecomposition(double[,] value) : this(value, true, true, false)
        {
        }

        public SingularValueDecomposition(double[,] value, bool computeLeftSingularVectors, bool computeRightSingularVectors, bool autoTranspose)
        {
            var svd = Matrix<double>.Build.DenseOfArray(value).Svd(computeLeftSingularVectors || computeRightSingularVectors);
            Diagonal = svd.S.ToArray();
            if (computeLeftSingularVectors) LeftSingularVectors = svd.U.ToArray();
            if (computeRightSingularVectors) RightSingularVectors = svd.VT.Transpose().ToArray();
        }

        /// <summary>The pseudo-inverse V S^-1 U^T, singular values near zero taken as zero.</summary>
        public double[,] Inverse()
        {
            var u = Matrix<double>.Build.DenseOfArray(LeftSingularVectors);
            var v = Matrix<double>.Build.DenseOfArray(RightSingularVectors);
            double tol = Diagonal.Length == 0 ? 0 : Diagonal[0] * System.Math.Max(u.RowCount, v.RowCount) * 2.220446049250313e-16;
            var r = Matrix<double>.Build.Dense(v.RowCount, u.RowCount);
            for (int k = 0; k < Diagonal.Length; k++)
                if (Diagonal[k] > tol)
                    r += v.Column(k).OuterProduct(u.Column(k)) / Diagonal[k];
            return r.ToArray();
        }
    }

    public class EigenvalueDecomposition
    {
        public double[] RealEigenvalues { get; private set; }
        public double[] ImaginaryEigenvalues { get; private set; }
        /// <summary>One eigenvector a column (for a complex pair, the real and imaginary parts in two columns).</summary>
        public double[,] Eigenvectors { get; private set; }

        /// <summary>inPlace is accepted for the callers' sake (the input is never changed); sort puts the eigenvalues in decreasing order of their real parts.</summary>
        public EigenvalueDecomposition(double[,] value, bool assumeSymmetric, bool inPlace = false, bool sort = false)
        {
            var evd = Matrix<double>.Build.DenseOfArray(value).Evd(assumeSymmetric ? Symmetricity.Symmetric : Symmetricity.Unknown);
            int n = evd.EigenValues.Count;
            int[] order = Enumerable.Range(0, n).ToArray();
            if (sort)
                order = order.OrderByDescending(i => evd.EigenValues[i].Real).ToArray();
            RealEigenvalues = order.Select(i => evd.EigenValues[i].Real).ToArray();
            ImaginaryEigenvalues = order.Select(i => evd.EigenValues[i].Imaginary).ToArray();
            var vectors = new double[n, n];
            for (int j = 0; j < n; j++)
                for (int i = 0; i < n; i++)
                    vectors[i, j] = evd.EigenVectors[i, order[j]];
            Eigenvectors = vectors;
        }
    }
}

namespace Accord.Math.Distances
{
    // Named only in `using` directives (DSArraySpan, DSTransformLiner); a namespace needs a type to exist in metadata.
    internal static class NamespaceHolder { }
}

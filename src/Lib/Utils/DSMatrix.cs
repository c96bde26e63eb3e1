using Accord.Math;
using Accord.Math.Decompositions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Static helpers over rectangular, jagged and 1-D arrays. Most members delegate to
    /// Accord.Math; the rest are hand-written loops that broadcast a size-1 dimension against a
    /// larger one.
    /// </summary>
    public static class DSMatrix
    {

        /// <summary>
        /// Elementwise look like math vector operation with scalar, vectors (possible different lenar sizes), matrices (of different sizes) or something like that, many feratures like transpose the matrix                       
        /// </summary>
        /// <param name="operation_type">type of Operation in Elementwise Type*[,] d0</param>
        /// <param name="d0">d0 input array 0 or dimension 0 of d0</param>
        /// <param name="d1">d0 input array 1 or dimension 1 of d1</param>
        /// <returns></returns>
        public static double[,] ElementwiseOperation(int operation_type, double[,] d0, double[,] d1)
        {
            // Operation codes: 1 multiply, 2 divide, 3 add, 4 subtract, 5 power. Any other code
            // falls through and leaves every result element at zero.
            try
            {
                double[,] d = null;
                // Code 5 always takes the broadcasting loop, because the Accord branch below has
                // no power case. Equal shapes with codes 1 to 4 go straight to Accord.
                if (operation_type == 5 ||
                    GetSize(d0, 0) != GetSize(d1, 0) ||
                    GetSize(d0, 1) != GetSize(d1, 1))
                {

                    // Broadcasting needs each dimension to be equal, or one side to be 1. For
                    // example, a 3x1 matrix against a 1x4 matrix gives 3x4, while 3x2 against 4x2
                    // throws.
                    if ((GetSize(d0, 0) != GetSize(d1, 0) && GetSize(d0, 0) != 1 && GetSize(d1, 0) != 1) ||
                        (GetSize(d0, 1) != GetSize(d1, 1) && GetSize(d0, 1) != 1 && GetSize(d1, 1) != 1))
                    {
                        throw new ArgumentException("Invalid Dimensions");
                    }

                    long s00 = GetSize(d0, 0);
                    long s01 = GetSize(d0, 1);
                    long s10 = GetSize(d1, 0);
                    long s11 = GetSize(d1, 1);

                    // The output takes the larger size on each axis. With the check above, that is
                    // the non-1 size whenever the sizes differ.
                    long maxs0 = s00;
                    if (maxs0 < s10)
                        maxs0 = s10;
                    long maxs1 = s01;
                    if (maxs1 < s11)
                        maxs1 = s11;


                    // The operand values are declared outside the loops and overwritten for every
                    // element.
                    d = CreateMatrixDouble2D(maxs0, maxs1); double val0 = 0; double val00 = 0; double val11 = 0;
                    for (int i = 0; i < maxs0; i++)
                        for (int j = 0; j < maxs1; j++)
                        {
                            // A size-1 axis is pinned to index 0, so that one row or column is
                            // reused across the whole output.
                            if (s00 == 1)
                                if (s01 == 1)
                                    val00 = d0[0, 0];
                                else
                                    val00 = d0[0, j];
                            else
                              if (s01 == 1)
                                val00 = d0[i, 0];
                            else
                                val00 = d0[i, j];
                            if (s10 == 1)
                                if (s11 == 1)
                                    val11 = d1[0, 0];
                                else
                                    val11 = d1[0, j];
                            else
                              if (s11 == 1)
                                val11 = d1[i, 0];
                            else
                                val11 = d1[i, j];

                            // Code 2 follows IEEE rules: a zero divisor gives Infinity or NaN and
                            // does not throw.
                            if (operation_type == 1)
                                val0 = val00 * val11;
                            else if (operation_type == 2)
                                val0 = val00 / val11;
                            else if (operation_type == 3)
                                val0 = val00 + val11;
                            else if (operation_type == 4)
                                val0 = val00 - val11;
                            else if (operation_type == 5)
                                val0 = Math.Pow(val00, val11);

                            d[i, j] = val0;
                        }
                }
                else
                {
                    if (operation_type == 1)
                        d = Accord.Math.Elementwise.Multiply(d0, d1);
                    else if (operation_type == 2)
                        d = Accord.Math.Elementwise.Divide(d0, d1);
                    else if (operation_type == 3)
                        d = Accord.Math.Elementwise.Add(d0, d1);
                    else if (operation_type == 4)
                        d = Accord.Math.Elementwise.Subtract(d0, d1);
                }
                // This runs on both paths, with the operation code in the label.
                DebugCheck("Operation" + operation_type, d0, d1, d);
                return d;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this frame.
                throw ex;
            }
        }


        /// <summary>
        /// Elementwise look like math vector operation with scalar, vectors (possible different lenar sizes), matrices (of different sizes) or something like that, many feratures like transpose the matrix                       
        /// </summary>
        /// <param name="operation_type">type of Operation in Elementwise Type*[,,] d0</param>
        /// <param name="d0">d0 input array 0 or dimension 0 of d0</param>
        /// <param name="d1">d0 input array 1 or dimension 1 of d1</param>
        /// <returns></returns>
        public static double[,,] ElementwiseOperation(int operation_type, double[,,] d0, double[,,] d1)
        {
            try
            {
                double[,,] d = null;
                // Same broadcasting rule as the 2-D version, checked on all three axes. For
                // example, 1x3x4 against 5x1x4 gives 5x3x4.
                if ((GetSize(d0, 0) != GetSize(d1, 0) && GetSize(d0, 0) != 1 && GetSize(d1, 0) != 1) ||
                    (GetSize(d0, 1) != GetSize(d1, 1) && GetSize(d0, 1) != 1 && GetSize(d1, 1) != 1) ||
                    (GetSize(d0, 2) != GetSize(d1, 2) && GetSize(d0, 2) != 1 && GetSize(d1, 2) != 1))
                {
                    throw new ArgumentException("Invalid Dimensions");
                }


                long s00 = GetSize(d0, 0);
                long s01 = GetSize(d0, 1);
                long s02 = GetSize(d0, 2);
                long s10 = GetSize(d1, 0);
                long s11 = GetSize(d1, 1);
                long s12 = GetSize(d1, 2);

                long maxs0 = s00;
                if (maxs0 < s10)
                    maxs0 = s10;
                long maxs1 = s01;
                if (maxs1 < s11)
                    maxs1 = s11;
                long maxs2 = s02;
                if (maxs2 < s12)
                    maxs2 = s12;



                // Every shape, even two equal ones, goes through the loop here; there is no Accord
                // shortcut.
                d = CreateMatrixDouble3D(maxs0, maxs1, maxs2);
                double val0 = 0; double val00 = 0; double val11 = 0;
                for (int i = 0; i < maxs0; i++)
                    for (int j = 0; j < maxs1; j++)
                        for (int k = 0; k < maxs2; k++)
                        {
                            // p indexes d0 and q indexes d1. Each is pinned to 0 on its size-1
                            // axes.
                            int p0 = i;
                            if (s00 == 1) p0 = 0;
                            int p1 = j;
                            if (s01 == 1) p1 = 0;
                            int p2 = k;
                            if (s02 == 1) p2 = 0;

                            int q0 = i;
                            if (s10 == 1) q0 = 0;
                            int q1 = j;
                            if (s11 == 1) q1 = 0;
                            int q2 = k;
                            if (s12 == 1) q2 = 0;

                            val00 = d0[p0, p1, p2];
                            val11 = d1[q0, q1, q2];

                            if (operation_type == 1)
                                val0 = val00 * val11;
                            else if (operation_type == 2)
                                val0 = val00 / val11;
                            else if (operation_type == 3)
                                val0 = val00 + val11;
                            else if (operation_type == 4)
                                val0 = val00 - val11;
                            else if (operation_type == 5)
                                val0 = Math.Pow(val00, val11);

                            d[i, j, k] = val0;
                        }
                return d;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Multiply Elementwise
        /// The Hadamard product(also known as the element - wise product, entrywise product[1][2] : ch.5 or Schur product[3]) is a binary operation that takes two matrices of the same dimensions, and produces another matrix of the same dimension as the operands, where each element i, j is the product of elements i, j of the original two matrices. It is attributed to, and named after, either French mathematician Jacques Hadamard, or German mathematician Issai Schur.
        /// https://en.wikipedia.org/wiki/Hadamard_product_(matrices)
        /// </summary>
        /// <param name="d0">matrix d0</param>
        /// <param name="d1">matrix d1</param>
        /// <returns></returns>
        public static double[] MultiplyE(this double[] d0, double[] d1)
        {
            return Accord.Math.Elementwise.Multiply(d0, d1);
        }

        /// <summary>
        /// Matching shapes use Accord; differing shapes broadcast through operation code 1.
        /// </summary>
        public static double[,] MultiplyE(this double[,] d0, double[,] d1)
        {
            double[,] d;
            if (GetSize(d0, 0) != GetSize(d1, 0) || GetSize(d0, 1) != GetSize(d1, 1))
                d = ElementwiseOperation(1, d0, d1);
            else
                d = Accord.Math.Elementwise.Multiply(d0, d1);

            return d;
        }

        public static double[,,] MultiplyE(this double[,,] d0, double[,,] d1)
        {
            return ElementwiseOperation(1, d0, d1);
        }

        public static double[] MultiplyE(this double[] d0, double d1)
        {
            return Accord.Math.Elementwise.Multiply(d0, d1);
        }

        public static double[,] MultiplyE(this double[,] d0, double d1)
        {
            return Accord.Math.Elementwise.Multiply(d0, d1);
        }

        public static double[] MultiplyE(this double d0, double[] d1)
        {
            return Accord.Math.Elementwise.Multiply(d0, d1);
        }

        public static double[,] MultiplyE(this double d0, double[,] d1)
        {
            return Accord.Math.Elementwise.Multiply(d0, d1);
        }


        public static double[] DivideE(this double[] d0, double[] d1)
        {
            return Elementwise.Divide(d0, d1);
        }

        /// <summary>
        /// The result is a new array; d0 is not modified. A divisor of zero gives Infinity or NaN.
        /// </summary>
        public static double[,,] DivideE(this double[,,] d0, double d)
        {
            double[,,] d_out = new double[GetSizeI(d0, 0), GetSizeI(d0, 1), GetSizeI(d0, 2)];

            for (int i = 0; i < GetSizeI(d0, 0); i++)
                for (int j = 0; j < GetSizeI(d0, 1); j++)
                    for (int k = 0; k < GetSizeI(d0, 2); k++)
                        d_out[i, j, k] = d0[i, j, k] / d;

            return d_out;
        }

        /// <summary>
        /// Matching shapes use Accord; differing shapes broadcast through operation code 2.
        /// </summary>
        public static double[,] DivideE(this double[,] d0, double[,] d1)
        {
            double[,] d;
            if (GetSize(d0, 0) != GetSize(d1, 0) || GetSize(d0, 1) != GetSize(d1, 1))
                d = ElementwiseOperation(2, d0, d1);
            else
                d = Elementwise.Divide(d0, d1);

            return d;
        }

        public static decimal[,] DivideE(this decimal[,] d0, decimal[,] d1)
        {
            return Elementwise.Divide(d0, d1);
        }

        public static double[] DivideE(this double[] d0, double d1)
        {
            return Elementwise.Divide(d0, d1);
        }

        public static double[,] DivideE(this double[,] d0, double d1)
        {
            return Elementwise.Divide(d0, d1);
        }

        public static double[] DivideE(this double d0, double[] d1)
        {
            return Elementwise.Divide(d0, d1);
        }

        public static double[,] DivideE(this double d0, double[,] d1)
        {
            return Elementwise.Divide(d0, d1);
        }





        public static double[] PlusE(this double[] d0, double[] d1)
        {
            return Accord.Math.Elementwise.Add(d0, d1);
        }

        /// <summary>
        /// Matching shapes use Accord; differing shapes broadcast through operation code 3.
        /// </summary>
        public static double[,] PlusE(this double[,] d0, double[,] d1)
        {
            double[,] d;
            if (GetSize(d0, 0) != GetSize(d1, 0) || GetSize(d0, 1) != GetSize(d1, 1))
                d = ElementwiseOperation(3, d0, d1);
            else
                d = Accord.Math.Elementwise.Add(d0, d1);
            return d;
        }

        public static double[] PlusE(this double[] d0, double d1)
        {
            return Accord.Math.Elementwise.Add(d0, d1);
        }

        public static double[,] PlusE(this double[,] d0, double d1)
        {
            return Accord.Math.Elementwise.Add(d0, d1);
        }

        public static double[] PlusE(this double d0, double[] d1)
        {
            return Accord.Math.Elementwise.Add(d0, d1);
        }

        public static double[,] PlusE(this double d0, double[,] d1)
        {
            return Accord.Math.Elementwise.Add(d0, d1);
        }




        public static double[] MinusE(this double[] d0, double[] d1)
        {
            try
            {
                return Accord.Math.Elementwise.Subtract(d0, d1);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Matching shapes use Accord; differing shapes broadcast through operation code 4.
        /// </summary>
        public static double[,] MinusE(this double[,] d0, double[,] d1)
        {
            double[,] d;
            if (GetSize(d0, 0) != GetSize(d1, 0) || GetSize(d0, 1) != GetSize(d1, 1))
                d = ElementwiseOperation(4, d0, d1);
            else
                d = Accord.Math.Elementwise.Subtract(d0, d1);
            return d;
        }

        public static double[] MinusE(this double[] d0, double d1)
        {
            return Accord.Math.Elementwise.Subtract(d0, d1);
        }

        public static double[,] MinusE(this double[,] d0, double d1)
        {
            return Accord.Math.Elementwise.Subtract(d0, d1);
        }

        public static double[] MinusE(this double d0, double[] d1)
        {
            return Accord.Math.Elementwise.Subtract(d0, d1);
        }

        public static double[,] MinusE(this double d0, double[,] d1)
        {
            return Accord.Math.Elementwise.Subtract(d0, d1);
        }


        public static double[,,] MinusE(this double[,,] d0, double[,,] d1)
        {
            return ElementwiseOperation(4, d0, d1);
        }

        /// <summary>
        /// Add All elements
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double MatrixSum(this double[] d0)
        {
            return Accord.Math.Matrix.Sum(d0);
        }

        public static double MatrixSum(this double[,] d0)
        {
            return Accord.Math.Matrix.Sum(d0);
        }


        /// <summary>
        /// Add All elements along dimension
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static double[] MatrixSum(this double[,] d0, int dimension)
        {
            return Accord.Math.Matrix.Sum(d0, dimension);
        }


        /// <summary>
        /// Convert All elements to absolute value
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[] Abs(this double[] d0)
        {
            return Accord.Math.Elementwise.Abs(d0);
        }

        /// <summary>
        /// Convert All elements to absolute value
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] Abs(this double[,] d0)
        {
            return Accord.Math.Elementwise.Abs(d0);
        }

        /// <summary>
        /// Multiply All elements
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double MatrixProduct(this double[] d0)
        {
            return Accord.Math.Matrix.Product(d0);
        }

        public static double MatrixProduct(this double[,] d0)
        {
            return Accord.Math.Matrix.Product(d0);
        }


        /// <summary>
        /// Multiply All elements along dimension
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static double[] MatrixProduct(this double[,] d0, int dimension)
        {
            return Accord.Math.Matrix.Product(d0, dimension);
        }


        /// <summary>
        /// Frobenius Norm = sqrt(sum(|x|^2, 'all'))
        /// </summary>
        /// <param name="dd"></param>
        /// <returns></returns>
        public static double NormFrobenius(double[] dd)
        {
            return Math.Sqrt(Accord.Math.Norm.SquareEuclidean(dd));
        }

        /// <summary>
        /// Frobenius Norm = sqrt(sum(|x|^2, 'all'))
        /// </summary>
        /// <param name="dd"></param>
        /// <returns></returns>
        public static double NormFrobenius(double[,] dd)
        {
            return Accord.Math.Norm.Frobenius(dd);
        }

        /// <summary>
        /// Frobenius Norm = sqrt(sum(|x|^2, 'all'))
        /// </summary>
        /// <param name="dd"></param>
        /// <returns></returns>
        public static double[] NormFrobenius(double[,] dd, int dimension)
        {
            return Sqrt(Accord.Math.Norm.SquareEuclidean(dd, dimension));
        }

        /// <summary>
        /// Frobenius Norm = sqrt(sum(|x|^2, 'all')) for 3D
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static double NormFrobenius(double[,,] a)
        {
            int num_rois = GetSizeI(a, 0);
            double total_error = 0;
            for (int ii = 0; ii < num_rois; ii++)
            {
                double t1 = NormFrobenius(Get2D(a, ii));
                total_error += t1 * t1;
            }

            return Math.Sqrt(total_error);
        }


        /// <summary>
        /// Divide All elements by Number / Mean
        /// Take double[,] data calculate sum along X or Y element of data, than divide by size of the array 
        /// to get mean "Mean(double[,] data, int dimension)"
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static double[] Mean(this double[,] d0, int dimension)
        {
            // -1 mean last dimension
            if (dimension < 0)
                dimension = 2 + dimension;

            // The divisor is the length of the axis that was summed. For example, a 3x4 matrix
            // with dimension 0 gives 4 means, each divided by 3.
            var s = Accord.Math.Matrix.Sum(d0, dimension);
            int sz = GetSizeI(d0, 0);
            if (dimension == 1)
                sz = GetSizeI(d0, 1);
            return s.DivideE(sz);
        }


        /// <summary>
        /// Sqrt All elements of d0 matrix
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[] Sqrt(this double[] d0)
        {
            return Accord.Math.Elementwise.Sqrt(d0);
        }

        /// <summary>
        /// Sqrt All elements of d0 matrix
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] Sqrt(this double[,] d0)
        {
            return Accord.Math.Elementwise.Sqrt(d0);
        }


        public static double[] Pow(this double[] d0, double d1)
        {
            return Accord.Math.Elementwise.Pow(d0, d1);
        }

        public static double[,] PowE(this double[,] d0, double d1)
        {
            return Accord.Math.Elementwise.Pow(d0, d1);
        }

        /// <summary>
        /// Pairs elements by index up to the shorter length. Any extra slots in the result, which
        /// has the longer length, stay 0. Returns null if either input is null.
        /// </summary>
        public static double[] PowE(double[] d0, double[] d1)
        {
            if (d0 == null || d1 == null)
                return null;

            int M = d0.Length;
            if (M < d1.Length) M = d1.Length;

            double[] d = new double[M];
            for (int i = 0; i < M; i++)
                if (i < d0.Length && i < d1.Length)
                    d[i] = Math.Pow(d0[i], d1[i]);
                else
                    break;
            return d;
        }

        public static double[,] PowE(this double[,] d0, double[,] d1)
        {
            return ElementwiseOperation(5, d0, d1);
        }

        /// <summary>
        /// The result has rows.Length rows and cols.Length columns. d[j,k] = cols[k] raised to
        /// rows[j]; for example, cols [2,3] with rows [0,1,2] gives rows [1,1], [2,3], [4,9].
        /// </summary>
        public static double[,] PowCR(double[] cols, double[] rows)
        {
            if (cols == null || rows == null) return null;

            long Nj = GetSize(rows, 0);
            long Nk = GetSize(cols, 0);
            double[,] d = CreateMatrixDouble2D(Nj, Nk);
            for (int j = 0; j < Nj; j++)
                for (int k = 0; k < Nk; k++)
                    d[j, k] = Math.Pow(cols[k], rows[j]);

            return d;
        }

        /// <summary>
        /// Transpose Matrix 1 X N => N X 1
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] T(this double[] d0)
        {
            return Accord.Math.Matrix.Transpose(d0);
        }

        /// <summary>
        /// Transpose Matrix 1 X N => N X 1
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static decimal[,] T(this decimal[] d0)
        {
            return Accord.Math.Matrix.Transpose(d0);
        }

        /// <summary>
        /// Transpose Matrix Row <=> Column
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] T(this double[,] d0)
        {
            return Accord.Math.Matrix.Transpose(d0);
        }

        /// <summary>
        /// Transpose Matrix Row <=> Column
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static decimal[,] T(this decimal[,] d0)
        {
            return Accord.Math.Matrix.Transpose(d0);
        }

        /// <summary>
        /// Transpose Matrix Row <=> Column
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[][] T(this double[][] d0)
        {
            return Accord.Math.Matrix.Transpose(d0);
        }

        /// <summary>
        ///     Transpose of N-dimensional array.
        /// </summary>
        /// <param name="nd"></param>
        /// <param name="premute">
        ///    By default, reverse the dimensions, otherwise premute the axes
        ///    according to the values given.
        /// </param>
        /// <returns></returns>
        public static double[,,] T(this double[,,] nd, int[] premute = null)
        {
            int i;
            int ndim = 3;
            int n;
            int[] axes = new int[ndim];
            int[] axes_seen = new int[ndim];
            if (premute == null || premute.Length == 0)
            {
                n = ndim;
                for (i = 0; i < n; i++)
                {
                    axes[i] = n - 1 - i;
                }
            }
            else
            {
                n = premute.Length;
                int[] axes_in = premute;
                if (n != ndim)
                {
                    throw new Exception("axes don't match array");
                }
                for (i = 0; i < n; i++)
                {
                    axes_seen[i] = -1;
                }
                for (i = 0; i < n; i++)
                {
                    // Negative axes count from the end: -1 becomes 2. Out-of-range values are not
                    // rejected here.
                    int axis = check_and_adjust_axis(ndim, axes_in[i]);
                    if (axes_seen[axis] != -1)
                    {
                        throw new Exception("repeated axis in transpose");
                    }
                    axes_seen[axis] = i;
                    axes[i] = axis;
                }
            }
            // Output axis i has the length of source axis axes[i].
            double[,,] result = new double[GetSizeI(nd, axes[0]), GetSizeI(nd, axes[1]), GetSizeI(nd, axes[2])];

            int s0 = GetSizeI(nd, 0);
            int s1 = GetSizeI(nd, 1);
            int s2 = GetSizeI(nd, 2);

            for (int i0 = 0; i0 < s0; i0++)
                for (int i1 = 0; i1 < s1; i1++)
                    for (int i2 = 0; i2 < s2; i2++)
                    {
                        // The initial k0 and k2 values match the default reversed order; the
                        // checks below override them for an explicit permutation.
                        int k0 = i2;
                        if (axes[0] == 0) k0 = i0;
                        if (axes[0] == 1) k0 = i1;
                        if (axes[0] == 2) k0 = i2;

                        int k1 = i1;
                        if (axes[1] == 0) k1 = i0;
                        if (axes[1] == 1) k1 = i1;
                        if (axes[1] == 2) k1 = i2;

                        int k2 = i0;
                        if (axes[2] == 0) k2 = i0;
                        if (axes[2] == 1) k2 = i1;
                        if (axes[2] == 2) k2 = i2;

                        // Each element is written to the output position given by its source index
                        // along the permuted axes.
                        result[k0, k1, k2] = nd[i0, i1, i2];
                    }
            return result;
        }

        /// <summary>
        /// Maps a negative axis to ndims + axis. Non-negative values are returned unchanged.
        /// </summary>
        private static int check_and_adjust_axis(int ndims, int axis)
        {
            if (axis >= 0)
                return axis;
            else
                return ndims + axis;
        }

        /// <summary>
        /// Return the complex conjugate, element-wise.
        /// The complex conjugate of a complex number is obtained by changing the sign of its imaginary part.
        /// Parameters
        ///    z:array_like
        ///      Input value.
        /// Returns:
        ///    w:ndarray
        ///    The complex conjugate of z, with same dtype as z.
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] Conjugate(this double[,] d0)
        {
            return d0;
        }

        /// <summary>
        /// Returns the same array instance, not a copy.
        /// </summary>
        public static double[,] Real(this double[,] d0)
        {
            return d0;
        }

        public static double Real(this double d)
        {
            return d;
        }


        /// <summary>
        ///     Gives a new shape to an array without changing its data.
        ///     Parameters
        ///         a : 
        ///         Array to be reshaped.
        ///     newshape : int or tuple of int
        ///         The new shape should be compatible with the original shape.If an
        ///         integer, then the result will be a 1 - D array of that length.
        ///         One shape dimension can be -1.In this case, the value is
        ///         inferred from the length of the array and remaining dimensions.
        ///     order : { 'C', 'F', 'A' }, optional
        ///         Read the elements of a using this index order, and place the
        ///         elements into the reshaped array using this index order.  'C'
        ///         means to read / write the elements using C - like index order, 
        ///         with the last axis index changing fastest, back to the first
        ///          axis index changing slowest. 'F' means to read / write the
        ///          elements using Fortran - like index order, with the first
        ///          index changing fastest, and the last index changing slowest.
        ///          Note that the 'C' and 'F' options take no account of the
        ///          memory layout of the underlying array, and only refer to
        ///          the order of indexing.  'A' means to read / write the elements
        ///          in Fortran - like index order if a is Fortran * contiguous * 
        ///          in memory, C - like order otherwise.  
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="size0"></param>
        /// <param name="size1"></param>
        /// <param name="size2"></param>
        /// <returns></returns>
        public static double[,,] Reshape(this double[,] d0, int size0, int size1, int size2)
        {
            // At most one size should be -1. It is set to the total divided by the other two; for
            // example, 12 elements with (-1, 2, 3) gives size0 = 2. Integer division drops any
            // remainder.
            int s = GetSizeI(d0, 0) * GetSizeI(d0, 1);
            if (size0 == -1) size0 = s / (size1 * size2);
            if (size1 == -1) size1 = s / (size0 * size2);
            if (size2 == -1) size2 = s / (size0 * size1);

            double[,,] d = new double[size0, size1, size2];
            int m = GetSizeI(d0, 0);
            int n = GetSizeI(d0, 1);
            int i1 = 0;

            // Elements are read in row-major order and written in row-major order. The running
            // index i1 is split into 3-D coordinates.
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // For example, with size1 = 2 and size2 = 3, i1 = 7 maps to [1, 0, 1].
                    int i2 = i1 / (size1 * size2);
                    int v = i1 % (size1 * size2);
                    int i3 = v / size2;
                    int i4 = v % size2;

                    d[i2, i3, i4] = d0[i, j];
                    i1++;
                }
            }

            return d;
        }


        /// <summary>
        ///     Gives a new shape to an array without changing its data.
        ///     Parameters
        ///         a : 
        ///         Array to be reshaped.
        ///     newshape : int or tuple of int
        ///         The new shape should be compatible with the original shape.If an
        ///         integer, then the result will be a 1 - D array of that length.
        ///         One shape dimension can be -1.In this case, the value is
        ///         inferred from the length of the array and remaining dimensions.
        ///     order : { 'C', 'F', 'A' }, optional
        ///         Read the elements of a using this index order, and place the
        ///         elements into the reshaped array using this index order.  'C'
        ///         means to read / write the elements using C - like index order, 
        ///         with the last axis index changing fastest, back to the first
        ///          axis index changing slowest. 'F' means to read / write the
        ///          elements using Fortran - like index order, with the first
        ///          index changing fastest, and the last index changing slowest.
        ///          Note that the 'C' and 'F' options take no account of the
        ///          memory layout of the underlying array, and only refer to
        ///          the order of indexing.  'A' means to read / write the elements
        ///          in Fortran - like index order if a is Fortran * contiguous * 
        ///          in memory, C - like order otherwise.  
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="size0"></param>
        /// <param name="size1"></param>
        /// <returns></returns>
        public static double[,] Reshape(this double[,,] d0, int size0, int size1)
        {
            // Either size may be -1 and is then inferred from the total by integer division.
            int s = GetSizeI(d0, 0) * GetSizeI(d0, 1) * GetSizeI(d0, 2);
            if (size0 == -1) size0 = s / (size1);
            if (size1 == -1) size1 = s / (size0);

            double[,] d = new double[size0, size1];
            int m = GetSizeI(d0, 0);
            int n = GetSizeI(d0, 1);
            int p = GetSizeI(d0, 2);
            int i1 = 0;

            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                    for (int k = 0; k < p; k++)
                    {
                        // The flat row-major index is split into row and column; for example,
                        // size1 = 4 and i1 = 9 gives [2, 1].
                        int i2 = i1 / (size1);
                        int i3 = i1 % (size1);
                        d[i2, i3] = d0[i, j, k];
                        i1++;
                    }
            }

            return d;
        }


        /// <summary>
        /// size0 is ignored, and the result always holds every element in row-major order.
        /// </summary>
        public static double[] Reshape(this double[,] d0, int size0 = -1)
        {
            return Accord.Math.Matrix.Reshape(d0, Accord.Math.MatrixOrder.CRowMajor);
        }

        public static double[,] Reshape(this double[] d0, int size0, int size1)
        {
            return Accord.Math.Matrix.Reshape(d0, size0, size1, Accord.Math.MatrixOrder.CRowMajor);
        }

        /// <summary>
        /// Fills the new shape in row-major order from the flat input. If the input is shorter than
        /// the shape, indexing throws; any extra input elements are never read.
        /// </summary>
        public static double[,,] Reshape(this double[] d0, int size0, int size1, int size2)
        {
            int size = GetSizeI(d0, 0);
            if (size0 == -1) size0 = size / (size1 * size2);
            if (size1 == -1) size1 = size / (size0 * size2);
            if (size2 == -1) size2 = size / (size0 * size1);

            double[,,] d = new double[size0, size1, size2];
            int m = GetSizeI(d, 0);
            int n = GetSizeI(d, 1);
            int p = GetSizeI(d, 2);
            int i1 = 0;

            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    for (int k = 0; k < p; k++)
                    {
                        d[i, j, k] = d0[i1];
                        i1++;
                    }

            return d;
        }



        /// <summary>
        /// Set Zeros all N X P Matrix
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static double[,] Zeros(int rows, int columns)
        {
            return Accord.Math.Matrix.Zeros(rows, columns);
        }

        /// <summary>
        /// Set Ones all N X P Matrix
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static double[,] Ones(int rows, int columns)
        {
            return Accord.Math.Matrix.Ones(rows, columns);
        }



        /// <summary>
        /// Set Ones all N Vector
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        public static double[] Ones(int rows)
        {
            double[] d = new double[rows];
            for (int i = 0; i < rows; i++)
                d[i] = 1;
            return d;
        }




        /// <summary>
        /// Matrix Multiplication
        /// https://en.wikipedia.org/wiki/Matrix_multiplication#Matrix_product_(two_matrices)
        /// </summary>
        /// <param name="d0">[rows, cols] matrix</param>
        /// <param name="d1">[cols1, rows1] matrix</param>
        /// <returns>[rows, rows1]</returns>
        public static double[,] Dot(this double[,] d0, double[,] d1)
        {
            return Accord.Math.Matrix.Dot(d0, d1);
        }

        /// <summary>
        /// A hand-written triple-loop product. It throws if the inner dimensions differ. The result
        /// starts at zero and accumulates.
        /// </summary>
        public static double[,] DotE(this double[,] a, double[,] b)
        {
            double[,] c = new double[GetSizeI(a, 0), GetSizeI(b, 1)];
            int Ni = GetSizeI(c, 0);
            int Nj = GetSizeI(c, 1);

            int Nk = GetSizeI(a, 1);
            if (GetSizeI(a, 1) != GetSizeI(b, 0) || GetSizeI(c, 0) > GetSizeI(a, 0) || GetSizeI(c, 1) > GetSizeI(b, 1))
                throw new Exception("axes don't match array");

            for (int i = 0; i < Ni; i++)
            {
                for (int j = 0; j < Nj; j++)
                {
                    for (int k = 0; k < Nk; k++)
                    {
                        c[i, j] += ((double)a[i, k] * (double)b[k, j]);
                    }
                }
            }

            return c;
        }


        /// <summary>
        /// Batched product: slice k of a (m x p) times slice k of b (p x n). A batch size of 1 on
        /// either side is reused for every slice. The batch count comes from a only; b's batch size
        /// is not checked against it.
        /// </summary>
        public static double[,,] MatMul(this double[,,] a, double[,,] b)
        {
            int sza0 = GetSizeI(a, 0);
            int szb0 = GetSizeI(b, 0);

            int szam1 = GetSizeI(a, 1);
            int szbm2 = GetSizeI(b, 2);
            double[,,] c = new double[GetSizeI(a, 0), szam1, szbm2];


            int Nj = GetSizeI(c, 1);
            int Nk = GetSizeI(c, 2);
            int Nm = GetSizeI(a, 2);

            int ia = 0; int ib = 0;
            double v = 0;
            for (int ik = 0; ik < sza0; ik++)
            {
                // ia and ib choose the batch slice, pinned to 0 when that side has a single slice.
                ia = ik; if (sza0 == 1) ia = 0;
                ib = ik; if (szb0 == 1) ib = 0;

                for (int ij = 0; ij < Nj; ij++)
                    for (int il = 0; il < Nk; il++)
                    {
                        v = 0;
                        for (int im = 0; im < Nm; im++)
                            v += a[ia, ij, im] * b[ib, im, il];
                        c[ik, ij, il] = v;
                    }


            }

            return c;
        }


        /// <summary>
        /// Matrix Multiplication
        /// https://en.wikipedia.org/wiki/Matrix_multiplication#Matrix_product_(two_matrices)
        /// </summary>
        /// <param name="a">[rows, cols] matrix</param>
        /// <param name="b">[cols1, rows1] matrix</param>
        /// <returns>[rows, rows1]</returns>
        public static double[,] MatMul(this double[,] a, double[,] b)
        {
            return DSMatrix.Dot(a, b);
        }


        /// <summary>
        /// Matrix Multiplication
        /// https://en.wikipedia.org/wiki/Matrix_multiplication#Matrix_product_(two_matrices)
        /// </summary>
        /// <param name="d0">[rows, cols] matrix</param>
        /// <param name="d1">[cols1, rows1] matrix</param>
        /// <returns>[rows, rows1]</returns>
        public static decimal[,] Dot(this decimal[,] d0, decimal[,] d1)
        {
            return Accord.Math.Matrix.Dot(d0, d1);
        }


        /// <summary>
        /// Matrix Multiplication
        /// https://en.wikipedia.org/wiki/Matrix_multiplication#Matrix_product_(two_matrices)
        /// </summary>
        /// <param name="d0">[rows, cols] matrix</param>
        /// <param name="d1">[cols1, rows1] matrix</param>
        /// <returns>[rows, rows1]</returns>
        public static double Dot(this double[] d0, double[] d1)
        {
            return Accord.Math.Matrix.Dot(d0, d1);
        }

        public static double[] Dot(this double[,] d0, double[] d1)
        {
            return Accord.Math.Matrix.Dot(d0, d1);
        }

        public static double[] Dot(this double[] d0, double[,] d1)
        {
            return Accord.Math.Matrix.Dot(d0, d1);
        }

        /// <summary>
        /// Cross Product
        ///     Cross product of two 3-D vectors.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="d1"></param>
        /// <returns></returns>
        public static double[] Cross(this double[] d0, double[] d1)
        {
            return Accord.Math.Matrix.Cross(d0, d1);
        }

        /// <summary>
        /// Trace Of array
        ///     Return the sum along diagonals of the array.
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double Trace(this double[,] d0)
        {
            return Accord.Math.Matrix.Trace(d0);
        }


        /// <summary>
        /// Sort array by value
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        public static double[] Sort(this double[] d0, bool asc = true, bool overwrite = false)
        {
            // The overwrite path sorts in place and always ascends, ignoring asc.
            if (overwrite)
            {
                Array.Sort(d0);
                return d0;
            }

            int n = d0.Length;
            double v0;
            if (!overwrite)
                d0 = Accord.Math.Vector.Copy(d0);

            // Bubble sort on a copy, n passes over adjacent pairs, so the input array is left
            // unchanged. NaN comparisons are false, so NaN values are never swapped.
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n - 1; j++)
                {
                    v0 = d0[j];
                    if (asc)
                    {
                        if (d0[j] > d0[j + 1])
                        {
                            v0 = d0[j + 1];
                            d0[j + 1] = d0[j];
                            d0[j] = v0;

                        }
                    }
                    else
                    {
                        if (d0[j] < d0[j + 1])
                        {
                            v0 = d0[j + 1];
                            d0[j + 1] = d0[j];
                            d0[j] = v0;
                        }
                    }
                }
            }

            return d0;
        }



        /// <summary>
        /// Sort array by value
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        public static int[] SortArg(this double[] d0, bool asc = true)
        {
            int[] d = Accord.Math.Matrix.ArgSort(d0);
            // Descending order is produced by reversing the ascending argsort. Among equal values
            // this also reverses their relative order.
            if (!asc)
                d = d.Reversed();

            return d;
        }



        /// <summary>
        /// Create Vecor [l]
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public static double[] CreateMatrixDouble1D(long l)
        {
            return new double[l];
        }


        /// <summary>
        /// Create Vecor [l]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="l"></param>
        /// <returns></returns>
        public static T[] CreateMatrix1D<T>(long l)
        {
            return new T[l];
        }

        /// <summary>
        /// Create Vecor [l]
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public static double[] CreateJMatrixDouble1D(long l)
        {
            return CreateMatrixDouble1D(l);
        }


        /// <summary>
        /// Create Vecor [l]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="l"></param>
        /// <returns></returns>
        public static T[] CreateJMatrix1D<T>(long l)
        {
            return CreateMatrix1D<T>(l);
        }


        /// <summary>
        /// Create Matrix[ l1, l2 ]
        /// </summary>
        /// <returns></returns>
        public static double[,] CreateMatrixDouble2D(long l, long l1)
        {
            return new double[l, l1];
        }


        /// <summary>
        /// Create Matrix[ l1, l2 ]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[,] CreateMatrix2D<T>(long l, long l1)
        {
            return new T[l, l1];
        }


        /// <summary>
        /// Create Matrix[ l1, l2 ]
        /// </summary>
        /// <returns></returns>
        public static double[][] CreateJMatrixDouble2D(long l, long l1)
        {
            return CreateJMatrix2D<double>(l, l1);
        }


        /// <summary>
        /// Create Matrix[ l1, l2 ]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[][] CreateJMatrix2D<T>(long l, long l1)
        {
            // Each row is its own array of length l1. The int loop index limits l to int range.
            T[][] d = new T[l][];
            for (int i = 0; i < l; i++)
                d[i] = new T[l1];
            return d;
        }




        /// <summary>
        /// Create Matrix[ l1, l2, l3 ]
        /// </summary>
        /// <returns></returns>
        public static double[,,] CreateMatrixDouble3D(long l, long l1, long l2)
        {
            return new double[l, l1, l2];
        }


        /// <summary>
        /// Create Matrix[ l1, l2, l3 ]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[,,] CreateMatrix3D<T>(long l, long l1, long l2)
        {
            return new T[l, l1, l2];
        }


        /// <summary>
        /// Create Matrix[ l1, l2, l3 ]
        /// </summary>
        /// <returns></returns>
        public static double[][][] CreateJMatrixDouble3D(long l, long l1, long l2)
        {
            return CreateJMatrix3D<double>(l, l1, l2);
        }


        /// <summary>
        /// Create Matrix[ l1, l2, l3 ]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[][][] CreateJMatrix3D<T>(long l, long l1, long l2)
        {
            // Allocates every inner level, so no entry is left null.
            T[][][] d = new T[l][][];
            for (int i = 0; i < l; i++)
            {
                d[i] = new T[l1][];
                for (int j = 0; j < l1; j++)
                    d[i][j] = new T[l2];
            }
            return d;
        }


        /// <summary>
        /// Create Matrix[ l1, l2, l3, l4 ]
        /// </summary>
        /// <returns></returns>
        public static double[,,,] CreateMatrixDouble4D(long l, long l1, long l2, long l3)
        {
            return new double[l, l1, l2, l3];
        }


        /// <summary>
        /// Create Matrix[ l1, l2, l3, l4 ]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[,,,] CreateMatrix4D<T>(long l, long l1, long l2, long l3)
        {
            return new T[l, l1, l2, l3];
        }


        /// <summary>
        /// Create Matrix[ l1, l2, l3, l4 ]
        /// </summary>
        /// <returns></returns>
        public static double[][][][] CreateJMatrixDouble4D(long l, long l1, long l2, long l3)
        {
            return CreateJMatrix4D<double>(l, l1, l2, l3);
        }


        /// <summary>
        /// Create Matrix[ l1, l2, l3, l4 ]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[][][][] CreateJMatrix4D<T>(long l, long l1, long l2, long l3)
        {
            // Allocates all four levels, so every leaf has length l3.
            T[][][][] d = new T[l][][][];
            for (int i = 0; i < l; i++)
            {
                d[i] = new T[l1][][];
                for (int j = 0; j < l1; j++)
                {
                    d[i][j] = new T[l2][];
                    for (int k = 0; k < l2; k++)
                        d[i][j][k] = new T[l3];
                }
            }
            return d;
        }




        /// <summary>
        /// Make matrix from vecor 1 X N => N 
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] MatrixNx1(this double[] d0)
        {
            if (d0 == null) return null;
            return Accord.Math.Matrix.ColumnVector(d0);
        }


        /// <summary>
        /// Make data 3d from data 2d 1x N => NxNx1 
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,,] MatrixNxNx1(this double[,] d0)
        {
            // The result has shape [rows, cols, 1]; the outer loop runs only once.
            if (d0 == null) return null;
            int Nm = GetSizeI(d0, 0);
            int Nn = GetSizeI(d0, 1);
            double[,,] d = new double[GetSizeI(d0, 0), GetSizeI(d0, 1), 1];
            for (int i = 0; i < 1; i++)
                for (int m = 0; m < Nm; m++)
                    for (int n = 0; n < Nn; n++)
                        d[m, n, i] = d0[m, n];

            return d;
        }

        /// <summary>
        /// Make matrix from vecor 1 X N => N 
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static decimal[,] MatrixNx1(this decimal[] d0)
        {
            if (d0 == null) return null;
            return Accord.Math.Matrix.ColumnVector(d0);
        }

        /// <summary>
        /// Make matrix from vecor 1 X N =>  1 X N
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] Matrix1xN(this double[] d0)
        {
            if (d0 == null) return null;
            return Accord.Math.Matrix.RowVector(d0);
        }

        /// <summary>
        /// Make matrix from vecor 1 X N =>  1 X N
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,,] Matrix1xNxN(this double[,] d0)
        {
            // The result has shape [1, rows, cols], a single slice holding a copy of the 2-D
            // input.
            if (d0 == null) return null;
            int Nm = GetSizeI(d0, 0);
            int Nn = GetSizeI(d0, 1);
            double[,,] d = new double[1, Nm, Nn];
            for (int i = 0; i < 1; i++)
                for (int m = 0; m < Nm; m++)
                    for (int n = 0; n < Nn; n++)
                        d[i, m, n] = d0[m, n];
            return d;
        }


        /// <summary>
        /// Make matrix from vecor 1 X N =>  1 X N
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static decimal[,] Matrix1xN(this decimal[] d0)
        {
            if (d0 == null) return null;
            return Accord.Math.Matrix.RowVector(d0);
        }

        /// <summary>
        /// Make matrix from vecor 1 X N => N 
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[][] JMatrixNx1(this double[] d0)
        {
            if (d0 == null) return null;
            return Accord.Math.Jagged.ColumnVector(d0);
        }

        /// <summary>
        /// Make matrix from vecor 1 X N =>  1 X N
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[][] JMatrix1xN(this double[] d0)
        {
            if (d0 == null) return null;
            return Accord.Math.Jagged.RowVector(d0);
        }


        /// <summary>
        /// Create Daigonal Matrix [rows, columns]
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="value">value on the diagonal</param>
        /// <returns></returns>
        public static double[,] DiagonalEye(int rows, int columns = 0, double value = 1)
        {
            // A columns value of 0 means square. The diagonal length is min(rows, columns); for
            // example, 2x4 gets value at [0,0] and [1,1].
            if (columns == 0) columns = rows;
            double[,] d = Zeros(rows, columns);
            int sz = rows;
            if (sz > columns) sz = columns;
            for (int i = 0; i < sz; i++)
                d[i, i] = value;

            return d;
        }


        /// <summary>
        /// Interchange two axes of an array. 
        /// Returns
        ///    a_swapped: ndarray
        /// see: https://numpy.org/doc/stable/reference/generated/numpy.swapaxes.html
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="axis1"></param>
        /// <param name="axis2"></param>
        /// <returns></returns>
        public static double[,,] SwapAxes(this double[,,] d0, int axis1, int axis2)
        {
            // Negative axes count from the end: -1 becomes 2.
            int ndim = 3;
            if (axis1 < 0)
            {
                axis1 = ndim + axis1;
            }
            if (axis2 < 0)
            {
                axis2 = ndim + axis2;
            }

            double[,,] d = null;

            // Equal axes give a same-shape copy. Only axes 0 to 2 after adjustment get an array;
            // any other pair leaves d null and the loop below throws.
            if (axis1 == axis2)
                d = new double[GetSizeI(d0, 0), GetSizeI(d0, 1), GetSizeI(d0, 2)];
            else if (axis1 == 0 && axis2 == 1)
                d = new double[GetSizeI(d0, 1), GetSizeI(d0, 0), GetSizeI(d0, 2)];
            else if (axis1 == 0 && axis2 == 2)
                d = new double[GetSizeI(d0, 2), GetSizeI(d0, 1), GetSizeI(d0, 0)];

            else if (axis1 == 1 && axis2 == 0)
                d = new double[GetSizeI(d0, 1), GetSizeI(d0, 0), GetSizeI(d0, 2)];
            else if (axis1 == 1 && axis2 == 2)
                d = new double[GetSizeI(d0, 0), GetSizeI(d0, 2), GetSizeI(d0, 1)];

            else if (axis1 == 2 && axis2 == 0)
                d = new double[GetSizeI(d0, 2), GetSizeI(d0, 1), GetSizeI(d0, 0)];
            else if (axis1 == 2 && axis2 == 1)
                d = new double[GetSizeI(d0, 0), GetSizeI(d0, 2), GetSizeI(d0, 1)];

            int m = GetSizeI(d0, 0);
            int n = GetSizeI(d0, 1);
            int p = GetSizeI(d0, 2);

            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    for (int k = 0; k < p; k++)
                    {
                        if (axis1 == axis2)
                            d[i, j, k] = d0[i, j, k];
                        else if (axis1 == 0 && axis2 == 1)
                            d[j, i, k] = d0[i, j, k];
                        else if (axis1 == 0 && axis2 == 2)
                            d[k, j, i] = d0[i, j, k];

                        else if (axis1 == 1 && axis2 == 0)
                            d[j, i, k] = d0[i, j, k];
                        else if (axis1 == 1 && axis2 == 2)
                            d[i, k, j] = d0[i, j, k];

                        else if (axis1 == 2 && axis2 == 0)
                            d[k, j, i] = d0[i, j, k];
                        else if (axis1 == 2 && axis2 == 1)
                            d[i, k, j] = d0[i, j, k];
                    }

            return d;
        }

        /// <summary>
        /// A deep element copy, produced by swapping axis 0 with itself.
        /// </summary>
        public static double[,,] Copy(this double[,,] d0)
        {
            return SwapAxes(d0, 0, 0);
        }


















        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this IList<T> d0, int dimension = 0)
        {
            // A null list gives 0, and any dimension above 0 gives 0, since a list has one axis.
            if (d0 == null) return 0;
            if (dimension > 0) return 0;
            return d0.Count;

        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this T[] d0, int dimension = 0)
        {
            // A null array gives 0. Other dimensions go to GetLength, which throws if the
            // dimension is out of range.
            if (d0 == null) return 0;
            return d0.GetLength(dimension);

        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this T[,] d0, int dimension = 0)
        {
            if (d0 == null) return 0;
            return d0.GetLength(dimension);
        }


        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this T[,,] d0, int dimension = 0)
        {
            if (d0 == null) return 0;
            return d0.GetLength(dimension);
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this T[,,,] d0, int dimension = 0)
        {
            if (d0 == null) return 0;
            return d0.GetLength(dimension);
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this T[][] d0, int dimension = 0)
        {
            if (d0 == null) return 0;
            // Inner sizes are read from the first element only, on the assumption that the array
            // is rectangular. An empty outer array gives 0 for inner dimensions.
            if (dimension == 0)
                return d0.GetLength(0);
            if (dimension == 1)
            {
                if (GetSize(d0, 0) <= 0)
                    return 0;
                return d0[0].GetLength(0);
            }
            return 0;
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this T[][][] d0, int dimension = 0)
        {
            if (d0 == null) return 0;
            if (dimension == 0)
                return d0.GetLength(0);
            if (dimension == 1)
            {
                if (GetSize(d0, 0) <= 0)
                    return 0;
                return d0[0].GetLength(0);
            }

            // Dimension 2 reads d0[0][0]; it gives 0 when the first row is empty.
            if (dimension == 2)
            {
                if (GetSize(d0, 1) <= 0)
                    return 0;
                return d0[0][0].GetLength(0);
            }
            return 0;
        }


        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static long GetSize<T>(this T[][][][] d0, int dimension = 0)
        {
            if (d0 == null) return 0;
            if (dimension == 0)
                return d0.GetLength(0);
            if (dimension == 1)
            {
                if (GetSize(d0, 0) <= 0)
                    return 0;
                return d0[0].GetLength(0);
            }

            if (dimension == 2)
            {
                if (GetSize(d0, 1) <= 0)
                    return 0;
                return d0[0][0].GetLength(0);
            }
            // Each deeper dimension is read from the first element along every axis, and gives 0
            // if an outer axis is empty.
            if (dimension == 3)
            {
                if (GetSize(d0, 2) <= 0)
                    return 0;
                return d0[0][0][0].GetLength(0);
            }
            return 0;
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this IList<T> d0, int dimension = 0)
        {
            // Narrows to int. Sizes beyond int range would wrap.
            return (int)GetSize(d0, dimension);
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this T[] d0, int dimension = 0)
        {
            return (int)GetSize(d0, dimension);
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this T[,] d0, int dimension = 0)
        {
            return (int)GetSize(d0, dimension);
        }


        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this T[,,] d0, int dimension = 0)
        {
            return (int)GetSize(d0, dimension);
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this T[,,,] d0, int dimension = 0)
        {
            return (int)GetSize(d0, dimension);
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this T[][] d0, int dimension = 0)
        {
            return (int)GetSize(d0, dimension);
        }

        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this T[][][] d0, int dimension = 0)
        {
            return (int)GetSize(d0, dimension);
        }


        /// <summary>
        /// Return the size, the number of elements of an array.
        /// </summary>
        /// <param name="d0"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static int GetSizeI<T>(this T[][][][] d0, int dimension = 0)
        {
            return (int)GetSize(d0, dimension);
        }



        /// <summary>
        /// Return the specified diagonal from d0. 
        /// If d0 is 1-D, return a 2-D array with d0 on the specified diagonal
        /// If d0 is 2-D, return the diagonal of d0 with the given offset
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[] Diagonal(this double[,] d0)
        {
            return Accord.Math.Matrix.Diagonal(d0);
        }


        /// <summary>
        /// Extract 2D Matrix defined by index range, [from..to]
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static double[,] GetRows(this double[,] arr, int from, int to) // applies for field
        {
            if (arr == null) return null;
            // The column range 0..column count covers every column; from and to select the row
            // range.
            return Accord.Math.Matrix.Get(arr, from, to, 0, GetSizeI(arr, 1));
        }


        /// <summary>
        /// Extract 2D Matrix
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="indexes"></param>
        /// <returns></returns>
        public static double[,] GetRows(this double[,] arr, int[] indexes) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, indexes, 0, GetSizeI(arr, 1));
        }



        /// <summary>
        /// Extract 1D Vector defined by index range, [from..to]
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static double[] GetRows(this double[] arr, int from, int to) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, from, to);
        }


        /// <summary>
        /// Extract 1D Vector defined by index range, [from..to]
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static double[] GetRange(this double[] arr, int from, int to) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, from, to);
        }

        /// <summary>
        /// Extract 2D Matrix defined by index range, [from..to]
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static double[,] GetColumns(this double[,] arr, int from, int to) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, 0, GetSizeI(arr, 0), from, to);
        }

        /// <summary>
        /// Extract 2D Matrix defined by column indexes
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="indexes"></param>
        /// <returns></returns>
        public static double[,] GetColumns(this double[,] arr, int[] indexes) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, 0, GetSizeI(arr, 0), indexes);
        }

        /// <summary>
        /// Extract Rows
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static double[][] GetRows(this double[][] arr, int from, int to) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, from, to, 0, GetSizeI(arr, 1));
        }

        /// <summary>
        /// Extract Rows
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="indexes"></param>
        /// <returns></returns>       
        public static double[][] GetRows(this double[][] arr, int[] indexes) // applies for field
        {
            if (arr == null) return null;
            // The trailing false is passed through to Accord's Get.
            return Accord.Math.Matrix.Get(arr, indexes, 0, GetSizeI(arr, 1), false);
        }

        /// <summary>
        /// Extract Columns
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static double[][] GetColumns(this double[][] arr, int from, int to) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, 0, GetSizeI(arr, 0), from, to);
        }

        /// <summary>
        /// Extract Columns
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="indexes"></param>
        /// <returns></returns>
        public static double[][] GetColumns(this double[][] arr, int[] indexes) // applies for field
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.Get(arr, 0, GetSizeI(arr, 0), indexes);
        }



        /// <summary>
        /// Extract 2D Matrix, row/column where axis=0/1 param is defining an axis shift, 
        /// using x[:, :, ix] syntax, when axis =2
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="ix"></param>
        /// <returns></returns>
        public static double[,] Get2D(this double[,,] arr, int ix, int axis = 0)
        {
            // axis 0 takes arr[ix,:,:], axis 1 takes arr[:,ix,:], and axis 2 takes arr[:,:,ix].
            // Any other axis leaves c null and the size lookups return 0.
            if (arr == null) return null;
            double[,] c = null;
            if (axis == 0)
                c = new double[GetSizeI(arr, 1), GetSizeI(arr, 2)];
            if (axis == 1)
                c = new double[GetSizeI(arr, 0), GetSizeI(arr, 2)];
            if (axis == 2)
                c = new double[GetSizeI(arr, 0), GetSizeI(arr, 1)];

            int m = GetSizeI(c, 0);
            int n = GetSizeI(c, 1);

            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                {
                    if (axis == 0)
                        c[i, j] = arr[ix, i, j];
                    if (axis == 1)
                        c[i, j] = arr[i, ix, j];
                    if (axis == 2)
                        c[i, j] = arr[i, j, ix];
                }

            return c;
        }



        /// <summary>
        /// Set 2D Matrix, row/column where axis=0/1 param is defining an axis shift, 
        /// using x[:, :, ix] syntax, when axis =2
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="ix"></param>
        /// <returns></returns>
        public static void Set2D(this double[,,] arr, int ix, double[,] c, int axis = 0)
        {
            // The slice shape is taken from c; extra cells of arr are left unchanged. A null c
            // gives 0 sizes and writes nothing.
            if (arr == null) return;
            int m = GetSizeI(c, 0);
            int n = GetSizeI(c, 1);

            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                {
                    if (axis == 0)
                        arr[ix, i, j] = c[i, j];
                    if (axis == 1)
                        arr[i, ix, j] = c[i, j];
                    if (axis == 2)
                        arr[i, j, ix] = c[i, j];
                }

        }


        /// <summary>
        /// Extract Row
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="ix"></param>
        /// <returns></returns>
        public static double[] GetRow(double[,] arr, int ix)
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.GetRow(arr, ix);
        }

        /// <summary>
        /// Extract Row
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="ix"></param>
        /// <returns></returns>
        public static double[] GetRow(double[][] arr, int ix)
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.GetRow(arr, ix);
        }


        /// <summary>
        /// Extract Column
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="ix"></param>
        /// <returns></returns>
        public static double[] GetColumn(double[,] arr, int ix)
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.GetColumn(arr, ix);
        }


        /// <summary>
        /// Extract Column
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="ix"></param>
        /// <returns></returns>
        public static double[] GetColumn(double[][] arr, int ix)
        {
            if (arr == null) return null;
            return Accord.Math.Matrix.GetColumn(arr, ix);
        }



        /// <summary>
        /// Return a 1-D array in reverse order.
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[] Reversed(this double[] d0)
        {
            if (d0 == null) return null;
            // Builds a new array; the input is not modified.
            long n = GetSize(d0, 0);
            double[] d = new double[n];
            for (int i = 0; i < n; i++)
                d[i] = d0[n - i - 1];
            return d;
        }

        /// <summary>
        /// Return a 1-D array in reverse order.
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static int[] Reversed(this int[] d0)
        {
            if (d0 == null) return null;
            long n = GetSize(d0, 0);
            int[] d = new int[n];
            for (int i = 0; i < n; i++)
                d[i] = d0[n - i - 1];
            return d;
        }

        /// <summary>
        /// Compute the Moore-Penrose pseudoinverse of a matrix.
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] PseudoInverse(this double[,] d0)
        {
            return Accord.Math.Matrix.PseudoInverse(d0);
        }

        /// <summary>
        /// If Matrix Square will work if not square will Not work
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] PseudoInverse2(this double[,] d0)
        {
            SingularValueDecomposition isvd = new SingularValueDecomposition(d0);
            return isvd.Inverse();
        }


        /// <summary>
        /// Compute the Moore-Penrose pseudoinverse of a hermetian matrix.
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] PseudoInverseH(this double[,] d0)
        {
            return Accord.Math.Matrix.PseudoInverse(d0);
        }


        /// <summary>
        /// Compute the Moore-Penrose pseudoinverse of a matrix.
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static decimal[,] PseudoInverse(this decimal[,] d0)
        {
            return Accord.Math.Matrix.PseudoInverse(d0);
        }





        /// <summary>
        /// Convert to String of 1 Dimension data only
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static string ToString(this IList<double> d0, bool full_mx = false)
        {
            // Unless full_mx is set, output is cut after index 20 and resumes at the last 10
            // elements. For example, with n = 100 it prints 0..20, a "......." marker, then
            // 90..99.
            if (d0 == null) return "null";
            long n = GetSize(d0, 0);
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("size(" + n + ")[");
            for (int i = 0; i < n; ++i)
            {
                if (i > 0)
                    sb.Append(",");
                if (!full_mx && i > 20 && i < n - 10)
                {
                    // Jumping the loop index skips the middle in one step; the ++i that follows
                    // does not advance it past n - 10, because the append below uses the new
                    // index.
                    i = (int)n - 10; sb.Append(".......,");
                }
                sb.Append(d0[i] + "");
            }
            sb.Append("]");
            return sb.ToString();
        }


        /// <summary>
        /// Convert to String of 1 Dimension data only
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static string ToString(this IList<float> d0, bool full_mx = false)
        {
            if (d0 == null) return "null";
            long n = GetSize(d0, 0);
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("size(" + n + ")[");
            for (int i = 0; i < n; ++i)
            {
                if (i > 0)
                    sb.Append(",");
                if (!full_mx && i > 20 && i < n - 10)
                {
                    i = (int)n - 10; sb.Append(".......,");
                }
                sb.Append(d0[i] + "");
            }
            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// Convert to String of 1 Dimension data only
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static string ToString(this double[] d0, bool full_mx = false)
        {
            if (d0 == null) return "null";
            long n = GetSize(d0, 0);
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("size(" + n + ")[");
            for (long i = 0; i < n; ++i)
            {
                if (i > 0)
                    sb.Append(",");
                if (!full_mx && i > 20 && i < n - 10)
                {
                    // The cast to int suits arrays shorter than int range.
                    i = (int)n - 10; sb.Append(".......,");
                }
                sb.Append(d0[i] + "");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Convert to String of 1 Dimension data only
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static string ToString(this int[] d0, bool full_mx = false)
        {
            if (d0 == null) return "null";
            long n = GetSize(d0, 0);
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("size(" + n + ")[");
            for (long i = 0; i < n; ++i)
            {
                if (i > 0)
                    sb.Append(",");
                if (!full_mx && i > 20 && i < n - 10)
                {
                    i = (int)n - 10; sb.Append(".......,");
                }
                sb.Append(d0[i] + "");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Convert to String of 2 Dimension data only
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static string ToString(this double[,] d0, bool full_mx = false)
        {
            if (d0 == null) return "null";
            double d;
            long m = GetSize(d0, 0);
            long n = GetSize(d0, 1);
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("size(" + m + "," + n + ")[");
            // Rows and columns are truncated independently, each keeping its first 21 and last 10
            // entries.
            for (long i = 0; i < m; ++i)
            {
                if (i > 0)
                    sb.Append(",");
                if (!full_mx && i > 20 && i < m - 10)
                {
                    i = (int)m - 10; sb.Append(".......,");
                }
                sb.Append("[");
                for (long j = 0; j < n; ++j)
                {
                    if (j > 0)
                        sb.Append(",");
                    if (!full_mx && j > 20 && j < n - 10)
                    {
                        j = (int)n - 10; sb.Append(".......,");
                    }
                    d = d0[i, j];
                    sb.Append(d + "");
                }
                sb.Append("]");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Convert to String of 2 Dimension data only
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static string ToString(this string[,] d0, bool full_mx = false)
        {
            if (d0 == null) return "null";
            string d;
            long m = GetSize(d0, 0);
            long n = GetSize(d0, 1);
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("size(" + m + "," + n + ")[");
            for (long i = 0; i < m; ++i)
            {
                if (i > 0)
                    sb.Append(",");
                if (!full_mx && i > 20 && i < m - 10)
                {
                    i = (int)m - 10; sb.Append(".......,");
                }
                sb.Append("[");
                for (long j = 0; j < n; ++j)
                {
                    if (j > 0)
                        sb.Append(",");
                    if (!full_mx && j > 20 && j < n - 10)
                    {
                        j = (int)n - 10; sb.Append(".......,");
                    }
                    d = d0[i, j];
                    sb.Append(d + "");
                }
                sb.Append("]");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Convert to String of 3 Dimension data only
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static string ToString(this double[,,] d0, bool full_mx = false)
        {
            // All three axes are truncated independently with the same 21 + 10 rule.
            if (d0 == null) return "null";
            double d;
            long m = GetSize(d0, 0);
            long n = GetSize(d0, 1);
            long o = GetSize(d0, 2);
            DSStringBuilder sb = new DSStringBuilder();
            sb.Append("size(" + m + "," + n + "," + o + ")[");
            for (long i = 0; i < m; ++i)
            {
                if (i > 0)
                    sb.Append(",");
                if (!full_mx && i > 20 && i < m - 10)
                {
                    i = (int)m - 10; sb.Append(".......,");
                }
                sb.Append("[");
                for (long j = 0; j < n; ++j)
                {
                    if (j > 0)
                        sb.Append(",");
                    if (!full_mx && j > 20 && j < n - 10)
                    {
                        j = (int)n - 10; sb.Append(".......,");
                    }
                    sb.Append("[");
                    for (long l = 0; l < o; ++l)
                    {
                        if (l > 0)
                            sb.Append(",");
                        if (!full_mx && l > 20 && l < o - 10)
                        {
                            l = (int)o - 10; ; sb.Append(".......,");
                        }
                        d = d0[i, j, l];
                        sb.Append(d + "");
                    }
                    sb.Append("]");
                }
                sb.Append("]");
            }
            sb.Append("]");
            return sb.ToString();
        }



        /// <summary>
        /// Holds U, the singular values, and V as returned by Accord. Despite the name,
        /// RightSingularVectors holds V and is not transposed.
        /// </summary>
        public class SingularValueDecData
        {
            public double[,] LeftSingularVectors;
            public double[] Diagonal;
            public double[,] RightSingularVectors;
        }


        /// <summary>
        /// Singular Value Decomposition for 2D arrays. The result of this decomposition is computed when the class is created. Once computed, the results can be retrieved using the LeftSingularVectors, RightSingularVectors and Diagonal properties.
        /// For an mxn matrix A with m>= n, the singular value decomposition is an mxn matrix U, an nxn diagonal matrix S, and an nxn matrix V so that A= U S V^T.The singular values, s_k = S[k, k], are non-negative and are usually ordered in decreasing order. The singular value decomposition always exists, so the constructor will never fail.The matrix condition number and the effective numerical rank can be computed from this decomposition.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="full_matrices">If false, the results are truncated to the reduced size</param>
        /// <returns></returns>
        public static SingularValueDecData SingularValueDecomposition(double[,] d, bool full_matrices = true, bool safe_mode = false)
        {
            try
            {                
                // Accord is asked to compute both left and right vectors. The fourth argument is
                // passed through to Accord unchanged.
                SingularValueDecomposition svd = new SingularValueDecomposition(d, true, true, true);
                double[,] u = svd.LeftSingularVectors;
                double[] s = svd.Diagonal;
                double[,] vt = svd.RightSingularVectors;
                // Reduced mode keeps the first min(rows of U, rows of V) columns of U and V, and
                // the same number of singular values. For example, a 5x3 input with 5x5 U keeps 3
                // columns.
                if (!full_matrices)
                {
                    int N = GetSizeI(u, 0);
                    int M = GetSizeI(vt, 0);
                    int NM = Math.Min(N, M);
                    u = Accord.Math.Matrix.Get(u, 0, N, 0, NM);
                    vt = Accord.Math.Matrix.Get(vt, 0, M, 0, NM);
                    s = Accord.Math.Matrix.Get(s, 0, NM);
                }
                return new SingularValueDecData() { LeftSingularVectors = u, Diagonal = s, RightSingularVectors = vt };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Eigenvalues come as separate real and imaginary parts; EigenVectors is the matrix from
        /// Accord.
        /// </summary>
        public class EigenValueDecData
        {
            public double[] RealEigenValues;
            public double[] ImaginaryEigenValues;
            public double[,] EigenVectors;
        }



        /// <summary>
        /// http://accord-framework.net/docs/html/T_Accord_Math_Decompositions_EigenvalueDecomposition.htm
        /// asymmetric or symmetric matrix, create eigenvector val1, eigenval, val2.
        /// Eigendecomposition
        /// </summary>
        /// <param name="data"></param>
        /// <param name="assumeSymmetric"></param>
        /// <param name="do_override"></param>
        /// <returns></returns>
        public static EigenValueDecData EigenValueDecomposition(double[,] data, bool assumeSymmetric, bool do_override = false, bool sort = false)
        {
            // All three flags are passed to Accord unchanged.
            EigenvalueDecomposition ed = new EigenvalueDecomposition(data, assumeSymmetric, do_override, sort);
            return new EigenValueDecData()
            {
                RealEigenValues = ed.RealEigenvalues,
                ImaginaryEigenValues = ed.ImaginaryEigenvalues,
                EigenVectors = ed.Eigenvectors
            };
        }

        /// <summary>
        /// The first difference has length n - 1; for example, [1,4,9] gives [3,5]. An empty input
        /// throws, because the length -1 is invalid.
        /// </summary>
        public static double[] MatrixDiff(double[] dd)
        {
            double[] output = new double[dd.Length - 1];

            for (int ii = 0; ii < dd.Length - 1; ii++)
            {
                output[ii] = dd[ii + 1] - dd[ii];
            }
            return output;
        }

        /// <summary>
        /// Calculate the n-th discrete difference along the given axis.
        /// </summary>
        /// <param name="dd"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static double[,] MatrixDiff(double[,] dd, int dimension = 0)
        {
            // Dimension 0 differences consecutive rows, giving (rows - 1) x cols. Dimension 1
            // differences consecutive columns.
            if (dimension == 0)
            {
                double[,] output = CreateMatrixDouble2D(GetSize(dd, 0) - 1, GetSize(dd, 1));

                for (int pp = 0; pp < GetSize(dd, 1); pp++)
                {
                    for (int ii = 0; ii < GetSize(dd, 0) - 1; ii++)
                    {
                        output[ii, pp] = dd[ii + 1, pp] - dd[ii, pp];
                    }
                }
                return output;
            }
            else if (dimension == 1)
            {
                double[,] output = CreateMatrixDouble2D(GetSize(dd, 0), GetSize(dd, 1) - 1);

                for (int ii = 0; ii < GetSize(dd, 0); ii++)
                {
                    for (int pp = 0; pp < GetSize(dd, 1) - 1; pp++)
                    {
                        output[ii, pp] = dd[ii, pp + 1] - dd[ii, pp];
                    }
                }
                return output;
            }

            // Any dimension other than 0 or 1 gives null.
            return null;
        }

        /// <summary>
        /// Double To Decimal [rows, columns]
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static decimal[,] ToDecimal(double[,] d0)
        {
            // The decimal cast throws OverflowException for NaN, Infinity, or values outside
            // decimal range.
            decimal[,] d = new decimal[GetSize(d0, 0), GetSize(d0, 1)];
            for (int i = 0; i < GetSize(d, 0); i++)
                for (int j = 0; j < GetSize(d, 1); j++)
                    d[i, j] = (decimal)d0[i, j];

            return d;
        }


        /// <summary>
        /// Decimal To Double [rows, columns]
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[,] ToDouble(decimal[,] d0)
        {
            double[,] d = CreateMatrixDouble2D(GetSize(d0, 0), GetSize(d0, 1));
            for (int i = 0; i < GetSize(d, 0); i++)
                for (int j = 0; j < GetSize(d, 1); j++)
                    d[i, j] = (double)d0[i, j];

            return d;
        }


        /// <summary>
        /// Double To Decimal [rows]
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static decimal[] ToDecimal(double[] d0)
        {
            decimal[] d = new decimal[GetSize(d0, 0)];
            for (int i = 0; i < GetSize(d, 0); i++)
                d[i] = (decimal)d0[i];

            return d;
        }


        /// <summary>
        /// Decimal To Double [rows]
        /// </summary>
        /// <param name="d0"></param>
        /// <returns></returns>
        public static double[] ToDouble(decimal[] d0)
        {
            double[] d = new double[GetSize(d0, 0)];
            for (int i = 0; i < GetSize(d, 0); i++)
                d[i] = (double)d0[i];

            return d;
        }


        #region debug breaks

        /// <summary>
        /// An empty hook called after each 2-D elementwise operation.
        /// </summary>
        public static void DebugCheck(string fu, double[,] d0, double[,] d1, double[,] d)
        {
        }

        #endregion
    }
}

/*
 * Computes discrete Fourier and Hartley transforms over real and imaginary parts kept in separate
 * lists of doubles, together with the convolutions, correlations and cross spectra built on them.
 * The FFTr4*, FFTr2* and FFTReal methods copy the input into the output lists and run butterfly
 * stages there, with twiddles from Math.Cos and Math.Sin. The FFTA_* methods work in place on
 * XReal and XImag, using tables from the MakeSinCosTable methods. Their convolution and
 * correlation wrappers chain a forward transform, a product of spectra and an inverse transform.
 * Nothing is kept between calls: every table and scratch array is allocated per call.
 */
using System;
using System.Collections.Generic;

using Accord;
using Accord.Math;
using Accord.Math.Transforms;
using System.Numerics;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.Maths
{
    /// <summary>
	/// Класс для вычисления Фурье-преобразований и их модификаций
	/// </summary>
    public class DTFFT
    {
        /// <summary>
        /// БПФ с децимацией по времени и основанием 4
        /// </summary>
        /// <param name="input_real"></param>
        /// <param name="input_imag"></param>
        /// <param name="size"></param>
        /// <param name="output_real"></param>
        /// <param name="output_imag"></param>
        /// <returns></returns>
        public static double FFTr4td(IList<double> input_real, IList<double> input_imag, int size, IList<double> output_real, IList<double> output_imag)
        {
            // Radix-4 decimation-in-time transform from input to output. It makes a copy in base-4
            // digit-reversed order, then runs a first stage on adjacent quartets, the middle
            // stages, and a last stage whose quartets lie n/4 apart. n is taken to be a power of
            // 4. No check is made and no 1/n scaling is applied.
            int n = size;
            // Angle of one bin; every stage twiddle is a multiple of it. For size = 16 it is π/8.
            double resolution = 2 * Math.PI / size;

            double a0r, a0i, a1r, a1i, a2r, a2i, a3r, a3i;
            double b0r, b0i, b1r, b1i, b2r, b2i;
            double sinw, cosw;

            // Number of radix-4 stages: log base 4 of n, truncated to an integer. n = 64 gives 3.
            int m = (int)(Math.Log(n) / Math.Log(4));
            int logint = 1; int n1 = 1;
            int n2 = n / 4;

            // Indices 0 and n−1 have all base-4 digits equal (all 0 or all 3), so digit reversal
            // maps them to themselves and they are copied outside the loop. When input_imag is
            // null, nothing is written to output_imag. The butterflies below then read whatever
            // output_imag already holds, so such callers pass it in zeroed.
            output_real[0] = input_real[0]; if (input_imag != null) output_imag[0] = input_imag[0];
            output_real[n - 1] = input_real[n - 1]; if (input_imag != null) output_imag[n - 1] = input_imag[n - 1];
            int i;
            // Each output element is gathered from the digit-reversed input index. Input and
            // output must therefore be different lists: on a shared list, writing output[i] would
            // overwrite values that later iterations still read as input.
            for (i = 1; i <= n - 2; i++)
            {
                int j = i;
                int ibr = 0;
                // Each pass takes the two low bits of j as one base-4 digit and places it m−istep
                // digits up, which reverses the digit order. For n = 16 (m = 2), i = 6 has digits
                // 1,2 (high to low) and maps to ibr = 2·4 + 1 = 9. i = 1 maps to 4.
                for (int istep = 1; istep <= m; istep++)
                {
                    int jbit = 0;
                    for (int ibit = 0; ibit <= 1; ibit++)
                    {
                        // (j − j/2·2) is the lowest bit of j; weighting it by 2^ibit assembles the
                        // two-bit digit.
                        jbit = jbit + (j - j / 2 * 2) * (int)Math.Pow(2.0, ibit);
                        j = j / 2;
                    }
                    ibr = ibr + jbit * (int)Math.Pow(4.0, (m - istep));
                }
                output_real[i] = input_real[ibr]; if (input_imag != null) output_imag[i] = input_imag[ibr];
            }

            // First stage: quartets of adjacent elements (n1 = 1) need no twiddles. Multiplying by
            // −i swaps the real and imaginary parts with a sign change. So m2 becomes a0 − i·a1 −
            // a2 + i·a3, m3 becomes a0 − a1 + a2 − a3, and m4 becomes a0 + i·a1 − a2 − i·a3.
            for (int ij = 0; ij <= n2 - 1; ij++)
            {
                int j = ij * 4;
                int m1 = j;
                int m2 = m1 + n1;
                int m3 = m2 + n1;
                int m4 = m3 + n1;
                a0r = output_real[m1]; a0i = output_imag[m1];
                a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3];
                a3r = output_real[m4]; a3i = output_imag[m4];
                output_real[m1] = a0r + a1r + a2r + a3r; output_imag[m1] = a0i + a1i + a2i + a3i;
                output_real[m2] = a0r + a1i - a2r - a3i; output_imag[m2] = a0i - a1r - a2i + a3r;
                output_real[m3] = a0r - a1r + a2r - a3r; output_imag[m3] = a0i - a1i + a2i - a3i;
                output_real[m4] = a0r - a1i - a2r + a3i; output_imag[m4] = a0i + a1r - a2i - a3r;
            }

            // Middle stages, run only when m ≥ 3. Each multiplies the quartet spacing n1 by 4 and
            // divides the group count n2 by 4; fy is the twiddle step for the stage. For n = 64
            // this loop runs once with n1 = 4, n2 = 4 and fy = 2π/16, over four blocks of 16
            // elements with four quartets each.
            for (int logi = 2; logi <= m - 1; logi++)
            {
                n1 *= 4;
                n2 = n2 / 4;
                logint = n1;
                double fy = resolution * n2;
                for (int j = 0; j <= n2 - 1; j++)
                {
                    // fac is the start index of the block (4·logint elements) and steps by one per
                    // quartet. It holds whole numbers although it is typed double.
                    double fac = j * logint * 4;
                    for (int iicnt = 0; iicnt <= logint - 1; iicnt++)
                    {
                        int m1 = (int)fac;
                        int m2 = m1 + n1;
                        int m3 = m2 + n1;
                        int m4 = m3 + n1;
                        a0r = output_real[m1]; a0i = output_imag[m1];
                        a1r = output_real[m2]; a1i = output_imag[m2];
                        a2r = output_real[m3]; a2i = output_imag[m3];
                        a3r = output_real[m4]; a3i = output_imag[m4];
                        // The quartet at offset iicnt gets angles fre, 2·fre and 3·fre. Each b
                        // term is a1, a2 or a3 multiplied by cos − i·sin of its angle, that is by
                        // exp(−i·angle). The same four combinations as in the first stage follow.
                        double fre = fy * iicnt;
                        cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                        b0r = a1r * cosw + a1i * sinw; b0i = a1i * cosw - a1r * sinw;
                        b1r = a2r * Math.Cos(fre * 2) + a2i * Math.Sin(fre * 2); b1i = a2i * Math.Cos(fre * 2) - a2r * Math.Sin(fre * 2);
                        b2r = a3r * Math.Cos(fre * 3) + a3i * Math.Sin(fre * 3); b2i = a3i * Math.Cos(fre * 3) - a3r * Math.Sin(fre * 3);
                        output_real[m1] = a0r + b0r + b1r + b2r; output_imag[m1] = a0i + b0i + b1i + b2i;
                        output_real[m2] = a0r + b0i - b1r - b2i; output_imag[m2] = a0i - b0r - b1i + b2r;
                        output_real[m3] = a0r - b0r + b1r - b2r; output_imag[m3] = a0i - b0i + b1i - b2i;
                        output_real[m4] = a0r - b0i - b1r + b2i; output_imag[m4] = a0i + b0r - b1i - b2r;
                        fac++;
                    }
                }
            }

            // Last stage: the four inputs are n/4 apart and the twiddle angle is resolution·iicnt.
            // First, middle and last stages together make m stages when m ≥ 2. For n = 16 only the
            // first stage and this one run.
            n2 = n / 4;
            for (int iicnt = 0; iicnt <= n / 4 - 1; iicnt++)
            {
                int m1 = iicnt;
                int m2 = m1 + n2;
                int m3 = m2 + n2;
                int m4 = m3 + n2;
                a0r = output_real[m1]; a0i = output_imag[m1];
                a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3];
                a3r = output_real[m4]; a3i = output_imag[m4];
                double fre = resolution * iicnt;
                cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                b0r = a1r * cosw + a1i * sinw; b0i = a1i * cosw - a1r * sinw;
                b1r = a2r * Math.Cos(fre * 2) + a2i * Math.Sin(fre * 2); b1i = a2i * Math.Cos(fre * 2) - a2r * Math.Sin(fre * 2);
                b2r = a3r * Math.Cos(fre * 3) + a3i * Math.Sin(fre * 3); b2i = a3i * Math.Cos(fre * 3) - a3r * Math.Sin(fre * 3);
                output_real[m1] = a0r + b0r + b1r + b2r; output_imag[m1] = a0i + b0i + b1i + b2i;
                output_real[m2] = a0r + b0i - b1r - b2i; output_imag[m2] = a0i - b0r - b1i + b2r;
                output_real[m3] = a0r - b0r + b1r - b2r; output_imag[m3] = a0i - b0i + b1i - b2i;
                output_real[m4] = a0r - b0i - b1r + b2i; output_imag[m4] = a0i + b0r - b1i - b2r;
            }

            // The only return is the constant 1; it carries no status.
            return 1;
        }

        /// <summary>
        /// БПФ с обратным направление преобразования, и с децимацией во времени с основанием 4
        /// </summary>
        /// <param name="input_real"></param>
        /// <param name="input_imag"></param>
        /// <param name="size"></param>
        /// <param name="output_real"></param>
        /// <param name="output_imag"></param>
        /// <returns></returns>
        public static double FFTr4tb(IList<double> input_real, IList<double> input_imag, int size, IList<double> output_real, IList<double> output_imag)
        {
            // Same stage layout as FFTr4td, with two differences: the input is reordered by binary
            // bit reversal over 2m bits, and a1 and a2 exchange roles in every butterfly. Twiddles
            // are again multiplications by cos − i·sin, and no 1/n scaling is applied.
            int n = size;
            double resolution = 2 * Math.PI / size;

            double a0r, a0i, a1r, a1i, a2r, a2i, a3r, a3i;
            double b0r, b0i, b1r, b1i, b2r, b2i;
            double sinw, cosw;

            int m = (int)(Math.Log(n) / Math.Log(4));
            int logint = 1; int n1 = 1;
            int n2 = n / 4;

            output_real[0] = input_real[0]; if (input_imag != null) output_imag[0] = input_imag[0];
            output_real[n - 1] = input_real[n - 1]; if (input_imag != null) output_imag[n - 1] = input_imag[n - 1];
            int i;
            // This reorder is still a gather from input into output, so the two must be different
            // lists.
            for (i = 1; i <= n - 2; i++)
            {
                int jbit = 0;
                int j = i;
                // Reverses all 2m bits of i. This also reverses the two bits inside each base-4
                // digit, so digit values 1 and 2 are exchanged compared with base-4 reversal. For
                // n = 16 (4 bits), i = 1 (0001) maps to 8 (1000) here but to 4 in FFTr4td, while i
                // = 6 (0110) maps to itself.
                for (int ibit = 1; ibit <= m * 2; ibit++)
                {
                    jbit = jbit + (j - j / 2 * 2) * (int)Math.Pow(2.0, (m * 2 - ibit)); ;
                    j = j / 2;
                }
                output_real[i] = input_real[jbit]; if (input_imag != null) output_imag[i] = input_imag[jbit];
            }

            for (int ij = 0; ij <= n2 - 1; ij++)
            {
                int j = ij * 4;
                int m1 = j; int m2 = m1 + n1; int m3 = m2 + n1; int m4 = m3 + n1;
                a0r = output_real[m1]; a0i = output_imag[m1]; a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3]; a3r = output_real[m4]; a3i = output_imag[m4];
                // Because the reordering exchanged the positions holding digits 1 and 2, a2 fills
                // the role that a1 has in FFTr4td: m2 is a0 − i·a2 − a1 + i·a3.
                output_real[m1] = a0r + a2r + a1r + a3r; output_imag[m1] = a0i + a2i + a1i + a3i;
                output_real[m2] = a0r + a2i - a1r - a3i; output_imag[m2] = a0i - a2r - a1i + a3r;
                output_real[m3] = a0r - a2r + a1r - a3r; output_imag[m3] = a0i - a2i + a1i - a3i;
                output_real[m4] = a0r - a2i - a1r + a3i; output_imag[m4] = a0i + a2r - a1i - a3r;
            }

            // Middle stages as in FFTr4td. The twiddle with angle fre goes to a2 (b0), 2·fre goes
            // to a1 (b1) and 3·fre goes to a3 (b2), matching the exchanged positions.
            for (int logi = 2; logi <= m - 1; logi++)
            {
                n1 *= 4; n2 = n2 / 4; logint = n1;
                double fy = resolution * n2;
                for (int j = 0; j <= n2 - 1; j++)
                {
                    double fac = j * logint * 4;
                    for (int iicnt = 0; iicnt <= logint - 1; iicnt++)
                    {
                        int m1 = (int)fac; int m2 = m1 + n1; int m3 = m2 + n1; int m4 = m3 + n1;

                        a0r = output_real[m1]; a0i = output_imag[m1];
                        a1r = output_real[m2]; a1i = output_imag[m2];
                        a2r = output_real[m3]; a2i = output_imag[m3];
                        a3r = output_real[m4]; a3i = output_imag[m4];
                        double fre;
                        fre = fy * iicnt; cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                        b0r = a2r * cosw + a2i * sinw; b0i = a2i * cosw - a2r * sinw;
                        double fimt, fret;
                        // fret and fimt hold the doubled and tripled angles. cosw and sinw are
                        // reused for the tripled angle once b0 is done.
                        fret = fre * 2; fimt = fre * 3;
                        b1r = a1r * Math.Cos(fret) + a1i * Math.Sin(fret);
                        b1i = a1i * Math.Cos(fret) - a1r * Math.Sin(fret);
                        cosw = Math.Cos(fimt); sinw = Math.Sin(fimt);
                        b2r = a3r * cosw + a3i * sinw; b2i = a3i * cosw - a3r * sinw;
                        output_real[m1] = a0r + b0r + b1r + b2r; output_imag[m1] = a0i + b0i + b1i + b2i;
                        output_real[m2] = a0r + b0i - b1r - b2i; output_imag[m2] = a0i - b0r - b1i + b2r;
                        output_real[m3] = a0r - b0r + b1r - b2r; output_imag[m3] = a0i - b0i + b1i - b2i;
                        output_real[m4] = a0r - b0i - b1r + b2i; output_imag[m4] = a0i + b0r - b1i - b2r;
                        fac++;
                    }
                }
            }

            // Last stage with spacing n/4 and angle resolution·iicnt, with the same a1/a2 exchange
            // as the stages above.
            n2 = n / 4;
            for (int iicnt = 0; iicnt <= n / 4 - 1; iicnt++)
            {
                int m1 = iicnt;
                int m2 = m1 + n2; int m3 = m2 + n2; int m4 = m3 + n2;
                a0r = output_real[m1]; a0i = output_imag[m1];
                a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3];
                a3r = output_real[m4]; a3i = output_imag[m4];
                double fre;
                fre = resolution * iicnt; cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                b0r = a2r * cosw + a2i * sinw; b0i = a2i * cosw - a2r * sinw;
                double fimt, fret;
                fret = fre * 2; fimt = fre * 3;
                b1r = a1r * Math.Cos(fret) + a1i * Math.Sin(fret);
                b1i = a1i * Math.Cos(fret) - a1r * Math.Sin(fret);
                cosw = Math.Cos(fimt); sinw = Math.Sin(fimt);
                b2r = a3r * cosw + a3i * sinw; b2i = a3i * cosw - a3r * sinw;
                output_real[m1] = a0r + b0r + b1r + b2r; output_imag[m1] = a0i + b0i + b1i + b2i;
                output_real[m2] = a0r + b0i - b1r - b2i; output_imag[m2] = a0i - b0r - b1i + b2r;
                output_real[m3] = a0r - b0r + b1r - b2r; output_imag[m3] = a0i - b0i + b1i - b2i;
                output_real[m4] = a0r - b0i - b1r + b2i; output_imag[m4] = a0i + b0r - b1i - b2r;
            }

            return 1;
        }

        /// <summary>
        /// БПФ с прямым направление преобразования, и с децимацией в частоте с основанием 4
        /// </summary>
        /// <param name="input_real"></param>
        /// <param name="input_imag"></param>
        /// <param name="size"></param>
        /// <param name="output_real"></param>
        /// <param name="output_imag"></param>
        /// <returns></returns>
        public static double FFTr4fd(IList<double> input_real, IList<double> input_imag, int size, IList<double> output_real, IList<double> output_imag)
        {
            // Radix-4 decimation in frequency. The input is copied unchanged, and the first stage
            // combines quartets n/4 apart, applying twiddles after combining. Later stages shrink
            // the spacing by 4, and the last stage works on adjacent quartets. A final base-4
            // digit reversal puts the bins in natural order.
            int n = size;
            double resolution = 2 * Math.PI / size;

            double a0r, a0i, a1r, a1i, a2r, a2i, a3r, a3i;

            double sinw, cosw;

            // m stays a double here. Loop bounds compare against it directly, and it is truncated
            // only inside Math.Pow.
            double m = Math.Log(n) / Math.Log(4);
            int n2 = n / 4; int n1 = n / 4;
            int logint = 1;

            // Unlike the decimation-in-time versions, all n elements are copied, including indices
            // 0 and n−1.
            for (int i = 0; i < n; i++)
            {
                output_real[i] = input_real[i];
                if (input_imag != null) output_imag[i] = input_imag[i];
            }

            // First stage: for quartet j the combinations are formed first and then rotated, with
            // fre = resolution·j. m2 is rotated by exp(−i·fre), m3 by exp(−2i·fre) and m4 by
            // exp(−3i·fre); m1 is a plain sum. For n = 16, j = 1 rotates by π/8, π/4 and 3π/8.
            for (int j = 0; j <= n / 4 - 1; j++)
            {
                int m1 = j;
                int m2 = m1 + n1;
                int m3 = m2 + n1;
                int m4 = m3 + n1;
                a0r = output_real[m1]; a0i = output_imag[m1];
                a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3];
                a3r = output_real[m4]; a3i = output_imag[m4];
                double fre = resolution * j;
                cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                output_real[m1] = a0r + a1r + a2r + a3r; output_imag[m1] = a0i + a1i + a2i + a3i;
                output_real[m2] = (a0r + a1i - a2r - a3i) * cosw + (a0i - a1r - a2i + a3r) * sinw;
                output_imag[m2] = (a0i - a1r - a2i + a3r) * cosw - (a0r + a1i - a2r - a3i) * sinw;
                double fimt;
                double fret = fre * 2; fimt = fre * 3;
                cosw = Math.Cos(fret); sinw = Math.Sin(fret);
                output_real[m3] = (a0r - a1r + a2r - a3r) * cosw + (a0i - a1i + a2i - a3i) * sinw;
                output_imag[m3] = (a0i - a1i + a2i - a3i) * cosw - (a0r - a1r + a2r - a3r) * sinw;
                cosw = Math.Cos(fimt); sinw = Math.Sin(fimt);
                output_real[m4] = (a0r - a1i - a2r + a3i) * cosw + (a0i + a1r - a2i - a3r) * sinw;
                output_imag[m4] = (a0i + a1r - a2i - a3r) * cosw - (a0r - a1i - a2r + a3i) * sinw;
            }

            // Middle stages, run when m ≥ 3. n1 (the quartet spacing) drops by 4, logint (the
            // block count) grows by 4, and fy = resolution·logint is the twiddle step. For n = 64
            // this runs once with n1 = 4, four blocks of 16 starting at j·16, and an angle step of
            // 2π/16.
            for (int logi = 2; logi <= (m - 1); logi++)
            {
                n1 = n1 / 4; logint = logint * 4; n2 = n1;
                double fy = resolution * logint;
                for (int j = 0; j <= logint - 1; j++)
                {
                    double fac = j * n2 * 4;
                    for (int iicnt = 0; iicnt <= n2 - 1; iicnt++)
                    {
                        int m1 = (int)fac;
                        int m2 = m1 + n1;
                        int m3 = m2 + n1;
                        int m4 = m3 + n1;

                        a0r = output_real[m1]; a0i = output_imag[m1];
                        a1r = output_real[m2]; a1i = output_imag[m2];
                        a2r = output_real[m3]; a2i = output_imag[m3];
                        a3r = output_real[m4]; a3i = output_imag[m4];
                        double fre;
                        fre = fy * iicnt; cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                        output_real[m1] = a0r + a1r + a2r + a3r;
                        output_imag[m1] = a0i + a1i + a2i + a3i;
                        output_real[m2] = (a0r + a1i - a2r - a3i) * cosw + (a0i - a1r - a2i + a3r) * sinw;
                        output_imag[m2] = (a0i - a1r - a2i + a3r) * cosw - (a0r + a1i - a2r - a3i) * sinw;
                        double fimt;
                        double fret = fre * 2; fimt = fre * 3;
                        cosw = Math.Cos(fret); sinw = Math.Sin(fret);
                        output_real[m3] = (a0r - a1r + a2r - a3r) * cosw + (a0i - a1i + a2i - a3i) * sinw;
                        output_imag[m3] = (a0i - a1i + a2i - a3i) * cosw - (a0r - a1r + a2r - a3r) * sinw;
                        cosw = Math.Cos(fimt); sinw = Math.Sin(fimt);
                        output_real[m4] = (a0r - a1i - a2r + a3i) * cosw + (a0i + a1r - a2i - a3r) * sinw;
                        output_imag[m4] = (a0i + a1r - a2i - a3r) * cosw - (a0r - a1i - a2r + a3i) * sinw;

                        fac++;
                    }
                }
            }

            // Last stage: adjacent quartets starting at multiples of 4, combined without twiddles.
            n2 = n / 4; n1 = 1;
            for (int i = 0; i <= n / 4 - 1; i++)
            {
                int j = i * 4;
                int m1 = j; int m2 = m1 + n1; int m3 = m2 + n1; int m4 = m3 + n1;
                a0r = output_real[m1]; a0i = output_imag[m1]; a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3]; a3r = output_real[m4]; a3i = output_imag[m4];
                output_real[m1] = a0r + a1r + a2r + a3r; output_imag[m1] = a0i + a1i + a2i + a3i;
                output_real[m2] = a0r + a1i - a2r - a3i; output_imag[m2] = a0i - a1r - a2i + a3r;
                output_real[m3] = a0r - a1r + a2r - a3r; output_imag[m3] = a0i - a1i + a2i - a3i;
                output_real[m4] = a0r - a1i - a2r + a3i; output_imag[m4] = a0i + a1r - a2i - a3r;
            }

            // The bins now sit in digit-reversed order. The reorder gathers from this copy,
            // because gathering in place would read slots that were already overwritten.
            double[] out2r = new double[n + 2];
            double[] out2i = new double[n + 2];
            for (int i = 0; i < n; i++)
            {
                out2r[i] = output_real[i];
                out2i[i] = output_imag[i];
            }

            // Same base-4 digit reversal as in FFTr4td. Indices 0 and n−1 map to themselves and
            // keep their values. For n = 16, output[1] takes its value from slot 4.
            for (int i = 1; i <= n - 2; i++)
            {
                int ibr = 0;
                int j = i; ;
                for (int istep = 1; istep <= m; istep++)
                {
                    int jbit = 0;
                    for (int ibit = 0; ibit <= 1; ibit++)
                    {
                        jbit = jbit + (j - j / 2 * 2) * (int)Math.Pow(2.0, ibit);
                        j = j / 2;
                    }
                    ibr = ibr + jbit * (int)Math.Pow(4.0, (int)(m - istep));
                }
                output_real[i] = out2r[ibr];
                output_imag[i] = out2i[ibr];
            }

            return 1;
        }


        /// <summary>
        /// БПФ с обратным направление преобразования, и с децимацией в частоте с основанием 4
        /// </summary>
        /// <param name="input_real"></param>
        /// <param name="input_imag"></param>
        /// <param name="size"></param>
        /// <param name="output_real"></param>
        /// <param name="output_imag"></param>
        /// <returns></returns>
        public static double FFTr4fb(IList<double> input_real, IList<double> input_imag, int size, IList<double> output_real, IList<double> output_imag)
        {
            // Decimation in frequency like FFTr4fd, with two differences. Each stage writes the ±i
            // combinations to m3 and the alternating-sign combination to m2. The final reorder is
            // a binary bit reversal over 2m bits, which exchanges digit values 1 and 2 to match
            // those swapped write targets.
            int n = size;
            double resolution = 2 * Math.PI / size;

            double a0r, a0i, a1r, a1i, a2r, a2i, a3r, a3i;
            double sinw, cosw;

            double m = Math.Log(n) / Math.Log(4);
            int n2 = n / 4; int n1 = n / 4;
            int logint = 1;

            for (int i = 0; i < n; i++)
            {
                output_real[i] = input_real[i];
                if (input_imag != null) output_imag[i] = input_imag[i];
            }

            // For quartet j: m3 receives (a0 − i·a1 − a2 + i·a3)·exp(−i·fre), m2 receives (a0 − a1
            // + a2 − a3)·exp(−2i·fre), and m4 receives (a0 + i·a1 − a2 − i·a3)·exp(−3i·fre).
            for (int j = 0; j <= n / 4 - 1; j++)
            {
                int m1 = j;
                int m2 = m1 + n1;
                int m3 = m2 + n1;
                int m4 = m3 + n1;
                a0r = output_real[m1]; a0i = output_imag[m1];
                a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3];
                a3r = output_real[m4]; a3i = output_imag[m4];
                double fre = resolution * j;
                cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                output_real[m1] = a0r + a1r + a2r + a3r; output_imag[m1] = a0i + a1i + a2i + a3i;
                output_real[m3] = (a0r + a1i - a2r - a3i) * cosw + (a0i - a1r - a2i + a3r) * sinw;
                output_imag[m3] = (a0i - a1r - a2i + a3r) * cosw - (a0r + a1i - a2r - a3i) * sinw;
                double fimt;
                double fret = fre * 2; fimt = fre * 3;
                cosw = Math.Cos(fret); sinw = Math.Sin(fret);
                output_real[m2] = (a0r - a1r + a2r - a3r) * cosw + (a0i - a1i + a2i - a3i) * sinw;
                output_imag[m2] = (a0i - a1i + a2i - a3i) * cosw - (a0r - a1r + a2r - a3r) * sinw;
                cosw = Math.Cos(fimt); sinw = Math.Sin(fimt);
                output_real[m4] = (a0r - a1i - a2r + a3i) * cosw + (a0i + a1r - a2i - a3r) * sinw;
                output_imag[m4] = (a0i + a1r - a2i - a3r) * cosw - (a0r - a1i - a2r + a3i) * sinw;
            }

            // Middle stages follow the spacing and angle rules of FFTr4fd and the exchanged write
            // targets of the first stage.
            for (int logi = 2; logi <= (m - 1); logi++)
            {
                n1 = n1 / 4; logint = logint * 4; n2 = n1;
                double fy = resolution * logint;
                for (int j = 0; j <= logint - 1; j++)
                {
                    double fac = j * n2 * 4;
                    for (int iicnt = 0; iicnt <= n2 - 1; iicnt++)
                    {
                        int m1 = (int)fac;
                        int m2 = m1 + n1;
                        int m3 = m2 + n1;
                        int m4 = m3 + n1;

                        a0r = output_real[m1]; a0i = output_imag[m1];
                        a1r = output_real[m2]; a1i = output_imag[m2];
                        a2r = output_real[m3]; a2i = output_imag[m3];
                        a3r = output_real[m4]; a3i = output_imag[m4];
                        double fre;
                        fre = fy * iicnt; cosw = Math.Cos(fre); sinw = Math.Sin(fre);
                        output_real[m1] = a0r + a1r + a2r + a3r;
                        output_imag[m1] = a0i + a1i + a2i + a3i;
                        output_real[m3] = (a0r + a1i - a2r - a3i) * cosw + (a0i - a1r - a2i + a3r) * sinw;
                        output_imag[m3] = (a0i - a1r - a2i + a3r) * cosw - (a0r + a1i - a2r - a3i) * sinw;
                        double fimt;
                        double fret = fre * 2; fimt = fre * 3;
                        cosw = Math.Cos(fret); sinw = Math.Sin(fret);
                        output_real[m2] = (a0r - a1r + a2r - a3r) * cosw + (a0i - a1i + a2i - a3i) * sinw;
                        output_imag[m2] = (a0i - a1i + a2i - a3i) * cosw - (a0r - a1r + a2r - a3r) * sinw;
                        cosw = Math.Cos(fimt); sinw = Math.Sin(fimt);
                        output_real[m4] = (a0r - a1i - a2r + a3i) * cosw + (a0i + a1r - a2i - a3r) * sinw;
                        output_imag[m4] = (a0i + a1r - a2i - a3r) * cosw - (a0r - a1i - a2r + a3i) * sinw;

                        fac++;
                    }
                }
            }

            // Last stage on adjacent quartets without twiddles. It again writes the ±i results to
            // m3 and the alternating sum to m2.
            n2 = n / 4; n1 = 1;
            for (int i = 0; i <= n / 4 - 1; i++)
            {
                int m1 = i * 4;
                int m2 = m1 + n1; int m3 = m2 + n1; int m4 = m3 + n1;
                a0r = output_real[m1]; a0i = output_imag[m1]; a1r = output_real[m2]; a1i = output_imag[m2];
                a2r = output_real[m3]; a2i = output_imag[m3]; a3r = output_real[m4]; a3i = output_imag[m4];
                output_real[m1] = a0r + a1r + a2r + a3r; output_imag[m1] = a0i + a1i + a2i + a3i;
                output_real[m3] = a0r + a1i - a2r - a3i; output_imag[m3] = a0i - a1r - a2i + a3r;
                output_real[m2] = a0r - a1r + a2r - a3r; output_imag[m2] = a0i - a1i + a2i - a3i;
                output_real[m4] = a0r - a1i - a2r + a3i; output_imag[m4] = a0i + a1r - a2i - a3r;
            }

            double[] out2r = new double[n + 2];
            double[] out2i = new double[n + 2];
            for (int i = 0; i < n; i++)
            {
                out2r[i] = output_real[i];
                out2i[i] = output_imag[i];
            }

            // Converts the digit count into a bit count for the binary reversal. For n = 16, m = 2
            // digits becomes 4 bits, so i = 1 takes its value from slot 8.
            m = m * 2;
            for (int i = 1; i <= n - 2; i++)
            {
                int jbit = 0;
                int j = i;
                for (int istep = 1; istep <= m; istep++)
                {
                    jbit = jbit + (j - j / 2 * 2) * (int)Math.Pow(2.0, (int)(m - istep));
                    j = j / 2;
                }
                output_real[i] = out2r[jbit];
                output_imag[i] = out2i[jbit];
            }

            return 1;
        }

        /// <summary>
        /// БПФ с обратным направление преобразования, и с децимацией во времени с основанием 2
        /// </summary>
        /// <param name="input_real"></param>
        /// <param name="input_imag"></param>
        /// <param name="size"></param>
        /// <param name="output_real"></param>
        /// <param name="output_imag"></param>
        /// <returns></returns>
        public static double FFTr2tb(IList<double> input_real, IList<double> input_imag, int size, IList<double> output_real, IList<double> output_imag)
        {
            // Размерность входного вектора
            int n = size;
            // Разрешение
            double resolution = 2 * Math.PI / n;

            // Radix-2 decimation in time. It gathers from input into output in bit-reversed order,
            // runs a first stage on adjacent pairs, then the middle stages, then a last stage on
            // pairs n/2 apart. Twiddles multiply by exp(−i·angle) and there is no 1/n scaling.
            // FFTReal and FFTRealI call it on half-length data.
            double ar, ai, br, bi;
            int top0, top1;
            double temp1, temp0;

            // Number of radix-2 stages; n = 8 gives 3.
            int m = (int)(Math.Log(n) / Math.Log(2));
            int lenfft = 1;
            int n1 = 1;
            int n2 = n / 2;

            // Indices 0 and n−1 are fixed points of bit reversal. With input_imag null,
            // output_imag is not written and the butterflies read its existing contents.
            output_real[0] = input_real[0]; if (input_imag != null) output_imag[0] = input_imag[0];
            output_real[n - 1] = input_real[n - 1]; if (input_imag != null) output_imag[n - 1] = input_imag[n - 1];

            // Битовая инверсия
            for (int i = 1; i <= size - 2; i++)
            {
                // Bit reversal over m bits; for n = 8, 1 → 4, 3 → 6 and 6 → 3. Because this is a
                // gather, input and output must be distinct lists.
                int j = 0;
                int k = i;
                for (int l = 1; l <= m; l++)
                {
                    j = j + (int)((k - k / 2 * 2) * (int)Math.Pow((double)2, (double)m - l));
                    k = k / 2;
                }
                output_real[i] = input_real[j]; if (input_imag != null) output_imag[i] = input_imag[j];
            }

            // одно бабочки
            for (int ij = 0; ij <= n2 - 1; ij++)
            {
                // First stage: pairs (2·ij, 2·ij+1) with twiddle 1, giving their sum and
                // difference.
                int j = ij * 2;
                top0 = j;
                top1 = top0 + n1;
                ar = output_real[top0]; ai = output_imag[top0];
                br = output_real[top1]; bi = output_imag[top1];
                output_real[top0] = ar + br;
                output_imag[top0] = ai + bi;
                output_real[top1] = ar - br;
                output_imag[top1] = ai - bi;
            }

            // Внутренние бабочки
            for (int logi = 2; logi <= m - 1; logi++)
            {
                // Middle stages, run when m ≥ 3: the pair spacing n1 doubles, the block count n2
                // halves, and fy = resolution·n2 is the twiddle step. For n = 8 this runs once
                // with n1 = 2 and fy = π/2. It pairs (0,2), (1,3), (4,6) and (5,7) at angles 0 and
                // π/2.
                n1 = n1 * 2;
                n2 = n2 / 2;
                lenfft = n1;
                double fy = resolution * n2;
                for (int j = 0; j <= n2 - 1; j++)
                {
                    double fac = j * lenfft * 2;
                    for (int k = 0; k <= lenfft - 1; k++)
                    {
                        top0 = (int)fac;
                        top1 = top0 + n1;

                        ar = output_real[top0]; ai = output_imag[top0];
                        br = output_real[top1]; bi = output_imag[top1];
                        // temp1 and temp0 become br·cos and bi·sin, so temp1 + temp0 is the real
                        // part of b·exp(−i·angle). The imaginary part, bi·cos − br·sin, is
                        // recomputed inline.
                        temp1 = Math.Cos(fy * k);
                        temp0 = Math.Sin(fy * k);
                        temp1 *= br;
                        temp0 *= bi;
                        output_real[top0] = ar + (temp1 + temp0);
                        output_imag[top0] = ai + (Math.Cos(fy * k) * bi - Math.Sin(fy * k) * br);
                        output_real[top1] = ar - (temp1 + temp0);
                        output_imag[top1] = ai - (Math.Cos(fy * k) * bi - Math.Sin(fy * k) * br);
                        fac++;
                    }
                }
            }

            // Последняя бабочка
            n2 = n / 2;
            // Last stage: pairs (j, j + n/2) with angle resolution·j. For n = 8, the pair (1, 5)
            // uses π/4.
            for (int j = 0; j <= size / 2 - 1; j++)
            {
                top0 = j;
                top1 = top0 + n2;
                ar = output_real[top0]; ai = output_imag[top0];
                br = output_real[top1]; bi = output_imag[top1];
                temp1 = Math.Cos(resolution * j);
                temp0 = Math.Sin(resolution * j);
                temp1 *= br;
                temp0 *= bi;
                output_real[top0] = ar + (temp1 + temp0);
                output_imag[top0] = ai + (Math.Cos(resolution * j) * bi - Math.Sin(resolution * j) * br);
                output_real[top1] = ar - (temp1 + temp0);
                output_imag[top1] = ai - (Math.Cos(resolution * j) * bi - Math.Sin(resolution * j) * br);
            }

            return 1;
        }

        /// <summary>
        /// БПФ с прямым направление преобразования, и с децимацией в частоте с основанием 2
        /// </summary>
        /// <param name="input_real"></param>
        /// <param name="input_imag"></param>
        /// <param name="size"></param>
        /// <param name="output_real"></param>
        /// <param name="output_imag"></param>
        /// <returns></returns>
        public static double FFTr2fb(IList<double> input_real, IList<double> input_imag, int size, IList<double> output_real, IList<double> output_imag)
        {
            // Размерность входного вектора
            int n = size;
            // Разрешение
            double resolution = 2 * Math.PI / n;

            // Radix-2 decimation in frequency. The input is copied, and the first stage pairs
            // elements n/2 apart and rotates their difference. Each later stage halves the
            // spacing, and the last stage pairs adjacent elements. A bit reversal then restores
            // natural bin order.
            double ar, ai, br, bi;
            double temp1, temp0;
            int top0, top1;

            // Максимальная степень является первым двоичным разрядом, логарифм с основанием 2
            int m = (int)(Math.Log(n) / Math.Log(2));

            // n1 is the pair spacing for the current stage and lenfft the number of blocks; they
            // start at n/2 and 1.
            int n2 = n / 2;
            int n1 = n / 2;
            int lenfft = 1;

            for (int i = 0; i < n; i++)
            {
                output_real[i] = input_real[i];
                if (input_imag != null) output_imag[i] = input_imag[i];
            }

            // Одно бабочки
            for (int j = 0; j <= n / 2 - 1; j++)
            {
                // The sum goes to top0, and the difference times exp(−i·resolution·j) goes to
                // top1. For n = 8, j = 1 pairs elements 1 and 5 and rotates by π/4.
                top0 = j;
                top1 = top0 + n1;
                ar = output_real[top0]; ai = output_imag[top0];
                br = output_real[top1]; bi = output_imag[top1];
                temp1 = Math.Cos(resolution * j);
                temp0 = Math.Sin(resolution * j);
                output_real[top0] = ar + br;
                output_imag[top0] = ai + bi;
                output_real[top1] = (ar - br) * temp1 + (ai - bi) * temp0;
                output_imag[top1] = (ai - bi) * temp1 - (ar - br) * temp0;
            }


            // Промежуток между бабочками
            for (int logi = 2; logi <= m - 1; logi++)
            {
                // Each stage halves the spacing and doubles the block count, with fy =
                // resolution·lenfft. For n = 8 this runs once with spacing 2 and angle step π/2,
                // over blocks starting at 0 and 4.
                n1 = n1 / 2;
                lenfft = lenfft * 2;
                n2 = n1;
                double fy = resolution * lenfft;
                for (int j = 0; j <= lenfft - 1; j++)
                {
                    // j является индексом двоичного уровня
                    double fac = j * n2 * 2;
                    for (int k = 0; k <= n2 - 1; k++)
                    {
                        top0 = (int)fac;
                        top1 = top0 + n1;

                        ar = output_real[top0]; ai = output_imag[top0];
                        br = output_real[top1]; bi = output_imag[top1];
                        temp1 = Math.Cos(k * fy);
                        temp0 = Math.Sin(k * fy);
                        output_real[top0] = ar + br;
                        output_imag[top0] = ai + bi;
                        output_real[top1] = (ar - br) * temp1 + (ai - bi) * temp0;
                        output_imag[top1] = (ai - bi) * temp1 - (ar - br) * temp0;
                        fac++;
                    }
                }
            }

            // Последняя бабочка и битная инверсия
            n2 = n / 2;
            // Last stage on adjacent pairs; every twiddle is 1.
            n1 = 1;
            for (int j = 0; j <= size / 2 - 1; j++)
            {
                top0 = j * 2;
                top1 = top0 + n1;
                ar = output_real[top0]; ai = output_imag[top0];
                br = output_real[top1]; bi = output_imag[top1];
                output_real[top0] = ar + br;
                output_imag[top0] = ai + bi;
                output_real[top1] = ar - br;
                output_imag[top1] = ai - bi;
            }

            // The reorder gathers from this copy so that no slot is read after it has been
            // overwritten. Indices 0 and size−1 are fixed points and are not revisited.
            double[] out2r = new double[size];
            double[] out2i = new double[size];
            for (int i = 0; i < size; i++)
            {
                out2r[i] = output_real[i];
                out2i[i] = output_imag[i];
            }

            for (int i = 1; i <= size - 2; i++)
            {
                int jbit = 0;
                int j = i;
                for (int ibit = 1; ibit <= m; ibit++)
                {
                    // Bit reversal over m bits; for size = 8, output[1] takes slot 4 and output[3]
                    // takes slot 6.
                    jbit = jbit + (j - j / 2 * 2) * (int)Math.Pow((double)2, (double)(m - ibit));
                    j = j / 2;
                }
                output_real[i] = out2r[jbit];
                output_imag[i] = out2i[jbit];
            }

            return 1;
        }

        /// <summary>
        /// Преобразование Гёрцеля – алгоритм эффективного вычисления отдельных коэффициентов дискретного преобразования Фурье
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static double FFTGoertzel(IList<double> input, int size, IList<double> output)
        {
            // Runs the Goertzel recurrence once for each bin k from 1 to N−1 and stores only the
            // magnitude |X[k]|, at O(N²) cost overall. No phase is produced.
            int N = size;
            double resolution = 2 * Math.PI / N;

            for (int k = 1; k < N; k++)
            {
                // coef = 2·cos(2πk/N); for N = 8 and k = 2 it is 2·cos(π/2) = 0.
                double coef = 2 * Math.Cos(resolution * k);
                int n;
                double s0, s1 = 0, s2 = 0;
                // Second-order filter s0 = x[n] + coef·s1 − s2. s1 and s2 hold the two most recent
                // states and start at 0 for each bin.
                for (n = 0; n < N; n++)
                {
                    s0 = input[n] + coef * s1 - s2;
                    s2 = s1;
                    s1 = s0;
                }
                // After N samples, s1² + s2² − coef·s1·s2 is the squared magnitude of bin k, so
                // its square root is |X[k]|.
                output[k] = Math.Sqrt(s1 * s1 + s2 * s2 - coef * s1 * s2);
            }
            // The loop never computes bin 0; it takes bin 1's magnitude.
            output[0] = output[1];

            return 1;
        }

        /// <summary>
        /// Быстрое вещественное преобразование Фурье
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        /// <param name="output_real"></param>
        /// <param name="output_imag"></param>
        /// <returns></returns>
        public static double FFTReal(IList<double> input, int size, IList<double> output_real, IList<double> output_imag)
        {
            // Real-input transform through a half-length complex transform. Even samples become
            // the real parts and odd samples the imaginary parts of an n/2-point sequence. FFTr2tb
            // transforms that sequence, and a split step recovers the n-point spectrum. input
            // needs n values and each output list n slots.
            int n = size;
            int i;
            int n1 = n >> 1;


            // Working arrays of length n/2; rx2 and ix2 receive the half-length spectrum.
            double[] rx1 = new double[n1];
            double[] ix1 = new double[n1];
            double[] rx2 = new double[n1];
            double[] ix2 = new double[n1];
            rx1[0] = 0;
            ix1[0] = 0;


            for (i = 0; i < n1; i++)
            {
                rx1[i] = input[2 * i];
                ix1[i] = input[2 * i + 1];
            }

            // FFTr2tb gathers from rx1/ix1 into rx2/ix2, so its input and output are distinct
            // arrays, as that gather requires.
            FFTr2tb(rx1, ix1, n1, rx2, ix2);

            // Split step: bins i and n1−i of the half spectrum are combined with cos and sin of
            // πi/n1 (= 2πi/n) to give bin i. For n = 8, i = 1 pairs half-spectrum bins 1 and 3 at
            // π/4. The upper half is filled by conjugate symmetry, X[n−i] = conj X[i], which holds
            // for real input.
            for (i = 1; i < n1; i++)
            {
                double c1 = Math.Cos(Math.PI * i / n1);
                double c2 = Math.Sin(Math.PI * i / n1);
                double re = rx2[i] + rx2[n1 - i] + c1 * (ix2[i] + ix2[n1 - i]) - c2 * (rx2[i] - rx2[n1 - i]);
                output_real[i] = re / 2;
                output_real[n - i] = output_real[i];

                double im = ix2[i] - ix2[n1 - i] - c2 * (ix2[i] + ix2[n1 - i]) - c1 * (rx2[i] - rx2[n1 - i]);
                output_imag[i] = im / 2;
                output_imag[n - i] = -output_imag[i];
            }

            // Bins 0 and n/2 have no partner. They are the sum and the difference of the half
            // spectrum's real and imaginary DC terms, with zero imaginary part.
            output_real[0] = rx2[0] + ix2[0];
            output_imag[0] = 0;
            output_real[n1] = rx2[0] - ix2[0];
            output_imag[n1] = 0;

            return 1;
        }

        /// <summary>
        /// Быстрое обратное вещественное преобразование Фурье
        /// </summary>
        /// <param name="input_real"></param>
        /// <param name="input_imag"></param>
        /// <param name="size"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static double FFTRealI(IList<double> input_real, IList<double> input_imag, int size, IList<double> output)
        {
            // Inverse of FFTReal, built on inverse(x) = conj(forward(conj x))/N. It rebuilds the
            // half-length complex sequence from bins i and n/2−i and conjugates it. FFTr2tb then
            // runs a forward transform, and the result is conjugated and divided by n/2. Real
            // parts become the even samples and imaginary parts the odd samples.
            int n = size;

            int n1 = n / 2;

            double[] rx1 = new double[n1];
            double[] ix1 = new double[n1];
            double[] rx2 = new double[n1];
            double[] ix2 = new double[n1];

            int i;
            // For i = 0 the partner index is n1 itself, so input_real and input_imag need at least
            // n/2 + 1 entries.
            for (i = 0; i < n1; i++)
            {
                double c1 = Math.Cos(Math.PI * i / n1);
                double c2 = Math.Sin(Math.PI * i / n1);
                double re = input_real[i] + input_real[n1 - i] - c2 * (input_real[i] - input_real[n1 - i]) - c1 * (input_imag[i] + input_imag[n1 - i]);
                rx1[i] = re / 2;

                double im = input_imag[i] - input_imag[n1 - i] + c1 * (input_real[i] - input_real[n1 - i]) - c2 * (input_imag[i] + input_imag[n1 - i]);
                // Negating the imaginary part conjugates the sequence before the forward
                // transform.
                ix1[i] = -im / 2;
            }

            FFTr2tb(rx1, ix1, n1, rx2, ix2);

            for (i = 0; i < n1; i++)
            {
                // Dividing by n1 supplies the 1/N that FFTr2tb omits, and negating ix2 undoes the
                // conjugation.
                output[2 * i] = rx2[i] / n1;
                output[2 * i + 1] = -ix2[i] / n1;
            }

            return 1;
        }

        /// <summary>
        /// Дискретное преобразование Хартли (перебором)
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static double FFT_DHT(IList<double> input, int size, IList<double> output)
        {
            // Direct O(N²) discrete Hartley transform: H[k] = Σ x[n]·(cos + sin)(2πnk/N). Unlike
            // the FFT routines, it works for any N.
            int N = size;
            double Resolution = 2 * Math.PI / N;

            int k, n;
            double sum = 0;
            double s;
            for (k = 0; k < N; k++)
            {
                sum = 0;
                for (n = 0; n < N; n++)
                {
                    // cos(p) + sin(p) is the Hartley kernel. For N = 4 and k = 1, the weights over
                    // n = 0…3 are 1, 1, −1, −1.
                    double p = Resolution * n * k;
                    s = (Math.Cos(p) + Math.Sin(p));
                    sum += input[n] * s;
                }
                output[k] = sum;
            }

            return 1;
        }
        /// <summary>
        /// Обратное ДПХ (перебором)
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static double FFT_DHTI(IList<double> input, int size, IList<double> output)
        {
            // Same sum as FFT_DHT, divided by N. The Hartley transform is its own inverse up to
            // that factor, so FFT_DHT followed by this method returns the input.
            int N = size;
            double Resolution = 2 * Math.PI / N;

            int k, n;
            double sum = 0;
            double s;
            for (k = 0; k < N; k++)
            {
                sum = 0;
                for (n = 0; n < N; n++)
                {
                    double p = Resolution * n * k;
                    s = (Math.Cos(p) + Math.Sin(p));
                    sum += input[n] * s;
                }
                output[k] = sum / N;
            }

            return 1;
        }
        /// <summary>
        /// Дополнение размера входного массива до степени "x" (2 (далее идет спад до 13-го числа и +1) 4 8 16 32 64 128 256 512 1024 2048 4096 8192 16384 32768) для кратнойсти формул Быстрого Фурье Преобразования
        /// Также понижение до ближайшей степени "x"
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="NumberOfTwoBits"></param>
        /// <param name="Osnova"></param>
        /// <returns></returns>
        public static int FFT_SetNum(int NumPoints, ref int NumberOfTwoBits, int Osnova = 2)
        {
            // Мы получаем размер данных, выраженный степенью x с основой 2
            int M = Osnova;
            // Tries exponents 0, 1, 2, … and stops at the first power of Osnova that is not below
            // NumPoints. It returns that power and passes its exponent out through
            // NumberOfTwoBits. With base 2, 1000 gives 1024 and 10, and 1024 gives 1024 and 10.
            // With base 4, 5 gives 16 and 2. Any NumPoints ≤ 1 gives 1 and 0.
            int i;
            for (i = 0; i < 64; i++)
            {
                M = (int)Math.Pow((double)Osnova, (double)i);
                if (M >= NumPoints) break;
            }
            NumberOfTwoBits = i;
            return M;
        }

        /// <summary>
        /// Rounds down instead of up. It returns the largest power of Osnova below NumPoints, or
        /// NumPoints itself when it is an exact power, with the exponent in NumberOfTwoBits. With
        /// base 2, 1000 gives 512 and 9, and 1024 gives 1024 and 10.
        /// </summary>
        public static int FFT_SetNumMin(int NumPoints, ref int NumberOfTwoBits, int Osnova = 2)
        {
            int M = Osnova;
            int i;
            int M_op = M;
            for (i = 0; i < 64; i++)
            {
                M = (int)Math.Pow((double)Osnova, (double)i);
                if (M >= NumPoints) break;
                else M_op = M;
            }
            // On an exact power the search stopped at that power, so it becomes the result, and i
            // is raised by one to cancel the −1 below. NumPoints ≤ 0 stops at i = 0 with no match
            // and returns Osnova with exponent −1.
            if (NumPoints == M) { M_op = M; i += 1; }

            NumberOfTwoBits = i - 1;
            return M_op;
        }

        // Обрабатывать реальную часть Re и мнимую часть Im и получить составной фазовый угол Phase
        public static double FFT_Phase(double Re, double Im)
        {
            // For Re ≥ 0, Atan2 gives the angle directly: Re = 0, Im = 1 gives π/2, and Re = Im =
            // 0 gives 0.
            double Phase = Re < 0 ? Math.Atan(Im / Re) : Math.Atan2(Im, Re);
            // In the left half-plane Atan returns (-π/2, π/2), and the angle is then shifted by
            // ±π into (-π, π]. For example, Re = -1 and Im = 1 give -π/4 + π = 3π/4. When Im = 0
            // the shift gives π.
            if (Re < 0)
            {
                if (Im >= 0)
                    Phase = Phase + Math.PI;
                if (Im < 0)
                    Phase = Phase - Math.PI;
            }
            return Phase;
        }

        /// <summary>
        /// Расчет БПФ для реального значения (быстрый алгоритм)
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="Inverse"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        public static void FFTA_Real(int NumPoints, int Inverse, IList<double> XReal, IList<double> XImag)
        {
            // The tables are built for the half length used by the complex transform below.
            IList<double> FFTASinTbl = new double[NumPoints];
            IList<double> FFTACosTbl = new double[NumPoints];

            // MakeSinCosTable fills the first NumPoints/4 entries with exp(−2πik/(NumPoints/2)),
            // the twiddles of the half-length transform.
            FFTA_FFTr2b_MakeSinCosTable(NumPoints / 2, FFTASinTbl, FFTACosTbl);

            int NumberOfTwoBits = 0;

            // From here on NumPoints is the half length; NumPoints2 and M1 restore the full and
            // half lengths. For 16 input samples: half length 8, NumberOfTwoBits = 3 and M1 = 8.
            NumPoints = NumPoints / 2;
            FFT_SetNum(NumPoints, ref NumberOfTwoBits, 2);

            int NumPoints2 = NumPoints * (int)2;

            int M1 = NumPoints2 >> 1;
            double[] rx1 = new double[M1];
            double[] ix1 = new double[M1];
            rx1[0] = 0;
            ix1[0] = 0;

            int i;
            // Even samples go to rx1 and odd samples to ix1. XImag is never read, only written
            // below.
            for (i = 0; i < M1; i++)
            {
                rx1[i] = XReal[2 * i];
                ix1[i] = XReal[2 * i + 1];
            }
            // Transforms the packed half-length data in place. Inverse selects the direction and
            // the 1/N scaling; the split step below is the same either way.
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, rx1, ix1, FFTASinTbl, FFTACosTbl);

            // Same split step as FFTReal, with M1 as the half length. XReal and XImag are
            // overwritten with the full spectrum, the upper half mirrored by conjugate symmetry.
            for (i = 1; i < M1; i++)
            {
                double c1 = Math.Cos(Math.PI * i / M1);
                double c2 = Math.Sin(Math.PI * i / M1);
                double re = rx1[i] + rx1[M1 - i] + c1 * (ix1[i] + ix1[M1 - i]) - c2 * (rx1[i] - rx1[M1 - i]);
                XReal[i] = re / 2;
                XReal[NumPoints2 - i] = XReal[i];
                double im = ix1[i] - ix1[M1 - i] - c2 * (ix1[i] + ix1[M1 - i]) - c1 * (rx1[i] - rx1[M1 - i]);
                XImag[i] = im / 2;
                XImag[NumPoints2 - i] = -XImag[i];
            }
            // Bins 0 and M1 are the sum and the difference of the half spectrum's DC real and
            // imaginary parts.
            XReal[0] = rx1[0] + ix1[0];
            XImag[0] = 0;
            XReal[M1] = rx1[0] - ix1[0];
            XImag[M1] = 0;
        }

        /// <summary>
        /// Конволюция вещественных значений (максимум 2^16 для декации во времени База 2 и 2^13 для декации в частоте База 4)
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        /// <param name="HImag"></param>
        public static void FFTA_RealConvolution_ST(int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> HReal, IList<double> HImag)
        {
            // Splits one complex spectrum Z, the transform of x + i·h for real x and h, into X[k]
            // = (Z[k] + conj Z[N−k])/2 and H[k] = (Z[k] − conj Z[N−k])/(2i). Bins 0 and N/2 are
            // their own partners. There X takes the real part and H the imaginary part, and X's
            // imaginary part is zeroed.
            HReal[0] = XImag[0];
            HImag[0] = 0;

            XImag[0] = 0;

            int mid = NumPoints / 2;
            HReal[mid] = XImag[mid];
            HImag[mid] = 0;

            XImag[mid] = 0;

            // Bins 1 to N/2−1 pair with N−i; for N = 8 the pairs are (1,7), (2,6) and (3,5). This
            // loop never writes the upper-half slots it reads from, so every lower bin sees the
            // original upper half.
            int M1 = mid - 1;
            int i;
            for (i = 1; i <= M1; i++)
            {
                int N1 = NumPoints - i;
                // Dividing Z[k] − conj Z[N−k] by 2i moves its imaginary part into the real part
                // and its negated real part into the imaginary part.
                HReal[i] = 0.5 * (XImag[i] + XImag[N1]);
                HImag[i] = 0.5 * (XReal[N1] - XReal[i]);

                double XRealTemp = 0.5 * (XReal[i] + XReal[N1]);
                double XImagTemp = 0.5 * (XImag[i] - XImag[N1]);
                XReal[i] = XRealTemp;
                XImag[i] = XImagTemp;
            }

            // Rebuilds the upper half of both spectra from the lower half as conjugates, the
            // symmetry that spectra of real sequences have.
            for (i = 1; i <= M1; i++)
            {
                int N2 = NumPoints - i;
                XReal[N2] = XReal[i];
                XImag[N2] = -XImag[i];
                HReal[N2] = HReal[i];
                HImag[N2] = -HImag[i];
            }
        }
        /// <summary>
        /// Конволюция значений (максимум 2^16 для декации во времени База 2 и 2^13 для декации в частоте База 4)
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        public static void FFTA_RealConvolution(int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> HReal)
        {
            // Convolves two real sequences with one forward and one inverse transform. h is packed
            // as the imaginary part of x, the joint spectrum is split, the spectra are multiplied
            // bin by bin, and the product is transformed back in place. XImag and HReal are
            // overwritten, and the result is left in XReal and XImag.
            IList<double> FFTASinTbl = new double[NumPoints];
            IList<double> FFTACosTbl = new double[NumPoints];

            // Full-length table: NumPoints/2 entries of exp(−2πik/NumPoints), the entries
            // FFTA_FFTr2b reads.
            FFTA_FFTr2b_MakeSinCosTable(NumPoints, FFTASinTbl, FFTACosTbl);

            int Inverse;
            int NumberOfTwoBits = 0;
            // Only NumberOfTwoBits is used. NumPoints is passed on unchanged, so it must already
            // be a power of two.
            FFT_SetNum(NumPoints, ref NumberOfTwoBits);

            // HImag is a local array that receives the imaginary part of H's spectrum.
            IList<double> HImag = new double[NumPoints + 1];
            for (int i = 0; i < NumPoints; i++)
            {
                XImag[i] = HReal[i];
            }

            Inverse = 0;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);
            FFTA_RealConvolution_ST(NumPoints, XReal, XImag, HReal, HImag);

            // Bin-by-bin complex product X·H. ar holds the new real part because XReal[i] is still
            // needed for the imaginary part.
            for (int i = 0; i < NumPoints; i++)
            {
                double ar = XReal[i] * HReal[i] - XImag[i] * HImag[i];
                XImag[i] = XReal[i] * HImag[i] + XImag[i] * HReal[i];
                XReal[i] = ar;
            }

            // The inverse pass conjugates, transforms and scales by 1/NumPoints, which turns the
            // product of spectra into the circular convolution of length NumPoints.
            Inverse = 1;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);
        }

        /// <summary>
        /// Коррелция(преобразование Гильберта) значений
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        /// <param name="HImag"></param>
        public static void FFTA_RealCorrelation_ST(int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> HReal, IList<double> HImag)
        {
            // Performs the same split of a joint spectrum into X and H as FFTA_RealConvolution_ST;
            // the bound i < mid covers the same bins 1 to N/2−1.
            HReal[0] = XImag[0];
            HImag[0] = 0;
            XImag[0] = 0;

            int mid = NumPoints / 2;
            HReal[mid] = XImag[mid];
            HImag[mid] = 0;
            XImag[mid] = 0;

            int M1 = mid;
            int i;
            for (i = 1; i < M1; i++)
            {
                int N1 = NumPoints - i;
                HReal[i] = 0.5 * (XImag[i] + XImag[N1]);
                HImag[i] = 0.5 * (XReal[N1] - XReal[i]);
                double XRealTemp = 0.5 * (XReal[i] + XReal[N1]);
                double XImagTemp = 0.5 * (XImag[i] - XImag[N1]);
                XReal[i] = XRealTemp;
                XImag[i] = XImagTemp;
            }

            for (i = 1; i < M1; i++)
            {
                int N2 = NumPoints - i;
                XReal[N2] = XReal[i];
                XImag[N2] = -XImag[i];
                HReal[N2] = HReal[i];
                HImag[N2] = -HImag[i];
            }
        }

        /// <summary>
        /// Взаимная корреляция значений
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        /// <param name="HImag"></param>
        public static void FFTA_RealCorrelation_M(int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> HReal, IList<double> HImag)
        {
            // Multiplies X[i] by H[N−i] without conjugation. For the spectrum of a real h, H[N−i]
            // equals conj H[i], so the product is X·conj H, whose inverse transform is a
            // cross-correlation. Bin 0 pairs with itself.
            int i, j;

            // Products go into separate arrays and are copied back only at the end, so X and H may
            // be the same lists without any read seeing an already-changed value.
            IList<double> H1Real = new double[NumPoints];
            IList<double> H1Imag = new double[NumPoints];

            H1Real[0] = XReal[0] * HReal[0] - XImag[0] * HImag[0];
            H1Imag[0] = XReal[0] * HImag[0] + XImag[0] * HReal[0];

            for (i = 1; i < NumPoints; i++)
            {
                j = NumPoints - i;
                H1Real[i] = XReal[i] * HReal[j] - XImag[i] * HImag[j];
                H1Imag[i] = XImag[i] * HReal[j] + XReal[i] * HImag[j];
            }
            for (int n = 0; n < NumPoints; n++)
            {
                XReal[n] = H1Real[n];
                XImag[n] = H1Imag[n];
            }
        }


        /// <summary>
        /// Коррелция, вычисление действительных значений (максимум 2^16 для декации во времени База 2 и 2^13 для декации в частоте База 4)
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="Auto"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        public static void FFTA_RealCorrelation(int NumPoints, int Auto, IList<double> XReal, IList<double> XImag, IList<double> HReal)
        {
            // Correlation through the spectrum: Auto ≠ 0 correlates XReal with itself, otherwise
            // XReal with HReal. The data are transformed forward in place, each bin is multiplied
            // by partner bin N−i, and the result is transformed back. XReal, XImag and HReal are
            // overwritten, and the result ends in XReal and XImag.
            IList<double> FFTASinTbl = new double[NumPoints];
            IList<double> FFTACosTbl = new double[NumPoints];

            FFTA_FFTr2b_MakeSinCosTable(NumPoints, FFTASinTbl, FFTACosTbl);

            int Inverse;
            int NumberOfTwoBits = 0;
            FFT_SetNum(NumPoints, ref NumberOfTwoBits);

            // For autocorrelation the imaginary input is cleared. Otherwise h rides in the
            // imaginary part, so one transform covers both sequences.
            if (Auto != 0)
            {
                for (int i = 0; i < NumPoints; i++)
                {
                    XImag[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < NumPoints; i++)
                {
                    XImag[i] = HReal[i];
                }
            }

            IList<double> HImag = new double[NumPoints + 1];

            Inverse = 0;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);

            // With Auto set, H is a copy of X's spectrum, so the product becomes X[i]·X[N−i],
            // which equals |X[i]|² for real input.
            if (Auto != 0)
            {
                for (int i = 0; i < NumPoints; i++)
                {
                    HReal[i] = XReal[i];
                    HImag[i] = XImag[i];
                }
            }
            else
            {
                // Recovers the separate spectra of x and h from the joint transform.
                FFTA_RealCorrelation_ST(NumPoints, XReal, XImag, HReal, HImag);
            }

            FFTA_RealCorrelation_M(NumPoints, XReal, XImag, HReal, HImag);

            Inverse = 1;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);
        }
        /// <summary>
        /// Комплексное преобразование Фурье, от 2^1 до 2^16 для декации во времени База 2 и от 2^2 до 2^13 для декации в частоте База 4
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="Inverse"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="type"></param>
        public static void FFTA_ComplexFFT(int NumPoints, int Inverse, IList<double> XReal, IList<double> XImag, int type)
        {
            // type 1 selects the radix-4 table, exponent and butterflies; any other value selects
            // radix 2. For radix 4 the exponent counts base-4 digits, so 64 points give 3 there
            // and 6 for radix 2. Data are transformed in place, and Inverse ≠ 0 gives the inverse
            // with 1/N scaling.
            IList<double> FFTASinTbl = new double[NumPoints];
            IList<double> FFTACosTbl = new double[NumPoints];


            if (type == 1) FFTA_FFTr4b_MakeSinCosTable(NumPoints, FFTASinTbl, FFTACosTbl);
            else FFTA_FFTr2b_MakeSinCosTable(NumPoints, FFTASinTbl, FFTACosTbl);

            int NumberOfTwoBits = 0;
            if (type == 1) FFT_SetNum(NumPoints, ref NumberOfTwoBits, 4);
            else FFT_SetNum(NumPoints, ref NumberOfTwoBits, 2);

            if (type == 1)
            {
                FFTA_FFTr4b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl); //2^2 до 2^13
            }
            else
            {
                FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);
            }
        }
        /// <summary>
        /// Конвертация значений, Быстрая
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        /// <param name="HImag"></param>
        public static void FFTA_ComplexConvolution_M(int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> HReal, IList<double> HImag)
        {
            // ar keeps the new real part until XImag[i] is computed, since that calculation still
            // needs the old XReal[i]. Example: (1 + 2i)·(3 + i) = 1 + 7i.
            for (int i = 0; i < NumPoints; i++)
            {
                double ar = XReal[i] * HReal[i] - XImag[i] * HImag[i];
                XImag[i] = XReal[i] * HImag[i] + XImag[i] * HReal[i];
                XReal[i] = ar;
            }
        }

        /// <summary>
        /// Конвертация комплексных чисел (максимум 2^16 для декации во времени База 2 и 2^13 для декации в частоте База 4)
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        /// <param name="HImag"></param>
        public static void FFTA_ComplexConvolution(int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> HReal, IList<double> HImag)
        {
            // Transforms X and H forward in place, multiplies them bin by bin into X, and
            // transforms X back, leaving the circular convolution in XReal and XImag. HReal and
            // HImag keep H's spectrum afterwards.
            IList<double> FFTASinTbl = new double[NumPoints];
            IList<double> FFTACosTbl = new double[NumPoints];

            FFTA_FFTr2b_MakeSinCosTable(NumPoints, FFTASinTbl, FFTACosTbl);

            int Inverse;
            int NumberOfTwoBits = 0;
            FFT_SetNum(NumPoints, ref NumberOfTwoBits);


            Inverse = 0;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);
            // Both transforms share the same tables and exponent, so X and H must have the same
            // power-of-two length.
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, HReal, HImag, FFTASinTbl, FFTACosTbl);
            FFTA_ComplexConvolution_M(NumPoints, XReal, XImag, HReal, HImag);

            Inverse = 1;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);
        }

        /// <summary>
        /// Complex counterpart of FFTA_RealCorrelation_M: X[i] times H[N−i] without conjugation,
        /// built in scratch arrays and copied back into X. The scratch arrays let X and H be the
        /// same lists.
        /// </summary>
        public static void FFTA_ComplexCorrelation_M(int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> HReal, IList<double> HImag)
        {
            int i, j;
            IList<double> H1Real = new double[NumPoints];
            IList<double> H1Imag = new double[NumPoints];

            H1Real[0] = XReal[0] * HReal[0] - XImag[0] * HImag[0];
            H1Imag[0] = XReal[0] * HImag[0] + XImag[0] * HReal[0];

            for (i = 1; i <= NumPoints - 1; i++)
            {
                j = NumPoints - i;
                H1Real[i] = XReal[i] * HReal[j] - XImag[i] * HImag[j];
                H1Imag[i] = XImag[i] * HReal[j] + XReal[i] * HImag[j];
            }
            for (int n = 0; n < NumPoints; n++)
            {
                XReal[n] = H1Real[n];
                XImag[n] = H1Imag[n];
            }
        }


        /// <summary>
        /// Взаимная корреляция комплексных чисел (максимум 2^16 для декации во времени База 2 и 2^13 для декации в частоте База 4)
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="Auto"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="HReal"></param>
        /// <param name="HImag"></param>
        public static void FFTA_ComplexCorrelation(int NumPoints, int Auto, IList<double> XReal, IList<double> XImag, IList<double> HReal, IList<double> HImag)
        {
            // Transforms X forward, and H too unless Auto is set. It then forms the partner-bin
            // product and transforms X back in place.
            IList<double> FFTASinTbl = new double[NumPoints];
            IList<double> FFTACosTbl = new double[NumPoints];

            FFTA_FFTr2b_MakeSinCosTable(NumPoints, FFTASinTbl, FFTACosTbl);

            int Inverse;
            int NumberOfTwoBits = 0;
            // NumPoints2 is NumPoints rounded up to a power of two, and it is the count passed to
            // the product step. It equals NumPoints for power-of-two sizes.
            int NumPoints2 = FFT_SetNum(NumPoints, ref NumberOfTwoBits);

            Inverse = 0;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);

            if (Auto == 0)
            {
                FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, HReal, HImag, FFTASinTbl, FFTACosTbl);
            }
            else
            {
                // Points the local parameters at X's lists, so the product step pairs X[i] with
                // X[N−i]. The caller's HReal and HImag are neither transformed nor changed.
                HReal = XReal;
                HImag = XImag;
            }
            FFTA_ComplexCorrelation_M(NumPoints2, XReal, XImag, HReal, HImag);

            Inverse = 1;
            FFTA_FFTr2b(NumberOfTwoBits, NumPoints, Inverse, XReal, XImag, FFTASinTbl, FFTACosTbl);
        }

        /// <summary>
        /// Fills entries k = 0 … 3N/4−1 with CosTable[k] = cos(2πk/N) and SinTable[k] =
        /// −sin(2πk/N), that is exp(−2πik/N), by rotating each entry from the previous one. Three
        /// quarters are needed because radix-4 groups read indices up to 3·ia.
        /// </summary>
        public static void FFTA_FFTr4b_MakeSinCosTable(int NumPoints, IList<double> SinTable, IList<double> CosTable)
        {
            double sin_f, cos_f;
            double TmpSin, TmpCos;

            int i;
            int N3;

            // sin_f holds cos(2π/N) and cos_f holds −sin(2π/N): the square root gives the sine's
            // size and the minus sign its direction. For N = 8 they are √2/2 and −√2/2.
            sin_f = Math.Cos(Math.PI / (NumPoints / 2));
            cos_f = -Math.Sqrt(1 - sin_f * sin_f);

            CosTable[0] = 1;
            SinTable[0] = 0;

            CosTable[1] = sin_f;
            SinTable[1] = cos_f;

            N3 = 3 * NumPoints / 4;

            // Each step rotates the previous entry by −2π/N using the angle-sum rules, with cos d
            // = sin_f and sin d = cos_f.
            for (i = 2; i < N3; ++i)
            {
                double TempCos_f;
                double TempSin_f;
                int i1 = i - 1;

                TmpCos = CosTable[i1];
                TmpSin = SinTable[i1];

                TempCos_f = TmpCos * sin_f;
                TempSin_f = TmpSin * cos_f;
                CosTable[i] = TempCos_f - TempSin_f;

                TempCos_f = TmpCos * cos_f;
                TempSin_f = TmpSin * sin_f;
                SinTable[i] = TempCos_f + TempSin_f;
            }
        }

        /// <summary>
        /// Reorders in place by base-4 digit reversal over NumberOfTwoBits digits. It swaps only
        /// when k &gt; n, so each pair is exchanged once. For 16 points (2 digits), 1 ↔ 4 and 6 ↔ 9
        /// are swapped, while 5 stays in place.
        /// </summary>
        public static void FFTA_FFTr4b_BitInvert(int NumberOfTwoBits, int NumPoints, IList<double> XReal, IList<double> XImag)
        {
            for (int n = 1; n <= NumPoints - 1; n++)
            {
                int k = 0;
                int m = n;
                for (int npow = 1; npow <= NumberOfTwoBits; npow++)
                {
                    // Appends the low base-4 digit of m to k, building the reversed number.
                    k = (k * 4) + (m % 4);
                    m = m / 4;
                }
                if (k > n)
                {
                    double dblTemp1 = XReal[k];
                    XReal[k] = XReal[n];
                    XReal[n] = dblTemp1;

                    dblTemp1 = XImag[k];
                    XImag[k] = XImag[n];
                    XImag[n] = dblTemp1;
                }
            }
        }

        /// <summary>
        /// Бабочка с основанием 4 для уже повернутых входов 1, 2 и 3
        /// </summary>
        private static void FFTA_FFTr4b_Butterfly(int j1, int n1, IList<double> XReal, IList<double> XImag, double a1r, double a1i, double a2r, double a2i, double a3r, double a3i)
        {
            // a1, a2 and a3 arrive as values the caller already rotated, so writing the four slots
            // cannot change them, and a0 is read before any write. t3 is i·(a1 − a3). The outputs,
            // at spacing n1, are a0 + a1 + a2 + a3, a0 − a2 − i(a1 − a3), a0 − a1 + a2 − a3 and a0
            // − a2 + i(a1 − a3).
            int x1 = j1 + n1;
            int x2 = x1 + n1;
            int x3 = x2 + n1;

            double a0r = XReal[j1];
            double a0i = XImag[j1];

            double t0r = a0r + a2r;
            double t0i = a0i + a2i;
            double t1r = a0r - a2r;
            double t1i = a0i - a2i;
            double t2r = a1r + a3r;
            double t2i = a1i + a3i;
            double t3r = a3i - a1i;
            double t3i = a1r - a3r;

            XReal[j1] = t0r + t2r;
            XImag[j1] = t0i + t2i;
            XReal[x1] = t1r - t3r;
            XImag[x1] = t1i - t3i;
            XReal[x2] = t0r - t2r;
            XImag[x2] = t0i - t2i;
            XReal[x3] = t1r + t3r;
            XImag[x3] = t1i + t3i;
        }

        /// <summary>
        /// Группа бабочек с основанием 4 с поворотными множителями из таблицы
        /// </summary>
        private static void FFTA_FFTr4b_Group(int start, int ia, int n1, int n2, int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> SinTable, IList<double> CosTable)
        {
            // Twiddles for butterfly index ia come from table entries ia, 2·ia and 3·ia.
            // Multiplying by (co + i·si) with the table's negative sines rotates by exp(−i·angle).
            double co1 = CosTable[ia];
            double si1 = SinTable[ia];
            double co2 = CosTable[2 * ia];
            double si2 = SinTable[2 * ia];
            double co3 = CosTable[3 * ia];
            double si3 = SinTable[3 * ia];

            // Applies the same twiddles to the butterfly at this offset in each block of n2
            // elements.
            for (int j = start; j < NumPoints; j += n2)
            {
                int x1 = j + n1;
                int x2 = x1 + n1;
                int x3 = x2 + n1;
                FFTA_FFTr4b_Butterfly(j, n1, XReal, XImag,
                    XReal[x1] * co1 - XImag[x1] * si1, XReal[x1] * si1 + XImag[x1] * co1,
                    XReal[x2] * co2 - XImag[x2] * si2, XReal[x2] * si2 + XImag[x2] * co2,
                    XReal[x3] * co3 - XImag[x3] * si3, XReal[x3] * si3 + XImag[x3] * co3);
            }
        }

        /// <summary>
        /// In-place radix-4 transform after base-4 digit reversal. At each level, offset 0 needs no
        /// twiddles, and offsets n1/4, n1/2 and 3n1/4 use twiddles written out from known values.
        /// All other offsets go through FFTA_FFTr4b_Group with table twiddles. NumPoints must be
        /// 4^NumberOfTwoBits, with tables built for NumPoints by FFTA_FFTr4b_MakeSinCosTable.
        /// </summary>
        public static void FFTA_FFTr4b(int NumberOfTwoBits, int NumPoints, int Inverse, IList<double> XReal, IList<double> XImag, IList<double> SinTable, IList<double> CosTable)
        {
            // 1/√2, the size of both parts of exp(−iπ/4).
            double Sqrt2 = 0.70710678118654800;
            int angle_numerator, n1, n2, n4, n1by2, n1by4, ia;
            int i, j, level;
            int x1, x2, x3;
            double co1, si1, co3, si3;

            // The inverse uses inverse(x) = conj(forward(conj x))/N: the data are conjugated here,
            // then conjugated again and scaled at the end.
            if (Inverse != 0)
            {
                for (i = 0; i <= NumPoints - 1; i++)
                    XImag[i] = -XImag[i];
            }

            FFTA_FFTr4b_BitInvert(NumberOfTwoBits, NumPoints, XReal, XImag);

            angle_numerator = NumPoints;
            n2 = 1;
            // At each level, n1 is the spacing within a butterfly, n2 = 4·n1 the block length, and
            // angle_numerator = NumPoints/n2 the table step, so offset i uses angle 2πi/n2. For 16
            // points, level 1 has n1 = 1 and step 4, and level 2 has n1 = 4 and step 1.
            for (level = 1; level <= NumberOfTwoBits; level++)
            {
                angle_numerator = angle_numerator / 4;
                n1 = n2;
                n2 = n2 * 4;
                n4 = n1 - 1;
                n1by2 = n1 / 2;
                n1by4 = n1by2 / 2;

                // Бабочки без поворотных множителей
                for (j = 0; j < NumPoints; j += n2)
                {
                    x1 = j + n1;
                    x2 = x1 + n1;
                    x3 = x2 + n1;
                    FFTA_FFTr4b_Butterfly(j, n1, XReal, XImag, XReal[x1], XImag[x1], XReal[x2], XImag[x2], XReal[x3], XImag[x3]);
                }

                // Offsets 1 to n1/4 − 1 use table twiddles. For 16 points this range and the
                // similar ones below are empty, so the explicit cases handle every offset.
                for (i = 1; i <= n1by4 - 1; i++)
                    FFTA_FFTr4b_Group(i, i * angle_numerator, n1, n2, NumPoints, XReal, XImag, SinTable, CosTable);

                // Offset n1/4 has angle π/8. w1 comes from the table, w2 = exp(−iπ/4) is written
                // with Sqrt2, and w3 = exp(−3iπ/8) reuses w1's values as (sin π/8, −cos π/8). At
                // level 1, n1/4 is 0, an offset the plain butterflies already cover.
                if (level > 1)
                {
                    ia = n1by4 * angle_numerator;
                    co1 = CosTable[ia];
                    si1 = SinTable[ia];
                    co3 = -si1;
                    si3 = -co1;
                    for (j = n1by4; j < NumPoints; j += n2)
                    {
                        x1 = j + n1;
                        x2 = x1 + n1;
                        x3 = x2 + n1;
                        FFTA_FFTr4b_Butterfly(j, n1, XReal, XImag,
                            XReal[x1] * co1 - XImag[x1] * si1, XReal[x1] * si1 + XImag[x1] * co1,
                            Sqrt2 * (XReal[x2] + XImag[x2]), Sqrt2 * (XImag[x2] - XReal[x2]),
                            XReal[x3] * co3 - XImag[x3] * si3, XReal[x3] * si3 + XImag[x3] * co3);
                    }
                }

                for (i = n1by4 + 1; i <= n1by2 - 1; i++)
                    FFTA_FFTr4b_Group(i, i * angle_numerator, n1, n2, NumPoints, XReal, XImag, SinTable, CosTable);

                // Offset n1/2 has angle π/4, so w1 = (1 − i)/√2, w2 = −i and w3 = −(1 + i)/√2, all
                // applied without the table.
                if (level > 1)
                {
                    for (j = n1by2; j < NumPoints; j += n2)
                    {
                        x1 = j + n1;
                        x2 = x1 + n1;
                        x3 = x2 + n1;
                        FFTA_FFTr4b_Butterfly(j, n1, XReal, XImag,
                            Sqrt2 * (XReal[x1] + XImag[x1]), Sqrt2 * (XImag[x1] - XReal[x1]),
                            XImag[x2], -XReal[x2],
                            -Sqrt2 * (XReal[x3] - XImag[x3]), -Sqrt2 * (XReal[x3] + XImag[x3]));
                    }
                }

                for (i = n1by2 + 1; i <= n1 - n1by4 - 1; i++)
                    FFTA_FFTr4b_Group(i, i * angle_numerator, n1, n2, NumPoints, XReal, XImag, SinTable, CosTable);

                // Offset 3n1/4 has angle 3π/8. w2 = exp(−3iπ/4) = −(1 + i)/√2, and w3 =
                // exp(−9iπ/8) is taken from w1's table values as (−cos π/8, sin π/8).
                if (level > 1)
                {
                    ia = (n1 - n1by4) * angle_numerator;
                    co1 = CosTable[ia];
                    si1 = SinTable[ia];
                    co3 = si1;
                    si3 = co1;
                    for (j = n1 - n1by4; j < NumPoints; j += n2)
                    {
                        x1 = j + n1;
                        x2 = x1 + n1;
                        x3 = x2 + n1;
                        FFTA_FFTr4b_Butterfly(j, n1, XReal, XImag,
                            XReal[x1] * co1 - XImag[x1] * si1, XReal[x1] * si1 + XImag[x1] * co1,
                            -Sqrt2 * (XReal[x2] - XImag[x2]), -Sqrt2 * (XReal[x2] + XImag[x2]),
                            XReal[x3] * co3 - XImag[x3] * si3, XReal[x3] * si3 + XImag[x3] * co3);
                    }
                }

                for (i = n1 - n1by4 + 1; i <= n4; i++)
                    FFTA_FFTr4b_Group(i, i * angle_numerator, n1, n2, NumPoints, XReal, XImag, SinTable, CosTable);
            }

            // Second conjugation and 1/NumPoints scaling for the inverse; the forward result is
            // left unscaled.
            if (Inverse != 0)
            {
                for (i = 0; i <= NumPoints - 1; i++)
                {
                    XReal[i] = XReal[i] / NumPoints;
                    XImag[i] = -XImag[i] / NumPoints;
                }
            }
        }
        /// <summary>
        /// Создание таблицы Дискретных Косинусов и Синусов, от 2^1 до 2^15 База 2
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="SinTable"></param>
        /// <param name="CosTable"></param>
        public static void FFTA_FFTr2b_MakeSinCosTable(int NumPoints, IList<double> SinTable, IList<double> CosTable)
        {
            // Fills entries 0 … N/2−1 with cos(2πk/N) and −sin(2πk/N), using the same rotation
            // recurrence as the radix-4 table. For N = 8 the entries are (1, 0), (√2/2, −√2/2),
            // (0, −1) and (−√2/2, −√2/2).
            double sin_f, cos_f;
            double TempSin, TempCos;

            sin_f = Math.Cos(Math.PI / (NumPoints / 2));
            cos_f = -Math.Sqrt(1 - sin_f * sin_f);

            CosTable[0] = 1;
            SinTable[0] = 0;

            CosTable[1] = sin_f;
            SinTable[1] = cos_f;

            for (int i = 2; i < NumPoints / 2; ++i)
            {
                double TempCos_f;
                double TempSin_f;

                int i1 = i - 1;

                TempCos = CosTable[i1];
                TempSin = SinTable[i1];

                TempCos_f = TempCos * sin_f;
                TempSin_f = TempSin * cos_f;
                CosTable[i] = TempCos_f - TempSin_f;

                TempCos_f = TempCos * cos_f;
                TempSin_f = TempSin * sin_f;
                SinTable[i] = TempCos_f + TempSin_f;
            }
        }
        /// <summary>
        /// Битовая инверсия для последующего, дебватирования, от 2^1 до 2^15 ding_two_bits
        /// </summary>
        /// <param name="NumberOfTwoBits"></param>
        /// <param name="NumPoints"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        public static void FFTA_FFTr2b_BitInvert(int NumberOfTwoBits, int NumPoints, IList<double> XReal, IList<double> XImag)
        {
            // In-place bit reversal: j tracks the reversed value of i and advances by adding one
            // at its highest bit, with the carry moving downward. Swapping only when i < j
            // exchanges each pair once, and index N−1 maps to itself. For N = 8, j runs 0, 4, 2,
            // 6, 1, 5, 3, swapping 1 ↔ 4 and 3 ↔ 6.
            int i, j, k;
            double temp;

            int NumPoints2 = NumPoints / 2;
            j = 0;
            for (i = 0; i <= (NumPoints - 2); ++i)
            {
                if (i < j)
                {
                    temp = XReal[j];
                    XReal[j] = XReal[i];
                    XReal[i] = temp;
                    temp = XImag[j];
                    XImag[j] = XImag[i];
                    XImag[i] = temp;
                }
                // Clears the high bits of j from the top while they are 1, then adds k at the
                // first clear one. This increments j in reversed bit order.
                for (k = NumPoints2; k <= j; j -= k, k /= 2)
                {
                }
                j += k;
            }
        }

        /// <summary>
        /// Бабочка с основанием 2 для уже повернутого второго входа
        /// </summary>
        private static void FFTA_FFTr2b_Butterfly(int I1, int Ip, IList<double> XReal, IList<double> XImag, double YRealTemp, double YImagTemp)
        {
            // Ip is written first, while XReal[I1] still holds its old value. The rotated partner
            // arrives as values, so overwriting XReal[Ip] does not affect it.
            XReal[Ip] = XReal[I1] - YRealTemp;
            XImag[Ip] = XImag[I1] - YImagTemp;
            XReal[I1] = XReal[I1] + YRealTemp;
            XImag[I1] = XImag[I1] + YImagTemp;
        }

        /// <summary>
        /// Группа бабочек с основанием 2 с поворотным множителем из таблицы
        /// </summary>
        private static void FFTA_FFTr2b_Group(int start, int mid, int BlockSize, int BlockEnd, int NumPoints, IList<double> XReal, IList<double> XImag, IList<double> SinTable, IList<double> CosTable)
        {
            // Table entry mid holds exp(−i·angle). Its product with X[Ip] goes to the butterfly at
            // this offset in each block of BlockEnd elements.
            double c = CosTable[mid];
            double s = SinTable[mid];
            for (int i = start; i < NumPoints; i += BlockEnd)
            {
                int Ip = i + BlockSize;
                FFTA_FFTr2b_Butterfly(i, Ip, XReal, XImag, XReal[Ip] * c - XImag[Ip] * s, XReal[Ip] * s + XImag[Ip] * c);
            }
        }

        /// <summary>
        /// Быстрое Фурье преобразование, от 2^1 до 2^15 База 2
        /// </summary>
        /// <param name="NumberOfBits"></param>
        /// <param name="NumPoints"></param>
        /// <param name="Inverse"></param>
        /// <param name="XReal"></param>
        /// <param name="XImag"></param>
        /// <param name="SinTable"></param>
        /// <param name="CosTable"></param>
        public static void FFTA_FFTr2b(int NumberOfBits, int NumPoints, int Inverse, IList<double> XReal, IList<double> XImag, IList<double> SinTable, IList<double> CosTable)
        {
            // In-place radix-2 decimation in time over NumPoints = 2^NumberOfBits, with tables
            // from FFTA_FFTr2b_MakeSinCosTable for the same NumPoints. At each level, offset 0 and
            // the offsets at angles π/4, π/2 and 3π/4 use twiddles written out directly. The other
            // offsets take table twiddles through FFTA_FFTr2b_Group.
            double Sqrt2 = 0.70710678118654800;
            FFTA_FFTr2b_BitInvert(NumberOfBits, NumPoints, XReal, XImag);

            int BlockEnd, BlockSize, BlockSize2, BlockSize4, NumBlocks;
            int i, Ip;

            // Conjugating the input here, and the output at the end with 1/N scaling, turns the
            // forward transform into the inverse. Conjugation is per element, so doing it after
            // the bit reversal gives the same result.
            if (Inverse != 0)
            {
                for (i = 0; i <= NumPoints - 1; ++i)
                {
                    XImag[i] = -XImag[i];
                }
            }

            // BlockEnd is the block length at this level, BlockSize half of it (the pair spacing),
            // and NumBlocks = NumPoints/BlockEnd the table step, so offset J uses angle
            // 2πJ/BlockEnd. BlockSize2 and BlockSize4 mark the offsets at angles π/2 and π/4.
            NumBlocks = NumPoints;
            BlockEnd = 1;
            // For 8 points: level 1 pairs (0,1), (2,3) and so on with twiddle 1. Level 2 uses
            // offset 0 and the −i case. Level 3 uses offset 0 and the three written-out cases, so
            // no table lookup happens.
            for (int NowLevel = 1; NowLevel <= NumberOfBits; NowLevel++)
            {
                NumBlocks = NumBlocks / 2;
                BlockSize = BlockEnd;
                BlockEnd = BlockEnd * 2;
                BlockSize2 = BlockSize / 2;
                BlockSize4 = BlockSize2 / 2;

                for (i = 0; i < NumPoints; i += BlockEnd)
                {
                    Ip = i + BlockSize;
                    FFTA_FFTr2b_Butterfly(i, Ip, XReal, XImag, XReal[Ip], XImag[Ip]);
                }

                for (int J = 1; J <= BlockSize4 - 1; J++)
                    FFTA_FFTr2b_Group(J, J * NumBlocks, BlockSize, BlockEnd, NumPoints, XReal, XImag, SinTable, CosTable);

                // Offset BlockSize/4 has angle π/4 and twiddle (1 − i)/√2. It exists only from
                // level 3 on, when BlockSize ≥ 4.
                if (NowLevel > 2)
                {
                    for (i = BlockSize4; i < NumPoints; i += BlockEnd)
                    {
                        Ip = i + BlockSize;
                        FFTA_FFTr2b_Butterfly(i, Ip, XReal, XImag, Sqrt2 * (XReal[Ip] + XImag[Ip]), Sqrt2 * (XImag[Ip] - XReal[Ip]));
                    }
                }

                for (int J = BlockSize4 + 1; J <= BlockSize2 - 1; J++)
                    FFTA_FFTr2b_Group(J, J * NumBlocks, BlockSize, BlockEnd, NumPoints, XReal, XImag, SinTable, CosTable);

                // Offset BlockSize/2 has angle π/2 and twiddle −i, which maps (xr, xi) to (xi,
                // −xr). It exists from level 2 on.
                if (NowLevel > 1)
                {
                    for (i = BlockSize2; i < NumPoints; i += BlockEnd)
                    {
                        Ip = i + BlockSize;
                        FFTA_FFTr2b_Butterfly(i, Ip, XReal, XImag, XImag[Ip], -XReal[Ip]);
                    }
                }

                for (int J = BlockSize2 + 1; J <= BlockSize - BlockSize4 - 1; J++)
                    FFTA_FFTr2b_Group(J, J * NumBlocks, BlockSize, BlockEnd, NumPoints, XReal, XImag, SinTable, CosTable);

                // Offset 3·BlockSize/4 has angle 3π/4 and twiddle −(1 + i)/√2.
                if (NowLevel > 2)
                {
                    for (i = BlockSize - BlockSize4; i < NumPoints; i += BlockEnd)
                    {
                        Ip = i + BlockSize;
                        FFTA_FFTr2b_Butterfly(i, Ip, XReal, XImag, -Sqrt2 * (XReal[Ip] - XImag[Ip]), -Sqrt2 * (XReal[Ip] + XImag[Ip]));
                    }
                }

                for (int J = BlockSize - BlockSize4 + 1; J <= BlockSize - 1; J++)
                    FFTA_FFTr2b_Group(J, J * NumBlocks, BlockSize, BlockEnd, NumPoints, XReal, XImag, SinTable, CosTable);
            }
            if (Inverse != 0)
            {
                for (i = 0; i <= NumPoints - 1; i++)
                {
                    XReal[i] = XReal[i] / NumPoints;
                    XImag[i] = -XImag[i] / NumPoints;
                }
            }
        }

        /// <summary>
        /// Преобразование Хартли
        /// </summary>
        /// <param name="input1"></param>
        /// <param name="size"></param>
        /// <param name="output"></param>
        public static void FFT_Hartley(IList<double> input1, int size, IList<double> output)
        {
            // Fast Hartley transform. A copy in output1 is bit-reversed and combined by 2-point
            // and 4-point butterflies. Then stages of doubling length alternate between output1
            // and output. size must be a power of two of at least 4, output needs size slots, and
            // no 1/N scaling is applied.
            IList<double> target;
            IList<double> source;
            int j;
            int i;
            int levels;
            int index2;
            int index1;
            int numBy2;
            int start;
            int n1, n2;
            double e;
            int TmpCount = 0;


            // Таблица степеней двойки для битовой инверсии индексов
            int[] AryPower = new int[30];


            // Мы записываем наши фактические вычисления в этот массив
            double[] output1 = new double[size];
            for (i = 0; i < size; i++)
            {
                output1[i] = input1[i];
            }




            // TmpCount receives log2 of the size. numBy2 equals size when size is already a power
            // of two.
            numBy2 = FFT_SetNum(size, ref TmpCount);



            // start = N/4 is the table index for angle π/2.
            start = numBy2 >> 2; // division by 4

            // Двойной массив с размером общего списка / 4 +20, это больше чем  (numBy2 - 2) / 4 +1, размер данных динамический
            double[] Tabc = new double[start + 20];
            // Entries 0 … start hold sin and cos of k·2π/N. The stages read index2 only up to
            // start, so no larger angle is needed.
            double[] Tabs = new double[start + 20];

            // Шаг исполнения этого цикла, Tabc будет основанием 2 по n次方 
            AryPower[0] = 1;

            // Entries up to log2 N are filled. Besides the reversal, AryPower[levels−1] sets each
            // stage's table step.
            for (i = 0; i <= TmpCount; i++)
            {
                AryPower[i] = (int)Math.Pow(2, (double)i);
            }

            e = 2 * Math.PI / numBy2;

            // Таблицы синусов и косинусов на четверти периода
            double pie = 0;
            Tabs[0] = 0;
            Tabc[0] = 1;

            for (i = 1; i <= start; i++)
            {
                pie += e;
                Tabs[i] = Math.Sin(pie);
                Tabc[i] = Math.Cos(pie);

            }

            // Перестановка элементов с битовой инверсией индексов
            index2 = -1;
            // index1 and index2 run one below the positions they compare. index1 + 1 counts up,
            // and index2 + 1 follows as its bit reversal. index2 is updated by subtracting powers
            // of two from the top while the result stays at or above −1, then adding back the next
            // power up. For N = 8, position 1 pairs with 4, 3 with 6, and the loop ends after
            // swapping 6 and 3.
            index1 = -1;
            while (true)
            {
                index1++;
                levels = TmpCount;

                do
                {
                    levels--; index2 -= AryPower[levels];
                } while (index2 >= -1);

                index2 += AryPower[levels + 1];
                // Swapping only when index1 > index2 exchanges each pair once. For N ≥ 4, position
                // N−2 has the smaller partner N/2−1, so the break at index1 = N−3 is reached.
                if (index1 > index2)
                {
                    pie = output1[index1 + 1];
                    output1[index1 + 1] = output1[index2 + 1];
                    output1[index2 + 1] = pie;

                    if (index1 == numBy2 - 3)
                    {
                        break;
                    }
                }

            }



            // Бабочки по два элемента
            for (i = 0; i < numBy2; i += 2)
            {
                // Each neighbour pair becomes its sum and difference. output serves as scratch
                // here and receives the final result later.
                output[i] = output1[i] + output1[(i + 1)];
                output[(i + 1)] = output1[i] - output1[(i + 1)];
            }


            // Бабочки по четыре элемента
            for (i = 0; i < numBy2; i += 4)
            {
                // Combines pairs two apart. At length 4 the Hartley factors are only 0 and ±1, so
                // no table lookup is needed.
                output1[i] = output[i] + output[(i + 2)];
                output1[i + 1] = output[i + 1] + output[(i + 3)];
                output1[i + 2] = output[i] - output[(i + 2)];
                output1[i + 3] = output[i + 1] - output[(i + 3)];
            }


            // Before the first stage, output1 holds the 4-point results. Each stage swaps the two
            // references first, so it reads the previous result through target and writes the new
            // one through source.
            source = output1;
            target = output;


            levels = TmpCount - 1;
            n1 = 4;
            // Stage j merges blocks of n1 into blocks of n2 = 2·n1, for n2 from 8 up to N. index1
            // = N/n2 is the table step, so the k-th pair uses table index k·index1, angle 2πk/n2.
            // For N = 16, j = 2 has n1 = 4 and index1 = 2, and j = 3 has n1 = 8 and index1 = 1.
            for (j = 2; j <= TmpCount - 1; j++)
            {
                // Поменять местами массивы в памяти, чтобы запустить рандомизацию, Для векторного преобразования обычно создается копия входного буфера для создания выходного буфера, но FHT требует только одного массива Swap Trick можно использовать для преобразования данных без копирования
                IList<double> tmp = target;
                target = source;
                source = tmp;

                double a;
                n2 = n1 << 1;
                levels--;
                index1 = AryPower[(levels - 1)];

                for (i = 0; i < numBy2; i += n2)
                {
                    // SplitRadixHartleyCombine sync 
                    int Ind1 = i;
                    int Ind2 = n1 + i;
                    int Ind4 = Ind2 - 1;
                    double h;
                    // Offset 0 and offset n1 combine at angle 0, giving a plain sum and
                    // difference.
                    source[Ind1] = target[Ind1] + target[Ind2];
                    source[Ind2] = target[Ind1] - target[Ind2];
                    index2 = index1;

                    // For k = 1 … n1/2, element n1+k pairs with the mirrored element 2·n1−k (Ind3)
                    // at angle 2πk/n2. The results go to k, n1+k, n1−k and 2·n1−k, the Hartley
                    // cross-term pattern. On the last pass, Ind1 meets Ind4 at the quarter point
                    // with angle π/2, so the duplicate writes agree up to rounding.
                    while (index2 <= start)
                    {
                        Ind1++;
                        Ind2 = Ind1 + n1;
                        int Ind3 = Ind4 + n1;
                        h = (target[Ind2] * Tabc[index2] + target[Ind3] * Tabs[index2]);
                        a = (target[Ind2] * Tabs[index2] - target[Ind3] * Tabc[index2]);

                        source[Ind1] = target[Ind1] + h;
                        source[Ind2] = target[Ind1] - h;
                        source[Ind4] = target[Ind4] + a;
                        source[Ind3] = target[Ind4] - a;

                        Ind4--;
                        index2 += index1;
                    }
                }
                n1 = n2;
            }
            // Копирование данных
            for (i = 0; i < numBy2; i++)
            {
                // After the last stage the result is in source. source is output1 when no stage
                // ran (N = 4); otherwise it may already be output, and the copy then leaves the
                // values unchanged.
                output[i] = source[i];
            }

        }

        /// <summary>
        /// FFT_Hartley
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        /// <param name="outputR"></param>
        /// <param name="outputI"></param>
        public static void FFT_HartleyR(IList<double> input, int size, IList<double> outputR, IList<double> outputI)
        {
            // Converts the Hartley transform H into the Fourier spectrum: Re F[t] = (H[t] +
            // H[N−t])/2 and Im F[t] = (H[N−t] − H[t])/2 for t = 1 … N−1. Bin 0 is set to twice
            // H[0] with zero imaginary part; FFT_HartleyI removes that factor by halving.
            double[] daryO = new double[size];
            FFT_Hartley(input, size, daryO);
            double input1, input2;

            //Mirror moved
            for (int t = 1; t < size; t++)
            {
                input1 = daryO[t];
                input2 = (daryO[size - t]);
                outputR[t] = (input1 + input2) / 2;
                outputI[t] = (input2 - input1) / 2;
            }

            outputR[0] = daryO[0] * 2;
            outputI[0] = 0;
        }

        /// <summary>
        /// FFT_Hartley
        /// </summary>
        /// <param name="inputR"></param>
        /// <param name="inputI"></param>
        /// <param name="size"></param>
        /// <param name="output"></param>
        public static void FFT_HartleyI(IList<double> inputR, IList<double> inputI, int size, IList<double> output)
        {
            // Inverts FFT_HartleyR. It sets H[t] = Re − Im and H[N−t] = Re + Im for t = 1 … N/2,
            // and H[0] = Re[0]/2. It then applies a Hartley transform divided by N, since the
            // transform is its own inverse up to 1/N. inputI is read only from index 1 on.
            double[] outputR = new double[size];
            double input1, input2;
            //Mirror moved
            int sizeBy2 = size >> 1;
            int t;
            // At t = N/2 both writes hit the same slot, and the later one, Re − Im, stays. For
            // spectra produced by FFT_HartleyR the imaginary part there is 0, so both writes are
            // equal.
            for (t = 1; t <= sizeBy2; t++)
            {
                input1 = inputR[t] - inputI[t];
                input2 = inputR[t] + inputI[t];
                outputR[size - t] = input2;
                outputR[t] = input1;
            }

            outputR[0] = inputR[0] / 2;

            FFT_Hartley(outputR, size, output);

            for (t = 0; t < size; t++)
            {
                output[t] /= size;
            }
        }

        /// <summary>
        /// Расчет БПФ (алгоритм скорости)
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="Inverse"></param>
        /// <param name="Re"></param>
        /// <param name="Im"></param>
        public static void FFT_FFT(int NumPoints, int Inverse, IList<double> Re, IList<double> Im)
        {
            // M - степень двойки размера выборки FFT (для 1024 это 10 слоев, М = 10)
            // ex, ey, sx, sy, t1, t2, x, y - для временного расчета
            int M, NM1, NumPoints_by2, i, j, k, l;
            // In-place radix-2 decimation in frequency, with twiddles generated by rotation rather
            // than read from tables. Each stage puts sums in the top half of every block and
            // rotated differences in the bottom half. A bit reversal then restores natural order.
            // NumPoints must be a power of two.
            int Num;
            Num = NumPoints;

            // M указывает, что массив данных в степени аргумента выбора 2
            // Для обратного преобразования знак синуса поворотного множителя положительный, для прямого - отрицательный


            int TmpCount = 0;
            // Only the exponent TmpCount is kept. Num is reset to NumPoints below, so the
            // transform runs over NumPoints elements with M = log2 of the rounded-up size.
            Num = FFT_SetNum(Num, ref TmpCount, 2);


            Num = NumPoints;
            l = Num / 2;    // l размер образца половины данных выборки

            M = TmpCount;
            int inv = 0;
            // Only Inverse == 1 takes the inverse path with 1/N scaling; 0, 2 or any other value
            // runs forward.
            if (Inverse == 1)
            {
                inv = 1;
            }
            else
            {
                inv = -1;
            }

            // быстрый расчет FFT, каждый цикл вычисляет один слой, M - log2 N, всего (log2N) * N / 2 бабочек
            double ex, ey, sx, sy, t1, t2, x, y;
            // Stage le1 works on blocks of le = 2^(M+1−le1) elements whose halves are le2 apart.
            // For 8 points the stages use le = 8, 4 and 2.
            for (int le1 = 1; le1 <= M; le1++)
            {
                // Каждый слой разделяет блок пополам
                int le = (int)Math.Pow(2, (double)M + 1 - le1);
                int le2 = (int)le / 2; 

                // Фиксированный поворотный коэффициент
                ex = 1d;
                ey = 0d;
                // (sx, sy) becomes the unit step exp(±iπ/le2) and (ex, ey) the current twiddle.
                // The twiddle starts at 1 and is rotated by the step after each offset j1.
                sx = (Math.PI / le2); // PI / Le2

                sy = inv * Math.Sin(sx);
                sx = Math.Cos(sx);

                // Поворотный коэффициент преобразования Фурье оси
                for (int j1 = 1; j1 <= le2; j1++)
                {
                    j = (int)(j1);
                    // Вычисление реальной части и мнимой части бабочки
                    for (i = j; i <= Num; i += le)
                    {
                        // i counts from 1 while j2 is already zero-based, so the pair is (i−1,
                        // i−1+le2). With le2 = 4, i = 1 pairs elements 0 and 4.
                        int j2 = i + le2 - 1;
                        t1 = Re[i - 1] + Re[j2];
                        t2 = Im[i - 1] + Im[j2];

                        // поворотная ось X
                        x = (Re[i - 1] - Re[j2]) * ex - (Im[i - 1] - Im[j2]) * ey;
                        // поворотная ось Y
                        y = (Im[i - 1] - Im[j2]) * ex + (Re[i - 1] - Re[j2]) * ey;
                        // The difference times the twiddle goes to the bottom element and the sum
                        // to the top. Both old values were already read into t1, t2, x and y.
                        Re[j2] = x;
                        Im[j2] = y;
                        Re[i - 1] = t1;
                        Im[i - 1] = t2;
                    }

                    // x и y в тригонометрии - синтез ey коэффициент поворота преобразования Фурье
                    t1 = ex * sx - ey * sy;
                    ey = ey * sx + ex * sy;
                    ex = t1;
                }

            }

            // Перестановка с битовой инверсией индексов
            NM1 = Num - 1; NumPoints_by2 = l;
            // Bit reversal with a one-based j, hence the strict k < j test and the −1 on every
            // index. For 8 points, n = 2 swaps zero-based elements 1 and 4, and n = 4 swaps 3 and
            // 6.
            j = 1;
            for (int n = 1; n <= NM1; n++)
            {
                if (n < j)
                {
                    t1 = Re[j - 1];
                    t2 = Im[j - 1];
                    Re[j - 1] = Re[n - 1];
                    Im[j - 1] = Im[n - 1];
                    Re[n - 1] = t1;
                    Im[n - 1] = t2;
                }

                k = NumPoints_by2;
                while (k < j)
                {
                    j -= k; k = k / 2;
                }
                j += k;
            }

            // Если это обратное БПФ, каждый пункт требует деления на N
            if (Inverse == 1)
            {
                for (i = 0; i < Num; i++)
                {
                    Re[i] = Re[i] / Num;
                    // The imaginary part is scaled by 1/N on the inverse path, like the real
                    // part.
                    Im[i] = Im[i] / Num;
                }
            }
        }

        /// <summary>
        /// Взаимную корреляцию рассчитать
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="Inverse"></param>
        /// <param name="Re"></param>
        /// <param name="Im"></param>
        /// <param name="Re1"></param>
        /// <param name="Im1"></param>
        /// <param name="ORe"></param>
        /// <param name="OIm"></param>
        /// <param name="Inv"></param>
        public static void FFT_Correlation(int NumPoints, int Inverse, IList<double> Re, IList<double> Im, IList<double> Re1, IList<double> Im1, IList<double> ORe, IList<double> OIm, int Inv)
        {
            // Both inputs are transformed in place with the caller's Inverse flag, so Re, Im, Re1
            // and Im1 end up holding spectra.
            FFT_FFT(NumPoints, Inverse, Re, Im);


            FFT_FFT(NumPoints, Inverse, Re1, Im1);

            for (int i = 0; i < NumPoints; i++)
            {
                // O[i] = X[i]·conj(Y[i]), with X from Re/Im and Y from Re1/Im1. For X = 1 + 2i and
                // Y = 3 + i it is 5 + 5i.
                ORe[i] = Re1[i] * Re[i] + Im1[i] * Im[i];
                OIm[i] = Re1[i] * Im[i] - Re[i] * Im1[i];
            }


            // Only Inv == 1 brings the product back to the time domain; otherwise ORe and OIm keep
            // the spectrum.
            if (Inv == 1)
                FFT_FFT(NumPoints, 1, ORe, OIm);

        }


        /// <summary>
        /// Конвергенция вычислений
        /// </summary>
        /// <param name="NumPoints"></param>
        /// <param name="Inverse"></param>
        /// <param name="Re"></param>
        /// <param name="Im"></param>
        /// <param name="Re1"></param>
        /// <param name="Im1"></param>
        /// <param name="ORe"></param>
        /// <param name="OIm"></param>
        /// <param name="Inv"></param>
        public static void FFT_Convolution(int NumPoints, int Inverse, IList<double> Re, IList<double> Im, IList<double> Re1, IList<double> Im1, IList<double> ORe, IList<double> OIm, int Inv)
        {
            FFT_FFT(NumPoints, Inverse, Re, Im);


            FFT_FFT(NumPoints, Inverse, Re1, Im1);

            for (int i = 0; i < NumPoints; i++)
            {
                // O[i] = X[i]·Y[i], the plain complex product; for X = 1 + 2i and Y = 3 + i it is
                // 1 + 7i.
                ORe[i] = Re1[i] * Re[i] - Im1[i] * Im[i];
                OIm[i] = Re1[i] * Im[i] + Re[i] * Im1[i];
            }


            if (Inv == 1)
                FFT_FFT(NumPoints, 1, ORe, OIm);

        }

        /// <summary>
        /// Transforms Re and Im in place, scales the bins by a ramp in the bin index into ORe and
        /// OIm, then transforms ORe and OIm in the opposite direction. For i below NumPoints/2,
        /// bins i and NumPoints−1−i share the same factor.
        /// </summary>
        public static void FFT_DiferIntegr(int NumPoints, int Inverse, IList<double> Re, IList<double> Im, IList<double> ORe, IList<double> OIm, int Inv)
        {
            FFT_FFT(NumPoints, Inverse, Re, Im);

            if (Inv == 1)
            {
                // Inv == 1 multiplies by i/(N/2). For N = 8, bins 1 and 6 get 1/4, bins 3 and 4
                // get 3/4, and bins 0 and 7 become 0.
                for (int i = 0; i < NumPoints >> 1; i++)
                {
                    ORe[i] = Re[i] * i / (NumPoints >> 1);
                    OIm[i] = Im[i] * i / (NumPoints >> 1);
                    ORe[NumPoints - i - 1] = Re[NumPoints - i - 1] * i / (NumPoints >> 1);
                    OIm[NumPoints - i - 1] = Im[NumPoints - i - 1] * i / (NumPoints >> 1);
                }
            }
            else
            {
                for (int i = 0; i < NumPoints >> 1; i++)
                {
                    // Other Inv values multiply by (N/2)/i instead. Since i = 0 would divide by
                    // zero, bins 0 and N−1 are set to 0.
                    ORe[i] = i == 0 ? 0 : Re[i] * (NumPoints >> 1) / i;
                    OIm[i] = i == 0 ? 0 : Im[i] * (NumPoints >> 1) / i;
                    ORe[NumPoints - i - 1] = i == 0 ? 0 : Re[NumPoints - i - 1] * (NumPoints >> 1) / i;
                    OIm[NumPoints - i - 1] = i == 0 ? 0 : Im[NumPoints - i - 1] * (NumPoints >> 1) / i;
                }
            }

            // Runs the direction opposite to the first call. A forward first pass (Inverse 0) is
            // followed by FFT_FFT's inverse with 1/N scaling; a non-zero Inverse is followed by a
            // forward pass.
            int Inverse_for_fft = 1;
            if (Inverse != 0) Inverse_for_fft = 0;
            FFT_FFT(NumPoints, Inverse_for_fft, ORe, OIm);

        }

        // StartPoint начало блока для взаимной корреляции (0, 1024), NumPoints размер используемого блока данных(0, 2048), MaxDelay размер задержки данных (0.1024)
        public static void CrossCorrelation(int NumPoints, int StartPoint, IList<double> Re, IList<double> Im, IList<double> Re1, IList<double> Im1, IList<double> ORe, IList<double> OIm, int MaxDelay, int type)
        {
            // Выбор двух блоков данных из двух наборов данных
            // Сдвинуть один блок данных и рассчитать коэффициент корреляции

            // Усреднение данных, StartPoint - начало добавления усреднения, NumPoints - размер усреднения
            double mean1 = 0;
            // With NumPoints ≤ 0 the loops do not run and both means stay 0.
            if (NumPoints > 0)
                mean1 = Re[StartPoint];

            // The result is a running mean over NumPoints samples starting at StartPoint, so Re
            // and Re1 must hold StartPoint + NumPoints values.
            for (int m = 0; m < NumPoints; m++)
            {
                // Incremental mean: samples 2, 4, 9 give 2, then 2 + (4−2)/2 = 3, then 3 + (9−3)/3
                // = 5. At m = 0 the update replaces the seed with the first sample.
                mean1 += (Re[m + StartPoint] - mean1) / (m + 1);
            }

            double mean2 = 0;
            if (NumPoints > 0)
                mean2 = Re1[StartPoint];

            for (int m = 0; m < NumPoints; m++)
            {
                mean2 += (Re1[m + StartPoint] - mean2) / (m + 1);
            }

            // Изменить задержку, Задержка слева 0-MaxDelay, Задержка справа 0 ~ MaxDelay
            double fData1;
            double fData2;
            double sum;
            double sq1;
            double sq2;
            int Delengths = MaxDelay;

            // Lags run from −MaxDelay to MaxDelay−1, giving 2·MaxDelay results stored at lag +
            // MaxDelay.
            for (int lag = -MaxDelay; lag < MaxDelay; lag++)
            {
                sum = 0;
                sq1 = 0;
                sq2 = 0;

                // Расчет коэффициента корреляции
                for (int n = Delengths; n < NumPoints - Delengths; n++)
                {
                    // n is trimmed by MaxDelay at both ends, so n + lag stays within 0 …
                    // NumPoints−1 for every lag, and all lags sum over the same n. For NumPoints =
                    // 8 and MaxDelay = 2, n runs 2 … 5 and lags −2 … 1 fill ORe[0] … ORe[3].
                    fData1 = Re[n + StartPoint];
                    fData2 = Re1[n + StartPoint + lag];
                    sum = sum + (fData1 - mean1) * (fData2 - mean2);
                    sq1 = sq1 + (fData1 - mean1) * (fData1 - mean1);
                    sq2 = sq2 + (fData2 - mean2) * (fData2 - mean2);
                }

                // Normalised to a coefficient between −1 and 1. If either window shows no
                // deviation from its mean, the quotient is 0/0 and the result is NaN.
                ORe[lag + MaxDelay] = sum / (Math.Sqrt(sq1) * Math.Sqrt(sq2));

            }

        }

        /// <summary>
        /// Взаимный частотный энергетический спектр
        /// </summary>
        /// <param name="Re1"></param>
        /// <param name="Im1"></param>
        /// <param name="Re2"></param>
        /// <param name="Im2"></param>
        /// <param name="ORe"></param>
        /// <param name="OIm"></param>
        public static void CrossPowerChangeSpectrum(IList<double> Re1, IList<double> Im1, IList<double> Re2, IList<double> Im2, IList<double> ORe, IList<double> OIm)
        {
            // The bin count comes from Re1; Im1, Re2, Im2, ORe and OIm need at least as many
            // entries.
            int NumPoints = Re1.Count;

            System.Numerics.Complex S_num;
            for (int i = 0; i < NumPoints; i++)
            {
                System.Numerics.Complex x = new System.Numerics.Complex(Re1[i], Im1[i]);
                System.Numerics.Complex y = new System.Numerics.Complex(Re2[i], Im2[i]);
                // X·conj(Y) divided by its own magnitude keeps only the phase difference: nonzero
                // bins get magnitude 1 and angle arg X − arg Y. A bin where either input is zero
                // gives a 0/0 division and is not finite.
                S_num = x * System.Numerics.Complex.Conjugate(y);
                S_num /= S_num.Magnitude;

                ORe[i] = S_num.Real;
                OIm[i] = S_num.Imaginary;
            }

        }

        /// <summary>
        /// Расчет взаимной энергии
        /// </summary>
        /// <param name="Re1"></param>
        /// <param name="Im1"></param>
        /// <param name="Re2"></param>
        /// <param name="Im2"></param>
        /// <param name="ORe"></param>
        /// <param name="OIm"></param>
        public static void CrossPowerSpectrum(IList<double> Re1, IList<double> Im1, IList<double> Re2, IList<double> Im2, IList<double> ORe, IList<double> OIm)
        {
            int NumPoints = Re1.Count;

            System.Numerics.Complex S_num;
            for (int i = 0; i < NumPoints; i++)
            {
                System.Numerics.Complex x = new System.Numerics.Complex(Re1[i], Im1[i]);
                System.Numerics.Complex y = new System.Numerics.Complex(Re2[i], Im2[i]);
                // Cross spectrum X·conj(Y) per bin, without normalisation; X = 1 + 2i and Y = 3 +
                // i give 5 + 5i.
                S_num = x * System.Numerics.Complex.Conjugate(y);

                ORe[i] = S_num.Real;
                OIm[i] = S_num.Imaginary;
            }

        }

        /// <summary>
        /// Расчет взаимного спектра Когерентность
        /// </summary>
        /// <param name="Re1"></param>
        /// <param name="Im1"></param>
        /// <param name="Re2"></param>
        /// <param name="Im2"></param>
        /// <returns></returns>
        public static double[] CoherenceSpectrum(IList<double> Re1, IList<double> Im1, IList<double> Re2, IList<double> Im2)
        {
            // Returns null if any list is null; otherwise the length of Re1 sets the bin count.
            if (Re1 == null || Re2 == null || Im1 == null || Im2 == null) return null;

            int NumPoints = Re1.Count;

            double[] Coherence = new double[NumPoints];

            for (int i = 0; i < NumPoints; i++)
            {
                // |Re(X·conj Y)| / (|X|·|Y|) is the absolute cosine of the phase difference. It is
                // 1 for equal or opposite phases and 0 for X = 1, Y = i. A zero-magnitude bin
                // gives 0/0, which is NaN.
                Coherence[i] = Math.Abs(Re1[i] * Re2[i] + Im1[i] * Im2[i]) / (Math.Sqrt(Re1[i] * Re1[i] + Im1[i] * Im1[i]) * Math.Sqrt(Re2[i] * Re2[i] + Im2[i] * Im2[i]));
            }
            return Coherence;
        }

        /// <summary>
        /// Расчет взаимного спектра Когерентность
        /// </summary>
        /// <param name="Power1"></param>
        /// <param name="Power2"></param>
        /// <returns></returns>
        public static double[] CoherenceSpectrum(IList<double> Power1, IList<double> Power2)
        {
            if (Power1 == null || Power2 == null) return null;

            int NumPoints = Power1.Count;

            double[] Coherence = new double[NumPoints];

            for (int i = 0; i < NumPoints; i++)
            {
                // For non-negative powers the numerator is 2·min(P1, P2), so the value is
                // 2·min/(P1 + P2): 1 for equal powers and 0.5 for powers 1 and 3. Both powers zero
                // gives 0/0, which is NaN.
                Coherence[i] = (Math.Abs(Power1[i] + Power2[i]) - Math.Abs(Power1[i] - Power2[i])) / Math.Abs(Power1[i] + Power2[i]);
            }
            return Coherence;
        }


        /// <summary>
        /// БПФ расчет Accord.NetFramework 1D
        /// </summary>
        /// <param name="size"></param>
        /// <param name="real"></param>
        /// <param name="imag"></param>
        /// <param name="InvDirection"></param>
        public static void Accord_FFT(int size, IList<double> real, IList<double> imag, int InvDirection = 0)
        {
            double[] real2 = null, imag2 = null;
            if (size != real.Count)
            {
                real2 = (double[])DSConvert.CopyArrayTo(real, new double[size], true);
                imag2 = (double[])DSConvert.CopyArrayTo(imag, new double[size], true);
            }
            else
            {
                real2 = DSConvert.ToDoubleArray(real);
                imag2 = DSConvert.ToDoubleArray(imag);
            }
      
            // InvDirection 0 runs the forward transform and 1 the backward one; any other value
            // leaves the data untransformed.
            if (InvDirection == 0)
                FourierTransform2.FFT(real2, imag2, Accord.Math.FourierTransform.Direction.Forward);
            else if (InvDirection == 1)
                FourierTransform2.FFT(real2, imag2, Accord.Math.FourierTransform.Direction.Backward);

            // The copy back runs when the working array is a different object from the caller's
            // list. Assigning to the parameter changes only the local reference, so the caller
            // sees results only through what CopyArrayTo writes into the list it is given.
            if (real2 != real)
                real = DSConvert.CopyArrayTo(real2, real, false);
            if (imag2 != imag)
                imag = DSConvert.CopyArrayTo(imag2, imag, false);

        }



        /// <summary>
        /// БПФ расчет Accord.NetFramework 1D
        /// </summary>
        /// <param name="size"></param>
        /// <param name="Re"></param>
        /// <param name="Im"></param>
        /// <param name="ORe"></param>
        /// <param name="OIm"></param>
        /// <param name="InvDirection"></param>
        public static void Accord_FFT(int size, IList<double> Re, IList<double> Im, IList<double> ORe, IList<double> OIm, int InvDirection = 0)
        {
            // Copies into new arrays of length size; a null Im is taken as all zeros.
            double[] real = (double[])DSConvert.CopyArrayTo(Re, new double[size], true);
            double[] imag = null;

            if (Im != null)
                imag = (double[])DSConvert.CopyArrayTo(Im, new double[size], true);
            else
                imag = new double[size];

            if (InvDirection == 0)
                FourierTransform2.FFT(real, imag, Accord.Math.FourierTransform.Direction.Forward);
            else if (InvDirection == 1)
                FourierTransform2.FFT(real, imag, Accord.Math.FourierTransform.Direction.Backward);

            // Results reach ORe and OIm through CopyArrayTo; the assignment only rebinds the local
            // parameters.
            ORe = DSConvert.CopyArrayTo(real, ORe, false);
            OIm = DSConvert.CopyArrayTo(imag, OIm, false);

        }


        /// <summary>
        /// Same transform through Accord.Math.FourierTransform, on one complex array built from Re
        /// and Im. InvDirection values other than 0 and 1 skip the transform.
        /// </summary>
        public static void Accord_FFT2(int size, IList<double> Re, IList<double> Im, IList<double> ORe, IList<double> OIm, int InvDirection = 0)
        {
            Complex[] data = DSConvert.ToComplexArray(Re, Im, size);


            if (InvDirection == 0)
                Accord.Math.FourierTransform.FFT(data, Accord.Math.FourierTransform.Direction.Forward);
            else if (InvDirection == 1)
                Accord.Math.FourierTransform.FFT(data, Accord.Math.FourierTransform.Direction.Backward);

            // Results leave through DSConvert.CopyComplexTo into ORe and OIm; the reassignment
            // only changes the local parameters.
            ORe = DSConvert.CopyComplexTo(data, 1, ORe);
            OIm = DSConvert.CopyComplexTo(data, 2, OIm);
        }

        /// <summary>
        ///  Convolution calculate Accord.NetFramework
        /// </summary>
        /// <param name="size"></param>
        /// <param name="Re"></param>
        /// <param name="Im"></param>
        /// <param name="Re1"></param>
        /// <param name="Im1"></param>
        /// <param name="ORe"></param>
        /// <param name="OIm"></param>
        public static void Accord_FFT_Convolution(int size, IList<double> Re, IList<double> Im, IList<double> Re1, IList<double> Im1, IList<double> ORe, IList<double> OIm)
        {
            // Result buffers are prepared as in Accord_FFT, sized to size when ORe has a different
            // count.
            double[] res1 = null, res2 = null;
            if (size != ORe.Count)
            {
                res1 = (double[])DSConvert.CopyArrayTo(ORe, new double[size], true);
                res2 = (double[])DSConvert.CopyArrayTo(OIm, new double[size], true);
            }
            else
            {
                res1 = DSConvert.ToDoubleArray(ORe);
                res2 = DSConvert.ToDoubleArray(OIm);
            }

            // Accord's FourierTransform2.Convolve receives both signals as real and imaginary
            // arrays and writes its result into res1 and res2.
            FourierTransform2.Convolve(DSConvert.ToDoubleArray(Re), DSConvert.ToDoubleArray(Im), DSConvert.ToDoubleArray(Re1), DSConvert.ToDoubleArray(Im1), res1, res2);

            // The copy back happens only when res1 or res2 is a different object from ORe or OIm.
            if (res1 != ORe)
                ORe = DSConvert.CopyArrayTo(res1, ORe, false);
            if (res2 != OIm)
                OIm = DSConvert.CopyArrayTo(res2, OIm, false);

        }


    }

}

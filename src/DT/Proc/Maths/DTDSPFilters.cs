/*
 * Processes sampled signals in place: IIR low-pass and notch filters, FIR filters with precomputed
 * windowed-sinc kernels, first and second differences with a running-sum inverse, mean removal,
 * gain and sign inversion. Each buffered operation follows the same steps. Greate_Arrs allocates
 * scratch lists X and Y longer than the signal, ZeroArrs clears them and MoveArr copies the signal
 * into X. The operation then fills Y, MoveArr copies the first lenght values back, and Delete_Arrs
 * releases X and Y. The padding lets look-ahead reads and kernel shifts run past the signal end
 * into zeros. The FIR filters read kernels that LoadFilterKernels builds for a sampling rate, so
 * it must run first; until then the kernels are all zero.
 */
using System;
using System.Collections.Generic;

namespace GALRALIX.DT.Proc.Maths
{
    public class DTDSPFilters
    {
        /// <summary>
        /// True while X and Y are allocated; Delete_Arrs checks it, so a second call does nothing.
        /// </summary>
        bool b_arr_flag;
        /// <summary>
        /// FIR kernels filled by LoadFilterKernels. L40HZ and L are low-pass and H is high-pass
        /// (200 taps; the others use 100). B1 is the notch, and B2 is a temporary high-pass used to
        /// build it.
        /// </summary>
        double[] L40HZ = new double[100];
        double[] H = new double[200];
        double[] L = new double[100];
        double[] B1 = new double[100];
        double[] B2 = new double[100];
        /// <summary>
        /// Scratch input and output of the current operation; null between calls, because each
        /// buffered method ends with Delete_Arrs.
        /// </summary>
        public IList<double> X;
        public IList<double> Y;
        public DTDSPFilters()
        {
        }
        public void IIR_Filter_Low( IList<double> dest,int lenght, int fsmpl, double fk)
        {
            int i = 0;
            int greate_lenght = lenght + 100;

            Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            MoveArr(X, dest, lenght);

            double fk3 = fk;
            double fk3a;

            // Four cascaded one-pole smoothers with pole fk: k1..k4 are the expansion of (1 -
            // fk·z⁻¹)⁴, and the input gain (1-fk)⁴ makes the DC gain 1 before alpha is applied.
            // The response decays only for |fk| < 1; with fk=0.5 the input gain is 0.0625.
            fk3a = Math.Pow(1.0 - fk3, 4);

            double k1;
            k1 = 4.0 * fk3;
            double k2;
            k2 = -6.0 * fk3 * fk3;
            double k3;
            k3 = 4.0 * fk3 * fk3 * fk3;
            double k4;
            k4 = -fk3 * fk3 * fk3 * fk3;
            // The input is scaled by an extra 0.5 % gain.
            double alpha = 1.005;
            // Starts at 4 because each output needs four earlier outputs, so Y[0..3] stay zero and
            // the first four returned samples are 0.
            for (i = 4; i < greate_lenght; i++)
            {
                Y[i] = X[i] * fk3a * alpha + Y[i - 1] * k1 + Y[i - 2] * k2 + Y[i - 3] * k3 + Y[i - 4] * k4;
            }
            MoveArr(dest, Y, lenght);
            Delete_Arrs();
        }

        public void ZeroArrs(int lenght)
        {
            for (int i = 0; i < lenght; i++)
            {
                Y[i] = 0.0;
                X[i] = 0.0;
            }
        }
        public void MoveArr(IList<double> dest, IList<double> source, int lenght)
        {
            for (int i = 0; i < lenght; i++)
            {
                dest[i] = source[i];
            }
        }
        public void IIR_Filter_Notch(IList<double> dest, int lenght, int fsmpl, double fcut, double bw)
        {
            int i;
            int greate_lenght;
            double norma, f0, a2n, b0n, b1n, b2n;
            // A zero bw is replaced by fcut as a fraction of fsmpl/2 (an integer division),
            // divided by 35: fcut=50 and fsmpl=500 give 50/250/35 ≈ 0.0057.
            if (bw == 0)
            {
                double ts = fcut / (fsmpl / 2);
                double oVer = 35.0;
                bw = ts / oVer;
            }
            greate_lenght = lenght + 100;

            Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            MoveArr(X, dest, lenght);

            // fcut becomes cycles per sample, 0.1 in that example.
            fcut = fcut / fsmpl;

            // Two zeros lie on the unit circle at fcut and two poles at the same angle with radius
            // a2n = 1 - 3·bw, about 0.983 in that example. b0n scales the numerator so the gain at
            // zero frequency is exactly 1.
            a2n = 1.0 - 3.0 * bw;
            b0n = (1.0 - 2.0 * a2n * Math.Cos(2.0 * Math.PI * fcut) + a2n * a2n) / (2.0 - 2.0 * Math.Cos(2.0 * Math.PI * fcut));
            double k1 = b0n;
            double k2 = -2.0 * b0n * Math.Cos(2.0 * Math.PI * fcut);
            double k3 = b0n;
            double k4 = 2.0 * a2n * Math.Cos(2.0 * Math.PI * fcut);
            double k5 = -a2n * a2n;

            // Starts at 2 because each output reads two earlier inputs and outputs, so the first
            // two returned samples are 0.
            for (i = 2; i < greate_lenght; i++)
            {
                Y[i] = X[i] * k1 + X[i - 1] * k2 + X[i - 2] * k3 + Y[i - 1] * k4 + Y[i - 2] * k5;
            }

            MoveArr(dest, Y, lenght);
            Delete_Arrs();
        }
        public void WFilter_High(IList<double> dest, IList<double> source, 
            int lenght, double amp, int fsmpl, double fk)
        {
            // Filters dest in place with the 200-tap kernel H; the 400 padding samples leave room
            // for the 100-sample right shift and the loop bounds below.
            int greate_Lenght = lenght + 400;
            this.Greate_Arrs(greate_Lenght);
            ZeroArrs(greate_Lenght);
            MoveArr(X, dest, lenght);
            // s shortens the final left shift. With fsmpl 500 the output lags the input by 10
            // samples and its first 10 values are 0; every other rate uses 0.
            int lf = 200;
            int s = 0;
            if (fsmpl == 250)
                s = 0;
            if (fsmpl == 500)
                s = 10;
            // The right shift goes from X into Y and is copied back, because an in-place forward
            // loop would overwrite samples before reading them.
            SlideArrRight(Y, X, greate_Lenght, lf / 2); // Slide for load filter    
            MoveArr(X, Y, greate_Lenght);
            for (int i = 0; i < greate_Lenght; i++)
                Y[i] = 0;
            // Y[i] sums X[i-j]·H[j]. After the 100-sample shift, the centre tap j=100 meets input
            // sample i-200, so i from 200 to lenght+199 covers every output.
            for (int i = lf; i < greate_Lenght - lf; i++)
            {
                for (int j = 0; j < lf; j++)
                    Y[i] = Y[i] + X[i - j] * H[j];
            }
            // The left shift by lf-s moves those outputs back to index 0; shifting left in place
            // works because each read lies ahead of its write.
            SlideArrLeft(Y, Y, greate_Lenght, lf - s); // Slide for delay
            MoveArr(dest, Y, lenght);
            Delete_Arrs();
        }
        public void InvertArr(IList<double> dest, IList<double> source, int lenght)
        {
            int greate_lenght = lenght + 100;
            this.Greate_Arrs(greate_lenght);
            ZeroArrs(greate_lenght);
            MoveArr(X, dest, lenght);
            for (int i = 0; i < greate_lenght; i++)
                Y[i] = X[i] * -1.0;
            MoveArr(dest, Y, lenght);
            Delete_Arrs();
        }
        public void Delta1(IList<double> dest, IList<double> source, int lenght)
        {
            int greate_lenght = lenght + 100;

            this.Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            MoveArr(X, source, lenght);

            // Forward difference. The last value reads the zero padding, so [1,4,9] becomes
            // [3,5,-9].
            for (int i = 0; i < lenght; i++)
                Y[i] = X[i + 1] - X[i];

            MoveArr(dest, Y, lenght);

            Delete_Arrs();
        }
        private void Greate_Arrs(int new_lenght)
        {
            b_arr_flag = true;
            X = new double[new_lenght];
            Y = new double[new_lenght];
        }
        private void Delete_Arrs()
        {
            if (b_arr_flag == true)
            {
                X = null;
                Y = null;
                b_arr_flag = false;
            }
        }
        /// <summary>
        /// A lenght of 0 gives 0/0, which is NaN.
        /// </summary>
        private double Mean(IList<double> source, int lenght)
        {
            double mean = 0.0;
            for (int i = 0; i < lenght; i++)
                mean = mean + source[i];
            mean = mean / lenght;
            return mean;
        }
        public void NormalizeArr(IList<double> ar, double mean, int lenght)
        {
            double b = 0.0;
            for (int i = 0; i < lenght; i++)
            {
                // All three branches store ar[i] - mean, so the loop subtracts mean from the first
                // lenght values.
                if (ar[i] > mean)
                    b = ar[i] - mean;
                if (ar[i] == mean)
                    b = 0.0;
                if (ar[i] < mean)
                    b = ar[i] - mean;
                ar[i] = b;
            }
        }
        /// <summary>
        /// Centres the values on zero: [2,4,6] becomes [-2,0,2].
        /// </summary>
        public void SetArrToNormalize(IList<double> dest, int lenght)
        {
            NormalizeArr(dest, Mean(dest, lenght), lenght);
        }
        public void DeltaReverse1(IList<double> dest, IList<double> source, int lenght)
        {
            int greate_lenght = lenght + 100;

            Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            MoveArr(X, source, lenght);

            // Running sum that inverts Delta1 up to the constant Y[0]=0. Each difference is added
            // to the previous output.
            for (int i = 0; i < lenght; i++)
                Y[i + 1] = Y[i] + X[i];

            // Only Y[0..lenght-1] is copied, so the final total Y[lenght] is dropped; [3,5,-9]
            // becomes [0,3,8].
            MoveArr(dest, Y, lenght);

            Delete_Arrs();
        }
        public void Delta2(IList<double> dest, IList<double> source, int lenght)
        {
            int greate_lenght = lenght + 100;

            Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            MoveArr(X, source, lenght);

            // Second difference X[i+2]-2X[i+1]+X[i]. The last two values read the zero padding, so
            // [1,4,9,16] becomes [2,2,-23,16].
            for (int i = 0; i < lenght; i++)
                Y[i] = X[i + 2] - 2.0 * X[i + 1] + X[i];

            MoveArr(dest, Y, lenght);

            Delete_Arrs();
        }
        public void DeltaReverse2(IList<double> dest, IList<double> source, int lenght)
        {
            DeltaReverse1(dest, source, lenght);
            DeltaReverse1(dest, source, lenght);
        }
        private double StandardDeviation(IList<double> source, int lenght)
        {
            double st = 0.0, m = 0.0;
            m = Mean(source, lenght);
            for (int i = 0; i < lenght; i++)
                st = st + ((source[i] - m) * (source[i] - m));
            // Divides by lenght-1; a lenght of 1 gives 0/0, which is NaN.
            st = st / (lenght - 1);
            st = Math.Sqrt(st);
            return st;
        }
        /// <summary>
        /// Each read comes from slide positions ahead of its write, so dest and source may be the
        /// same list; the last slide entries keep their old values.
        /// </summary>
        private void SlideArrLeft(IList<double> dest, IList<double> source, int lenght, int slide)
        {
            for (int i = 0; i < lenght - slide; i++)
                dest[i] = source[i + slide];
        }
        /// <summary>
        /// With one list as both arguments, this forward loop would repeat the first slide values,
        /// which is why the callers pass separate lists.
        /// </summary>
        private void SlideArrRight(IList<double> dest, IList<double> source, int lenght, int slide)
        {
            for (int i = 0; i < lenght - slide; i++)
                dest[i + slide] = source[i];
        }
        private int CreateWF50Notch(int fsmpl, int f_kernel)
        {
            int lenght = f_kernel;
            // fk1 keeps each cut-off at a fixed frequency: the cut-off in Hz is the coefficient
            // times 500, here 0.09·500 = 45 Hz and 0.11·500 = 55 Hz at any fsmpl.
            double fk1 = 500.0 / fsmpl;
            double sum = 0.0;
            double fk = 0.09 * fk1;

            // Windowed sinc: the centre tap i = lenght/2 takes the limit 2π·fk of sin(2π·fk·n)/n,
            // the other taps take the sinc itself, and each tap is multiplied by the Hamming
            // window 0.54-0.46·cos(2πi/lenght).
            for (int i = 0; i < lenght; i++)
            {
                if ((i - (lenght / 2)) == 0)
                    B1[i] = 2 * Math.PI * fk;
                if (i - (lenght / 2) < 0 || i - (lenght / 2) > 0)
                    B1[i] = (Math.Sin(2 * Math.PI * fk * (i - lenght / 2))) / (i - lenght / 2);
                B1[i] = B1[i] * (0.54 - 0.46 * Math.Cos(2.0 * Math.PI * i / lenght));
            }
            sum = 0.0;
            // Dividing by the sum gives the kernel a gain of 1 at zero frequency.
            for (int i = 0; i < lenght; i++)
                sum = sum + B1[i];
            for (int i = 0; i < lenght; i++)
                B1[i] = B1[i] / sum;

            double fk2 = 2;
            fk2 = 0.11 * fk1;
            for (int i = 0; i < lenght; i++)
            {
                if ((i - (lenght / 2)) == 0)
                    B2[i] = 2 * Math.PI * fk2;
                if (i - (lenght / 2) < 0 || i - (lenght / 2) > 0)
                    B2[i] = (Math.Sin(2 * Math.PI * fk2 * (i - (lenght / 2))) / (i - lenght / 2));
                B2[i] = B2[i] * (0.54 - 0.46 * Math.Cos(2 * Math.PI * i / lenght));
            }
            sum = 0.0;
            for (int i = 0; i < lenght; i++)
                sum = sum + B2[i];
            for (int i = 0; i < lenght; i++)
                B2[i] = B2[i] / sum;

            // Inversion
            for (int i = 0; i < lenght; i++)
                B2[i] = -B2[i];
            // Negating B2 and adding 1 at its centre tap turns the 55 Hz low-pass into a
            // high-pass. Adding that to the 45 Hz low-pass in B1 leaves a kernel that rejects the
            // band between them.
            B2[lenght / 2] = B2[lenght / 2] + 1.0;

            // Sum fillter Notch
            for (int i = 0; i < lenght; i++)
                B1[i] = B1[i] + B2[i];

            return lenght;
        }
        private int CreateWFHigh(int fsmpl, int f_kernel)
        {
            int lenght = f_kernel;
            double fk1 = 500.0 / fsmpl;
            // 0.00134·500 gives a cut-off near 0.67 Hz; the normalised low-pass is then inverted
            // as in CreateWF50Notch, so H passes what lies above that cut-off.
            double fk = 0.00134 * fk1;
            for (int i = 0; i < lenght; i++)
            {
                if ((i - (lenght / 2)) == 0)
                    H[i] = 2.0 * Math.PI * fk;
                if (i - (lenght / 2) < 0 || i - (lenght / 2) > 0)
                    H[i] = (Math.Sin(2.0 * Math.PI * fk * (i - lenght / 2))) / (i - lenght / 2);
                H[i] = H[i] * (0.54 - 0.46 * Math.Cos(2.0 * Math.PI * i / lenght));
            }
            double sum = 0.0;
            for (int i = 0; i < lenght; i++)
                sum = sum + H[i];
            for (int i = 0; i < lenght; i++)
                H[i] = H[i] / sum;
            for (int i = 0; i < lenght; i++)
                H[i] = -H[i];
            H[lenght / 2] = H[lenght / 2] + 1.0;


            return lenght;
        }
        private int CreateWFLow(int fsmpl, int f_kernel)
        {
            int lenght = f_kernel;
            double fk1 = 500.0 / fsmpl;
            // 0.2·500 gives 100 Hz: fk = 0.2 cycles per sample at fsmpl 500 and 0.4 at fsmpl 250.
            double fk = 0.2 * fk1;
            for (int i = 0; i < lenght; i++)
            {
                if ((i - (lenght / 2)) == 0)
                    L[i] = 2.0 * Math.PI * fk;
                if ((i - (lenght / 2)) < 0 || (i - (lenght / 2)) > 0)
                    L[i] = (Math.Sin(2.0 * Math.PI * fk * (i - lenght / 2))) / (i - lenght / 2);
                L[i] = L[i] * (0.54 - 0.46 * Math.Cos(2.0 * Math.PI * i / lenght));
            }
            double sum = 0.0;
            for (int i = 0; i < lenght; i++)
                sum = sum + L[i];
            for (int i = 0; i < lenght; i++)
                L[i] = L[i] / sum;

            return lenght;
        }
        public void LoadFilterKernels(int fsmpl)
        {
            // Every kernel depends on fsmpl, so this must run again whenever the sampling rate
            // changes.
            CreateWFLow(fsmpl, 100);
            CreateWFHigh(fsmpl, 200);
            CreateWF50Notch(fsmpl, 100);
            CreateWF40Low(fsmpl, 100);
        }
        public void WFilter_Low100Hz(IList<double> dest, IList<double> source, int lenght, int fsmpl, double cf)
        {
            int greate_lenght = lenght + 200;

            Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            // Filters dest in place: its first lenght values are the input and receive the output.
            MoveArr(X, dest, lenght);

            int filter_lenght = 100;

            SlideArrRight(Y, X, greate_lenght, filter_lenght / 2); // Slide for load filter    

            MoveArr(X, Y, greate_lenght);

            for (int i = 0; i < greate_lenght; i++)
                Y[i] = 0.0;

            // After the 50-sample right shift, Y[i] pairs the centre tap j=50 with input sample
            // i-100. So i from 100 to lenght+99 produces every output, and the left shift by 100
            // realigns output k with input k; reads beyond the signal get zeros.
            for (int i = filter_lenght; i < greate_lenght - filter_lenght; i++)
            {
                for (int j = 0; j < filter_lenght; j++)
                    Y[i] = Y[i] + X[i - j] * L[j];
            }

            SlideArrLeft(Y, Y, greate_lenght, filter_lenght); // Slide for delay

            MoveArr(dest, Y, lenght);

            Delete_Arrs();
        }
        public void WFilter_Notch(IList<double> dest, IList<double> source, int lenght, int fsmpl, double cf)
        {
            int greate_lenght = lenght + 200;

            Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            MoveArr(X, dest, lenght);

            int filter_lenght = 100;

            SlideArrRight(Y, X, greate_lenght, filter_lenght / 2); // Slide for load filter    

            MoveArr(X, Y, greate_lenght);

            for (int i = 0; i < greate_lenght; i++)
                Y[i] = 0.0;
            
            for (int i = filter_lenght; i < greate_lenght - filter_lenght; i++)
            {
                // Same alignment as WFilter_Low100Hz, but with kernel B1, which LoadFilterKernels
                // must already have built.
                for (int j = 0; j < filter_lenght; j++)
                    Y[i] = Y[i] + X[i - j] * B1[j];
            }

            SlideArrLeft(Y, Y, greate_lenght, filter_lenght); // Slide for delay

            MoveArr(dest, Y, lenght);

            Delete_Arrs();
        }
        private int CreateWF40Low(int fsmpl, int f_kernel)
        {
            int lenght = f_kernel;
            double fk1 = 500.0 / fsmpl;
            double sum = 0.0;
            // 0.082·500 gives 41 Hz.
            double fk = 0.082 * fk1;
            for (int i = 0; i < lenght; i++)
            {
                if ((i - (lenght / 2)) == 0)
                    L40HZ[i] = 2.0 * Math.PI * fk;
                if (i - (lenght / 2) < 0 || (i - (lenght / 2)) > 0)
                    L40HZ[i] = (Math.Sin(2.0 * Math.PI * fk * (i - lenght / 2))) / (i - lenght / 2);
                L40HZ[i] = L40HZ[i] * (0.54 - 0.46 * Math.Cos(2.0 * Math.PI * i / lenght));
            }
            sum = 0.0;
            for (int i = 0; i < lenght; i++)
                sum = sum + L40HZ[i];
            for (int i = 0; i < lenght; i++)
                L40HZ[i] = L40HZ[i] / sum;
            return lenght;
        }
        public void WFilter_Low40Hz(IList<double> dest, IList<double> source, int lenght, int fsmpl, double cf)
        {
            int greate_lenght = lenght + 200;

            Greate_Arrs(greate_lenght);

            ZeroArrs(greate_lenght);

            MoveArr(X, dest, lenght);

            int filter_lenght = 100;

            SlideArrRight(Y, X, greate_lenght, filter_lenght / 2); // Slide for load filter    

            MoveArr(X, Y, greate_lenght);

            for (int i = 0; i < greate_lenght; i++)
                Y[i] = 0.0;
            // Same alignment as WFilter_Low100Hz, using L40HZ.
            for (int i = filter_lenght; i < greate_lenght - filter_lenght; i++)
            {
                for (int j = 0; j < filter_lenght; j++)
                    Y[i] = Y[i] + X[i - j] * L40HZ[j];
            }
            SlideArrLeft(Y, Y, greate_lenght, filter_lenght); // Slide for delay
            MoveArr(dest, Y, lenght);

            Delete_Arrs();
        }
        public double FindMax(IList<double> source, int lenght)
        {
            double max = 0.0;

            // Starting from source[0] rather than 0 keeps the result correct for all-negative
            // data. source must hold at least one value, and a lenght of 0 returns source[0].
            max = source[0];

            for (int i = 0; i < lenght; i++)
            {
                if (max < source[i])
                    max = source[i];
            }
            return max;
        }
        public double FindMin(IList<double> source, int lenght)
        {
            double min = 0.0;

            // Starts from source[0] for the same reason as FindMax.
            min = source[0];

            for (int i = 0; i < lenght; i++)
            {
                if (min > source[i])
                    min = source[i];
            }
            return min;
        }
        public void Amplifier(IList<double> dest, IList<double> source, int lenght, double ampl)
        {
            int greate_lenght = lenght + 200;
            this.Greate_Arrs(greate_lenght);
            ZeroArrs(greate_lenght);
            MoveArr(X, source, lenght);
            // Unlike the filters above, this reads source and writes the scaled copy to dest,
            // which may be the same list.
            for (int i = 0; i < lenght; i++)
                Y[i] = X[i] * ampl;

            MoveArr(dest, Y, lenght);
            Delete_Arrs();
        }
    }
}

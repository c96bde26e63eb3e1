/*
 * Designs windowed-sinc FIR kernels and runs FIR and IIR filtering over lists of samples. Each
 * design method turns its band edges in Hz into normalized angular frequencies (2π·f/fs) and asks
 * Window for taper weights. Window also hands back, through ref parameters, the tap count N and
 * the center index. The method then multiplies its ideal impulse response by those weights and
 * sets the center tap, where the sinc formula would divide zero by zero. fir_fir applies a kernel
 * as a direct circular-buffer convolution, fir_firfft applies it blockwise through DTFFT, and
 * iir_filter evaluates a recursive difference equation. Every method is static and keeps no state,
 * and callers allocate the output lists.
 */
using System;
using System.Collections.Generic;

namespace GALRALIX.DT.Proc.Maths
{
    /// <summary>
    /// 有限脉冲滤波器
    /// </summary>
    public class DSFIRFilters
    {
        /// <summary>
        /// Sums the power series Σ ((x/2)²)^k / (k!)², the modified Bessel function I0. Each term
        /// is built from the previous one by multiplying by (x/2)² and dividing by k². The Kaiser
        /// case of Window uses it for both the tap values and the normalizer. For x = 0 the first
        /// added term is 0, so it returns 1 after one pass.
        /// </summary>
        public static double fir_bassel(double x)
        {
            double y = 1;
            double item = 1;
            double last = 0;
            double pe;
            double ddd = 0;
            pe = x / 2 * (x / 2);
            // Stops once adding the next term leaves y unchanged in double precision, so
            // floating-point resolution sets the number of terms.
            while (Math.Abs(y - last) > 0)
            {
                last = y;
                ddd++;
                item = pe * item / (ddd * ddd);
                y = y + item;
            }
            return y;

        }



        /// <summary>
        /// Returns the taper weights for window type win (0 to 10) and writes back through the ref
        /// parameters the tap count RN and the center index Rbeta = (RN - 1) / 2, using integer
        /// division. When UON is 1 the length is derived from the transition width deltaw in
        /// radians per sample; otherwise the caller's RN is kept. Any other win value leaves the
        /// weights null and both ref values as they were passed in.
        /// </summary>
        public static IList<double> Window(ref int Rbeta, double deltaw, ref int RN, int UON, int win)
        {
            int i, j;
            int _beta = Rbeta;
            int _N = RN;
            double wc, wcc;
            IList<double> weigth = null;

            switch (win)
            {
                case 0: //矩形窗
                    wcc = 5.654866776461628D;
                    if (UON == 1)
                    {
                        // The cast truncates toward zero. For example, deltaw = 0.2 gives
                        // 5.654866776461628 / 0.2 = 28.27, so N = 28 and _beta = 13.
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N; i++)
                    {
                        weigth[i] = 1;
                    }
                    break;

                case 1: //三角窗
                    wcc = 17.59291886010284D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    // The weights rise linearly below _beta and fall from _beta onward. For N = 5,
                    // _beta = 2 and the weights are 0, 0.5, 1, 0.5, 0.
                    for (i = 0; i < _beta; i++)
                    {
                        weigth[i] = 2 * i / ((double)_N - 1);
                    }
                    for (i = _beta; i < _N; i++)
                    {
                        weigth[i] = 2 - 2 * i / ((double)_N - 1);
                    }
                    break;

                // The rising half uses sin(wc)/wc and the falling half uses sin(wc)/(π - wc), with
                // wc = π·i/N running from 0 toward π. Each half therefore uses the form whose
                // denominator stays away from zero inside its own range.
                case 2:
                    wcc = 31.41592653589793D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N / 2; i++)
                    {
                        wc = Math.PI * i / _N;
                        wcc = Math.Sin(wc);
                        weigth[i] = 1 - wcc / wc + 4 * i / (_N * Math.PI);

                    }
                    for (i = _N / 2; i < _N; i++)
                    {
                        wc = Math.PI * i / _N;
                        wcc = Math.Sin(wc);
                        weigth[i] = 1 - wcc / (Math.PI - wc) + 4 * (_N - i) / (_N * Math.PI);
                    }
                    // Index 0 is forced to zero, its limit value. At i = 0, wc is 0 and sin/wc gives NaN,
                    // so index 0 does not keep that value.
                    weigth[0] = 0;
                    break;


                case 3: //Hanning
                    wcc = 19.477874452256717D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N; i++)
                    {
                        // The cosine windows from here on evaluate 2π·i/(N - 1), so i = 0 and i =
                        // N - 1 are the two ends of one period. Hanning is 0 at both ends and 1 at
                        // the center when N is odd.
                        weigth[i] = 0.5 * (1 - Math.Cos((2 * Math.PI * i) / (_N - 1)));
                    }
                    break;

                case 4: //Hamming

                    wcc = 20.734511513692635D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N; i++)
                    {
                        // Hamming stays at 0.54 - 0.46 = 0.08 at both ends instead of reaching
                        // zero.
                        weigth[i] = 0.54 - 0.46 * Math.Cos((2 * Math.PI * i) / (_N - 1));
                    }
                    break;

                case 5: //Blackman
                    wcc = 34.55751918948772D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N; i++)
                    {
                        // At both ends the weight is 0.42 - 0.5 + 0.08 = 0.
                        weigth[i] = 0.42 - 0.5 * Math.Cos((2 * Math.PI * i) / (_N - 1)) + 0.08 * Math.Cos((4 * Math.PI * i) / (_N - 1));
                    }
                    break;

                case 6: //Exact Blackman
                    wcc = 34.55751918948772D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N; i++)
                    {
                        weigth[i] = 0.42659071 - 0.49656062 * Math.Cos((2 * Math.PI * i) / (_N - 1)) + 0.07684867 * Math.Cos((4 * Math.PI * i) / (_N - 1));
                    }
                    break;

                case 7: //Blackman-Harris
                    wcc = 34.55751918948772D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N; i++)
                    {
                        weigth[i] = 0.42323 - 0.49755 * Math.Cos((2 * Math.PI * i) / (_N - 1)) + 0.07922 * Math.Cos((4 * Math.PI * i) / (_N - 1));
                    }
                    break;

                case 8: //Flat top
                    wcc = 34.55751918948772D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];
                    for (i = 0; i < _N; i++)
                    {
                        // These weights dip below zero at the ends: 0.2810639 - 0.5208972 +
                        // 0.1980399 ≈ -0.0418.
                        weigth[i] = 0.2810639 - 0.5208972 * Math.Cos((2 * Math.PI * i) / (_N - 1)) + 0.1980399 * Math.Cos((4 * Math.PI * i) / (_N - 1));
                    }
                    break;

                case 9: //Parzen
                    wcc = 31.41592653589793D;
                    if (UON == 1)
                    {
                        _N = (int)(wcc / deltaw);
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];

                    double a1, a2, a3, a4;
                    a1 = 0.828217;
                    a2 = -1.637363;
                    a3 = 0.041186;
                    a4 = 0.99938;
                    // c maps one index step to a distance from the center, so that _beta steps
                    // span 0 to 1.5, the range on which the two cubics are defined. For N = 21
                    // this gives _beta = 10, c = 0.15 and count6 = 5.
                    double c = 1.5 / _beta;
                    int count6 = _beta / 2;
                    // The first cubic covers the count6 taps starting at the center, with mp from
                    // 0 up to below 0.75. At mp = 0 it gives a4 = 0.99938.
                    for (i = _beta; i < _beta + count6; i++)
                    {
                        double mp = c * (i - _beta);
                        weigth[i] = a1 * mp * mp * mp + a2 * mp * mp + a3 * mp + a4;
                    }
                    a1 = 0.065062;
                    a2 = 0.372793;
                    a3 = -1.701521;
                    a4 = 1.496611;
                    // The second cubic continues from mp = 0.75 to the last tap. With N = 21, taps
                    // 15 to 20 get mp = 0.75 to 1.5.
                    for (i = _beta + count6; i < _N; i++)
                    {
                        double mp = 0.75 + c * (i - count6 - _beta);
                        weigth[i] = a1 * mp * mp * mp + a2 * mp * mp + a3 * mp + a4;
                    }
                    double f5 = 1.5;
                    // The last tap is set before mirroring so that index 0, which copies it,
                    // receives the same end value.
                    weigth[_N - 1] = a1 * f5 * f5 * f5 + a2 * f5 * f5 + a3 * f5 + a4;
                    f5 = 0;
                    weigth[_N / 2] = a1 * f5 * f5 * f5 + a2 * f5 * f5 + a3 * f5 + a4;

                    // Mirrors the right side onto indices 0 to _beta - 1 using weigth[i] =
                    // weigth[N - 1 - i]. With N = 21, index 0 takes index 20 and index 9 takes
                    // index 11.
                    for (i = 0; i < _beta; i++)
                    {
                        weigth[i] = weigth[_N - i - 1];
                    }
                    f5 = 1.5;
                    weigth[_N - 1] = a1 * f5 * f5 * f5 + a2 * f5 * f5 + a3 * f5 + a4;

                    // Restores 0.99938 at N / 2, where the second cubic's value at mp = 0 had been
                    // written.
                    weigth[_N / 2] = 0.99938;
                    break;

                case 10: //Kaiser
                    // With _DB fixed at 100, the first branch applies and the shape parameter is
                    // 0.1102 × (100 - 8.7) = 10.06126.
                    double _DB = 100D;
                    double _beta1;
                    if (_DB >= 50)
                        _beta1 = 0.1102 * (_DB - 8.7);
                    else
                        _beta1 = 0.5842 * Math.Pow(_DB - 21, 4) + 0.07886 * (_DB - 21);

                    double deltaw2 = deltaw / (2 * Math.PI);
                    if (UON == 1)
                    {
                        // The length comes from the attenuation and the transition in cycles per
                        // sample. For example, deltaw = 0.2π gives deltaw2 = 0.1 and N = (int)(1 +
                        // 92.05 / 1.436) = (int)65.1 = 65, so _beta = 32.
                        _N = (int)(1 + (_DB - 7.95) / (14.36 * deltaw2));
                    }
                    _beta = (_N - 1) / 2;
                    weigth = new double[_N];

                    // Dividing every tap by I0 of the shape parameter puts the center tap, where
                    // the Bessel argument is largest, at 1 when N is odd.
                    double fir_bessel_max = Math.Abs(fir_bassel(_beta1));
                    double fir_bassel_temp = 0;
                    for (j = 0; j < _N; j++)
                    {
                        // fir_bassel_temp is t², with t = 1 - 2j/(N - 1) running from 1 at j = 0
                        // to -1 at j = N - 1. The Bessel argument is therefore 0 at both ends, so
                        // the end weights equal 1 / I0(10.06126).
                        fir_bassel_temp = (1 - 2.0 * j / (_N - 1)) * (1 - 2.0 * j / (_N - 1));
                        weigth[j] = Math.Abs(fir_bassel(_beta1 * Math.Sqrt(1 - fir_bassel_temp)) / fir_bessel_max);

                    }
                    break;
                default:
                    break;
            }
            Rbeta = _beta;
            RN = _N;
            return weigth;
        }

        /// <summary>
        /// FIR 滤波器的设计——低通
        /// </summary>
        /// <param name="fs">采样频率[单位:Hz]</param>
        /// <param name="wp">通带截止频率[单位:Hz]</param>
        /// <param name="ws">阻带截止频率[单位:Hz]</param>
        /// <returns>滤波器数组</returns>
        public static IList<double> fir_lowpass(int fs, int wp, int ws, ref int N, int UON, int win)
        {
            // The cutoff sits midway between the two edges. For example, fs = 1000, wp = 100 and
            // ws = 170 give wc = 270π/1000 ≈ 0.848 rad/sample and deltaw = 2π·70/1000 ≈ 0.440.
            // Hamming with UON = 1 then gives N = (int)(20.734511513692635 / 0.440) = 47 and _beta
            // = 23.
            double wc = (wp + ws) * Math.PI / fs;                                                 //求出截止角频率
            double deltaw = 2 * Math.PI * (ws - wp) / fs;                                                 //求出过渡带(归一化的角频率=2*pi*f/fs)
            int _beta = 0;
            // N is updated by reference here, so the kernel below is sized to the window's length.
            // _beta receives the center index that shifts the sinc.
            IList<double> weigth = Window(ref _beta, deltaw, ref N, UON, win); //确定窗的类别和长度

            double[] p = new double[N];
            for (int i = 0; i < N; i++)      //求出滤波器
            {
                p[i] = Math.Sin(wc * (i - _beta)) / (Math.PI * (i - _beta)) * weigth[i];
            }

            // At i = _beta the loop computed 0/0, so that tap is replaced by its limit wc/π, which
            // is 0.27 for wc = 0.848.
            p[_beta] = wc / Math.PI;

            return p;
        }

        /// <summary>
        /// FIR滤波器设计------带通
        /// </summary>
        /// <param name="fs">抽样角频率</param>
        /// <param name="wpl">过渡带上边带频率</param>
        /// <param name="wpu">过渡带中心频率</param>
        /// <param name="wsl">过渡带下边带频率</param>
        /// <param name="wsu">过渡带上边带频率</param>
        /// <returns>滤波器数组</returns>
        public static IList<double> fir_bandpass(int fs, int wpl, int wpu, int wsl, int wsu, ref int N, int UON, int win)
        {
            // Uses the narrower of the two transition bands, wsu - wpu above and wpl - wsl below.
            // For example, fs = 1000 with wsl = 100, wpl = 150, wpu = 300 and wsu = 380 gives
            // min(80, 50) = 50 and deltaw ≈ 0.314.
            double deltaw = 2 * Math.PI * (Math.Min(wsu - wpu, wpl - wsl)) / fs;  //求出过渡带(归一化的角频率=2*pi*f/fs)
            int _beta = 0;
            // Each cutoff is the midpoint of its pass and stop edges in radians per sample. In the
            // example above, c1 = 250π/1000 ≈ 0.785 and c2 = 680π/1000 ≈ 2.136.
            double c1 = (wpl + wsl) * Math.PI / fs;
            double c2 = (wpu + wsu) * Math.PI / fs;
            IList<double> weight = Window(ref _beta, deltaw, ref N, UON, win);

            double[] h = new double[N];
            // The band-pass kernel is a low-pass sinc at c2 minus a low-pass sinc at c1, tapered
            // by the same window.
            for (int i = 0; i < N; i++)               //求出滤波器
                h[i] = (Math.Sin(c2 * (i - _beta)) / (Math.PI * (i - _beta)) - Math.Sin(c1 * (i - _beta)) / (Math.PI * (i - _beta))) * weight[i];

            // This is the center limit of that difference, (2.136 - 0.785)/π ≈ 0.43 in the
            // example.
            h[_beta] = (c2 - c1) / Math.PI;
            return h;
        }

        /// <summary>
        /// FIR Filer Bandstop
        /// </summary>
        /// <param name="fs">抽样频率</param>
        /// <param name="wpl">过渡带上边带频率</param>
        /// <param name="wpu">过渡带中心频率</param>
        /// <param name="wsl">过渡带下边带频率</param>
        /// <param name="wsu">过渡带上边带频率</param>
        /// <returns></returns>
        public static IList<double> fir_bandstop(int fs, int wpl, int wpu, int wsl, int wsu, ref int N, int UON, int win)
        {
            // Here the passband edges lie outside the stopband, so the transitions are wpu - wsu
            // above and wsl - wpl below. The narrower of the two sets the window length.
            double deltaw = 2 * Math.PI * Math.Min(wpu - wsu, wsl - wpl) / fs;                 //求出过渡带(归一化的角频率=2*pi*f/fs)
            int _beta = 0;
            double c1 = (wpl + wsl) * Math.PI / fs;
            double c2 = (wpu + wsu) * Math.PI / fs;
            IList<double> weight = Window(ref _beta, deltaw, ref N, UON, win);

            double[] h = new double[N];
            for (int i = 0; i < N; i++)                              //求出滤波器
            {
                // A low-pass at c1 minus a low-pass at c2 removes the band between them. The unit
                // impulse that completes the band-stop response appears only in the center tap,
                // set below.
                int mp = i - _beta;
                h[i] = (Math.Sin(c1 * mp) / (Math.PI * mp) - Math.Sin(c2 * mp) / (Math.PI * mp)) * weight[i];
            }

            // The center tap is 1 minus the removed band's width over π, for example 1 - (2.136 -
            // 0.785)/π ≈ 0.57.
            h[_beta] = 1 - (c2 - c1) / Math.PI;
            return h;
        }

        /// <summary>
        /// FIR Filer微分滤波器
        /// </summary>
        /// <param name="fs">采样频率</param>
        /// <returns></returns>
        public static IList<double> fir_differentiation(int fs, ref int N, int UON, int win)
        {
            // This fixed width of 1 rad/sample matters only when UON is 1, where it sets N through
            // the window constant.
            double deltaw = 1.0;                                              //过渡带宽度

            int _beta = 0;

            IList<double> weight = Window(ref _beta, deltaw, ref N, UON, win);
            double[] h = new double[N];
            // The loop steps by two and writes h[i+1] and h[i+2]. For N even, the last pass writes
            // only h[i+1], so the loop stays in bounds.
            for (int i = 0; i < N - 1; i += 2)
            {
                // With d the offset from _beta, taps at odd indices get -w/(π²d²) and taps at even
                // indices get +w/(π²d²). Index 0 is never written and keeps its default of 0.
                h[i + 1] = -(weight[i + 1]) / (Math.PI * Math.PI * (i + 1 - _beta) * (i + 1 - _beta));
                if (i + 2 < N)
                    h[i + 2] = (weight[i + 2]) / (Math.PI * Math.PI * (i + 2 - _beta) * (i + 2 - _beta));
            }
            // The center has d = 0 and would divide by zero, so that tap is set to 0.
            h[_beta] = 0;
            return h;
        }



        /// <summary>
        /// FIR Filter 希尔伯特滤波
        /// </summary>
        /// <param name="fs">采样频率</param>
        /// <returns></returns>
        public static IList<double> fir_hilbert(int fs, ref int N, int UON, int win)
        {
            double deltaw = 1.0;                                  //求过渡带的宽度
            int _beta = 0;

            IList<double> weight = Window(ref _beta, deltaw, ref N, UON, win);
            double[] h = new double[N];
            // This writes h[i] from the parity of i - _beta, at the same index that was tested.
            for (int i = 0; i < N; i++)
            {
                // For _beta = 3, tap 4 gets 2·w[4]/π and tap 2 gets -2·w[2]/π.
                if (Math.Abs(i - _beta) % 2 != 0)
                    h[i] = 2 * (weight[i]) / (Math.PI * (i - _beta));
                else
                    h[i] = 0;
            }
            h[_beta] = 0;
            return h;
        }


        /// <summary>
        /// FIR Filer 高通滤波器
        /// </summary>
        /// <param name="fs">采样频率</param>
        /// <param name="wp">通带截止频率</param>
        /// <param name="ws">阻带截止频率</param>
        /// <returns></returns>
        public static IList<double> fir_hipass(int fs, int wp, int ws, ref int N, int UON, int win)
        {
            double wc = (wp + ws) * Math.PI / fs;                //求出截止角频率
            // The passband lies above the stopband here, so wp must exceed ws for deltaw, and for
            // the length computed when UON is 1, to be positive. For example, ws = 100 and wp =
            // 170 at fs = 1000 give deltaw ≈ 0.440.
            double deltaw = 2 * Math.PI * (wp - ws) / fs;                //求出过渡带(归一化的角频率=2*pi*f/fs)
            int _beta = 0;
            IList<double> weight = Window(ref _beta, deltaw, ref N, UON, win);

            double[] h = new double[N];
            // Negating the low-pass sinc and adding a unit impulse at the center below produces
            // the high-pass response.
            for (int i = 0; i < N; i++)           //求出滤波器
                h[i] = -Math.Sin(wc * (i - _beta)) / (Math.PI * (i - _beta)) * weight[i];


            // The center limit is 1 - wc/π, about 0.73 for wc = 0.848.
            h[_beta] = 1 - wc / Math.PI;
            return h;
        }

        /// <summary>
        /// 对输入数据进行FIR滤波
        /// </summary>
        /// <param name="input">被滤波的数组</param>
        /// <param name="output">滤波后的数组</param>
        /// <param name="N">数据长度</param>
        /// <param name="h">滤波器</param>
        /// <param name="M">滤波器长度</param>
        /// <returns></returns>
        public static int fir_fir(IList<double> input, IList<double> output, int N, IList<double> h, int M)
        {
            // x is a circular delay line of M samples, primed with input[0] to input[M - 1], so
            // input must hold at least M samples as well as N.
            double[] x = new double[M];
            int j1;
            for (j1 = 0; j1 < M; j1++)
                x[j1] = input[j1];

            double sf3;
            int count1 = 0;      //滤波数组指针
            int count2 = 0;      //滤波器数组指针

            for (int j2 = 0; j2 < N; j2++)
            {
                // Each new sample overwrites the oldest slot. count1 then points at the oldest
                // remaining sample, which is where the sum starts.
                x[count1] = input[j2];
                count1++;
                if (count1 >= M) count1 = 0;

                sf3 = 0;
                for (j1 = 0; j1 < M; j1++)
                {

                    // M increments wrap count2 back to 0 before each output, so the oldest sample
                    // pairs with h[M - 1] and the newest with h[0], giving Σ h[k]·x[j - k]. With M
                    // = 3 at j2 = 0, the buffer still holds the primed input[1] and input[2] as
                    // the older samples.
                    sf3 += x[count1] * h[M - count2 - 1];

                    count1++;
                    if (count1 >= M) count1 = 0;

                    count2++;
                    if (count2 >= M) count2 = 0;
                }
                output[j2] = sf3;
            }
            return 1;
        }

        /// <summary>
        /// 快速傅里叶变换(FFT)域滤波器
        /// </summary>
        /// <param name="input">被滤波的数组</param>
        /// <param name="output">滤波后的数组</param>
        /// <param name="N">数据长度</param>
        /// <param name="h">滤波器</param>
        /// <param name="M">滤波器长度</param>
        /// <param name="Nu">Nu为FFT变换的最小个数,必须比M大</param>
        /// <returns></returns>
        public static int fir_firfft(IList<double> input, IList<double> output, int N, IList<double> h, int M, int Nu)
        {
            // Returns -1 when the filter is longer than the block. The check uses Nu as passed,
            // before FFT_SetNum adjusts it.
            if (M > Nu)      //FFT最大点数必须比滤波器长度大,这样可不对输入数据进行分段
                return -1;
            int i;

            int Nu_base = 0;
            // Nu is replaced by the value DTFFT.FFT_SetNum returns, and every buffer and block
            // size below uses that value.
            Nu = DTFFT.FFT_SetNum(Nu, ref Nu_base, 2);

            double[] sf1 = new double[Nu];      //IN1的实部
            double[] sf2 = new double[Nu];      //IN1的虚部
            double[] sh1 = new double[Nu];      //H的实部
            double[] sh2 = new double[Nu];      //H的虚部

            for (i = 0; i < M; i++)          //对滤波器补零进行FFT变换
            {
                sh1[i] = h[i];
                sh2[i] = 0;
            }

            for (i = M; i < Nu; i++)
            {
                sh1[i] = 0;
                sh2[i] = 0;
            }

            // The filter spectrum is computed once and reused for every block.
            DTFFT.FFT_FFT(Nu, 0, sh1, sh2);          //进行FFT变换

            // Each block of Nu inputs yields L = Nu - M + 1 outputs free of wrap-around. If Nu is
            // 64 after FFT_SetNum and M = 17, then L = 48. With N = 100, bl = 2, so three blocks
            // write outputs 0-47, 48-95 and 96-99.
            int L = Nu - M + 1;              //输出数据长度
            int bl = N / L;                  //数据分段数
            int count1 = 0;                    //对输入数据采样时的指针
            int count2 = 0;                    //对输出数据采样时的指针

            // Runs bl + 1 times so the remainder N - bl·L is also filtered. When N is an exact
            // multiple of L, the last block writes nothing.
            for (int ji = 0; ji <= bl; ji++)            //对输入数据分段
            {
                for (i = 0; i < Nu; i++)
                {
                    // Positions past N are filled with zeros, so the final block is padded instead
                    // of reading beyond input.
                    if (count1 + i >= N)
                        sf1[i] = 0;
                    else
                        sf1[i] = input[count1 + i];
                    sf2[i] = 0;
                }

                DTFFT.FFT_FFT(Nu, 0, sf1, sf2);          //对输入数据分段FFT

                for (i = 0; i < Nu; i++)                 //频域相乘
                {
                    // Multiplies the block and filter spectra as complex numbers, holding the real
                    // part in temp so it is not overwritten before the imaginary part reads
                    // sf1[i].
                    double temp = sf1[i] * sh1[i] - sf2[i] * sh2[i];
                    sf2[i] = sf1[i] * sh2[i] + sf2[i] * sh1[i];
                    sf1[i] = temp;
                }

                DTFFT.FFT_FFT(Nu, 1, sf1, sf2);          //IFFT

                for (i = 0; i < L; i++)                 //取输出数据
                {
                    if (count2 + i < N)
                    {
                        // This reads the L valid samples sf1[M - 1] to sf1[Nu - 1], and count1
                        // advances by L between blocks.
                        output[count2 + i] = sf1[i + M - 1];
                    }
                }

                count2 += L;
                count1 += L;
            }
            return 1;
        }

        /// <summary>
        /// IIR Data Filter
        /// </summary>
        /// <param name="input">输入数据</param>
        /// <param name="output">滤波后的数组</param>
        /// <param name="N">数据长度</param>
        /// <param name="A">输出滤波器</param>
        /// <param name="NA">输出滤波器长度</param>
        /// <param name="B">输入滤波器</param>
        /// <param name="NB">输入滤波器长度</param>
        /// <returns></returns>
        public static int iir_filter(IList<double> input, IList<double> output, int N, IList<double> A, int NA, IList<double> B, int NB)
        {
            for (int j = 0; j < N; j++)
            {
                int i, k;
                double an, on;
                an = on = 0;
                // The feedback sum starts at i = 1, so A[0] is never read. The result is output[j]
                // = Σ B[i]·input[j - i] - Σ A[i]·output[j - i] for i ≥ 1.
                for (i = 1; i < NA; i++)
                {
                    k = j - i;
                    // Indices before the start clamp to 0 instead of reading a zero history. At j
                    // = 0 the feedback terms read output[0] as the caller left it, because it is
                    // written only after both sums.
                    if (k < 0)
                        k = 0;
                    an += A[i] * output[k];
                }
                for (i = 0; i < NB; i++)
                {
                    k = j - i;
                    if (k < 0)
                        k = 0;
                    on += B[i] * input[k];
                }
                output[j] = on - an;
            }
            return 1;
        }
    }
}

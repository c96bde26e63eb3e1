/*
 * Computes IIR filter coefficients in two ways: single second-order sections in closed form for
 * several response shapes, and Butterworth designs of a chosen order through the IIRFilter class.
 * The low-pass, high-pass, band-pass and notch helpers forward to IIR_Design_Biquad with a peak
 * gain of 6, which those four shapes do not use. IIR_Design_Biquad prewarps the frequency with a
 * tangent and returns five coefficients scaled by a shared normalizer. IIR_Design_Butterworth
 * configures an IIRFilter in a fixed order (type, band edges, prototype, rate, order, design, gain
 * evaluation), then packs its A and B coefficients into one array.
 */
using System;
using GALRALIX.DT.Lib2.SP.Math;

namespace GALRALIX.DT.Proc.Maths
{
    /// <summary>
    /// 滤波器设计器
    /// </summary>
    public class DSFiltersDesigner
    {
        //
        // Summary:
        //     Returns the (a,b,c,d,e) coefficients of a band-pass biquad IIR filter.
        //
        // Parameters:
        //   pass_frequency:
        //     In Hz.
        public static double[] IIR_Design_BandPass(double samplingRate, double pass_frequency, double filter_order = 2, double Q = 0.70711)
        {
            // IIR_Design_Biquad takes the frequency before the sampling rate, which is the reverse
            // of this method's parameter order.
            return IIR_Design_Biquad("bandpass", pass_frequency, samplingRate, Q, 6);
        }

        //
        // Summary:
        //     Returns the (a,b,c,d,e) coefficients of an IIR filter.
        //
        // Parameters:
        //   cutoff_frequency:
        //     The frequency of the notch band.
        public static double[] IIR_Design_Notch(double samplingRate, double cutoff_frequency, double filter_order = 2, double Q = 0.70711)
        {
            return IIR_Design_Biquad("notch", cutoff_frequency, samplingRate, Q, 6);
        }
        //
        // Summary:
        //     Returns the (a,b,c,d,e) coefficients of an IIR filter.
        //
        // Parameters:
        //   cutoff_frequency:
        //     In Hz.
        public static double[] IIR_Design_HighPass(double samplingRate, double cutoff_frequency, double filter_order = 2, double Q = 0.70711)
        {
            return IIR_Design_Biquad("highpass", cutoff_frequency, samplingRate, Q, 6);
        }
        //
        // Summary:
        //     Returns the (a,b,c,d,e) coefficients of an IIR filter.
        //
        // Parameters:
        //   cutoff_frequency:
        //     In Hz.
        public static double[] IIR_Design_LowPass(double samplingRate, double cutoff_frequency, double filter_order = 2, double Q = 0.70711)
        {
            return IIR_Design_Biquad("lowpass", cutoff_frequency, samplingRate, Q, 6);
        }
        //
        // Summary:
        //     Returns the (a,b,c,d,e) coefficients of an IIR filter.
        //
        // Parameters:
        //   type:
        //     Filter type. lowpass, highpass, bandpass, notch, peak, lowShelf, highShelf.
        //
        //   filter_frequency:
        //     Filter frequency. Hz.
        //
        //   Q:
        //     Default = 0.70711. (Q / Quality) As Q goes up, width of notch goes down.
        //
        //   peakGain:
        //     Default = 6. Gain of the peak in dB (not linear!).
        public static double[] IIR_Design_Biquad(string type, double filter_frequency, double samplingRate, double Q = 0.70711, double peakGain = 6)
        {
            // a, b and c form the numerator and d and e the remaining denominator terms, all
            // scaled by norm. A type string not in the switch returns five zeros.
            double a = 0;
            double b = 0;
            double c = 0;
            double d = 0;
            double e = 0;

            // Converts the gain from dB to linear; only the peak and shelf types use it. The
            // absolute value is taken here, and the sign of peakGain instead chooses boost or cut.
            // For 6 dB, v = 10^0.3 ≈ 1.995.
            double v = Math.Pow(10, Math.Abs(peakGain / 20));

            double omega = 2.0 * Math.PI * (double)(filter_frequency / samplingRate);

            // This is the bilinear-transform prewarp, k = tan(π·f/fs). At f = fs/4, k = tan(π/4) =
            // 1, and as f approaches fs/2, k grows without bound.
            omega = Math.Tan(omega / 2.0);

            double k = omega;
            double norm;

            // The match is case-sensitive, so lowShelf and highShelf must be written with a
            // capital S.
            switch (type)
            {
                case "lowpass":
                    // Worked example: k = 1 and Q = 0.70711 give norm = 1/(1 + 1.41421 + 1) ≈
                    // 0.29289. Then a = c ≈ 0.29289, b ≈ 0.58579, d = 0 and e ≈ 0.17157.
                    norm = 1 / (1 + k / Q + k * k);
                    a = k * k * norm;
                    b = 2 * a;
                    c = a;
                    d = 2 * (k * k - 1) * norm;
                    e = (1 - k / Q + k * k) * norm;
                    break;

                case "highpass":
                    norm = 1 / (1 + k / Q + k * k);
                    a = 1 * norm;
                    b = -2 * a;
                    c = a;
                    d = 2 * (k * k - 1) * norm;
                    e = (1 - k / Q + k * k) * norm;
                    break;

                case "bandpass":
                    norm = 1 / (1 + k / Q + k * k);
                    // Because b is 0 and c = -a, the numerator coefficients sum to zero, so the
                    // response at DC is zero.
                    a = k / Q * norm;
                    b = 0;
                    c = -a;
                    d = 2 * (k * k - 1) * norm;
                    e = (1 - k / Q + k * k) * norm;
                    break;

                case "notch":
                    norm = 1 / (1 + k / Q + k * k);
                    a = (1 + k * k) * norm;
                    b = 2 * (k * k - 1) * norm;
                    c = a;
                    d = b;
                    e = (1 - k / Q + k * k) * norm;
                    break;

                case "peak":
                    // For a boost, v scales the numerator's k/Q terms; for a cut, v moves into the
                    // denominator. Gains of +g and -g dB therefore give reciprocal responses.
                    if (peakGain >= 0)
                    { // boost
                        norm = 1 / (1 + 1 / Q * k + k * k);
                        a = (1 + v / Q * k + k * k) * norm;
                        b = 2 * (k * k - 1) * norm;
                        c = (1 - v / Q * k + k * k) * norm;
                        d = b;
                        e = (1 - 1 / Q * k + k * k) * norm;
                    }
                    else
                    { // cut
                        norm = 1 / (1 + v / Q * k + k * k);
                        a = (1 + 1 / Q * k + k * k) * norm;
                        b = 2 * (k * k - 1) * norm;
                        c = (1 - 1 / Q * k + k * k) * norm;
                        d = b;
                        e = (1 - v / Q * k + k * k) * norm;
                    }
                    break;

                case "lowShelf":
                    if (peakGain >= 0)
                    { // boost
                        // The shelf types use √2 where the other types use 1/Q, so Q has no effect
                        // on them.
                        norm = 1 / (1 + Math.Sqrt(2) * k + k * k);

                        a = (1 + Math.Sqrt(2 * v) * k + v * k * k) * norm;
                        b = 2 * (v * k * k - 1) * norm;
                        c = (1 - Math.Sqrt(2 * v) * k + v * k * k) * norm;
                        d = 2 * (k * k - 1) * norm;
                        e = (1 - Math.Sqrt(2) * k + k * k) * norm;
                    }
                    else
                    { // cut
                        norm = 1 / (1 + Math.Sqrt(2 * v) * k + v * k * k);
                        a = (1 + Math.Sqrt(2) * k + k * k) * norm;
                        b = 2 * (k * k - 1) * norm;
                        c = (1 - Math.Sqrt(2) * k + k * k) * norm;

                        d = 2 * (v * k * k - 1) * norm;
                        e = (1 - Math.Sqrt(2 * v) * k + v * k * k) * norm;
                    }
                    break;

                case "highShelf":
                    if (peakGain >= 0)
                    { // boost
                        norm = 1 / (1 + Math.Sqrt(2) * k + k * k);
                        a = (v + Math.Sqrt(2 * v) * k + k * k) * norm;
                        b = 2 * (k * k - v) * norm;
                        c = (v - Math.Sqrt(2 * v) * k + k * k) * norm;
                        d = 2 * (k * k - 1) * norm;
                        e = (1 - Math.Sqrt(2) * k + k * k) * norm;
                    }
                    else
                    { // cut
                        norm = 1 / (v + Math.Sqrt(2 * v) * k + k * k);
                        a = (1 + Math.Sqrt(2) * k + k * k) * norm;
                        b = 2 * (k * k - 1) * norm;
                        c = (1 - Math.Sqrt(2) * k + k * k) * norm;
                        d = 2 * (k * k - v) * norm;
                        e = (v - Math.Sqrt(2 * v) * k + k * k) * norm;
                    }
                    break;
            }

            return new double[5] { a, b, c, d, e };

        }



        /// <summary>
        /// Butterworth滤波器设计
        /// </summary>
        /// <param name="type"> lowpass highpass bandpass bandstop</param>
        /// <param name="filter_frequency"></param>
        /// <param name="filter_frequency2"></param>
        /// <param name="samplingRate"></param>
        /// <param name="filter_order"></param>
        /// <returns></returns>
        public static double[] IIR_Design_Butterworth(string type, double filter_frequency, double filter_frequency2, double samplingRate, int filter_order = 2)
        {
            // The four type strings map to codes 1 to 4 for SetFilterType. Any other string sets
            // no type before design.
            IIRFilter DR = new IIRFilter();
            if (type == "lowpass")
            {
                DR.SetFilterType(1);
                DR.SetFreq1(0);
                DR.SetFreq2(filter_frequency);
            }
            else if (type == "highpass")
            {
                // The high-pass case passes the cutoff as the lower edge and samplingRate as the
                // upper edge, whereas the low-pass case passes 0 as the lower edge.
                DR.SetFilterType(2);
                DR.SetFreq1(filter_frequency);
                DR.SetFreq2(samplingRate);
            }

            else if (type == "bandpass")
            {
                DR.SetFilterType(3);
                DR.SetFreq1(filter_frequency);
                DR.SetFreq2(filter_frequency2);
            }
            else if (type == "bandstop")
            {
                DR.SetFilterType(4);
                DR.SetFreq1(filter_frequency);
                DR.SetFreq2(filter_frequency2);
            }



            // Butterworth 原型
            DR.SetPrototype(4);
            DR.SetRate(samplingRate);
            DR.SetOrder(filter_order);
            DR.design();

            int FreqPoints = 250;
            DR.SetFreqPoints(FreqPoints);
            DR.filterGain();

            int i;
            // Packs 2·order + 1 values: A coefficients 0 to order first, then B coefficients 1 to
            // order. For order 2, C = {A0, A1, A2, B1, B2}, and B0 is never read.
            double[] C = new double[filter_order + 1 + filter_order];

            for (i = 0; i < filter_order + 1; i++)
            {
                C[i] = DR.GetACoeff(i);
            }
            for (i = 1; i < filter_order + 1; i++)
            {
                C[filter_order + 1 + i - 1] = DR.GetBCoeff(i);
            }
            return C;

        }
    }
}

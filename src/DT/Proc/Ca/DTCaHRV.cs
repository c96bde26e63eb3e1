/*
 * Computes heart rate variability results from a channel of beat intervals, heart rate values or a
 * raw ECG or pulse signal. ProcessAsync records the patient's age data and calls ProcessRR.
 * ProcessRR turns the input into an RR series with GetRR when needed, stores it as the tachogram,
 * counts artifacts and extra beats with ProcessTacho, and removes outliers with GetCleanRR. It
 * then fills time-domain values with ProcessTDomain and, unless process_mode is 3,
 * frequency-domain values with ProcessFDomain, all in the result object from GetResult. The
 * processing steps share the QRSSettings object, whose mode is fixed by the first GetQRSSettings
 * call. The static helpers convert between milliseconds and beats per minute by 60000 / x, measure
 * channel lengths, and clean series with per-mode limits.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl;
using System.Threading.Tasks;

namespace GALRALIX.DT.Proc.Ca
{
    public class DTCaHRV : DTCaBase
    {
        /// <summary>
        /// These three fields are reset by both constructors and copied from the signal in
        /// ProcessAsync(DTSignal, ...).
        /// </summary>
        DTTestType test = DTTestType.Unknown;
        int test1 = 0, test2 = 0;
        /// <summary>
        /// ProcessRR skips the frequency-domain step when this is 3; no other value changes the
        /// shown code.
        /// </summary>
        public int process_mode = 1;
        public DTCaHRV(IDSContext c) : base(c) 
        {
            test = DTTestType.Unknown;
            test1 = 0;
            test2 = 0;
        }
        /// <summary>
        /// Apart from the extra result object passed to the base constructor, this matches the
        /// first constructor.
        /// </summary>
        public DTCaHRV(IDSContext c, DTDOHRVResultBase r) : base(c, r)
        {
            test = DTTestType.Unknown;
            test1 = 0;
            test2 = 0;
        }
        /// <summary>
        /// Once this holds settings, GetQRSSettings returns them unchanged and ignores its
        /// argument. Assigning it from outside therefore decides the mode for ProcessTacho,
        /// ProcessTDomain and the artifact limits in ProcessRR.
        /// </summary>
        public DTQRSSettings QRSSettings;
        /// <summary>
        /// The settings are built lazily on the first call, and a mode of 0 becomes 1. ProcessRR
        /// calls this with its rr_mode before ProcessTacho and ProcessTDomain call it with no
        /// argument, so its mode is the one cached. A direct call to ProcessTDomain on a fresh
        /// instance would lock mode 1 instead.
        /// </summary>
        public virtual DTQRSSettings GetQRSSettings(int rr_mode_default=0)
        {
            if(QRSSettings == null)
            {
                if (rr_mode_default == 0)
                    rr_mode_default = 1;
                QRSSettings = DTUtilsStatic.GetQRSSettings(rr_mode_default, null, 1);
            }
            return QRSSettings;
        }
        /// <summary>
        /// Fills the time-domain fields of the result from RR intervals in milliseconds, taken from
        /// startN for brN samples. It returns 1 on success, -1 when the window has 10 samples or
        /// fewer, and -100 when the license check fails.
        /// </summary>
        public long ProcessTDomain(DTChannel channel, long startN, long brN)
        {
            if (!DTProc.Check())
                return -100; // FEL Licens

            DTDOHRVResultBase result = (DTDOHRVResultBase)GetResult();
            DTChannel chRR = channel;
            DTQRSSettings settings;
            settings = GetQRSSettings();

            // The start is kept within [0, Size-2], and brN of -1 means the whole channel. The
            // count is then trimmed to fit the channel. For example, with Size 100, startN 95 and
            // brN 20, the count drops to 5 and the method returns -1.
            long start1 = startN;
            if (start1 > chRR.Size - 2)
                start1 = chRR.Size - 2;
            if (start1 < 0)
                start1 = 0;
            long brN1 = brN;
            if (brN1 == -1 || brN1 > chRR.Size)
                brN1 = chRR.Size;
            if (start1 + brN1 > chRR.Size)
                brN1 = chRR.Size - start1;
            if (brN1 <= 0)
                brN1 = 1;
            if (brN1 <= 10)
                return -1;
            result.rrnb = (int)brN1;

            double sum = 0;
            double sum1 = 0;
            double sum2 = 0;
            int count = 0;
            int count1 = 0;
            int count2 = 0;

            // The extremes are seeded with the opposite ends of the 300..1600 acceptance window,
            // so the first accepted interval replaces both of them.
            result.puMax = 300;
            result.puMin = 1600;

            // Only intervals from 300 to 1600 inclusive feed the mean and the pulse values.
            // Indexes above brN1/2 go to the second-half sums (sum1) and the rest to the
            // first-half sums (sum2). With brN1 = 20, indexes 0..10 fall in the first half and
            // 11..19 in the second.
            for (int k = 0; k < brN1; k++)
            {
                int rr = (int)chRR[start1 + k, 0, 0, 0];
                if (rr <= 1600 && rr >= 300)
                {
                    if (rr > result.puMax)
                        result.puMax = rr;
                    if (rr < result.puMin)
                        result.puMin = rr;

                    sum += rr;
                    count++;
                    if (k > brN1 / 2)
                    {
                        sum1 += rr;
                        count1++;
                    }
                    else
                    {
                        sum2 += rr;
                        count2++;
                    }
                }
            }
            // X is only assigned when at least one interval was accepted. It is the mean of the
            // accepted intervals only, and SDNN and SDNN5 below measure deviation from it.
            if (count != 0)
                result.X = sum / count;

            // The mean interval becomes beats per minute; for example, X = 800 gives pu = 75.
            if (result.X != 0)
                result.pu = 60000 / result.X;
            result.Pulse1 = 0;
            result.Pulse2 = 0;
            // Pulse1 comes from the later half and Pulse2 from the earlier half, so ratioPulse
            // above 1 means the rate rose during the window.
            if (count1 != 0 && sum1 != 0)
                result.Pulse1 = 60000 / (sum1 / count1);
            if (count2 != 0 && sum2 != 0)
                result.Pulse2 = 60000 / (sum2 / count2);
            if (result.Pulse2 != 0)
                result.ratioPulse = result.Pulse1 / result.Pulse2;

            // The extremes are swapped into rates. The longest interval gives the lowest pulse,
            // and sum briefly holds that interval. For example, an interval range of 600..1000
            // gives puMax 100 and puMin 60.
            sum = result.puMax;
            if (result.puMin != 0)
                result.puMax = 60000 / result.puMin;
            if (sum != 0)
                result.puMin = 60000 / sum;


            result.NN50 = 0;
            result.pNN50 = 0;
            // Every adjacent pair is checked here, including values that were outside 300..1600. A
            // pair counts only when its difference is strictly between 50 and 178. pNN50 relates
            // the count to the brN1 - 1 pairs.
            for (int k = 0; k < brN1 - 1; k++)
            {
                if (Math.Abs(chRR[start1 + k, 0, 0, 0] - chRR[start1 + k + 1, 0, 0, 0]) > 50
                    && Math.Abs(chRR[start1 + k, 0, 0, 0] - chRR[start1 + k + 1, 0, 0, 0]) < 178)
                {
                    result.NN50++;
                }
            }
            if (result.NN50 > 0)
                result.pNN50 = result.NN50 / (brN1 - 1) * 100;

            // Histogram
            DTChannelData histogram_data = new DTChannelData(200);
            int th_v = DTMainMath.MakeHistogram(chRR, (int)start1, (int)brN1, 20, 0, 100, 0, 0, histogram_data);
            // The histogram is copied out only for the richer result type. Its 200-slot array is
            // allocated once and reused on later runs.
            if (result is DTDOHRVResultBase1)
            {
                DTDOHRVResultBase1 result1 = (DTDOHRVResultBase1)GetResult();
                if(result1.histo == null)
                    result1.histo = new double[200];
                histogram_data.CopyToArray(result1.histo);
            }
            th_v = 0;
            // The search covers only the first 100 slots. The comparison is strict, so on a tie
            // the lowest slot wins.
            for (int i = 0; i < 100; i++)
            {
                if (histogram_data[th_v] < histogram_data[i])
                    th_v = i;
            }
            // mo is the peak slot index times 20, amo is the count in that slot, and amop is that
            // count as a percentage of brN1.
            result.mo = 20 * th_v;
            result.amo = (int)histogram_data[th_v];
            result.amop = 0;
            if (brN1 != 0)
                result.amop = result.amo * 100d / brN1;

            // rmsSD
            sum = 0;
            count = 0;
            // Root mean square of successive differences over the brN1 - 1 pairs, using every
            // value in the window. For example, 800, 820, 790 gives differences of -20 and 30 and
            // sqrt((400 + 900) / 2) ≈ 25.5.
            for (long k = start1; k < brN1 + start1 - 1; k++)
            {
                double c1 = chRR[k, 0, 0, 0] - chRR[k + 1, 0, 0, 0];
                sum += c1*c1;
                count++;
            }
            result.rmsSD = 0;
            if (count != 0)
                result.rmsSD = Math.Sqrt(sum / count);

            // rmsSD5
            sum = 0;
            long c = brN1 / 5 - 1;
            sum1 = 0;
            int v1 = 0;

            for (v1 = 0; v1 < 5; v1++)
            {
                sum1 += chRR[start1 + v1, 0, 0, 0];
            }
            sum1 /= 5;
            sum2 = sum1;
            // sum2 carries the previous block mean and block i+1 is compared with it. The loop
            // therefore reads up to index start1 + c*5 + 4, which stays inside the window.
            for (long i = 0; i < c; i++)
            {
                sum1 = 0;
                for (v1 = 0; v1 < 5; v1++)
                {
                    sum1 += chRR[start1 + (i + 1) * 5 + v1, 0, 0, 0];
                }
                sum1 /= 5;
                sum += (sum2 - sum1) * (sum2 - sum1);
                sum2 = sum1;
            }
            result.rmsSD5 = 0;
            if (brN1 != 0)
                result.rmsSD5 = Math.Sqrt(sum / (brN1 / 5 - 1));


            // SDNN
            sum = 0;
            // Population standard deviation, divided by brN1, of every value in the window around
            // X.
            for (long k = start1; k < brN1 + start1; k++)
            {
                double c1 = chRR[k, 0, 0, 0] - result.X;
                sum += c1 * c1;
            }
            result.SDNN = 0;
            if (brN1 != 0)
                result.SDNN = Math.Sqrt((sum) / brN1);

            // SDNN5
            c = brN1 / 5 - 1;
            // Each of the first c block means is compared with X, and the sum is divided by the
            // same c. For example, brN1 = 23 uses blocks 0..2.
            sum = 0;
            for (int i = 0; i < c; i++)
            {
                sum1 = 0;
                for (v1 = 0; v1 < 5; v1++)
                {
                    sum1 += chRR[start1 + i * 5 + v1, 0, 0, 0];
                }
                sum1 /= 5;
                sum += (sum1 - result.X) * (sum1 - result.X);
            }
            result.SDNN5 = 0;
            if (brN1 != 0)
                result.SDNN5 = Math.Sqrt(sum / (brN1 / 5 - 1));

            // SDSD
            sum = 0;
            // This is the standard deviation of the successive differences: sqrt(mean of d squared
            // minus the square of the mean of d) over the brN1 - 1 pairs.
            sum1 = 0;
            result.SDSD = 0;
            for (long k = start1; k < brN1 + start1 - 1; k++)
            {
                double c1 = chRR[k, 0, 0, 0] - chRR[k + 1, 0, 0, 0];
                sum += c1 * c1;
                sum1 += c1;
            }
            if (brN1 - 1 != 0)
                result.SDSD = Math.Sqrt(sum / (brN1 - 1) - (sum1 * sum1 / ((brN1 - 1) * (brN1 - 1))));

            //SD1 SD2 SD1/SD2 =result.SD1SD2
            result.SD1 = 0;
            // These are the Poincaré plot widths, with SD1 = SDSD/√2 and SD2 = sqrt(2·SDNN² −
            // SDSD²/2). They stay 0 when SDSD is 0.
            result.SD2 = 0;
            result.SD1SD2 = 0;
            if (result.SDSD != 0)
            {
                result.SD1 = result.SDSD / Math.Sqrt(2);
                result.SD2 = Math.Sqrt(2 * result.SDNN * result.SDNN - result.SDSD * result.SDSD / 2);
                if (result.SD2 != 0)
                    result.SD1SD2 = result.SD1 / result.SD2;
            }
            return 1;
        }
        /// <summary>
        /// Builds a mean-removed copy of the RR window, computes its power spectrum and the
        /// frequency width of one bin, and then hands the spectrum to the band-power overload
        /// below.
        /// </summary>
        public long ProcessFDomain(DTChannel chRR, long startN, long brN)
        {
            if (!DTProc.Check())
                return -100; // FEL Licens

            DTDOHRVResultBase result = (DTDOHRVResultBase)GetResult();

            // calculate Power spectrum
            DTChannel dt = chRR;
            // Clamping follows the same rules as ProcessTDomain, and a window of 10 samples or
            // fewer returns -1.
            long start1 = startN;
            if (start1 > dt.Size - 2)
                start1 = dt.Size - 2;
            if (start1 < 0)
                start1 = 0;
            long brN1 = brN;
            if (brN1 == -1 || brN1 > dt.Size)
                brN1 = dt.Size;
            if (start1 + brN1 > dt.Size)
                brN1 = dt.Size - start1;
            if (brN1 <= 0)
                brN1 = 1;
            if (brN1 <= 10)
                return -1;
            brN = brN1;
            double m_frequency, m_average;
            long count;
            m_frequency = 0;
            count = 0;
            // For window positions 0 and 1, the value read at index 2 is summed instead. For
            // example, with start1 0 that value is counted three times in the mean.
            for (long k = start1; k < brN1 + start1; k++)
            {
                if (k <= 1) // to solve bug asign data to spectra
                    m_frequency += dt[2];
                else
                    m_frequency += dt[k, 0, 0, 0];
                count++;
            }
            m_average = 0;
            if (count != 0)
                m_average = m_frequency / count;
            // dt2 takes the channel metadata via DoCopy1 and is then resized to brN1 double
            // samples. With start1 0, dt2[0] and dt2[1] take the values at indexes 2 and 3, so dt2
            // has no samples from the first two positions.
            DTChannel dt2 = new DTChannel();
            dt2.DoCopy1(dt);
            dt2.DataType = DSDataType.Double64;
            dt2.initData(brN1);
            for (int k = 0; k < brN1; k++)
            {
                if (start1 + k <= 1) // to solve bug asign data to spectra
                    dt2[k] = dt[start1 + k + 2, 0, 0, 0] - m_average;
                else
                    dt2[k] = dt[start1 + k, 0, 0, 0] - m_average;
            }

            //-------------- Calculate Spectrum
            var winType = 17;
            // winType and wenType are passed unchanged to both spectrum routines.
            var wenType = 0;
            var spectarSize = DTMainMath.GetSpectrumLength((int)brN1, 2);
            bool use_spectrum_welch = true;
            IList<double> spec_power = null;
            // Windows longer than 2048 samples use Welch averaging over 1024-sample segments. Here
            // brN is reset to the spectrum length, so the band-power overload's scale factor sum1
            // becomes 2·spectarSize/brN = 2. Shorter windows keep brN as the sample count.
            if (brN1 > 1024 * 2 && use_spectrum_welch)
            {
                //https://en.wikipedia.org/wiki/Welch%27s_method
                int window = 1024; //Change segment / window length here to suit your dataset.
                spectarSize = DTMainMath.GetSpectrumLength((int)window, 2);

                spec_power = DTMainMath.MakeSpectrumWelch(dt2, 0, (int)brN1, window, (int)winType, (int)wenType, 1);
                result.spectarSize = spectarSize;
                brN1 = spectarSize;
                brN = spectarSize;
            }
            else
            {
                spec_power = new DTChannelData(spectarSize);
                // MakeSpectrum returns the number of bins it produced, and the list is shrunk to
                // that length, so result.spectarSize matches the data.
                result.spectarSize = DTMainMath.MakeSpectrum(dt2, 0, (int)brN1, (int)winType, (int)wenType, 1, spec_power, null, null, 1);

                ((DTChannelData)spec_power).SetSize((int)result.spectarSize);
            }
            // The spectrum is copied to result1.spectar only for the richer result type. On the
            // Welch path this also requires the returned list to be a DTChannelData.
            if (result is DTDOHRVResultBase1)
            {
                DTDOHRVResultBase1 result1 = (DTDOHRVResultBase1)GetResult();
                if (spec_power is DTChannelData)
                {
                    result1.spectar = new double[result.spectarSize];
                    ((DTChannelData)spec_power).CopyToArray(result1.spectar);
                }
            }

            //-------------- Calculate Spectrum Parameters
            result.spectarStep = 1;
            // By default one bin spans 1000 / (mean interval in ms × spectarSize) Hz, which treats
            // the series as one sample per mean beat. For example, a mean of 1000 ms and 256 bins
            // gives about 0.0039 Hz per bin.
            if (result.spectarSize != 0)
            {
                if (m_average != 0)
                    result.spectarStep = 1000 / (m_average * result.spectarSize);

                // RR tachogram
                if ((chRR.ch_cattype == DTChCatType.RR || chRR.ch_cattype == DTChCatType.RR1) && chRR.ch_type1 == 2)
                {
                    // For channels with ch_type1 2, which are sampled on a time grid as
                    // GetHRFromRR mode 2 produces, the bin width is frequency / spectarSize. For
                    // example, 2 Hz and 512 bins gives about 0.0039 Hz.
                    result.spectarStep = 1000 * chRR.frequency / (1000 * result.spectarSize);
                    if (chRR.frequency == 1)
                        result.spectarStep = 1000 * chRR.frequency / (1000 * result.spectarSize);
                    if (chRR.frequency == 2)
                        result.spectarStep = 1000 * chRR.frequency / (1000 * result.spectarSize);
                }
                //--------- Data with constant time step
                if (chRR.ch_cattype == DTChCatType.HeartRate && chRR.ch_type1 == 2)
                {
                    result.spectarStep = 1000 * chRR.frequency / (1000 * result.spectarSize);
                }
            }
            // The call passes the original channel and startN along with brN, which the Welch path
            // may have changed. It relies on result.spectarSize and result.spectarStep having just
            // been set.
            return ProcessFDomain(dt, startN, brN, spec_power);
        }
        /// <summary>
        /// Sums spectral power into total, VLF, LF and HF bands and finds each band's strongest
        /// bin. It reads result.spectarSize and result.spectarStep, so these must be set before a
        /// direct call. When spectarStep is 0, every band value stays 0. The method returns 1
        /// unless the license check fails.
        /// </summary>
        public long ProcessFDomain(DTChannel chRR, long startN, long brN, IList<double> spec_power)
        {
            if (!DTProc.Check())
                return -100; // FEL Licens

            DTDOHRVResultBase result = (DTDOHRVResultBase)GetResult();

            // Calculate Parameters--------
            result.TP = 0;
            result.TPs = 0;
            // sum1 = 2·spectarSize/brN scales the summed bin powers. sum0 reduces to 100/√brN and
            // scales the summed square-root amplitudes in the fields ending in s. For example, brN
            // 400 gives sum0 = 5.
            double sum_spec = Math.Sqrt(result.spectarSize);
            double sum1 = 2;
            sum1 *= (double)result.spectarSize / (double)brN;
            double sum0 = 100 / sum_spec;
            sum0 *= Math.Sqrt(result.spectarSize) / Math.Sqrt(brN);
            double vlf_tp;
            // vlf_tp is fixed at 1, so each Max value below is the peak bin's power × sum1 ×
            // spectarSize.
            vlf_tp = 1;
            int start1, end1;
            start1 = 0; end1 = 0;
            double pow_max = 0;
            if (result.spectarStep != 0)
            {
                // The total power skips bin 0 and stops before spectarSize/2.
                for (int i = 1; i < result.spectarSize / 2; i++)
                {
                    result.TP += spec_power[i];
                    result.TPs += Math.Sqrt(spec_power[i]);
                }
                result.TP = result.TP * sum1;
                result.TPs = result.TPs * sum0;

                double tp, tps;
                tp = 0;
                tps = 0;
                // Band edges in Hz become bin indexes by dividing by the bin width and truncating.
                // For example, with a width of 0.0039, 0.003..0.05 Hz becomes bins 1..11, because
                // a start of 0 is raised to 1 and the end is exclusive. The tp and tps values
                // found here only cap VLF below.
                start1 = (int)(0.003 / result.spectarStep);
                end1 = (int)(0.05 / result.spectarStep);
                if (start1 == 0) start1 = 1;
                for (int i = start1; i < end1; i++)
                {
                    if (i > 0 && i < result.spectarSize)
                    {
                        tp += spec_power[i];
                        tps += Math.Sqrt(spec_power[i]);
                    }
                }
                tp *= sum1;
                tps *= sum0;
                result.VLF = 0;
                result.VLFs = 0;
                // VLF covers 0.02..0.05 Hz, which is bins 5..11 at a width of 0.0039. It is scaled
                // by an extra 2.5 and then capped at the 0.003..0.05 Hz totals.
                start1 = (int)(0.02 / result.spectarStep);
                end1 = (int)(0.05 / result.spectarStep);
                // MaxVLFHz holds a bin index, not a frequency. If no bin in the band has positive
                // power, it keeps spectarSize/2 - 1.
                result.MaxVLFHz = result.spectarSize / 2 - 1;
                pow_max = 0;
                if (start1 == 0)
                    start1 = 1;
                for (int i = start1; i < end1; i++)
                {
                    if (i > 0 && i < result.spectarSize)
                    {
                        result.VLF += spec_power[i];
                        result.VLFs += Math.Sqrt(spec_power[i]);
                        if (spec_power[i] > pow_max)
                        {
                            result.MaxVLFHz = i;
                            pow_max = spec_power[i];
                        }
                    }
                }
                result.MaxVLF = spec_power[(int)result.MaxVLFHz] * sum1 * result.spectarSize / vlf_tp;
                result.VLF = result.VLF * sum1 * 2.5;
                result.VLFs = result.VLFs * sum0 * 2.5;
                if (result.VLF > tp) result.VLF = tp;
                if (result.VLFs > tps) result.VLFs = tps;
                result.LF = 0;
                result.LFs = 0;
                // LF covers 0.051..0.15 Hz with no extra factor, which is bins 13..38 at a width
                // of 0.0039. The i > 0 test replaces the start adjustment used for VLF.
                start1 = (int)(0.051 / result.spectarStep);
                end1 = (int)(0.15 / result.spectarStep);
                result.MaxLFHz = result.spectarSize / 2 - 1;
                pow_max = 0;
                for (int i = start1; i < end1; i++)
                {
                    if (i > 0 && i < result.spectarSize)
                    {
                        result.LF += spec_power[i];
                        result.LFs += Math.Sqrt(spec_power[i]);
                        if (spec_power[i] > pow_max)
                        {
                            result.MaxLFHz = i;
                            pow_max = spec_power[i];
                        }
                    }
                }
                result.MaxLF = spec_power[(int)result.MaxLFHz] * sum1 * result.spectarSize / vlf_tp;
                result.LF = result.LF * sum1;
                result.LFs = result.LFs * sum0;
                result.HF = 0;
                result.HFs = 0;
                // HF covers 0.2..0.4 Hz, which is bins 51..102 at a width of 0.0039. Power between
                // 0.15 and 0.2 Hz is counted only in TP.
                start1 = (int)(0.2 / result.spectarStep);
                end1 = (int)(0.4 / result.spectarStep);
                result.MaxHFHz = result.spectarSize / 2 - 1;
                pow_max = 0;
                for (int i = start1; i < end1; i++)
                {
                    if (i > 0 && i < result.spectarSize)
                    {
                        result.HF += spec_power[i];
                        result.HFs += Math.Sqrt(spec_power[i]);
                        if (spec_power[i] > pow_max)
                        {
                            result.MaxHFHz = i;
                            pow_max = spec_power[i];
                        }
                    }
                }
                result.MaxHF = spec_power[(int)result.MaxHFHz] * sum1 * result.spectarSize / vlf_tp;
                result.HF = result.HF * sum1;
                result.HFs = result.HFs * sum0;
                // The overall peak is searched over the same bins as TP. Like the band peaks, it
                // stores a bin index.
                result.MaxTPHz = result.spectarSize / 2 - 1;
                pow_max = 0;
                for (int i = 1; i < result.spectarSize / 2; i++)
                {
                    if (spec_power[i] > pow_max)
                    {
                        result.MaxTPHz = i;
                        pow_max = spec_power[i];
                    }
                }
                result.MaxTP = spec_power[(int)result.MaxTPHz] * sum1 * result.spectarSize / vlf_tp;
            }
            return 1;
        }
        /// <summary>
        /// Counts artifacts and extra beats in an RR window and sets result.time. Each position is
        /// judged from four consecutive intervals: rr11, rr1, rr2 and rr21. It returns 1 unless the
        /// license check fails.
        /// </summary>
        public long ProcessTacho(DTChannel chRR, long startN, long brN)
        {
            if (!DTProc.Check())
                return -100; // FEL Licens

            DTDOHRVResultBase result = (DTDOHRVResultBase)GetResult();
            DTChannel j = chRR;
            DTQRSSettings settings = GetQRSSettings();
            int k;

            long start1 = startN;
            if (start1 > chRR.Size - 2)
                start1 = chRR.Size - 2;
            if (start1 < 0)
                start1 = 0;
            long brN1 = brN;

            if (brN1 == -1 || brN1 > chRR.Size)
                brN1 = chRR.Size;
            if (start1 + brN1 > chRR.Size)
                brN1 = chRR.Size - start1;
            if (brN1 <= 0)
                brN1 = 1;
            
            // For modes 2 to 8 the allowed jump is raised to 260 on the shared settings object.
            // The change stays in QRSSettings for later calls.
            if (settings.mode == 2 || settings.mode == 3 || settings.mode == 4 || settings.mode == 5 || settings.mode == 6 || settings.mode == 7 || settings.mode == 8)
                settings.rr_maxdif_hrv = 260;
            result.Artifacts = 0;
            result.extrasis = 0;

            var index = 0;
            long status = 0;
            for (k = 0; k < brN1 - 1; k++)
            {
                // index is clamped to at least 1 so that rr11 exists. It is also capped relative
                // to startN so that the read of rr21 stays below Size.
                index = k;
                if (index < 1)
                    index = 1;

                if (startN + index > chRR.Size - 4)
                    index = (int)(chRR.Size - 4 - startN);
                if (index < 0)
                    index = 0;
                var rr11 = (int)j[start1 + index - 1, 0, 0, 0];
                var rr1 = (int)j[start1 + index, 0, 0, 0];
                var rr2 = (int)j[start1 + index + 1, 0, 0, 0];
                var rr21 = (int)j[start1 + index + 2, 0, 0, 0];

                // This matches a short interval followed by a long one. All four intervals must
                // lie strictly inside the HRV limits. rr1 must be shorter than rr11 by more than a
                // quarter of the allowed jump, rr2 longer than rr1 by more than the full jump, and
                // rr2 longer than rr21 by more than a quarter. For example, with a jump of 260,
                // the intervals 800, 600, 900, 800 count as an extra beat.
                if (rr11 > settings.rr_min_hrv && rr11 < settings.rr_max_hrv
                    && rr1 > settings.rr_min_hrv && rr1 < settings.rr_max_hrv
                    && rr2 > settings.rr_min_hrv && rr2 < settings.rr_max_hrv
                    && rr21 > settings.rr_min_hrv && rr21 < settings.rr_max_hrv
                    && status == 0 && rr11 - rr1 > settings.rr_maxdif_hrv / 4
                    && rr2 - rr1 > settings.rr_maxdif_hrv && rr2 - rr21 > settings.rr_maxdif_hrv / 4)
                {
                    // Status 4 drops to 3 in the same pass, so the next three positions are not
                    // examined. After an artifact, status 3 skips the next two positions.
                    status = 4;
                    result.extrasis++;
                }
                else if (status == 0 && Math.Abs(rr1 - rr11) > settings.rr_maxdif_hrv )
                {
                    status = 3;
                    result.Artifacts++;
                }
                if (status > 0)
                    status--;
            }
            // Time-grid channels report their sample count divided by Frequency. Beat series
            // instead report the sum of their interval values.
            if (((chRR.ch_cattype == DTChCatType.RR || chRR.ch_cattype == DTChCatType.RR1) && chRR.ch_type1 == 2)
                || (chRR.ch_cattype == DTChCatType.HeartRate && chRR.ch_type1 == 2))
            {
                result.time = brN1 / chRR.Frequency;
            }
            else
            {
                int sum = 0;
                for (k = 0; k < brN1; k++)
                    sum += (int)j[start1 + k, 0, 0, 0];
                result.time = sum;
            }
            return 1;
        }
        /// <summary>
        /// Returns how many samples from start cover timeLength seconds. For RR channels, intervals
        /// are added until the total reaches timeLength × 1000, so the beat that crosses the limit
        /// is counted. For example, with timeLength 2 and 800 ms beats the result is 3. Other
        /// channels use frequency × seconds, truncated.
        /// </summary>
        public static int GetChannelLength(DTChannel ch, int start, double timeLength)
        {
            int nb = 0;
            if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
            {
                double time = 0;
                for (var b = start; b < ch.GetSize(); b++)
                {
                    if (time >= timeLength * 1000)
                        break;
                    time += ch[b];
                    nb++;
                }
            }
            else
            {
                nb = (int)(ch.frequency * timeLength);
            }
            return nb;
        }
        /// <summary>
        /// The inverse of GetChannelLength, returning milliseconds. nb of 0 or less means the whole
        /// channel. RR sums stop at the channel end, and other channels use nb / frequency × 1000;
        /// for example, 500 samples at 250 Hz gives 2000.
        /// </summary>
        public static double GetChannelTimeLength(DTChannel ch, int start, double nb)
        {
            double timeLength = 0;
            if (ch == null)
                return 0;
            if (nb <= 0)
                nb = ch.GetSize(0);
            if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
            {
                for (var b = start; b < start + nb; b++)
                {
                    if (b >= ch.GetSize())
                        break;
                    timeLength += ch[b];
                }
            }
            else
            {
                timeLength = nb / ch.frequency * 1000;
            }
            return timeLength;
        }
        /// <summary>
        /// Copies the signal's descriptive fields into sRR1 and cleans each non-null channel into
        /// the channel sRR1 already holds at the same index. The channel returned by each
        /// GetCleanRR call is not stored.
        /// </summary>
        public static DTSignal GetCleanRR(DTSignal sRR, DTSignal sRR1, int rr_mode)
        {
            if (sRR == null)
                return null;
            if (sRR1 == null)
                sRR1 = new DTSignal();
            sRR1.patientinfo = sRR.patientinfo;
            sRR1.measurementinfo = sRR.measurementinfo;
            sRR1.signalinfo = sRR.signalinfo;
            sRR1.type = sRR.type;
            sRR1.status = sRR.status;
            for (var b = 0; b < sRR.GetChannelCount(); b++)
            {
                var dtc = sRR.GetChannel(b);
                if (dtc != null)
                {
                    var dtc1 = sRR1.GetChannel(b);
                    DTCaHRV.GetCleanRR(dtc, dtc1, rr_mode, 0, dtc.Size, 0);
                }
            }
            return sRR1;
        }
        public static DTChannel GetCleanRR(DTChannel ch, DTChannel ch1, int rr_mode)
        {
            return GetCleanRR(ch, ch1, rr_mode, 0, -1, 0);
        }
        /// <summary>
        /// Removes out-of-range intervals and isolated jumps, then smooths remaining jumps.
        /// Heart-rate channels are handed to GetCleanHR. The upper limit is 1600 ms for every mode,
        /// while the lower limit and the allowed jump depend on rr_mode. Modes not listed, such as
        /// 1 and 3, keep 400 ms and 110 ms. A positive rr_maxdif_clean1 overrides the jump.
        /// </summary>
        public static DTChannel GetCleanRR(DTChannel ch, DTChannel ch1, int rr_mode, long startN, long brN, int rr_maxdif_clean1 = 0)
        {
            if(ch == null)
                return null;
            if (ch.ch_cattype == DTChCatType.HeartRate)
                return GetCleanHR(ch, ch1, rr_mode, startN, brN);
            if (brN < 0)
                brN = ch.Size;
            if (ch1 == null)
                ch1 = new DTChannel(brN);


            // ch1 takes the metadata and is resized to brN before the kept values are written into
            // it from index 0.
            ch1.DoCopy(ch, 0, -1, -1);
            ch1.SetSize(brN);


            ch1.Min = 400;
            ch1.Max = 1600;
            int rr_maxdif = 110;
            if (rr_mode == 2 || rr_mode == 5)
            {
                rr_maxdif = 135;
                ch1.Min = 300;
            }
            else if (rr_mode == 4)
            {
                rr_maxdif = 220;
                ch1.Min = 300;
            }
            else if (rr_mode == 6)
            {
                rr_maxdif = 100;
                ch1.Min = 200;
            }
            else if (rr_mode == 7)
            {
                rr_maxdif = 180;
                ch1.Min = 300;
            }
            else if (rr_mode == 8)
            {
                rr_maxdif = 150;
                ch1.Min = 300;
            }
            if (rr_maxdif_clean1 > 0)
                rr_maxdif = (int)rr_maxdif_clean1;
            int v = 0;
            int count = 0;
            double sum = 0;
            int r = 0;
            // count is the length of the current run of rejected samples. An in-range value is
            // also dropped in two cases: after a kept sample it jumps more than 1.3 × rr_maxdif
            // from the in-range previous value, or after a rejection it jumps that much from the
            // in-range next value. For example, with a jump limit of 110 and the values 800, 1000,
            // 810, the 1000 is dropped because 200 > 143.
            for (long k = startN; k < brN + startN; k++)
            {
                int v2 = (int)ch[k, 0, 0, 0];
                if (v2 > ch1.Max || v2 < ch1.Min)
                {
                    count++;
                }
                else
                {
                    // Only values strictly inside 300..1600 feed the mean used to decide on a
                    // second pass.
                    if (v2 > 300 && v2 < 1600)
                    {
                        sum += v2;
                        r++;
                    }
                    // The neighbor tests only run where both index k-1 and index k+1 exist in ch.
                    if (k > 1 && k <= ch.Size - 2)
                    {
                        if (count == 0 && Math.Abs(v2 - ch[k - 1, 0, 0, 0]) > rr_maxdif * 1.3 && ch[k - 1, 0, 0, 0] <= ch1.Max && ch[k - 1, 0, 0, 0] >= ch1.Min)
                        { count++; continue; }
                        if (count > 0 && Math.Abs(v2 - ch[k + 1, 0, 0, 0]) > rr_maxdif * 1.3 && ch[k + 1, 0, 0, 0] <= ch1.Max && ch[k + 1, 0, 0, 0] >= ch1.Min)
                        { count++; continue; }
                    }

                    ch1[v] = v2;
                    count = 0;
                    v++;
                }
            }


            ch1.SetSize(v);



            // Each step larger than rr_maxdif replaces the next value with the mean of its two
            // neighbors, and the updated value feeds the next comparison. For example, 800, 950,
            // 810 becomes 800, 805, 810. The last value is never replaced.
            for (int i = 0; i < ch1.Size - 2; i++)
            {
                if (Math.Abs(ch1[i] - ch1[i + 1]) > rr_maxdif)
                {
                    ch1[i + 1] = (ch1[i] + ch1[i + 2]) / 2;
                }
            }

            var hr_mean = 0d;
            if (sum != 0 && r != 0)
                hr_mean = 60000d / (sum / (double)r);
            // The cleaning runs once more with a looser 160 ms jump when all of these hold: more
            // than 16 values fed the mean, strictly between a tenth and a third of the samples
            // were removed, and the mean rate is between 30 and 55 bpm. For example, 20 of 100
            // removed qualifies. Only modes 1, 2 and 5 retry, and the positive override stops any
            // further recursion.
            if (r > 16 && brN - v < brN / 3 && brN - v > brN / 10 && hr_mean > 30 && hr_mean < 55 && rr_maxdif_clean1 <= 0)
            {
                if (rr_mode == 1 || rr_mode == 2 || rr_mode == 5)
                {
                    return GetCleanRR(ch, ch1, rr_mode, startN, brN, 160);
                }
            }
            return ch1;
        }
        /// <summary>
        /// Applies the GetCleanRR scheme to heart rate in bpm. The 400..1600 ms style limits are
        /// turned into rates: for example, a minimum of 400 ms gives a maximum of 150 bpm, and 1600
        /// ms gives a minimum of 37.5 bpm. The jump limits are in bpm, and the retry uses 10.
        /// </summary>
        public static DTChannel GetCleanHR(DTChannel ch, DTChannel ch1, int rr_mode, long startN=0, long brN=-1, int hr_maxdif_clean1 = 0)
        {
            if (brN < 0)
                brN = ch.Size;
            if (ch1 == null)
                ch1 = new DTChannel(brN);
            ch1.DoCopy(ch, 0, -1, -1);
            ch1.SetSize(brN);

            double min = 400;
            int hr_maxdif = 8;
            if (rr_mode == 2 || rr_mode == 5)
            {
                hr_maxdif = 9;
                min = 300;
            }
            else if (rr_mode == 4)
            {
                hr_maxdif = 15;
                min = 300;
            }
            else if (rr_mode == 6)
            {
                hr_maxdif = 7;
                min = 200;
            }
            else if (rr_mode == 7)
            {
                hr_maxdif = 14;
                min = 300;
            }
            else if (rr_mode == 8)
            {
                hr_maxdif = 10;
                min = 300;
            }

            double max = 1600;
            if (hr_maxdif_clean1 > 0)
                hr_maxdif = hr_maxdif_clean1;
            double s1 = max;
            max = 60000 / min;
            ch1.Max = max;
            min = 60000 / s1;
            ch1.Min = min;
            int v = 0;
            int count = 0;
            double hr_max = 200;
            double hr_min = 38;
            double sum = 0;
            int r = 0;
            // The mean for the retry decision uses values strictly between 38 and 200 bpm. Unlike
            // GetCleanRR, it averages the rates directly.
            for (int k = (int)startN; k < brN + startN; k++)
            {
                double v2 = ch[k];
                if (v2 > max || v2 < min)
                {
                    count++;
                }
                else
                {
                    if (v2 > hr_min && v2 < hr_max)
                    {
                        sum += v2;
                        r++;
                    }
                    if (k > 1 && k <= ch.Size - 2)
                    {
                        if (count == 0 && Math.Abs(v2 - ch[k - 1]) > hr_maxdif * 1.3 && ch[k - 1] <= max && ch[k - 1] >= min)
                        { count++; continue; }
                        if (count > 0 && Math.Abs(v2 - ch[k + 1]) > hr_maxdif * 1.3 && ch[k + 1] <= max && ch[k + 1] >= min)
                        { count++; continue; }
                    }

                    ch1[v] = v2;
                    count = 0;


                    v++;
                }
            }


            ch1.SetSize(v);



            // The smoothing pass works as in GetCleanRR but uses the bpm jump limit.
            for (int i = 0; i < ch1.Size - 2; i++)
            {
                if (Math.Abs(ch1[i] - ch1[i + 1]) > hr_maxdif)
                {
                    ch1[i + 1] = (ch1[i] + ch1[i + 2]) / 2;
                }
            }


            double hr_mean = 0;
            if (sum != 0 && r != 0)
                hr_mean = sum / (double)r;
            if (r > 16 && brN - v < brN / 3 && brN - v > brN / 10 && hr_mean > 30 && hr_mean < 55 && hr_maxdif_clean1 <= 0)
            {
                if (rr_mode == 1 || rr_mode == 2 || rr_mode == 5)
                {
                    return GetCleanHR(ch, ch1, rr_mode, startN, brN, 10);
                }
            }
            return ch1;
        }
        /// <summary>
        /// Builds a heart-rate channel from RR intervals. Mode 1 writes 60000 / interval per beat
        /// and skips zero intervals. Mode 2 resamples onto a time grid at the given frequency
        /// through DTCaTrend. Any other mode, or an empty resampling, returns null.
        /// </summary>
        public static DTChannel GetHRFromRR(DTChannel chRR, int mode = 1, long startN = 0, long brN = -1, double frequency=1)
        {
            if (chRR == null) return null;
            var hr = new DTChannel();
            hr.DoCopy1(chRR);
            hr.VLabel = "bpm";
            hr.ch_cattype = DTChCatType.HeartRate;
            hr.Min = 40;
            hr.Max = 200;
            if (mode == 1)
            {
                hr.XLabel = "nb";
                hr.ch_type1 = 1; // nb 
                if (brN == -1)
                    brN = chRR.Count;
                hr.initData(brN);

                for (var i = 0; i < brN; i++)
                {
                    if(chRR[startN + i, 0, 0, 0] != 0)
                        hr[i] = 60000 / chRR[startN + i, 0, 0, 0];
                }
            }
            else if (mode == 2)
            {
                hr.ch_type1 = 2;
                hr.XLabel = "s";
                hr.frequency = frequency;
                var dt = new DTCaTrend(null);
                int size = 0;
                double timeStart = -1;
                double timeEnd = -1;
                double time = 0;
                // Summing runs up to startN + brN (to the end with brN of −1), so timeStart is the
                // start time of beat startN and timeEnd the end time of the last beat, in ms.
                for (int i = 0; i < (brN == -1 ? chRR.Count : startN + brN); i++)
                {
                    if (timeStart < 0 && i >= startN)
                        timeStart = time;
                    time += chRR[i];
                    if (brN >= 0 && timeEnd < 0 && i >= startN + brN - 1)
                        timeEnd = time;
                }
                if (brN == -1)
                    timeEnd = time;
                // timeEnd becomes a duration, and both values are passed in seconds. For example,
                // 1000 ms beats with startN 2 and brN 3 give a start of 2 s and a duration of 3 s.
                timeEnd = timeEnd - timeStart;
                IList<double> d = dt.GetDataHRFromRR(chRR, timeStart / 1000, timeEnd / 1000, out size, frequency);
                if (d != null && d.Count > 0 && size > 0)
                {
                    hr.initData(d.Count);
                    for (var i = 0; i < d.Count; i++)
                    {
                        hr[i] = d[i];
                    }
                    return hr;
                }
            }
            return null;
        }
        /// <summary>
        /// Cleans a list the way GetCleanRR does and returns a new array. is_in_hr marks bpm input
        /// and is_out_hr asks for bpm output. Values are converted by 60000 / x only when the two
        /// units differ, and the limits are chosen in the output unit. keep_size turns off the
        /// neighbor-jump tests, but out-of-range values, including zeros, are still dropped.
        /// </summary>
        public static double[] GetCleanRR_Array(IList<double> ch, bool is_in_hr, bool is_out_hr, int rr_mode, long startN = 0, long brN = -1, bool keep_size = false)
        {
            if (brN < 0)
                brN = ch.Count;
            int min = 400;
            int rr_maxdif = 110;
            if (is_out_hr)
                rr_maxdif = 8;

            if (rr_mode == 2 || rr_mode == 5)
            {
                rr_maxdif = 135;
                if (is_out_hr)
                    rr_maxdif = 9;
                min = 300;
            }
            else if (rr_mode == 4)
            {
                rr_maxdif = 220;
                if (is_out_hr)
                    rr_maxdif = 15;
                min = 300;
            }
            else if (rr_mode == 6)
            {
                rr_maxdif = 100;
                if (is_out_hr)
                    rr_maxdif = 7;
                min = 200;
            }
            else if (rr_mode == 7)
            {
                rr_maxdif = 180;
                if (is_out_hr)
                    rr_maxdif = 14;
                min = 300;
            }
            else if (rr_mode == 8)
            {
                rr_maxdif = 150;
                if (is_out_hr)
                    rr_maxdif = 10;
                min = 300;
            }
            int max = 1600;
            // This uses integer arithmetic, so the 400 ms default becomes 150 bpm and 1600 ms
            // becomes 37 bpm, not the 37.5 that GetCleanHR uses.
            if (is_out_hr)
            {
                var s1 = max;
                max = 60000 / min;
                min = 60000 / s1;
            }
            int v = 0;
            int count = 0;
            double v2 = 0;
            double v1 = 0;
            double v3 = 0;
            // The first pass only counts the kept values to size the array. The second pass
            // repeats the same decisions to fill it, so the two loops must stay identical.
            for (int k = (int)startN; k < brN + startN; k++)
            {
                v2 = ch[k];
                if (v2 != 0)
                {
                    if (is_in_hr && !is_out_hr)
                    {
                        v2 = 60000d / v2;
                    }
                    else if (!is_in_hr & is_out_hr)
                    {
                        v2 = 60000d / v2;
                    }
                }
                if (v2 > max || v2 < min)
                {
                    count++;
                }
                else
                {
                    if (k > 1 && k <= ch.Count - 2)
                    {
                        v1 = ch[k - 1];
                        if (v1 != 0)
                        {
                            if (is_in_hr && !is_out_hr)
                            {
                                v1 = 60000d / v1;
                            }
                            else if (!is_in_hr & is_out_hr)
                            {
                                v1 = 60000d / v1;
                            }
                        }
                        v3 = ch[k + 1];
                        if (v3 != 0)
                        {
                            if (is_in_hr && !is_out_hr)
                            {
                                v3 = 60000d / v3;
                            }
                            else if (!is_in_hr & is_out_hr)
                            {
                                v3 = 60000d / v3;
                            }
                        }
                        if (!keep_size)
                        {
                            if (count == 0 && Math.Abs(v2 - v1) > rr_maxdif * 1.3 && v1 <= max && v1 >= min)
                            { count++; continue; }
                            if (count > 0 && Math.Abs(v2 - v3) > rr_maxdif * 1.3 && v3 <= max && v3 >= min)
                            { count++; continue; }
                        }
                    }

                    count = 0;
                    v++;
                }
            }
            var ch1 = new double[v];
            v = 0;
            count = 0;
            v2 = 0;
            v1 = 0;
            v3 = 0;
            for (int k = (int)startN; k < brN + startN; k++)
            {
                v2 = ch[k];
                if (v2 != 0)
                {
                    if (is_in_hr && !is_out_hr)
                    {
                        v2 = 60000d / v2;
                    }
                    else if (!is_in_hr & is_out_hr)
                    {
                        v2 = 60000d / v2;
                    }
                }
                if (v2 > max || v2 < min)
                {
                    count++;
                }
                else
                {
                    if (k > 1 && k <= ch.Count - 2)
                    {
                        v1 = ch[k - 1];
                        if (v1 != 0)
                        {
                            if (is_in_hr && !is_out_hr)
                            {
                                v1 = 60000d / v1;
                            }
                            else if (!is_in_hr & is_out_hr)
                            {
                                v1 = 60000d / v1;
                            }
                        }
                        v3 = ch[k + 1];
                        if (v3 != 0)
                        {
                            if (is_in_hr && !is_out_hr)
                            {
                                v3 = 60000d / v3;
                            }
                            else if (!is_in_hr & is_out_hr)
                            {
                                v3 = 60000d / v3;
                            }
                        }
                        if (!keep_size)
                        {
                            if (count == 0 && Math.Abs(v2 - v1) > rr_maxdif * 1.3 && v1 <= max && v1 >= min)
                            { count++; continue; }
                            if (count > 0 && Math.Abs(v2 - v3) > rr_maxdif * 1.3 && v3 <= max && v3 >= min)
                            { count++; continue; }
                        }
                    }

                    ch1[v] = v2;
                    count = 0;
                    v++;
                }
            }
            // The smoothing works as in GetCleanRR, with rr_maxdif in the output unit.
            for (int i = 0; i < ch1.Length - 2; i++)
            {
                if (Math.Abs(ch1[i] - ch1[i + 1]) > rr_maxdif)
                {
                    ch1[i + 1] = (ch1[i] + ch1[i + 2]) / 2;
                }
            }

            return ch1;
        }
        /// <summary>
        /// For each input channel, a new channel is appended to sRR, after any channels it already
        /// holds. Null input channels still get an empty channel, so positions stay aligned with
        /// sig when sRR starts empty.
        /// </summary>
        public static DTSignal GetRR(DTSignal sig, DTSignal sRR = null, int rr_mode = 1)
        {
            if (sig == null)
                return null;
            if (sRR == null)
                sRR = new DTSignal();
            sRR.patientinfo = sig.patientinfo;
            sRR.measurementinfo = sig.measurementinfo;
            sRR.signalinfo = sig.signalinfo;
            for (var b = 0; b < sig.GetChannelCount(); b++)
            {
                var dtc = sig.GetChannel(b);
                var dtc1 = new DTChannel();
                sRR.AddChannel(dtc1, false);
                if (dtc != null)
                {
                    DTCaHRV.GetRR(dtc, dtc1, rr_mode, 0, dtc.Size);
                }
            }
            return sRR;
        }
        public static DTChannel GetRR(DTChannel ch, DTChannel chRR, int rr_mode)
        {
            return GetRR(ch, chRR, rr_mode, 0, -1);
        }
        /// <summary>
        /// Writes an RR-style series for the window into chRR. ECG and pulse signals go through
        /// beat detection, RR channels are sliced, heart rate is converted to milliseconds, and the
        /// listed sensor types are reduced to one sample per frequency period. Other types leave
        /// chRR empty with RR metadata. brN of -1 means the whole channel, and the method returns
        /// null when the license check fails.
        /// </summary>
        public static DTChannel GetRR(DTChannel ch, DTChannel chRR, int rr_mode, long startN, long brN)
        {
            if (!DTProc.Check())
                return null; // FEL Licens
            if (brN == -1)
                brN = ch.Size;
            if (ch.ch_cattype == DTChCatType.ECG || ch.ch_cattype == DTChCatType.PL)
            {
                var chEcg = new DTChannel();
                chEcg.DoCopy1(ch);
                if (!(chEcg.data is DTChannelData1DByte))
                    chEcg.data = new DTChannelData1DByte();
                chEcg.DataType = DSDataType.Byte;
                chEcg.ch_cattype = ch.ch_cattype;
                chEcg.frequency = ch.frequency;
                // The offset settings are copied only when the window starts at 0.
                if (startN == 0)
                {
                    chEcg.data.SetOffset(ch.data.offset);
                    chEcg.data.offset_enable = ch.data.offset_enable;
                }
                if (ch != null)
                    if (ch.data?.EnableEmptyChunks == true)
                    {
                        chEcg.data_chunk_size = ch.data_chunk_size;
                        chEcg.data.EnableEmptyChunks = true;
                        chEcg.data.DataChunkSize = chEcg.data_chunk_size;
                    }
                chEcg.XStep = ch.XStep;
                chEcg.VStep = ch.VStep;
                chEcg.XStart = ch.XStart;
                chEcg.VStart = ch.VStart;
                chEcg.SetInvalidValue(0, 0, 0);
                // The marker channel is sized to cover the end of the window. Sizes above 720000
                // use the buffered initialisation.
                if (ch.GetSize() != chEcg.GetSize())
                {
                    if (startN + brN > 720000)
                        chEcg.initDataWithBuffer(ch.GetBufferSize(), startN + brN);
                    else
                        chEcg.initData(startN + brN);
                }
                var settings = DTUtilsStatic.GetQRSSettings(rr_mode, null, 1);
                if (ch.ch_cattype == DTChCatType.PL)
                    settings.rr_ppg_detection_mode = (int)MivoNexContext.Global.GetPropInt("REGKEY", "", "rr_ppg_detection_mode_hrv", (long)4);
                // The detector fills chEcg with marker values up to startN + brN. For pulse
                // channels, the detection mode comes from a global property with a default of 4.
                DTMainMath.AutoDetectRRfromSignal(ch, chEcg, settings, startN, startN + brN);
                chRR.initData(5000);
                chRR.ch_cattype = DTChCatType.RR;
                if (ch.ch_cattype == DTChCatType.PL)
                    chRR.ch_cattype = DTChCatType.RR1;
                chRR.DataType = DSDataType.UInt16;
                chRR.frequency = 1;
                chRR.status = 0;
                chRR.XStart = 0;
                chRR.XStep = 1;
                chRR.VStart = 0;
                chRR.VStep = 1;
                chRR.XLabel = "nb";
                chRR.VLabel = "ms";
                chRR.Min = 0;
                chRR.Max = 5000;
                var count = 0;
                var last = 0;
                // Each marker sample equal to 11 closes an interval of (k − last) × 1000 /
                // frequency ms. For example, at 250 Hz, markers at 100 and 300 give 800 ms. The
                // first interval is measured from the window start. The buffer grows by 1000
                // whenever fewer than 100 free slots remain and is trimmed at the end.
                for (int k = 0; k < brN; k++)
                {
                    if (chRR.Size < count + 100)
                        chRR.SetSize(count + 1000);
                    if (chEcg[startN + k, 0, 0, 0] == 11)
                    {
                        chRR[count] = (k - last) * 1000 / chEcg.frequency;
                        last = k;
                        count++;
                    }
                }
                chRR.SetSize(count);
            }
            else if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
            {
                chRR.DoCopy(ch, 0, -1, -1);
                chRR.SetSize(brN);
                for (int k = 0; k < chRR.Size; k++)
                {
                    chRR[k] = ch[startN + k, 0, 0, 0];
                }
            }
            else if (ch.ch_cattype == DTChCatType.HeartRate)
            {
                chRR.DoCopy1(ch);
                chRR.DataType = DSDataType.UInt16;
                chRR.SetSize(brN);
                chRR.ch_cattype = DTChCatType.RR;
                chRR.VLabel = "ms";
                chRR.Min = 0;
                chRR.Max = 5000;

                for (int k = 0; k < chRR.Size; k++)
                {
                    // 60000 / bpm gives milliseconds, so 75 bpm becomes 800. Zeros stay 0.
                    var v = ch[startN + k, 0, 0, 0];
                    if (v != 0)
                        v = 60000d / v;
                    chRR[k] = v;
                }

            }
            else if (ch.ch_cattype == DTChCatType.Events || ch.ch_cattype == DTChCatType.SPO2
                || ch.ch_cattype == DTChCatType.Temperature || ch.ch_cattype == DTChCatType.Speed
                || ch.ch_cattype == DTChCatType.Force || ch.ch_cattype == DTChCatType.Direction
                || ch.ch_cattype == DTChCatType.BloodPressure
                || ch.ch_cattype == DTChCatType.Altitude || ch.ch_cattype == DTChCatType.Power
                || ch.ch_cattype == DTChCatType.Cadence
                || ch.ch_cattype == DTChCatType.GPSLocation
                || ch.ch_cattype == DTChCatType.Voltage)
            {
                if (ch.frequency > 1)
                {
                    int mode1 = 1;
                    if (ch.ch_cattype == DTChCatType.Events)
                        mode1 = 2;
                    if (ch.ch_cattype == DTChCatType.Direction)
                        mode1 = 3;

                    chRR.DoCopy(ch, 0, -1, -1);
                    chRR.initData((int)(brN / ch.frequency));
                    chRR.frequency = 1;
                    // Sample i goes to slot i / frequency. Plain channels keep the last sample of
                    // each slot, Events keep the last positive one, and Direction adds each sample
                    // to the slot. For example, at 4 Hz with brN 10 there are 2 slots, and samples
                    // 8 and 9 are dropped.
                    for (var i = 0; i < brN; i++)
                    {
                        if ((int)(i / ch.frequency) < chRR.Size)
                        {
                            if (mode1 == 1)
                                chRR[(int)(i / ch.frequency)] = ch[startN + i, 0, 0, 0];
                            if (mode1 == 2 && ch[startN + i, 0, 0, 0] > 0)
                                chRR[(int)(i / ch.frequency)] = ch[startN + i, 0, 0, 0];
                            if (mode1 == 3)
                                chRR[(int)(i / ch.frequency)] = ch[startN + i, 0, 0, 0] + chRR[(int)(i / ch.frequency)];
                        }
                    }
                }
                else
                {
                    chRR.DoCopy(ch, 0, -1, -1);
                    chRR.SetSize(brN);
                    for (int k = 0; k < chRR.Size; k++)
                    {
                        chRR[k] = ch[startN + k, 0, 0, 0];
                    }
                }
            }
            else
            {
                chRR.initData(0);
                chRR.ch_cattype = DTChCatType.RR;
                chRR.DataType = DSDataType.UInt16;
                chRR.frequency = 1;
                chRR.status = 0;
                chRR.XStart = 0;
                chRR.XStep = 1;
                chRR.VStart = 0;
                chRR.VStep = 1;
                chRR.XLabel = "nb";
                chRR.VLabel = "ms";
                chRR.Min = 0;
                chRR.Max = 5000;
            }
            return chRR;
        }
        /// <summary>
        /// Starts from the cached settings mode, or 1 when nothing is cached, and replaces it
        /// according to the result type. Types that are not listed keep the starting value.
        /// </summary>
        public int GetQRSDetectionMode(DTDOHRVResultBase res)
        {
            var mode1 = 1;
            if (this.QRSSettings != null)
                mode1 = QRSSettings.mode;
            if (res.type == DTDOResultType.DTDOPhysicalActivityResult || res.type == DTDOResultType.DTDOTrainingAssessmentSquat15Result || res.type == DTDOResultType.DTDOTrainingAssessmentSquat40Result || res.type == DTDOResultType.DTDOExerciseReserveResult)
            {
                mode1 = 2;
            }
            else if (res.type == DTDOResultType.DTDOHRVActivityResult || res.type == DTDOResultType.DTDOVitalSignResult)
            {
                mode1 = 5;
            }
            else if (res.type == DTDOResultType.DTDOSleepResult)
            {
                mode1 = 3;
            }
            else if (res.type == DTDOResultType.DTDOECGResult)
            {
                mode1 = 4;
            }
            else if (res.type == DTDOResultType.DTDOQTHRVResult)
            {
                mode1 = 6;
            }
            else if (res.type == DTDOResultType.DTDOHRVBiofeedbackResult || res.type == DTDOResultType.DTDOHRVBiofeedbackResultBase)
            {
                mode1 = 7;
            }
            else if (res.type == DTDOResultType.DTDOArterialVascularResult || res.type == DTDOResultType.DTDOBeatToBeatResultBase || res.type == DTDOResultType.DTDOBeatToBeatTrendResult || res.type == DTDOResultType.DTDODopplerResult || res.type == DTDOResultType.DTDONeuroReactionResult)
            {
                mode1 = 7;
            }
            else if (res.type == DTDOResultType.DTDOVitalityResult || res.type == DTDOResultType.DTDOANSDeepBreathingResult || res.type == DTDOResultType.DTDOANSValsalvaResult || res.type == DTDOResultType.DTDOANSStandingResult || res.type == DTDOResultType.DTDOTrainingAssessmentResult)
            {
                mode1 = 8;
            }
            return mode1;
        }
        public long ProcessRR(DTChannel channel, long startN, long brN, int rr_mode = 0)
        {
            if (!DTProc.Check())
                return -100; // FEL Licens

            DTDOHRVResultBase result = (DTDOHRVResultBase)GetResult();
            DTChannel chRR = channel;
            long start1 = startN;
            if (start1 > chRR.Size - 2)
                start1 = chRR.Size - 2;
            if (start1 < 0)
                start1 = 0;
            long brN1 = brN;
            if (brN1 == -1 || brN1 > chRR.Size)
                brN1 = chRR.Size;
            if (start1 + brN1 > chRR.Size)
                brN1 = chRR.Size - start1;
            if (brN1 <= 0)
                brN1 = 1;   
            // When no mode is given, it comes from the result type. GetQRSSettings applies it only
            // if no settings are cached yet.
            if (rr_mode <= 0)
                rr_mode = GetQRSDetectionMode(result);
            DTQRSSettings settings = GetQRSSettings(rr_mode);

            DTChannel chNew = null;
            // ECG, pulse and heart-rate input is converted first. The series needs at least 12
            // beats, and at least 30 unless the result type is DTDOHRVActivityResult. After that
            // the window is the whole new channel.
            if (channel.ch_cattype == DTChCatType.ECG || channel.ch_cattype == DTChCatType.PL || channel.ch_cattype == DTChCatType.HeartRate)
            {
                chNew = new DTChannel();
                chNew = DTCaHRV.GetRR(chRR, chNew, rr_mode, start1, brN1);
                if (chNew == null || chNew.Size < 12 || (chNew.Size < 30 && result.type != DTDOResultType.DTDOHRVActivityResult))
                {
                    SetError(1, "Data size is too short (" + chNew.Size + ").");
                    return -1;
                }
                chRR = chNew;
                start1 = 0;
                brN1 = chNew.Size;
            }

            // The tachogram keeps the uncleaned window.
            result.tachoSize = brN1;
            if (result is DTDOHRVResultBase1)
            {
                DTDOHRVResultBase1 result1 = (DTDOHRVResultBase1)GetResult();
                result1.tacho = new int[result.tachoSize];
                for (int k = 0; k < brN1; k++)
                {
                    result1.tacho[k] = (int)chRR[start1 + k, 0, 0, 0];
                }
            }
            // ProcessTacho can only fail here through the license check.
            if (ProcessTacho(chRR, start1, brN1) <= 0)
            {
                SetError(2, "Can not process HRV results.");
                return -2;
            }
            var chRR1 = new DTChannel((int)brN1);
            DTCaHRV.GetCleanRR(chRR, chRR1, rr_mode, start1, brN1);
            var is_error = 0;

            // The artifact limit depends on the cached settings mode, which can differ from
            // rr_mode. Modes 2 to 7 allow two thirds of the beats to be removed, mode 8 a seventh,
            // and any other mode an eighth. For example, with 120 beats in mode 1, removing 16
            // gives error 3.
            if (chRR1 == null)
            {
                is_error = 1;
            }
            else if (settings.mode == 2 || settings.mode == 3 || settings.mode == 4 || settings.mode == 5 || settings.mode == 6 || settings.mode == 7)
            {
                if (brN1 - chRR1.Size > brN1 * 2 / 3)
                    is_error = 1;
            }
            else if (settings.mode == 8)
            {
                if (brN1 - chRR1.Size > brN1 / 7)
                    is_error = 1;
            }
            else
            {
                if (brN1 - chRR1.Size > brN1 / 8)
                    is_error = 1;
            }

            if (is_error == 1)
            {
                SetError(3, "Too Many Artifacts or Extrasystoles (" + (brN1 - chRR1.Size) + " - " + (int)((brN1 - chRR1.Size) * 100 / brN1) + " %).");
                return -3;
            }
            if (chRR1 == null || chRR1.Size < 12 || (chRR1.Size < 30 && result.type != DTDOResultType.DTDOHRVActivityResult))
            {
                SetError(4, "Data size is too short (" + brN1 + " - " + chRR1.Size + ").");
                return -4;
            }
            // The remaining steps run on the cleaned series from index 0.
            start1 = 0;
            brN1 = chRR1.Size;

            if (ProcessTDomain(chRR1, start1, brN1) <= 0)
            {
                SetError(5, "Can not process HRV time domain parameters.");
                return -5;
            }
            if (process_mode != 3 && ProcessFDomain(chRR1, start1, brN1) <= 0)
            {
                SetError(6, "Can not process HRV frequency domain parameters.");
                return -6;
            }

            // status is set only after every step has succeeded.
            result.status = 1;
            return 1;
        }

        /// <summary>
        /// Clears the error and runs ProcessRR synchronously, without an await, with rr_mode 0, so
        /// the mode comes from the result type.
        /// </summary>
        public virtual async Task<long> ProcessAsync(DTChannel channel, long startN, long brN)
        {
            if (!DTProc.Check())
                return -100; // FEL Licens

            SetError(0, "");
            return ProcessRR(channel, startN, brN);
        }
        public virtual async Task<long> ProcessAsync(DTSignal signal, long channel, long startN, long brN)
        {
            SetError(0, "");
            DTDOHRVResultBase result = (DTDOHRVResultBase)GetResult();
            // The age group is age / 5, clamped to 0..19; for example, age 47 gives 9 and any age
            // from 95 up gives 19. The channel is then picked by index, and the license check
            // happens in the inner overload.
            result.AgeGrup = signal.patientinfo.age / 5;
            if (result.AgeGrup < 0)
                result.AgeGrup = 0;
            if (result.AgeGrup > 19)
                result.AgeGrup = 19;
            result.age = signal.patientinfo.age;
            result.sex = signal.patientinfo.sex;
            test = signal.test;
            test1 = signal.test1;
            test2 = signal.test2;
            DTChannel chRR = signal.GetChannel((int)channel);
            return await ProcessAsync(chRR, startN, brN);
        }
    }
}

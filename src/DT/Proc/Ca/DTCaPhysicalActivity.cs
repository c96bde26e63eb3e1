/*
 * Turns a record of beat-to-beat intervals into a per-second heart rate and, from it, exertion,
 * energy, fat and carbohydrate share, variability and activity results, plus GPS speed, altitude
 * and distance totals, all written into one DTDOPhysicalActivityResult. The signal overload of
 * ProcessAsync copies the subject profile from the signal's patient info, runs ProcessGPSTracking,
 * then hands the chosen channel to the channel overload. That overload calls the inherited
 * ProcessRR, derives resting and peak pulse from the intervals, builds data_hr at one value per
 * second and smooths it into a local series. It feeds that series through GetVO2maxP, GetEPOC,
 * GetEnergy1, GetFat and GetCarbohydrates to fill 10 s and 15 s block arrays, then sums them into
 * totals and levels. The result object from GetResult is the shared state: profile fields must be
 * set before the channel pass, and later steps read arrays that earlier steps wrote, so the order
 * of steps matters.
 */
using System;
using System.Threading.Tasks;


using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Misc;
using GALRALIX.Lib.BS;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
namespace GALRALIX.DT.Proc.Ca
{
    /// <summary>
    /// Extends DTCaHRV and relies on its ProcessRR, QRSSettings, process_mode, SetError and
    /// GetResult; both processing paths cast the object from GetResult to
    /// DTDOPhysicalActivityResult.
    /// </summary>
    public class DTCaPhysicalActivity : DTCaHRV
    {
        /// <summary>
        /// EPOC carried in from a previous segment; the channel pass starts its EPOC chain from it,
        /// treating values above 400 or below 0 as 0.
        /// </summary>
        public double baseEPOC = 0;
        /// <summary>
        /// Seconds already elapsed before this segment; added to each 10 s block's end time when
        /// calling GetEPOC.
        /// </summary>
        public int baseTime = 0;
        /// <summary>
        /// When process_mode is 2 and this is positive, a record length in seconds that lands just
        /// past it is cut back to it; see process_fixtime_range.
        /// </summary>
        public int process_fixtime_last = 0;
        /// <summary>
        /// Width in seconds of the window above process_fixtime_last within which the record length
        /// is snapped back.
        /// </summary>
        public int process_fixtime_range = 100;
        #region Constructors
        public DTCaPhysicalActivity(IDSContext c): base(c)
        {
        }
        public DTCaPhysicalActivity(IDSContext c, DTDOPhysicalActivityResult r) : base(c, r)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Builds the QRS settings once and caches them in QRSSettings; later calls return the
        /// cached object whatever rr_mode_default they pass.
        /// </summary>
        public override DTQRSSettings GetQRSSettings(int rr_mode_default = 0)
        {
            if (QRSSettings == null)
            {
                // A mode of 0 means not chosen and becomes 2.
                if (rr_mode_default == 0) rr_mode_default = 2;
                QRSSettings = DTUtilsStatic.GetQRSSettings(rr_mode_default, null, 1);
            }
            return QRSSettings;
        }
        /// <summary>
        /// Channel pass: expects the subject profile on the result to be set already, as the signal
        /// overload does, and returns 1 on success, -100 when DTProc.Check fails and -2 when
        /// ProcessRR yields nothing. Every step works on the same result object r; the intervals in
        /// r.tacho are in milliseconds, as the 60000 / rr conversions show.
        /// </summary>
        public async override Task<long> ProcessAsync(DTChannel channel, long startN, long brN)
        {
            int i, j;
            if (!DTProc.Check()) return -100;
            DTDOPhysicalActivityResult r = (DTDOPhysicalActivityResult)GetResult();
            DTChannel ch = channel;
            SetError(0);
            DTQRSSettings qs = GetQRSSettings(0);
            int rr, rr_pre, kkn, kkna, ii, iia;
            double dd, dpa;
            long n = startN;
            if (n > ch.Size - 2) n = (int)ch.Size - 2;
            if (n < 0) n = 0;
            long b = brN;
            if (b > ch.Size) b = ch.Size;
            if (n + b > ch.Size) b = ch.Size - n;
            if (b < 0) b = ch.Size;
            if (b <= 0) b = 1;

            // The steps below read r.tacho, r.tachoSize, r.rrnb and r.time after this call; a
            // non-positive return aborts, and the generic message is set only when no error text
            // exists yet.
            if (ProcessRR(ch, startN, brN) <= 0)
            {
                if (SError == null || SError == "") SetError(2, "Can not process HRV parameters.");
                return -2;
            }
            // Beat count: tachoSize when positive, otherwise rrnb.
            long size = r.tachoSize;
            if (size <= 0) size = r.rrnb;
            // Trims trailing intervals outside [rr_min_hrv, 2000) ms, walking back from the last
            // beat and subtracting each dropped one from r.time so the duration matches the kept
            // beats; it stops at the first valid interval and never trims below 31 beats.
            for (long k = size - 1; k > 30; k--)
            {
                rr = r.tacho[k];
                if (rr >= qs.rr_min_hrv && rr < 2000) break;
                size--;
                r.time -= rr;
            }
            // Snap step: with process_fixtime_last 600 and range 100, a time of 650000 ms is 650
            // s, inside (600, 700), so r.time becomes 600000; 720 s is left as is.
            if (process_mode == 2 && process_fixtime_last> 0)
            {
                dpa = ((double)r.time) / 1000.0;
                if (dpa > process_fixtime_last && dpa < (process_fixtime_last + process_fixtime_range))
                {
                    r.time = process_fixtime_last * 1000;
                }
            }
            rr = 0;
            kkn = 0;
            kkna = 0;
            // ii starts at the lower limit and only grows, iia starts at the upper limit and only
            // shrinks, so with no qualifying beat they keep the limits.
            ii = qs.rr_min_hrv;
            iia = qs.rr_max_hrv;
            // Scans beats 2 to size-3 so each has two neighbours on each side. The first test
            // collects steady beats with intervals longer than 780 ms, all five steps within 50
            // ms, for the resting rate; the second collects any steady beat within the HRV limits
            // to find the shortest (iia) and longest (ii) interval.
            for (i = 2; i < size - 2; i++)
            {
                if (r.tacho[i] > 780 && r.tacho[i] < qs.rr_max_hrv
                    && r.tacho[i - 1] > 780 && Math.Abs(r.tacho[i - 1] - r.tacho[i]) < 50
                    && r.tacho[i - 2] > 780 && Math.Abs(r.tacho[i - 2] - r.tacho[i - 1]) < 50
                    && r.tacho[i + 1] > 780 && Math.Abs(r.tacho[i] - r.tacho[i + 1]) < 50
                    && r.tacho[i + 2] > 780 && Math.Abs(r.tacho[i + 1] - r.tacho[i + 2]) < 50)
                {
                    rr += r.tacho[i];
                    kkna++;
                }
                if (r.tacho[i] > qs.rr_min_hrv && r.tacho[i] < qs.rr_max_hrv
                    && Math.Abs(r.tacho[i - 1] - r.tacho[i]) < 50
                    && Math.Abs(r.tacho[i - 2] - r.tacho[i - 1]) < 50
                    && Math.Abs(r.tacho[i] - r.tacho[i + 1]) < 50
                    && Math.Abs(r.tacho[i + 1] - r.tacho[i + 2]) < 50)
                {
                    if (r.tacho[i] > ii) ii = r.tacho[i];
                    if (r.tacho[i] < iia) iia = r.tacho[i];
                    kkn++;
                }
            }
            // A profile resting rate outside 45..80 is replaced with 65; the measured value on the
            // next line overrides it whenever any steady slow beat was found.
            if (r.HRrest < 45 || r.HRrest > 80) r.HRrest = 65;
            // Mean of the steady slow intervals in integer division: 10 beats summing 9000 ms give
            // 900 ms, and 60000 / 900 gives 66.
            if (kkna > 0) r.HRrest = (double)(60000 / (rr / kkna));
            if (kkn > 0)
            {
                // The shortest steady interval gives the highest pulse and the longest the lowest;
                // iia of 400 ms gives puMax 150.
                if (iia != 0) r.puMax = (double)(60000 / iia);
                if (ii != 0) r.puMin = (double)(60000 / ii);
            }

            // Out-of-range profile values fall back to defaults: height 175, weight 80, age 35,
            // training level 4.
            if (r.height < 100 || r.height > 250) r.height = 175;
            if (r.weight < 30 || r.weight > 250) r.weight = 80;
            if (r.age < 10 || r.age > 100) r.age = 35;
            if (r.traininglevel <= 1) r.traininglevel = 4;
            if (r.traininglevel > 10) r.traininglevel = 4;

            // A profile maximum under 120 counts as unset and is estimated from age and training.
            if (r.HRmax < 120) r.HRmax = GetHRmax(r.age, r.sex, r.traininglevel, (int)r.weight, (int)r.height);
            // An observed pulse above that maximum raises HRmax, so %HRmax stays at 100 or
            // below for measured beats.
            if (r.HRmax < r.puMax) r.HRmax = r.puMax;
            // Heart-rate reserve; the same difference reappears as the denominator of the
            // percentage given to GetEnergy1.
            r.HRR = r.HRmax - r.HRrest;

            // Weight is already within 30..250 here, so this only replaces weights above 200, with
            // 65.
            if (r.weight < 20 || r.weight > 200) r.weight = 65;
            

            // Per-second heart rate: kkn and kkna are the elapsed milliseconds at the start and
            // end of the current beat, rr_pre is the last accepted interval and dpa a running mean
            // seeded at 700 ms.
            kkn = 0;
            kkna = 0;
            rr_pre = 700;
            dpa = 700;
            // data_hr gets one slot per whole second of r.time; an array of the right length is
            // kept, otherwise a fresh zeroed one is made.
            if (r.data_hr == null || r.data_hr.Length != (int)(r.time / 1000))
            {
                r.data_hr = null;
                r.data_hr = new double[(int)(r.time / 1000)];
            }
            for (i = 0; i < size; i++)
            {
                rr = r.tacho[i];
                kkna += rr;
                // Intervals outside the HRV limits become 0, and a 0 writes 0 into the seconds
                // that beat covers.
                if (rr > qs.rr_max_hrv || rr < qs.rr_min_hrv) rr = 0;
                if (rr > 0 && i > 0 && i < size-1)
                {
                    // An interval jumping more than rr_maxdif_hrv from either neighbour is
                    // replaced by the last accepted interval.
                    if (Math.Abs(r.tacho[i - 1] - r.tacho[i]) > qs.rr_maxdif_hrv || Math.Abs(r.tacho[i] - r.tacho[i + 1]) > qs.rr_maxdif_hrv)
                        rr = rr_pre;
                }
                if (rr > 0)
                {
                    // Running mean that gives the new value a weight of 1/16: dpa 700 and rr 860
                    // give (10500 + 860) / 16 = 710.
                    dpa = (dpa * 15 + rr) / 16.0;
                }
                // A raw interval longer than that mean by more than rr_min_hrv is also replaced by
                // the last accepted one.
                if (rr > 0 && i > 0 && r.tacho[i] - dpa > qs.rr_min_hrv) rr = rr_pre;
                // Writes every second whose end falls inside this beat: a beat from 1800 to 2700
                // ms covers second 1 only, and an rr of 900 gives 66.7 bpm. A second already
                // holding a rate is averaged with the new one.
                for (j = (int)kkn / 1000; j < kkna / 1000; j++)
                {
                    // Keeps writes inside data_hr, since the summed beats can run past the
                    // truncated count of seconds.
                    if (r.data_hr.Length > j)
                    {
                        if (rr > 0 && j < r.time / 1000.0)
                        {
                            if (r.data_hr[j] == 0) r.data_hr[j] = 60000.0 / (double)rr;
                            else r.data_hr[j] = (r.data_hr[j] + 60000.0 / rr) / 2.0;
                        }
                        else r.data_hr[j] = 0;
                    }
                }
                if (rr > 0 && kkn == kkna && (int)kkn / 1000 < r.time / 1000.0)
                {
                    if (r.data_hr[kkn / 1000] == 0) r.data_hr[kkn / 1000] = 60000.0 / (double)rr;
                    else r.data_hr[(int)kkn / 1000] = (r.data_hr[(int)kkn / 1000] + 60000.0 / rr) / 2.0;
                }
                // Only positive intervals become the fallback for later beats.
                if (rr > 0) rr_pre = rr;
                kkn = kkna;
            }

            // Process mode 3 drops the interval list once the per-second series exists.
            if (process_mode == 3) r.tacho = null;
            // Smoothing
            double[] d = null;
            if (d == null || d.Length != r.data_hr.Length)
            {
                d = null;
                d = new double[r.data_hr.Length];
            }
            // d is the working copy that feeds every formula below; data_hr keeps the unsmoothed
            // rates.
            for (i = 0; i < r.data_hr.Length; i++) d[i] = r.data_hr[i];
            kkn = 90;
            // Rates outside 40..200 bpm are cleared in data_hr and filled in d with the last valid
            // rate, or with 90 before any valid one.
            for (i = 0; i < r.data_hr.Length; i++)
            {
                if (r.data_hr[i] > 40 && r.data_hr[i] < 200) kkn = (int)r.data_hr[i];
                else
                {
                    r.data_hr[i] = 0;
                    d[i] = kkn;
                }
            }                
            // The number of smoothing passes grows with length, one per 250 s plus one and at most
            // 4, so 600000 ms gives 3. Each pass runs a trailing and then a leading 3-point mean
            // in place, so each point already mixes in values smoothed just before it.
            kkn = (int)r.time / 250000 + 1;
            if (kkn > 4) kkn = 4;
            for (j = 0; j < kkn; j++)
            {
                for (i = 2; i < d.Length; i++) d[i] = (d[i - 2] + d[i - 1] + d[i]) / 3.0;
                for (i = 0; i < d.Length - 2; i++) d[i] = (d[i] + d[i + 1] + d[i + 2]) / 3.0;
            }


            // EPOC chain: dpa holds the previous block's EPOC, seeded from baseEPOC.
            dd = 0;
            dpa = baseEPOC;
            if (dpa > 400) dpa = 0;
            if (dpa < 0) dpa = 0;
            // One EPOC value and one training class per full 10 s block; trailing seconds that do
            // not fill a block get neither.
            r.data_epoc = new double[r.data_hr.Length / 10];
            r.data_training = new int[r.data_hr.Length / 10];
            double mVO2maxP;
            for (i = 0; i < r.data_hr.Length / 10; i++)
            {
                rr = 0;
                // Integer mean of the block's smoothed rate; with HRmax 185, 148 bpm is 80 % of
                // HRmax, which GetVO2maxP turns into 67.2 %.
                for(j = 0; j < 10; j++) rr += (int)d[i * 10 + j];
                rr = rr / 10;
                mVO2maxP = GetVO2maxP(rr * 100 / r.HRmax);
                // The block's end time, counted on from baseTime, sets how far GetEPOC searches
                // along its curve.
                dd = GetEPOC(dpa, mVO2maxP, baseTime + i * 10 + 10);
                r.data_epoc[i] = dd;

                r.data_training[i] = 0;
               
                // Class 0 up to 30 %, class 4 above 75 %; in between, a falling EPOC gives 1,
                // otherwise 2 up to 50 % and 3 above.
                if (mVO2maxP <= 30) r.data_training[i] = 0;
                else if (mVO2maxP > 75) r.data_training[i] = 4;
                else if (dpa > dd) r.data_training[i] = 1;
                else if (mVO2maxP <= 50) r.data_training[i] = 2;
                else if (mVO2maxP <= 75) r.data_training[i] = 3;
                // The current block's EPOC becomes the previous one for the next block and its
                // class-1 test.
                dpa = dd;
            }
            if (r.data_energy == null || r.data_energy.Length != r.data_hr.Length)
            {
                r.data_energy = null;
                r.data_energy = new double[r.data_hr.Length];
            }
            for (i = 0; i < r.data_hr.Length; i++)
            {
                // 60 times GetEnergy1 of the percentage of heart-rate reserve; summing one such
                // value per second and dividing by 3600 later gives the total in GetEnergy1's
                // per-minute units.
                r.data_energy[i] = 60 * GetEnergy1(r.age, r.sex, r.traininglevel, r.weight, (((double)d[i] - r.HRrest) * 100 / (r.HRmax - r.HRrest)));
                // From the third block on, in a class-1 block with EPOC above 50, the value is
                // scaled by 10 / (EPOC drop + 12): a drop from 80 to 70 gives 10 / 22 = 0.45.
                // Class 1 means EPOC fell, so the factor stays under 1.
                if (i / 10 > 1 && r.data_training.Length > i / 10 && r.data_training[i / 10] == 1 && r.data_epoc[i / 10] > 50)
                {
                    dd = 10.0 / (r.data_epoc[i / 10 - 1] - r.data_epoc[i / 10] + 12.0);
                    if (dd > 1) dd = 1;
                    r.data_energy[i] = r.data_energy[i] * dd;
                }
            }
            if (r.data_vo2max == null || r.data_vo2max.Length != r.data_hr.Length)
            {
                r.data_vo2max = null;
                r.data_vo2max = new double[r.data_hr.Length];
            }
            for (i = 0; i < r.data_hr.Length; i++)
            {
                // Per-second percentage of VO2max from the smoothed rate, damped in recovery
                // blocks by the same factor as the energy.
                r.data_vo2max[i] = GetVO2maxP(d[i] * 100 / r.HRmax);
                if (i / 10 > 1 && r.data_training.Length > i / 10 && r.data_training[i / 10] == 1 && r.data_epoc[i / 10] > 50)
                {
                    dd = 10.0 / (r.data_epoc[i / 10 - 1] - r.data_epoc[i / 10] + 12.0);
                    if (dd > 1) dd = 1;
                    r.data_vo2max[i] = r.data_vo2max[i] * dd;
                }
            }
            r.Energy_Fats = 0;
            r.Energy_Carbohydrates = 0;
            // data_weight holds GetFat's share for each second; both shares are averaged over the
            // record and turned into parts of Energy_Total only after the energy totals exist.
            if (r.data_weight == null || r.data_weight.Length != r.data_hr.Length)
            {
                r.data_weight = null;
                r.data_weight = new double[r.data_hr.Length];
            }
            for (i = 0; i < r.data_hr.Length; i++)
            {
                r.data_weight[i] = GetFat(d[i] * 100 / r.HRmax, i);
                r.Energy_Fats += r.data_weight[i];
                r.Energy_Carbohydrates += GetCarbohydrates(d[i] * 100 / r.HRmax, i);
            }
            r.Energy_Fats = r.Energy_Fats / r.data_hr.Length;
            r.Energy_Carbohydrates = r.Energy_Carbohydrates / r.data_hr.Length;

            // Variability windows: step i covers the 30 seconds starting at 15 × i, so
            // neighbouring windows overlap by half; the last windows may run past the end and use
            // fewer seconds.
            int sk = r.data_hr.Length / 15;
            if (sk < 0) sk = 0;
            if (process_mode != 3)
            {
                // Only when process_mode is not 3. Each per-second rate is turned back into an
                // interval (60000 / bpm) and zero seconds are skipped; with no valid second the
                // mean falls back to 800 ms.
                r.data_sdnn = new double[sk];
                for (i = 0; i < sk; i++)
                {
                    kkna = 0;
                    rr = 0;
                    for (j = i * 15; j < i * 15 + 30; j++)
                    {
                        if (j >= r.data_hr.Length) break;
                        if (r.data_hr[j] > 0)
                        {
                            rr += (int)(60000.0 / r.data_hr[j]);
                            kkna++;
                        }
                    }
                    kkn = 800;
                    if (kkna > 0)
                        kkn = (int)(rr / kkna);
                    kkna = 0;
                    rr = 0;
                    for (j = i * 15; j < i * 15 + 30; j++)
                    {
                        if (j >= r.data_hr.Length) break;
                        if (r.data_hr[j] > 0)
                        {
                            ii = (int)(60000.0 / r.data_hr[j] - kkn);
                            rr += (ii * ii);
                            kkna++;
                        }
                    }
                    dd = 0;
                    // Sample standard deviation with n - 1, set only when at least two seconds
                    // count, and kept within 0..500.
                    if (kkna > 1) dd = Math.Sqrt((double)rr / (double)(kkna - 1));
                    if (dd > 500 || double.IsInfinity(dd)) dd = 500;
                    if (dd < 0 || double.IsNaN(dd)) dd = 0;
                    r.data_sdnn[i] = dd;
                }
                r.data_rmsSD = new double[sk];
                for (i = 0; i < sk; i++)
                {
                    kkna = 0;
                    rr = 0;
                    // Squares the differences between consecutive seconds, skipping pairs with a
                    // zero side, and divides by count - 1 like the line above.
                    for (j = i * 15; j < i * 15 + 30 - 1; j++)
                    {
                        if (j + 1 >= r.data_hr.Length) break;
                        if (r.data_hr[j] > 0 && r.data_hr[j + 1] > 0)
                        {
                            ii = (int)(60000.0 / r.data_hr[j] - 60000.0 / r.data_hr[j + 1]);
                            rr += (ii * ii);
                            kkna++;
                        }
                    }
                    dd = 0;
                    if (kkna > 1) dd = Math.Sqrt((double)rr / (double)(kkna - 1));
                    if (dd > 500 || double.IsInfinity(dd)) dd = 500;
                    if (dd < 0 || double.IsNaN(dd)) dd = 0;
                    r.data_rmsSD[i] = dd;
                }
            }
            // Spectral bands per 15 s step from DTCaTrend.ProcessFFT over data_hr starting at
            // second 15 × i.
            DTCaTrend.ProcessFFT_Result fftr = new DTCaTrend.ProcessFFT_Result();
            r.data_vlf = new double[sk];
            r.data_lf = new double[sk];
            r.data_hf = new double[sk];
            r.data_tp = new double[sk];
            for (i = 0; i < sk; i++)
            {
                // In mode 3 with 300 s or less, only every fourth step is recomputed and the
                // others reuse the last result; a null result leaves those bands at 0.
                if (process_mode != 3 || r.data_hr.Length > 300 || (i& 3) == 0) fftr = DTCaTrend.ProcessFFT(r.data_hr, i * 15, 64, 1);
                if (fftr != null)
                {
                    r.data_vlf[i] = fftr.VLF;
                    r.data_lf[i] = fftr.LF;
                    r.data_hf[i] = fftr.HF;
                    r.data_tp[i] = fftr.TP;
                }
            }
            double[] lf_hf = new double[r.data_lf.Length];
            // lf_hf holds LF as a percentage of TP. A TP of 0 gives infinity or NaN, and NaN fails
            // every threshold test below, so that step gets class 0 unless a VO2max test matched.
            for (i = 0; i < r.data_lf.Length; i++) lf_hf[i] = (r.data_lf[i] * 100) / r.data_tp[i];
            // Records over an hour get a 2-point forward mean, and records over two hours also a
            // backward one.
            if (r.data_hr.Length > 3600)
            {
                for (i = 0; i < r.data_lf.Length - 1; i++) lf_hf[i] = (lf_hf[i] + lf_hf[i + 1]) / 2.0;
            }
            if (r.data_hr.Length > 7200)
            {
                for (i = r.data_lf.Length - 1; i >= 1; i--) lf_hf[i] = (lf_hf[i] + lf_hf[i - 1]) / 2.0;
            }
            // Activity class per 15 s block: classes 4, 2 and 3 come from VO2max percentages above
            // 75, 50 and 40; below that, an LF share above 21.2 gives 1, above 19.6 gives 6, under
            // 14.8 gives 5, under 16.4 gives 7, and 16.4..19.6 stays 0.
            r.data_activity = new int[r.data_hr.Length / 15];
            for (i = 0; i < r.data_hr.Length / 15; i++)
            {
                rr = 0;
                for (j = 0; j < 15; j++) rr += (int)d[i * 15 + j];
                rr = rr / 15;
                mVO2maxP = GetVO2maxP(rr * 100 / r.HRmax);
                r.data_activity[i] = 0;
                if (mVO2maxP > 75) r.data_activity[i] = 4;
                else if (mVO2maxP > 50) r.data_activity[i] = 2;
                else if (mVO2maxP > 40) r.data_activity[i] = 3;                
                else if (lf_hf[i] > 21.2) r.data_activity[i] = 1;
                else if (lf_hf[i] > 19.6) r.data_activity[i] = 6;
                else if (lf_hf[i] < 14.8) r.data_activity[i] = 5;
                else if (lf_hf[i] < 16.4) r.data_activity[i] = 7;
            }
            // A VO2Max outside 15..100 is estimated from the profile table.
            if (r.VO2Max < 15 || r.VO2Max > 100)
                r.VO2Max = GetVO2max(r.age, r.sex, r.traininglevel, (int)r.weight, (int)r.height);
            // One MET is taken as 3.5 units of VO2Max.
            r.MET_Max = r.VO2Max / 3.5;

            // Time-in-zone counts in seconds. The first set splits at 35, 50 and 75, so
            // VO2Max_0_30 counts 35 and below and VO2Max_30_50 above 35 up to 50; the second set
            // splits at 40, 50, 62.5, 75 and 87.5 and counts no second at 40 or below.
            r.VO2Max_0_30 = 0;
            r.VO2Max_30_50 = 0;
            r.VO2Max_50_75 = 0;
            r.VO2Max_75_100 = 0;
            r.VO2Max_40_50 = 0;
            r.VO2Max_50_62 = 0;
            r.VO2Max_63_75 = 0;
            r.VO2Max_75_87 = 0;
            r.VO2Max_88_100 = 0;
            r.VO2Max_Min = 100;
            r.VO2Max_Max = 0;
            r.VO2Max_Average = 0;
            for (i = 0; i < r.data_vo2max.Length; i++)
            {
                dd = r.data_vo2max[i];
                if (dd > r.VO2Max_Max) r.VO2Max_Max = dd;
                if (dd < r.VO2Max_Min) r.VO2Max_Min = dd;
                r.VO2Max_Average += dd;
                if (dd > 75) r.VO2Max_75_100++;
                else if (dd > 50) r.VO2Max_50_75++;
                else if (dd > 35) r.VO2Max_30_50++;
                else r.VO2Max_0_30++;
                if (dd > 87.5) r.VO2Max_88_100++;
                else if (dd > 75) r.VO2Max_75_87++;
                else if (dd > 62.5) r.VO2Max_63_75++;
                else if (dd > 50) r.VO2Max_50_62++;
                else if (dd > 40) r.VO2Max_40_50++;
            }
            r.VO2Max_Average = r.VO2Max_Average / r.data_vo2max.Length;
            r.VO2Max_Max_15min = 0; i = -1;
            // Best 15-minute window: each start position averages the next 900 truncated values in
            // integer math, and only a strictly higher average wins, so the earliest of equal
            // windows is kept. The start at Length - 900 is not tried, and a record of 900 s or
            // less leaves 0 with a time of -1.
            for (kkn = 0; kkn < r.data_vo2max.Length - 15 * 60; kkn ++)
            {
                rr = 0;
                for (dd = 0; dd < 15 * 60; dd++) rr += (int)r.data_vo2max[kkn + (int)dd];
                rr = rr / (15 * 60);
                if (rr > r.VO2Max_Max_15min)
                {
                    i = kkn;
                    r.VO2Max_Max_15min = rr;
                }
            }
            r.VO2Max_Max_15min_time = i;
            // The same search over 3600-second windows.
            r.VO2Max_Max_60min = 0; i = -1;
            for (kkn = 0; kkn < r.data_vo2max.Length - 3600; kkn++)
            {
                rr = 0;
                for (dd = 0; dd < 3600; dd++) rr += (int)r.data_vo2max[kkn + (int)dd];
                rr = rr / (3600);
                if (rr > r.VO2Max_Max_60min)
                {
                    i = kkn;
                    r.VO2Max_Max_60min = rr;
                }
            }
            r.VO2Max_Max_60min_time = i;
            r.Activity_Stress = 0;
            r.Activity_Recovery = 0;
            r.Activity_Physical = 0;
            r.Activity_PhysicalLight = 0;
            for (i=0; i < r.data_activity.Length; i ++)
            {
                if (r.data_activity[i] == 1) r.Activity_Recovery++;
                else if (r.data_activity[i] == 5) r.Activity_Stress++;
                else if (r.data_activity[i] == 2 || r.data_activity[i] == 4) r.Activity_Physical++;
                else if (r.data_activity[i] == 3) r.Activity_PhysicalLight++;
            }
            // Counts of 15 s blocks become seconds; classes 0, 6 and 7 enter none of these totals.
            r.Activity_Stress = r.Activity_Stress * 15;
            r.Activity_Recovery = r.Activity_Recovery * 15;
            r.Activity_Physical = r.Activity_Physical * 15;
            r.Activity_PhysicalLight = r.Activity_PhysicalLight * 15;
            r.Training_Slow = 0;
            r.Training_Fast = 0;
            r.Training_VO2Max = 0;
            r.Training_Recovery = 0;
            for (i = 0; i < r.data_training.Length; i++)
            {
                if (r.data_training[i] == 2) r.Training_Slow++;
                else if (r.data_training[i] == 3) r.Training_Fast++;
                else if (r.data_training[i] == 4) r.Training_VO2Max++;
                else if (r.data_training[i] == 1) r.Training_Recovery++;
            }
            // Counts of 10 s training blocks become seconds; class 0 is not counted.
            r.Training_Slow = r.Training_Slow * 10;
            r.Training_Fast = r.Training_Fast * 10;
            r.Training_VO2Max = r.Training_VO2Max * 10;
            r.Training_Recovery = r.Training_Recovery * 10;
            r.EPOC_Max = 0;
            r.EPOC_Level = 0;
            r.EPOC_Last = 0;
            for (i = 0; i < r.data_epoc.Length; i++)
            {
                dd = r.data_epoc[i];
                // EPOC values of 400 or more are ignored for the peak.
                if (dd > r.EPOC_Max && dd < 400) r.EPOC_Max = dd;
            }
            // EPOC_Last stays 0 when the record has no full 10 s block.
            if(r.data_epoc.Length > 0) r.EPOC_Last = r.data_epoc[r.data_epoc.Length - 1];
            // Thresholds scale with training level: level 7 gives 1.5, so an EPOC_Max above 202.5
            // is level 5, above 127.5 level 4, above 52.5 level 3 and above 22.5 level 2.
            r.EPOC_Level_Coeff = 1 + ((r.traininglevel - 4) / 6.0);
            if (r.EPOC_Max > (135 * r.EPOC_Level_Coeff)) r.EPOC_Level = 5.0;
            else if (r.EPOC_Max > (85 * r.EPOC_Level_Coeff)) r.EPOC_Level =  4.0;
            else if (r.EPOC_Max > (35 * r.EPOC_Level_Coeff)) r.EPOC_Level =  3.0;
            else if (r.EPOC_Max > (15 * r.EPOC_Level_Coeff)) r.EPOC_Level =  2.0;
            else r.EPOC_Level =  1.0;
            r.Energy_Total = 0;
            r.Energy_Level = 0;
            // Min starts high so the first second replaces it.
            r.Energy_Min = 9999999;
            r.Energy_Max = 0;
            r.Energy_Average = 0;
            r.Energy_Exercise = 0;
            r.Energy_DailyActivity = 0;
            for (i = 0; i < r.data_energy.Length; i++)
            {
                dd = r.data_energy[i];
                if (dd > r.Energy_Max) r.Energy_Max = dd;
                if (dd < r.Energy_Min) r.Energy_Min = dd;
                r.Energy_Average += dd;
                // Seconds above 45 % of VO2max add to exercise energy and below 35 % to daily
                // activity; 35..45 goes to neither.
                double ddee = GetVO2maxP(d[i] * 100 / r.HRmax);
                if (ddee > 45) r.Energy_Exercise += dd;
                if (ddee < 35) r.Energy_DailyActivity += dd;
            }
            // The per-second hourly values summed and divided by 3600 give the total, while
            // Energy_Average becomes the per-second mean.
            r.Energy_Total = r.Energy_Average / 3600.0;
            r.Energy_Average = r.Energy_Average / r.data_hr.Length;
            r.Energy_Exercise = r.Energy_Exercise / 3600.0;
            r.Energy_DailyActivity = r.Energy_DailyActivity / 3600.0;

            r.Energy_Level_Coeff = 1.0;
            // Energy_Level from fixed totals of 560, 280, 140 and 70, since the coefficient is 1.
            if (r.Energy_Total > (560 * r.Energy_Level_Coeff)) r.Energy_Level = 5.0;
            else if (r.Energy_Total > (280 * r.Energy_Level_Coeff)) r.Energy_Level =  4.0;
            else if (r.Energy_Total > (140 * r.Energy_Level_Coeff)) r.Energy_Level =  3.0;
            else if (r.Energy_Total > ( 70 * r.Energy_Level_Coeff)) r.Energy_Level =  2.0;
            else r.Energy_Level =  1.0;
            // Average fat and carbohydrate shares become parts of the total: 40 % of 300 gives
            // 120.
            r.Energy_Fats = r.Energy_Fats * r.Energy_Total / 100;
            r.Energy_Carbohydrates = r.Energy_Carbohydrates * r.Energy_Total / 100;
            // status 1 marks a completed channel pass.
            r.status = 1;
            return 1;
        }
        /// <summary>
        /// Fills distance, speed and altitude from the signal's channels over the given sample
        /// range. Returns -100 when DTProc.Check fails, -2 with no channels, -3 with no speed
        /// channel and 1 otherwise; the fields are reset right after the Check, so the -2 and -3
        /// exits leave them at 0.
        /// </summary>
        public virtual long ProcessGPSTracking(DTSignal signal, long startN, long brN)
        {
            if (!DTProc.Check()) return -100;
            DTDOPhysicalActivityResult r = (DTDOPhysicalActivityResult)GetResult();
            SetError(0);
            r.Distance = 0;
            r.SpeedMin = 0; r.SpeedAvg = 0; r.SpeedMax = 0;
            r.AltitudeMin = 0; r.AltitudeMax = 0;
            if (signal == null || signal.GetChannelCount() <= 0) return -2;
            DTChannel speedCh = null, latCh = null, lonCh = null, alCh = null;
            // Picks channels by category, latitude being GPSLocation with ch_type1 1 and longitude
            // with 2; when several match, the last one wins.
            for (int i = 0; i < signal.GetChannelCount(); i++)
            {
                DTChannel ch = signal.GetChannel(i);
                if (ch.ch_cattype == DTChCatType.Speed) speedCh = ch;
                if (ch.ch_cattype == DTChCatType.GPSLocation && ch.ch_type1 == 1) latCh = ch;
                if (ch.ch_cattype == DTChCatType.GPSLocation && ch.ch_type1 == 2) lonCh = ch;
                if (ch.ch_cattype == DTChCatType.Altitude) alCh = ch;
            }
            if (speedCh == null) return -3;
            DTChannel ch2 = speedCh;
            // The range is clamped to the speed channel's length: n to 0..Size-2, and b so that n
            // + b stays within Size and is at least 1.
            long n = startN;
            if (n > ch2.Size - 2) n = (int)ch2.Size - 2;
            if (n < 0) n = 0;
            long b = brN;
            if (b > ch2.Size) b = ch2.Size;
            if (n + b > ch2.Size) b = ch2.Size - n;
            if (b < 0) b = ch2.Size;
            if (b <= 0) b = 1;
            // Altitude uses raw samples without VStart or VStep. A value of 0 means unset, so the
            // first sample is taken as it is and later ones replace it only when positive and more
            // extreme.
            if (alCh != null)
            {
                for (long k = n; k < (n + b); k++)
                {
                    if (k >= 0 && k < alCh.Size)
                    {
                        double vv = alCh[k, 0, 0, 0];
                        if (r.AltitudeMin == 0 || (r.AltitudeMin > vv && vv > 0)) r.AltitudeMin = vv;
                        if (r.AltitudeMax == 0 || (r.AltitudeMax < vv && vv > 0)) r.AltitudeMax = vv;
                    }
                }
            }
            if (speedCh != null)
            {
                double ss = 0;
                int sss = 0;
                for (long k = n; k < (n + b); k++)
                {
                    if (k >= 0 && k < speedCh.Size)
                    {
                        // Speed samples are scaled by 3; negative samples are skipped, while zero
                        // samples still count towards the average.
                        double vv = speedCh[k, 0, 0, 0] * 3;
                        if (!(vv < 0))
                        {
                            if (r.SpeedMin == 0 || (r.SpeedMin > vv && vv > 0)) r.SpeedMin = vv;
                            if (r.SpeedMax == 0 || (r.SpeedMax < vv && vv > 0)) r.SpeedMax = vv;
                            ss += vv;
                            sss++;
                        }
                    }
                }
                if (sss > 0)
                {
                    r.SpeedAvg = ss / sss;
                }
            }
            if (latCh != null && lonCh != null)
            {
                double d = 0, lat, lon, lat_p = 0, lon_p = 0;
                // Distance reads one sample every stp samples: a quarter of the range, kept within
                // 60..600, so b of 3600 gives 600 and b of 100 gives 60.
                long stp = (b / 4);
                if (stp > 600) stp = 600;
                if (stp < 60) stp = 60;
                for (long k = n; k < (n + b); k += stp)
                {
                    if (k >= 0 && k < latCh.Size && k >= 0 && k < lonCh.Size)
                    {
                        // Coordinates are scaled with VStart and VStep; Math.Sin and Math.Cos take
                        // radians, so these values enter the formula as radians.
                        lat = latCh.VStart + latCh[k, 0, 0, 0] * latCh.VStep;
                        lon = lonCh.VStart + lonCh[k, 0, 0, 0] * lonCh.VStep;
                        // Zero coordinates count as absent: a leg is added only when both ends are
                        // non-zero and differ, yet the previous point still moves to every
                        // in-range sample.
                        if (lat != 0 && lat_p != 0 && lon != 0 && lon_p != 0)
                        {
                            if (lat != lat_p || lon != lon_p)
                            {
                                double R = 6371;
                                // Great-circle distance by the spherical law of cosines with R =
                                // 6371, the Earth's radius in kilometres.
                                d += Math.Acos(Math.Sin(lat_p) * Math.Sin(lat) + Math.Cos(lat_p) * Math.Cos(lat) * Math.Cos(lon - lon_p)) * R;
                            }
                        }
                        lat_p = lat;
                        lon_p = lon;
                    }
                }
                r.Distance = d;
            }
            return 1;
        }
        /// <summary>
        /// Age-based maximum heart rate truncated to int; weight and height do not enter. Level 5
        /// and up uses 216 − 1.09 × age for sex 2 and 202 − 0.55 × age otherwise; below 5 it is
        /// 206.9 − 0.67 × age, so age 35 gives 183.
        /// </summary>
        public int GetHRmax(int age, int sex, double traininglevel, int weight, int height)
        {
            int c = 0;
            if(traininglevel >= 5)
            {
                if (sex != 2)
                    c = (int)(202 - 0.55 * age);
                else
                    c = (int)(216 - 1.09 * age);
            }
            else
            {
                c = (int)(206.9 - 0.67 * age);
            }
                return c;
        }
        /// <summary>
        /// Linear model in heart rate and weight, with coefficients chosen by sex 2 versus any
        /// other value and by training level up to 5 versus above; the result is kept within 0..20.
        /// </summary>
        public double GetEnergy(int age, int sex, double traininglevel, int weight, double HR)
        {
            double energy = 0;
            if (sex == 2)
            {
                if(traininglevel <= 5)
                    energy = -4.7 + 0.0449 * HR - 0.0019 * weight + 0.00052 * HR * weight;
                else
                    energy = -5.92 + 0.0577 * HR - 0.0167 * weight + 0.00052 * HR * weight;
            }
            else
            {
                if (traininglevel <= 5)
                    energy = 4.56 - 0.0265 * HR - 0.1506 * weight + 0.00189 * HR * weight;
                else
                    energy = 3.56 - 0.0138 * HR - 0.1358 * weight + 0.00189 * HR * weight;
            }
            if (energy < 0) energy = 0;
            if (energy > 20) energy = 20;
            return energy;
        }
        /// <summary>
        /// Same shape as GetEnergy but driven by the percentage of heart-rate reserve; the channel
        /// pass calls it for every second. Sex 1, level 4, 80 kg at 50 % gives 0.449 + 3.135 +
        /// 0.594 + 4.0 = 8.18.
        /// </summary>
        public double GetEnergy1(int age, int sex, double traininglevel, double weight, double pHRR)
        {
            double energy = 0;
            if (sex == 2)
            {
                if (traininglevel <= 5)
                    energy = 0.744 + 0.0216 * pHRR + 0.00699 * weight + 0.00102 * pHRR * weight;
                else
                    energy = 0.165 + 0.0688 * pHRR + 0.02666 * weight + 0.0005 * pHRR * weight;
            }
            else
            {
                if (traininglevel <= 5)
                    energy = 0.449 + 0.0627 * pHRR + 0.00743 * weight + 0.001 * pHRR * weight;
                else
                    energy = 1.044 + 0.025 * pHRR + 0.01088 * weight + 0.00177 * pHRR * weight;
            }
            if (energy < 0) energy = 0;
            if (energy > 20) energy = 20;
            return energy;
        }
        /// <summary>
        /// Same model shape as GetEnergy1 with its own coefficients, also kept within 0..20.
        /// </summary>
        public double GetEnergy2(int age, int sex, double traininglevel, int weight, double HRR)
        {
            double energy = 0;
            if (sex == 2)
            {
                if (traininglevel <= 5)
                    energy = 0.842 + 0.0107 * HRR + 0.00544 * weight + 0.00122 * HRR * weight;
                else
                    energy = 0.113 + 0.0596 * HRR + 0.02761 * weight + 0.00049 * HRR * weight;
            }
            else
            {
                if (traininglevel <= 5)
                    energy = 0.438 + 0.021 * HRR + 0.0075 * weight + 0.00122 * HRR * weight;
                else
                    energy = 1.012 + 0.0154 * HRR + 0.0114 * weight + 0.00192 * HRR * weight;
            }
            if (energy < 0) energy = 0;
            if (energy > 20) energy = 20;
            return energy;
        }
        /// <summary>
        /// Time multiplied by an exponentially weighted intensity: pHRR 0.5 and time 60 give 60 ×
        /// 0.5 × 0.64 × e^0.96 ≈ 50.1.
        /// </summary>
        public double GetTRIMP(double pHRR, int time)
        {
            return (time * (pHRR) * 0.64 * Math.Exp(1.92 * pHRR));
        }
        /// <summary>
        /// One 10 s step of EPOC at a given VO2max percentage V. The curve f(s) = (V − 40)² · √s ·
        /// log10(1 + s/60) · 0.001420094 is the EPOC reached after s seconds at V. If the previous
        /// EPOC is reached on that curve within the time given, the result is f one 10 s step
        /// further along; otherwise EPOC decays to previous − (previous − f(time))² / 2550.
        /// </summary>
        public double GetEPOC(double previousEPOC, double VO2maxP, int time)
        {
            int i = -1;
            double d = previousEPOC;
            // Search horizon: any time above 1800 s becomes 2400 s.
            if (time > 1800) time = 2400;
            // Intensity is kept within 41..100, so V − 40 is at least 1 and the curve never
            // vanishes.
            if (VO2maxP < 40) VO2maxP = 41;
            if (VO2maxP > 100) VO2maxP = 100;
            // Finds the first 10 s step whose curve value exceeds the previous EPOC, that is, how
            // long this intensity would take to build that much.
            for (int j = 1; j < time / 10; j++)
            {
                if ((VO2maxP - 40) * (VO2maxP - 40) * Math.Sqrt(j * 10) * Math.Log10(1 + j * 10 / 60.0) * 0.001420094 > previousEPOC)
                {
                    i = j;
                    break;
                }
            }
            // With no prior EPOC the search result is replaced and the curve starts from its first
            // step: at V = 80, f(10) ≈ 0.48.
            if (previousEPOC <= 0) i = 0;
            if (i >= 0)
            {
                int ss = i * 10 + 10;
                d = 
                    (VO2maxP - 40) * (VO2maxP - 40) *
                    Math.Sqrt((double)ss) * Math.Log10(1 + ss / 60.0) *
                    0.001420094;
            }
            else
            {
                // Intensity too low to reach the previous EPOC within the horizon, so the excess
                // decays quadratically: at V = 41 and time 2400, f ≈ 0.11, and a previous 50 gives
                // 50 − 49.89² / 2550 ≈ 49.02.
                double dd = (VO2maxP - 40) * (VO2maxP - 40) *
                    Math.Sqrt((double)time) * Math.Log10(1 + time / 60.0) *
                    0.001420094;
                    d = dd + (previousEPOC - dd) - (previousEPOC - dd) * (previousEPOC - dd) / 2550.0;
            }
            return d;
        }
        /// <summary>
        /// Converts a percentage of HRmax into a percentage of VO2max with two lines joined at 71:
        /// 60 gives 28 + 10 × 1.44 = 42.4 and 80 gives 43 / 0.64 = 67.2; results are kept within
        /// 0..100.
        /// </summary>
        public double GetVO2maxP(double HRmaxP)
        {
            double d = 0;
            if (HRmaxP < 71)
            {
                d = 28 + (HRmaxP - 50) * (72.0 / 50.0);
            }
            else
            {
                d = (HRmaxP - 37) / 0.64;
            }
            if (d < 0) d = 0;
            if (d > 100) d = 100;
            return d;
        }
        /// <summary>
        /// Fat share by percentage of HRmax: 85 below 55, falling 1 per point to 75 at 65, then
        /// 2.95 per point to 16 at 85, then 0.5 per point until it reaches 0 at 117.
        /// </summary>
        public double GetFat(double HRmaxP, int time)
        {
            double d = 0;
            if (HRmaxP < 55)
            {
                d = 85;
            }
            else if (HRmaxP < 65)
            {
                d = 85 - (HRmaxP - 55);
            }
            else if (HRmaxP < 85)
            {
                d = 75 - (HRmaxP - 65) * (59 / 20.0);
            }
            else
            {
                d = 16 - (HRmaxP - 85) / 2.0;
            }
            if (d < 0) d = 0;
            if (d > 100) d = 100;
            return d;
        }
        /// <summary>
        /// Carbohydrate share by percentage of HRmax: 10 below 55, rising to 20 at 65 and to 82 at
        /// 85, then 1 per 1.5 points, capped at 100 from 112.
        /// </summary>
        public double GetCarbohydrates(double HRmaxP, int time)
        {
            double d = 0;
            if (HRmaxP < 55)
            {
                d = 10;
            }
            else if (HRmaxP < 65)
            {
                d = 10 + (HRmaxP - 55);
            }
            else if (HRmaxP < 85)
            {
                d = 20 + ((HRmaxP - 65) * 62 / 20.0);
            }
            else
            {
                d = 82 + (HRmaxP - 85) / 1.5;
            }
            if (d < 0) d = 0;
            if (d > 100) d = 100;
            return d;
        }
        /// <summary>
        /// Table estimate of VO2Max: a level of 1 or less becomes 4, then the level is shifted by
        /// −4, so level 4 falls in the band [0, 1). Sex 2 uses the first set of tables and any
        /// other value the second; each band picks a value by age and then adds 2, adds 6 in the
        /// top band (level 7 and up) or subtracts 2 in the lowest. Sex 1, level 4, age 37 gives 44
        /// + 2 = 46.
        /// </summary>
        public double GetVO2max(int age, int sex, double traininglevel, int weight, int height)
        {
            if (traininglevel <= 1) traininglevel = 4;
            traininglevel -= 4;
            double d = 30;
            if (sex == 2)
            {
                if (traininglevel < -3)
                {
                    d = 25;
                    // Each branch covers one five-year age band.
                    if (age < 15) d = 25;
                    else if (age >= 15 && age < 20) d = 26;
                    else if (age >= 20 && age < 25) d = 27;
                    else if (age >= 25 && age < 30) d = 26;
                    else if (age >= 30 && age < 35) d = 25;
                    else if (age >= 35 && age < 40) d = 24;
                    else if (age >= 40 && age < 45) d = 22;
                    else if (age >= 45 && age < 50) d = 21;
                    else if (age >= 50 && age < 55) d = 19;
                    else if (age >= 55 && age < 60) d = 18;
                    else if (age >= 60 && age < 65) d = 16;
                    else if (age >= 65) d = 15;
                    d -= 2;
                }
                else if (traininglevel < -2)
                {
                    d = 25;
                    if (age < 15) d = 25;
                    else if (age >= 15 && age < 20) d = 26;
                    else if (age >= 20 && age < 25) d = 27;
                    else if (age >= 25 && age < 30) d = 26;
                    else if (age >= 30 && age < 35) d = 25;
                    else if (age >= 35 && age < 40) d = 24;
                    else if (age >= 40 && age < 45) d = 22;
                    else if (age >= 45 && age < 50) d = 21;
                    else if (age >= 50 && age < 55) d = 19;
                    else if (age >= 55 && age < 60) d = 18;
                    else if (age >= 60 && age < 65) d = 16;
                    else if (age >= 65) d = 20;
                    d += 2;
                }
                else if (traininglevel < -1)
                {
                    d = 25;
                    if (age < 15) d = 30;
                    else if (age >= 15 && age < 20) d = 31;
                    else if (age >= 20 && age < 25) d = 32;
                    else if (age >= 25 && age < 30) d = 31;
                    else if (age >= 30 && age < 35) d = 30;
                    else if (age >= 35 && age < 40) d = 28;
                    else if (age >= 40 && age < 45) d = 26;
                    else if (age >= 45 && age < 50) d = 24;
                    else if (age >= 50 && age < 55) d = 23;
                    else if (age >= 55 && age < 60) d = 21;
                    else if (age >= 60 && age < 65) d = 19;
                    else if (age >= 65) d = 20;
                    d += 2;
                }
                else if (traininglevel < 0)
                {
                    d = 31;
                    if (age < 15) d = 34;
                    else if (age >= 15 && age < 20) d = 36;
                    else if (age >= 20 && age < 25) d = 37;
                    else if (age >= 25 && age < 30) d = 36;
                    else if (age >= 30 && age < 35) d = 34;
                    else if (age >= 35 && age < 40) d = 32;
                    else if (age >= 40 && age < 45) d = 30;
                    else if (age >= 45 && age < 50) d = 28;
                    else if (age >= 50 && age < 55) d = 26;
                    else if (age >= 55 && age < 60) d = 24;
                    else if (age >= 60 && age < 65) d = 22;
                    else if (age >= 65) d = 20;
                    d += 2;
                }
                else if (traininglevel < 1)
                {
                    d = 39;
                    if (age < 15) d = 38;
                    else if (age >= 15 && age < 20) d = 41;
                    else if (age >= 20 && age < 25) d = 42;
                    else if (age >= 25 && age < 30) d = 41;
                    else if (age >= 30 && age < 35) d = 38;
                    else if (age >= 35 && age < 40) d = 36;
                    else if (age >= 40 && age < 45) d = 34;
                    else if (age >= 45 && age < 50) d = 32;
                    else if (age >= 50 && age < 55) d = 30;
                    else if (age >= 55 && age < 60) d = 28;
                    else if (age >= 60 && age < 65) d = 25;
                    else if (age >= 65) d = 23;
                    d += 2;
                }
                else if (traininglevel < 2)
                {
                    d = 39;
                    if (age < 15) d = 43;
                    else if (age >= 15 && age < 20) d = 45;
                    else if (age >= 20 && age < 25) d = 47;
                    else if (age >= 25 && age < 30) d = 45;
                    else if (age >= 30 && age < 35) d = 43;
                    else if (age >= 35 && age < 40) d = 41;
                    else if (age >= 40 && age < 45) d = 38;
                    else if (age >= 45 && age < 50) d = 36;
                    else if (age >= 50 && age < 55) d = 33;
                    else if (age >= 55 && age < 60) d = 31;
                    else if (age >= 60 && age < 65) d = 28;
                    else if (age >= 65) d = 26;
                    d += 2;
                }
                else if (traininglevel < 3)
                {
                    d = 39;
                    if (age < 15) d = 48;
                    else if (age >= 15 && age < 20) d = 51;
                    else if (age >= 20 && age < 25) d = 53;
                    else if (age >= 25 && age < 30) d = 51;
                    else if (age >= 30 && age < 35) d = 48;
                    else if (age >= 35 && age < 40) d = 46;
                    else if (age >= 40 && age < 45) d = 43;
                    else if (age >= 45 && age < 50) d = 40;
                    else if (age >= 50 && age < 55) d = 38;
                    else if (age >= 55 && age < 60) d = 35;
                    else if (age >= 60 && age < 65) d = 32;
                    else if (age >= 65) d = 30;
                    d += 2;
                }
                else if (traininglevel >= 3)
                {
                    d = 39;
                    if (age < 15) d = 56;
                    else if (age >= 15 && age < 20) d = 59;
                    else if (age >= 20 && age < 25) d = 61;
                    else if (age >= 25 && age < 30) d = 59;
                    else if (age >= 30 && age < 35) d = 56;
                    else if (age >= 35 && age < 40) d = 54;
                    else if (age >= 40 && age < 45) d = 51;
                    else if (age >= 45 && age < 50) d = 48;
                    else if (age >= 50 && age < 55) d = 46;
                    else if (age >= 55 && age < 60) d = 43;
                    else if (age >= 60 && age < 65) d = 40;
                    else if (age >= 65) d = 38;
                    d += 6;
                }
            }
            else
            {
                if (traininglevel < -3)
                {
                    d = 25;
                    if (age < 15) d = 29;
                    else if (age >= 15 && age < 20) d = 31;
                    else if (age >= 20 && age < 25) d = 32;
                    else if (age >= 25 && age < 30) d = 31;
                    else if (age >= 30 && age < 35) d = 29;
                    else if (age >= 35 && age < 40) d = 28;
                    else if (age >= 40 && age < 45) d = 26;
                    else if (age >= 45 && age < 50) d = 25;
                    else if (age >= 50 && age < 55) d = 24;
                    else if (age >= 55 && age < 60) d = 22;
                    else if (age >= 60 && age < 65) d = 21;
                    else if (age >= 65) d = 19;
                    d -= 2;
                }
                else if (traininglevel < -2)
                {
                    d = 25;
                    if (age < 15) d = 29;
                    else if (age >= 15 && age < 20) d = 31;
                    else if (age >= 20 && age < 25) d = 32;
                    else if (age >= 25 && age < 30) d = 31;
                    else if (age >= 30 && age < 35) d = 29;
                    else if (age >= 35 && age < 40) d = 28;
                    else if (age >= 40 && age < 45) d = 26;
                    else if (age >= 45 && age < 50) d = 25;
                    else if (age >= 50 && age < 55) d = 24;
                    else if (age >= 55 && age < 60) d = 22;
                    else if (age >= 60 && age < 65) d = 21;
                    else if (age >= 65) d = 19;
                    d += 2;
                }
                else if (traininglevel < -1)
                {
                    d = 25;
                    if (age < 15) d = 35;
                    else if (age >= 15 && age < 20) d = 36;
                    else if (age >= 20 && age < 25) d = 38;
                    else if (age >= 25 && age < 30) d = 36;
                    else if (age >= 30 && age < 35) d = 35;
                    else if (age >= 35 && age < 40) d = 33;
                    else if (age >= 40 && age < 45) d = 32;
                    else if (age >= 45 && age < 50) d = 30;
                    else if (age >= 50 && age < 55) d = 28;
                    else if (age >= 55 && age < 60) d = 27;
                    else if (age >= 60 && age < 65) d = 25;
                    else if (age >= 65) d = 23;
                    d += 2;
                }
                else if (traininglevel < 0)
                {
                    d = 31;
                    if (age < 15) d = 41;
                    else if (age >= 15 && age < 20) d = 43;
                    else if (age >= 20 && age < 25) d = 44;
                    else if (age >= 25 && age < 30) d = 43;
                    else if (age >= 30 && age < 35) d = 41;
                    else if (age >= 35 && age < 40) d = 39;
                    else if (age >= 40 && age < 45) d = 36;
                    else if (age >= 45 && age < 50) d = 35;
                    else if (age >= 50 && age < 55) d = 33;
                    else if (age >= 55 && age < 60) d = 31;
                    else if (age >= 60 && age < 65) d = 29;
                    else if (age >= 65) d = 27;
                    d += 2;
                }
                else if (traininglevel < 1)
                {
                    d = 39;
                    if (age < 15) d = 46;
                    else if (age >= 15 && age < 20) d = 49;
                    else if (age >= 20 && age < 25) d = 51;
                    else if (age >= 25 && age < 30) d = 49;
                    else if (age >= 30 && age < 35) d = 46;
                    else if (age >= 35 && age < 40) d = 44;
                    else if (age >= 40 && age < 45) d = 42;
                    else if (age >= 45 && age < 50) d = 40;
                    else if (age >= 50 && age < 55) d = 37;
                    else if (age >= 55 && age < 60) d = 35;
                    else if (age >= 60 && age < 65) d = 33;
                    else if (age >= 65) d = 31;
                    d += 2;
                }
                else if (traininglevel < 2)
                {
                    d = 39;
                    if (age < 15) d = 52;
                    else if (age >= 15 && age < 20) d = 54;
                    else if (age >= 20 && age < 25) d = 57;
                    else if (age >= 25 && age < 30) d = 54;
                    else if (age >= 30 && age < 35) d = 52;
                    else if (age >= 35 && age < 40) d = 49;
                    else if (age >= 40 && age < 45) d = 47;
                    else if (age >= 45 && age < 50) d = 44;
                    else if (age >= 50 && age < 55) d = 42;
                    else if (age >= 55 && age < 60) d = 40;
                    else if (age >= 60 && age < 65) d = 37;
                    else if (age >= 65) d = 35;
                    d += 2;
                }
                else if (traininglevel < 3)
                {
                    d = 39;
                    if (age < 15) d = 58;
                    else if (age >= 15 && age < 20) d = 61;
                    else if (age >= 20 && age < 25) d = 64;
                    else if (age >= 25 && age < 30) d = 61;
                    else if (age >= 30 && age < 35) d = 58;
                    else if (age >= 35 && age < 40) d = 56;
                    else if (age >= 40 && age < 45) d = 53;
                    else if (age >= 45 && age < 50) d = 50;
                    else if (age >= 50 && age < 55) d = 48;
                    else if (age >= 55 && age < 60) d = 45;
                    else if (age >= 60 && age < 65) d = 42;
                    else if (age >= 65) d = 40;
                    d += 2;
                }
                else if (traininglevel >= 3)
                {
                    d = 39;
                    if (age < 15) d = 66;
                    else if (age >= 15 && age < 20) d = 69;
                    else if (age >= 20 && age < 25) d = 72;
                    else if (age >= 25 && age < 30) d = 69;
                    else if (age >= 30 && age < 35) d = 66;
                    else if (age >= 35 && age < 40) d = 64;
                    else if (age >= 40 && age < 45) d = 61;
                    else if (age >= 45 && age < 50) d = 58;
                    else if (age >= 50 && age < 55) d = 56;
                    else if (age >= 55 && age < 60) d = 53;
                    else if (age >= 60 && age < 65) d = 50;
                    else if (age >= 65) d = 48;
                    d += 6;
                }
            }
            return d;
        }

        #endregion

        #region ProcessAsync
        /// <summary>
        /// Entry point for a whole signal: copies the subject's profile from patientinfo into the
        /// result, applies the same defaults as the channel pass, runs ProcessGPSTracking over the
        /// same range and then processes the selected channel. The GPS return value does not affect
        /// the result; without a speed channel the GPS fields just stay at 0.
        /// </summary>
        public async override Task<long> ProcessAsync(DTSignal signal, long channel, long startN, long brN)
        {
            if (!DTProc.Check()) return -100;
            SetError(0);
            DTDOPhysicalActivityResult r = (DTDOPhysicalActivityResult)GetResult();
            // Profile values must be on r before the channel pass, which reads them for the HRmax,
            // energy and VO2Max estimates.
            r.height = signal.patientinfo.height;
            r.weight = signal.patientinfo.weight;
            r.traininglevel = signal.patientinfo.traininglevel;
            r.sex = signal.patientinfo.sex;
            r.age = signal.patientinfo.age;
            r.HRrest = signal.patientinfo.hr_rest;
            r.HRmax = signal.patientinfo.hr_max;
            r.VO2Max = signal.patientinfo.vo2max;

            if (r.height < 100 || r.height > 250) r.height = 175;
            if (r.weight < 30 || r.weight > 250) r.weight = 80;
            if (r.age < 10 || r.age > 100) r.age = 35;
            if (r.traininglevel <= 1) r.traininglevel = 4;
            if (r.traininglevel > 10) r.traininglevel = 4;

            ProcessGPSTracking(signal, startN, brN);
            DTChannel ch = signal.GetChannel(channel);
            // The channel pass's return value is passed back unchanged.
            return await ProcessAsync(ch, startN, brN);
        }
        #endregion
    }
}

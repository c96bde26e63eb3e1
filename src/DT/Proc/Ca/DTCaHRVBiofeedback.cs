/*
 * Computes HRV biofeedback results from an RR-interval channel. ProcessAsync(channel) clamps the
 * requested range, stores the raw intervals as a tachogram and cleans them with GetCleanRR. It
 * then scores the whole cleaned series, and a sliding series of 32-sample windows, through
 * ProcessRelax. The first ProcessRelax overload builds a mean-removed, zero-padded power spectrum
 * and hands it to the second, which runs the base time- and frequency-domain routines and turns
 * the LF share of total power into a relaxation index from -3 to 3. The signal overload of
 * ProcessAsync sets difficulty, which selects the index thresholds, before calling the base class.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace GALRALIX.DT.Proc.Ca
{
    public class DTCaHRVBiofeedback : DTCaHRV
    {
        public DTCaHRVBiofeedback(IDSContext c) : base(c) { }

        public DTCaHRVBiofeedback(IDSContext c, DTDOHRVBiofeedbackResult r) : base(c, r) { }

        ~DTCaHRVBiofeedback() { }

        /// <summary>
        /// Builds the QRS settings on first use and caches them. A default of 0 is replaced by mode
        /// 8 before the lookup, and once QRSSettings is set, any later argument is ignored.
        /// </summary>
        public override DTQRSSettings GetQRSSettings(int rr_mode_default = 0)
        {
            if (QRSSettings is null)
            {
                if (rr_mode_default == 0)
                {
                    rr_mode_default = 8;
                }
                QRSSettings = DTUtilsStatic.GetQRSSettings(rr_mode_default);
            }
            return QRSSettings;
        }

       /// <summary>
       /// Returns 1 on success and -100 when DTProc.Check fails. It returns -1 when the clamped
       /// range has 32 or fewer samples, -2 when cleaning fails or removes too much, and otherwise
       /// the nonpositive code from the whole-series ProcessRelax.
       /// </summary>
       public override async Task<long> ProcessAsync(DTChannel channel, long startN, long brN)
        {
            if (!DTProc.Check())
                return -100;

            DTDOHRVBiofeedbackResult r = (DTDOHRVBiofeedbackResult)GetResult();
            DTChannel ch = channel;
            long begin = startN;
            // Clamping keeps at least two samples after begin where the channel allows it. For
            // example, Size 100, startN 90 and brN 50 give begin 90 and bufferSize 10. Both
            // ProcessRelax overloads repeat the same steps.
            if (begin > ch.Size - 2)
                begin = ch.Size - 2;
            if (begin < 0)
                begin = 0;
            long bufferSize = brN;
            if (bufferSize > ch.Size)
                bufferSize = ch.Size;
            if (begin + bufferSize > ch.Size)
                bufferSize = ch.Size - begin;
            if (bufferSize <= 0)
                bufferSize = 1;
            long size = bufferSize;
            // 32 is also the window length used below, so at least one full window must fit.
            if (size <= 32)
            {
                SetError(1, "Collected channel size is too short.");
                return -1;
            }

            int i;
            int timeS = 0;
            r.tachoSize = size;
            r.tacho = new int[r.tachoSize];

            // Raw samples are stored before cleaning, and their sum becomes r.time.
            for (i = 0; i < size; i++)
            {
                r.tacho[i] = (int)(ch[begin + i, 0, 0, 0]);
                timeS = timeS + r.tacho[i];
            }

            r.time = timeS;

            DTChannel RRC = new DTChannel(size);
            // GetCleanRR fills RRC. The check below rejects the data when more than size/20
            // samples were removed: size 100 allows 5 removed and fails at 6.
            GetCleanRR(ch, RRC, 8, begin, size);

            //pet procent povolenych artefaktov?
            if ((RRC is null) || (size - RRC.Size > size / 20))
            {
                SetError(2, "Too Many Artifacts or Extrasystoles.");
                return -2;
            }

            // From here all analysis runs on the cleaned channel from its start, and the whole
            // series is scored first into r itself.
            ch = RRC;
            begin = 0;
            size = ch.Size;
            long res = ProcessRelax(ch, begin, size, r);

            if (res <= 0)
            {
                SetError(3, "Can not process HRV parameters.");
                return res;
            }

            r.RelaxCoherence1 = 0;
            r.RelaxCoherence2 = 0;
            r.RelaxCoherence3 = 0;

            timeS = 0;
            int timeS1 = 0;

            r.RelaxCurveSize = 0;
            // Windows of 32 samples start every 5 samples. A cleaned size of 100 gives (100-32)/5
            // = 13 windows starting at 0, 5, ..., 60. Windows that fail are skipped, so
            // RelaxCurveSize can be smaller than the window count.
            for (i = 0; i < (size - 32) / 5; i++)
            {
                DTDOHRVBiofeedbackResultBase b = new DTDOHRVBiofeedbackResultBase();
                //FIX parametre pacienta musime dat parent
                b.difficulty = r.difficulty;
                b.age = r.age;
                b.sex = r.sex;
                b.AgeGrup = r.AgeGrup;

                res = ProcessRelax(ch, begin + (i * 5), 32, b);

                if (res > 0)
                {

                    r.RelaxCurve[r.RelaxCurveSize] = b;
                    r.RelaxCurveSize++;

                    // timeS is a running sum of window indices, floored at zero, and timeS1 keeps
                    // its peak. For example, indices 3, 3 and -3 give sums 3, 6 and 3, and a peak
                    // of 6.
                    timeS = timeS + (int)b.RelaxIndex;
                    if (timeS < 0)
                        timeS = 0;
                    if (timeS > timeS1)
                        timeS1 = timeS;

                    // Windows are counted into three bands: index 2 or more, index 0 to 1, and
                    // negative index.
                    if (b.RelaxIndex >= 2)
                        r.RelaxCoherence3++;
                    else if (b.RelaxIndex >= 0)
                        r.RelaxCoherence2++;
                    else
                        r.RelaxCoherence1++;

                }
            }

            r.RelaxIndex = 0;

            // With no valid window, the coherence counts and RelaxIndex stay 0. Otherwise the
            // counts become percentages of the window count, and the peak of 6 over 3 windows
            // gives 6 / 3 * 10 / 2 = 10.
            if (r.RelaxCurveSize > 0)
            {
                r.RelaxCoherence1 = (double)r.RelaxCoherence1 / (double)r.RelaxCurveSize * 100.0;
                r.RelaxCoherence2 = (double)r.RelaxCoherence2 / (double)r.RelaxCurveSize * 100.0;
                r.RelaxCoherence3 = (double)r.RelaxCoherence3 / (double)r.RelaxCurveSize * 100.0;
                r.RelaxIndex = (double)timeS1 / (double)r.RelaxCurveSize * 10.0 / 2.0;
            }

            r.status = 1;

            return 1;
        }

        /// <summary>
        /// Returns -100 when the check fails, otherwise the result of the spectrum overload.
        /// </summary>
        public long ProcessRelax(DTChannel channel, long startN, long brN, DTDOHRVBiofeedbackResultBase res)
        {
            if (!DTProc.Check())
                return -100;

            DTChannel ch = channel;

            long begin = startN;
            if (begin > ch.Size - 2)
                begin = ch.Size - 2;
            if (begin < 0)
                begin = 0;

            long bufferSize = brN;
            if (bufferSize > ch.Size)
                bufferSize = ch.Size;
            if (begin + bufferSize > ch.Size)
                bufferSize = ch.Size - begin;
            if (bufferSize <= 0)
                bufferSize = 1;

            long i;

            long average = 0;
            // Samples are read as short, and their integer mean is subtracted so the constant
            // level does not dominate the spectrum.
            for (i = begin; i < begin + bufferSize; i++)
            {
                average = average + (short)ch[i, 0, 0, 0];
            }

            int average1;
            average1 = 0;
            if (bufferSize != 0)
                average1 = (int)(average / bufferSize);

            long size2 = bufferSize;
            // The buffer is at least 64 long and is zeroed first, so a 32-sample window is
            // zero-padded to 64.
            if (size2 < 64)
                size2 = 64;

            DTChannel ch1 = new DTChannel((int)size2);
            ch1.DataType = DSDataType.Double64;
            for (i = 0; i < size2; i++)
                ch1[i, 0, 0, 0] = 0;


            for (i = begin; i < begin + bufferSize; i++)
            {
                ch1[i - begin, 0, 0, 0] = (short)ch[i, 0, 0, 0] - average1;
            }

            DTChannelData spe_power = new DTChannelData((long)(ch1.GetSize(0) * 2));

            // MakeSpectrum writes into spe_power, which is sized at twice the buffer length, and
            // returns how many values it used. SetSize below trims spe_power to that count.
            res.spectarSize = DTMainMath.MakeSpectrum(ch1, 0, (int)ch1.GetSize(0), 17, 0, 1, spe_power);


            // The spectrum is copied into the current result's spectar array only when the
            // whole-series result is being scored.
            if (res is DTDOHRVBiofeedbackResult)
            {
                DTDOHRVBiofeedbackResult r = (DTDOHRVBiofeedbackResult)GetResult();
                r.spectar = new double[res.spectarSize];

                spe_power.CopyToArray(r.spectar);
            }
            spe_power.SetSize((int)res.spectarSize);

            return ProcessRelax(channel, begin, bufferSize, spe_power, res);
        }

        /// <summary>
        /// Returns 1 on success and -100 when the check fails. It returns -3 or -4 when the base
        /// time-domain or frequency-domain routine fails.
        /// </summary>
        public long ProcessRelax(DTChannel channel, long startN, long brN, IList<double> spe_power, DTDOHRVBiofeedbackResultBase res)
        {
            if (!DTProc.Check())
                return -100;

            DTChannel ch = channel;
            long startTemp = startN;
            if (startTemp > ch.Size - 2)
                startTemp = ch.Size - 2;
            if (startTemp < 0)
                startTemp = 0;

            long sizeTemp = brN;
            if (sizeTemp > ch.Size)
                sizeTemp = ch.Size;
            if (startTemp + sizeTemp > ch.Size)
                sizeTemp = ch.Size - startTemp;
            if (sizeTemp <= 0)
                sizeTemp = 1;

            DTDOHRVBiofeedbackResult rs = (DTDOHRVBiofeedbackResult)GetResult();

            // res is made the current result for the two domain routines, and rs is put back on
            // every path after them.
            SetResult(res);

            long retTD = ProcessTDomain(ch, startN, brN);

            if (retTD <= 0)
            {
                SetResult(rs);
                SetError(3, "Can not process HRV time domain parameters.");
                return -3;
            }

            res.spectarSize = spe_power.Count;
            // spectarStep is the reciprocal of the count, so 64 values give 1/64. An empty
            // spectrum leaves it unchanged.
            if (res.spectarSize != 0)
                res.spectarStep = 1.0 / res.spectarSize;

            long retFD = ProcessFDomain(ch, startN, brN, spe_power);

            if (retFD <= 0)
            {
                SetResult(rs);
                SetError(4, "Can not process HRV frequency domain parameters.");
                return -4;
            }
            SetResult(rs);
            
            // A zero total is replaced by 1 to avoid dividing by zero, which leaves all three
            // shares at 0.
            double allPower = res.VLFs + res.LFs + res.HFs;
            if (allPower == 0)
                allPower = 1;

            res.RelaxCoefficient1 = res.VLFs * 100.0 / allPower;
            res.RelaxCoefficient2 = res.LFs * 100.0 / allPower;
            res.RelaxCoefficient3 = res.HFs * 100.0 / allPower;

            // ri comes from comparing the LF share of total power with six falling thresholds, and
            // higher difficulty raises them. A 60% share gives 2 at difficulty 1 and 1 at
            // difficulties 2 and 3.
            int ri = 0;
            if (res.difficulty <= 1)
            {
                if ((res.LFs * 100.0 / allPower) > 64)
                    ri = 3;
                else if ((res.LFs * 100.0 / allPower) > 58)
                    ri = 2;
                else if ((res.LFs * 100.0 / allPower) > 51)
                    ri = 1;
                else if ((res.LFs * 100.0 / allPower) > 43)
                    ri = 0;
                else if ((res.LFs * 100.0 / allPower) > 37)
                    ri = -1;
                else if ((res.LFs * 100.0 / allPower) > 31)
                    ri = -2;
                else
                {
                    ri = -3;
                }
            }
            else if (res.difficulty == 2)
            {
                if ((res.LFs * 100.0 / allPower) > 68)
                    ri = 3;
                else if ((res.LFs * 100.0 / allPower) > 62)
                    ri = 2;
                else if ((res.LFs * 100.0 / allPower) > 55)
                    ri = 1;
                else if ((res.LFs * 100.0 / allPower) > 47)
                    ri = 0;
                else if ((res.LFs * 100.0 / allPower) > 41)
                    ri = -1;
                else if ((res.LFs * 100.0 / allPower) > 35)
                    ri = -2;
                else
                {
                    ri = -3;
                }
            }
            else if (res.difficulty >= 3)
            {
                if ((res.LFs * 100.0 / allPower) > 70)
                    ri = 3;
                else if ((res.LFs * 100.0 / allPower) > 66)
                    ri = 2;
                else if ((res.LFs * 100.0 / allPower) > 59)
                    ri = 1;
                else if ((res.LFs * 100.0 / allPower) > 51)
                    ri = 0;
                else if ((res.LFs * 100.0 / allPower) > 45)
                    ri = -1;
                else if ((res.LFs * 100.0 / allPower) > 39)
                    ri = -2;
                else
                {
                    ri = -3;
                }

            }
            res.RelaxIndex = ri;
            // RelaxIndex1 is the LF share offset by 47, so a 60% share gives 13.
            res.RelaxIndex1 = (res.LFs * 100.0 / allPower) - 47.0;

            return 1;
        }

        /// <summary>
        /// Maps signal.test1 to difficulty 1, 2 or 3, then runs the base processing. Values of 1 or
        /// less and a null signal both give 1.
        /// </summary>
        public async override Task<long> ProcessAsync(DTSignal signal, long channel, long startN, long brN)
        {
            if (!DTProc.Check())
                return -100;

            DTDOHRVBiofeedbackResult r = (DTDOHRVBiofeedbackResult)GetResult();
            r.difficulty = 1;

            if (signal != null)
            {
                if (signal.test1 <= 1)
                {
                    r.difficulty = 1;
                }
                else if (signal.test1 == 2)
                {
                    r.difficulty = 2;
                }
                else if (signal.test1 >= 3)
                {
                    r.difficulty = 3;
                }
            }

            return await base.ProcessAsync(signal, channel, startN, brN);
        }
    }
}

using System;
using System.Collections.Generic;

using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Proc.Ca
{
    /// <summary>
    /// ECG beat analysis: finds the beats of a channel (DTMainMath's R detector) and measures
    /// each beat's P, QRS and T landmarks into a DTDOQRSResult (r* sample positions, v* values,
    /// intervals in ms), then classifies the newest beats of a list.
    /// </summary>
    public class DTCaECG : DTCaBase
    {
        // Beat marks of the beats channel: 11 normal, 21 ventricular, 101 to 189 device beats.
        const int BitNormal = 11;
        const int BitVentricular = 21;

        public DTQRSSettings QRSSettings = null;
        /// <summary>
        /// Above 0, the P, Q, S and T peaks found are written into the beats channel as their
        /// annotation codes (ECG_P_peak ...), on samples that hold no mark.
        /// </summary>
        public int DoBitsWave = 1;
        /// <summary>
        /// Above 0, ProcessECG keeps every measured beat in the result's ResultCurve.
        /// </summary>
        public int EnableResultCurve = 1;

        public DTCaECG(IDSContext c) : base(c)
        {
        }

        public DTCaECG(IDSContext c, DTDOECGResult r) : base(c, r)
        {
        }

        static bool IsBeat(double b)
        {
            return b == BitNormal || b == BitVentricular || (b > 100 && b < 190);
        }

        /// <summary>
        /// Detects the beats of ch from start over size samples into chBits and measures each.
        /// Returns the number of beats.
        /// </summary>
        public int ProcessECG(DTChannel ch, long start, long size, DTChannel chBits)
        {
            if (ch == null || chBits == null) return -1;
            if (QRSSettings == null) QRSSettings = new DTQRSSettings();
            if (chBits.Size < ch.Size) chBits.SetSize(ch.Size);

            DTMainMath.AutoDetectRRfromSignal(ch, chBits, QRSSettings, start, start + size);

            var res = GetResult() as DTDOECGResult;
            var curve = new List<DTDOQRSResult>();
            long last = -1;
            double rr_sum = 0;
            int rr_n = 0, ventricular = 0;
            for (long i = start; i < start + size && i < chBits.Size; i++)
            {
                if (!IsBeat(chBits[i])) continue;
                if (chBits[i] == BitVentricular) ventricular++;

                var q = new DTDOQRSResult();
                if (ProcessQRS(ch, ch, chBits, i, 0, 0, q) > 0) curve.Add(q);
                if (last >= 0)
                {
                    rr_sum += i - last;
                    rr_n++;
                }
                last = i;
            }

            if (res != null)
            {
                if (rr_n > 0 && ch.frequency > 0) res.HR_Average = 60.0 * ch.frequency * rr_n / rr_sum;
                res.VentricularExtrasystole = ventricular;
                if (curve.Count > 0) res.QRS = curve[curve.Count / 2];
                if (EnableResultCurve > 0) res.ResultCurve = curve;
            }
            return rr_n + (last >= 0 ? 1 : 0);
        }

        /// <summary>
        /// Measures the beat marked at index (ch2 gives the wave, ch the sampling rate). Returns 1
        /// when the QRS width lies within the settings' qrs_min..qrs_max, 0 when it does not, and
        /// -1 when there is nothing to measure.
        /// </summary>
        public int ProcessQRS(DTChannel ch, DTChannel ch2, DTChannel chBits, long index, int p1, int p2, DTDOQRSResult r, DTDOECGResult res = null, int p3 = 0, int p4 = 0)
        {
            if (ch2 == null) ch2 = ch;
            if (ch == null || r == null) return -1;
            double fs = ch.frequency;
            long n = ch2.Size;
            if (fs <= 0 || index < 0 || index >= n) return -1;

            Func<double, long> ms = t => (long)Math.Round(t * fs / 1000.0);
            Func<long, long> clip = i => Math.Max(0, Math.Min(n - 1, i));
            double sign = (QRSSettings != null && QRSSettings.wave_polarity < 0) ? -1 : 1;

            // R: the top near the mark.
            long rR = index;
            for (long i = clip(index - ms(60)); i <= clip(index + ms(60)); i++)
                if (sign * ch2[i] > sign * ch2[rR]) rR = i;

            // Isoelectric line: the flattest 20 ms between 200 and 60 ms before R.
            double baseline = ch2[clip(rR - ms(80))];
            double best = double.MaxValue;
            long w = Math.Max(1, ms(20));
            for (long s = clip(rR - ms(200)); s + w <= clip(rR - ms(60)); s++)
            {
                double mn = double.MaxValue, mx = double.MinValue, sum = 0;
                for (long i = s; i < s + w; i++) { mn = Math.Min(mn, ch2[i]); mx = Math.Max(mx, ch2[i]); sum += ch2[i]; }
                if (mx - mn < best) { best = mx - mn; baseline = sum / w; }
            }
            double amp = Math.Abs(ch2[rR] - baseline);
            if (amp <= 0) return -1;

            long rQ = rR, rS = rR;
            for (long i = clip(rR - ms(60)); i < rR; i++) if (sign * ch2[i] < sign * ch2[rQ]) rQ = i;
            for (long i = rR + 1; i <= clip(rR + ms(80)); i++) if (sign * ch2[i] < sign * ch2[rS]) rS = i;

            // QRS onset and end (J point): the wave back within 5 % of the R height of the line.
            long rQs = rQ;
            while (rQs > clip(rQ - ms(60)) && Math.Abs(ch2[rQs] - baseline) > 0.05 * amp) rQs--;
            long rSe = rS;
            while (rSe < clip(rS + ms(100)) && Math.Abs(ch2[rSe] - baseline) > 0.05 * amp) rSe++;

            // T: the largest deviation from 80 to 450 ms after the QRS; its start and end where it
            // falls to 30 % and 10 % of its height.
            long rT = clip(rSe + ms(80));
            for (long i = rT; i <= clip(rR + ms(450)); i++)
                if (Math.Abs(ch2[i] - baseline) > Math.Abs(ch2[rT] - baseline)) rT = i;
            double tAmp = Math.Abs(ch2[rT] - baseline);
            long rTs = rT;
            while (rTs > rSe && Math.Abs(ch2[rTs] - baseline) > 0.3 * tAmp) rTs--;
            long rTe = rT;
            while (rTe < clip(rT + ms(250)) && Math.Abs(ch2[rTe] - baseline) > 0.1 * tAmp) rTe++;

            // P: the largest deviation from 300 to 40 ms before the QRS onset.
            long rP = clip(rQs - ms(300));
            for (long i = rP; i <= clip(rQs - ms(40)); i++)
                if (Math.Abs(ch2[i] - baseline) > Math.Abs(ch2[rP] - baseline)) rP = i;
            double pAmp = Math.Abs(ch2[rP] - baseline);
            long rPs = rP;
            while (rPs > clip(rP - ms(100)) && Math.Abs(ch2[rPs] - baseline) > 0.2 * pAmp) rPs--;
            long rPe = rP;
            while (rPe < rQs && Math.Abs(ch2[rPe] - baseline) > 0.2 * pAmp) rPe++;

            r.XStep = 1.0 / fs;
            r.VStep = ch2.VStep;
            r.vBaseLine = baseline;
            r.rPs = rPs; r.rP = rP; r.rPe = rPe;
            r.rQs = rQs; r.rQ = rQ; r.rQe = rR;
            r.rR = rR;
            r.rSs = rR; r.rS = rS; r.rS2 = rSe; r.rSe = rSe;
            r.rTs = rTs; r.rT = rT; r.rTe = rTe;
            r.vPs = ch2[rPs]; r.vP = ch2[rP]; r.vPe = ch2[rPe];
            r.vQs = ch2[rQs]; r.vQ = ch2[rQ]; r.vQe = ch2[rR];
            r.vR = ch2[rR];
            r.vSs = ch2[rR]; r.vS = ch2[rS]; r.vS2 = ch2[rSe]; r.vSe = ch2[rSe];
            r.vTs = ch2[rTs]; r.vT = ch2[rT]; r.vTe = ch2[rTe];

            double k = 1000.0 / fs;
            r.QRS = (rSe - rQs) * k;
            r.PRint = (rQs - rPs) * k;
            r.PRseg = (rQs - rPe) * k;
            r.QT = (rTe - rQs) * k;
            r.STseg = (rTs - rSe) * k;
            r.STint = (rTe - rSe) * k;
            // ST level 60 ms after the J point, against the isoelectric line.
            r.vST = ch2[clip(rSe + ms(60))] - baseline;

            // QTc (Bazett) from the interval to the beat before.
            if (chBits != null)
            {
                for (long i = index - 1; i >= 0 && i > index - (long)(2 * fs) && i < chBits.Size; i--)
                {
                    if (IsBeat(chBits[i]))
                    {
                        r.QTc = r.QT / Math.Sqrt((index - i) / fs);
                        break;
                    }
                }
            }

            bool ventricular = (chBits != null && index < chBits.Size && chBits[index] == BitVentricular) || r.QRS >= 120;
            r.AnnotationType = ventricular ? DTAnnotationType.ECG_V_peak : DTAnnotationType.R_peak;

            if (DoBitsWave > 0 && chBits != null)
            {
                SetBit(chBits, rP, DTAnnotationType.ECG_P_peak);
                SetBit(chBits, rQ, DTAnnotationType.ECG_Q_peak);
                SetBit(chBits, rS, DTAnnotationType.ECG_S_peak);
                SetBit(chBits, rT, DTAnnotationType.ECG_T_peak);
            }
            if (res != null) res.QRS = r;

            int qrs_min = QRSSettings != null ? QRSSettings.qrs_min : 40;
            int qrs_max = QRSSettings != null ? QRSSettings.qrs_max : 130;
            return (r.QRS >= qrs_min && r.QRS <= qrs_max) ? 1 : 0;
        }

        static void SetBit(DTChannel chBits, long i, DTAnnotationType a)
        {
            if (i >= 0 && i < chBits.Size && chBits[i] == 0) chBits[i] = (int)a;
        }

        /// <summary>
        /// Classifies the newest beat of list against the beats from index from on: its kind
        /// (AnnotationType), the rate (AnnotationType2: tachycardia above 100/min, bradycardia
        /// below 60/min) and a finding (AnnotationType3: a premature beat, under 80 % of the mean
        /// interval, ventricular or atrial by its mark and width; else QTc above 470 ms; else PR
        /// above 200 ms). Returns that beat, or null for an empty list.
        /// </summary>
        public DTDOQRSResult DoQRSAnalyses(DTDOECGResult res, int from, IList<DTDOQRSResult> list, DTChannel ch, DTChannel chBits, int mode)
        {
            if (list == null || list.Count == 0) return null;
            var last = list[list.Count - 1];
            if (last == null) return null;
            if (from < 0) from = 0;

            double fs = (ch != null && ch.frequency > 0) ? ch.frequency : 0;
            var rr = new List<double>();
            for (int i = Math.Max(from, 1); i < list.Count; i++)
            {
                if (list[i] != null && list[i - 1] != null && list[i].rR > list[i - 1].rR)
                    rr.Add(list[i].rR - list[i - 1].rR);
            }

            last.AnnotationType2 = 0;
            last.AnnotationType3 = 0;
            if (fs > 0 && rr.Count > 0)
            {
                double mean = 0;
                foreach (var v in rr) mean += v;
                mean /= rr.Count;
                double hr = 60.0 * fs / mean;
                if (hr > 100) last.AnnotationType2 = DTAnnotationType.Tachycardia;
                else if (hr < 60) last.AnnotationType2 = DTAnnotationType.Bradycardia;

                if (rr.Count > 1)
                {
                    double prev = 0;
                    for (int i = 0; i < rr.Count - 1; i++) prev += rr[i];
                    prev /= rr.Count - 1;
                    if (rr[rr.Count - 1] < 0.8 * prev)
                        last.AnnotationType3 = last.AnnotationType == DTAnnotationType.ECG_V_peak
                            ? DTAnnotationType.ECG_VentricularExtrasystoleType1
                            : DTAnnotationType.ECG_AtrialExtrasystoleType1;
                }
            }
            if (last.AnnotationType3 == 0 && last.QTc > 470) last.AnnotationType3 = DTAnnotationType.ECG_LongQT;
            if (last.AnnotationType3 == 0 && last.PRint > 200) last.AnnotationType3 = DTAnnotationType.ECG_AVBlock1Degree;

            if (res != null) res.QRS = last;
            return last;
        }
    }
}

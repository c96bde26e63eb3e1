/*
 * Turns the signals of a measurement into RR-interval channels, in milliseconds, and keeps the
 * result for the context. The static GetRR converts one channel according to its category. ECG and
 * pulse channels go through QRS detection and the gaps between marked beats are measured.
 * Heart-rate values are inverted, several slow channels are reduced to one value per second, and
 * RR channels pass through. GetRR1 applies this to every channel of a signal, and the RR property
 * runs it lazily on the current Signal before picking RRChannel, the first result with more than
 * four samples. Setting Signal, RR or RRChannel resets Results.status to NONE when Results exists,
 * and GetCleanRR filters a given RR signal into a new one.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;

using System;
using GALRALIX.DT.Lib1.DO.Results;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTSignalRRContext : DTSignalContext
    {
        /// <summary>
        /// RR signal cached by the RR property; null means it is rebuilt from the current signal on
        /// the next read.
        /// </summary>
        protected DTSignal sRR;
        /// <summary>
        /// Channel picked from sRR by the RR setter, or set directly through RRChannel.
        /// </summary>
        protected DTChannel chRR;

        public DTSignalRRContext(IDSContext c) : base(c)
        {
        }

        public DTSignalRRContext(IDSContext c, DTMeasurement s, int index = 0) : base(c, s, index)
        {
        }
        /// <summary>
        /// sRR is cleared and dropped only when its channel list exists; chRR is shrunk to zero
        /// samples before it is dropped, and the base disposal runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (sRR?.Channels != null)
            {
                sRR.Channels.Clear();
                sRR = null;
            }

            if (chRR != null)
            {
                chRR.SetSize(0);
                chRR = null;
            }

            base.Dispose(disposing);
        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.SignalBase;
        }

        /// <summary>
        /// Builds a new signal with the same patient, measurement and signal info, type and status
        /// as the given one, holding one filtered copy of each DTChannel in it. Samples outside the
        /// Min–Max window are dropped, and interior samples that jump by more than 1.3 × CClean
        /// from an in-range neighbour are dropped. A second pass then smooths any remaining step
        /// larger than CClean. The sRR parameter, not the field, is read, and null input yields
        /// null.
        /// </summary>
        public DTSignal GetCleanRR(DTSignal sRR, int CClean, int type)
        {
            if (sRR == null)
            {
                return null;
            }
            var newdsr = new DTSignal();
            newdsr.patientinfo = sRR.patientinfo;
            newdsr.measurementinfo = sRR.measurementinfo;
            newdsr.signalinfo = sRR.signalinfo;
            newdsr.type = sRR.type;
            newdsr.status = sRR.status;
            for (int j = 0; j < sRR.Size; j++)
            {
                DTChannel ch = sRR.GetChannel(j) as DTChannel;
                if (ch == null)
                {
                    continue;
                }
                var ch1 = new DTChannel();
                newdsr.AddChannel(ch1, false);
                ch1.DoCopy(ch);
                ch1.SetSize((int)ch.GetSize());
                // Accepted range is 400–1600 ms, widened to 300 ms at the low end for the HRV3
                // test.
                ch1.Min = 400;
                if (type == (int)DTTest.HRV3)
                {
                    ch1.Min = 300;
                }
                ch1.Max = 1600;

                // i counts kept samples written into ch1; nexcl counts how many samples in a row
                // were just dropped, so the next check knows whether the previous sample survived.
                int i = 0;
                int val = 700;
                int nexcl = 0;
                for (int l = 0; l < ch.GetSize(); l++)
                {
                    val = (int)ch[l];
                    if (val > ch1.Max || val < ch1.Min)
                    {
                        nexcl++;
                        continue;
                    }
                    // Only interior samples are jump-checked, because the tests read ch[l - 1] or
                    // ch[l + 1]; the first and last sample pass if they are in range.
                    if (l > 0 && l <= ch.GetSize() - 2)
                    {
                        // After a kept sample, a jump of more than 1.3 × CClean from the in-range
                        // previous raw value drops this one. With CClean 100 and values 800, 820,
                        // 1000, 810, the 1000 differs by 180 from 820 and is dropped, while the
                        // last sample 810 is kept, giving 800, 820, 810.
                        if (nexcl == 0 && Math.Abs(val - ch[l - 1]) > CClean * 1.3 && ch[l - 1] <= ch1.Max && ch[l - 1] >= ch1.Min)
                        {
                            nexcl++;
                            continue;
                        }
                        // After a dropped sample there is no trusted previous value, so this one
                        // is compared with the next raw value instead and dropped if it differs by
                        // more than 1.3 × CClean from an in-range neighbour.
                        if (nexcl > 0 && Math.Abs(val - ch[l + 1]) > CClean * 1.3 && ch[l + 1] <= ch1.Max && ch[l + 1] >= ch1.Min)
                        {
                            nexcl++;
                            continue;
                        }
                    }
                    ch1[i] = val;
                    nexcl = 0;
                    i++;
                }
                // Trims the copy to the kept count.
                ch1.SetSize(i);

                // Each value whose step from its predecessor exceeds CClean is replaced by the
                // mean of its two neighbours. The loop works in place, so a replaced value becomes
                // the predecessor for the next test, and the first and last values are never
                // changed.
                for (int l = 0; l < (int)ch1.GetSize() - 2; l++)
                {
                    if (Math.Abs(ch1[l] - ch1[l + 1]) > CClean)
                    {
                        ch1[l + 1] = (ch1[l] + ch1[l + 2]) / 2;
                    }
                }
            }
            return newdsr;
        }

        /// <summary>
        /// Uses the context's own test for the QRS settings.
        /// </summary>
        public DTChannel GetRR(DTChannel ch, long startN = 0, long brN = 0)
        {
            return GetRR(ch, test, startN, brN);
        }

        /// <summary>
        /// Returns an RR view of one channel over samples startN to startN + brN, where a brN of 0
        /// or -1 means the whole channel size. Depending on the category the result is a new
        /// channel or the input channel instance itself.
        /// </summary>
        public static DTChannel GetRR(DTChannel ch, DTTestType test, long startN = 0, long brN = 0)
        {
            var RR = new DTChannel();

            if (brN == 0 || brN == -1)
                brN = (long)ch.GetSize();

            // For ECG and pulse channels, a byte marker channel chq is filled by QRS detection,
            // and the gaps between marked samples become RR intervals.
            if (ch.ch_cattype == DTChCatType.ECG || ch.ch_cattype == DTChCatType.PL)
            {
                DTChannel chq = new DTChannel();
                chq.DoCopy1(ch);
                if (!(chq.data is DTChannelData1DByte))
                {
                    chq.data = new DTChannelData1DByte();
                }
                chq.DataType = DSDataType.Byte;
                chq.ch_cattype = ch.ch_cattype;
                chq.frequency = ch.frequency;
                // The data offset is copied only for a window that starts at sample zero.
                if (startN == 0)
                {
                    chq.data.SetOffset(ch.data.offset);
                    chq.data.offset_enable = ch.data.offset_enable;
                }
                if (ch?.data?.EnableEmptyChunks == true)
                {
                    chq.data_chunk_size = ch.data_chunk_size;
                    chq.data.EnableEmptyChunks = true;
                    chq.data.DataChunkSize = chq.data_chunk_size;
                }


                chq.XStep = ch.XStep;
                chq.VStep = ch.VStep;
                chq.XStart = ch.XStart;
                chq.VStart = ch.VStart;
                chq.SetInvalidValue(0, 0, 0);
                // Marker storage is allocated for startN + brN samples, through a buffered init
                // above 720000 samples.
                if (ch.GetSize() != chq.GetSize())
                {
                    if (startN + brN > 720000)
                        chq.initDataWithBuffer(ch.GetBufferSize(), startN + brN);
                    else
                        chq.initData(startN + brN);
                }

                var qrsSt = DTUtilsStatic.GetQRSSettings(test, null, 1);
                Proc.DTMainMath.AutoDetectRRfromSignal(ch, chq, qrsSt, startN, startN + brN, 0);

                // Starts with room for 5000 intervals in milliseconds, range 0–5000.
                RR.initData(5000);
                RR.ch_cattype = DTChCatType.RR;
                if (ch.ch_cattype == DTChCatType.PL)
                {
                    RR.ch_cattype = DTChCatType.RR1;
                }
                RR.DataType = DSDataType.UInt16;
                RR.frequency = 1;
                RR.status = 0;

                RR.XStart = 0;
                RR.XStep = 1;
                RR.VStart = 0;
                RR.VStep = 1;
                RR.XLabel = "nb";
                RR.VLabel = "ms";

                RR.Min = 0;
                RR.Max = 5000;

                int nrr = 0;
                int lastn = 0;
                for (int i = 0; i < brN; i++)
                {
                    // Whenever fewer than 100 free slots remain, the channel grows to nrr + 1000.
                    if (RR.Size < nrr + 100)
                    {
                        RR.SetSize(nrr + 1000);
                    }
                    if (chq[startN + i, 0, 0, 0] == (int)DTAllEventsECG.CHQRSecg)
                    {
                        // Interval since the previous marker, converted to ms. lastn starts at 0,
                        // so the first value is measured from the window start: at 500 Hz, markers
                        // at 400 and 800 give 800 ms and 800 ms.
                        RR[nrr] = (i - lastn) * 1000.0 / chq.frequency;
                        lastn = i;
                        nrr++;
                    }
                }
                // Trims to the number of detected beats.
                RR.SetSize(nrr);
            }
            else if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
            {
                // RR input is returned unchanged, as the same instance.
                RR = ch;
            }
            else if (ch.ch_cattype == DTChCatType.HeartRate)
            {
                // Heart rate in beats per minute becomes an interval of 60000 / value ms, so 75
                // gives 800 ms; a zero rate stays zero instead of being divided by.
                RR.DoCopy1(ch);
                RR.DataType = DSDataType.UInt16;
                RR.SetSize(brN);
                RR.ch_cattype = DTChCatType.RR;
                RR.VLabel = "ms";
                RR.Min = 0;
                RR.Max = 5000;
                for (int i = 0; i < RR.Size; i++)
                {
                    double val = ch[startN + i, 0, 0, 0];
                    if (val != 0)
                        val = 60 * 1000 / val;
                    RR[i] = val;
                }
            }
            else if (ch.ch_cattype == DTChCatType.Events ||
                ch.ch_cattype == DTChCatType.SPO2 ||
                ch.ch_cattype == DTChCatType.Temperature ||
                ch.ch_cattype == DTChCatType.Speed ||
                ch.ch_cattype == DTChCatType.Force ||
                ch.ch_cattype == DTChCatType.Direction ||
                ch.ch_cattype == DTChCatType.BloodPressure ||
                ch.ch_cattype == DTChCatType.Altitude ||
                ch.ch_cattype == DTChCatType.Power ||
                 ch.ch_cattype == DTChCatType.Cadence ||
                ch.ch_cattype == DTChCatType.GPSLocation ||
                ch.ch_cattype == DTChCatType.Voltage)
            {
                // Channels sampled above 1 Hz are reduced to one value per whole second; the index
                // guard drops the samples of a trailing partial second.
                if (ch.frequency > 1)
                {
                    // type 1 keeps the last sample of each second, type 2 (Events) keeps the last
                    // positive sample, and type 3 (Direction) adds all samples of the second into
                    // the slot.
                    int type = 1;
                    if (ch.ch_cattype == DTChCatType.Events)
                    {
                        type = 2;
                    }
                    if (ch.ch_cattype == DTChCatType.Direction)
                    {
                        type = 3;
                    }
                    RR.DoCopy(ch, 0, -1, -1);
                    RR.initData((int)(brN / ch.frequency));
                    RR.frequency = 1;
                    for (int i = 0; i < brN; i++)
                    {
                        if ((int)(i / ch.frequency) < RR.Size)
                        {
                            if (type == 1)
                            {
                                RR[(int)(i / ch.frequency)] = ch[startN + i, 0, 0, 0];
                            }
                            if (type == 2 && ch[startN + i, 0, 0, 0] > 0)
                            {
                                RR[(int)(i / ch.frequency)] = ch[startN + i, 0, 0, 0];
                            }
                            if (type == 3)
                            {
                                RR[(int)(i / ch.frequency)] = ch[startN + i, 0, 0, 0] + RR[(int)(i / ch.frequency)];
                            }
                        }
                    }
                }
                else
                {
                    // At 1 Hz or less the channel is returned as it is.
                    RR = ch;
                }
            }
            else
            {
                // Any other category yields an empty RR channel with RR labels and range.
                RR.initData(0);
                RR.ch_cattype = DTChCatType.RR;
                RR.DataType = DSDataType.UInt16;
                RR.frequency = 1;
                RR.status = 0;
                RR.XStart = 0;
                RR.XStep = 1;
                RR.VStart = 0;
                RR.VStep = 1;
                RR.XLabel = "nb";
                RR.VLabel = "ms";


                RR.Min = 0;
                RR.Max = 5000;
            }
            return RR;
        }

        public DTChannel GetRRChannel(DTSignal sig)
        {
            return GetRRChannel1(sig);
        }

        /// <summary>
        /// Same choice as the RR setter: the first channel of GetRR1's result with more than four
        /// samples, or null when there is none or sig is null.
        /// </summary>
        public static DTChannel GetRRChannel1(DTSignal sig)
       {
            DTSignal ch1 = GetRR1(sig);
            if (ch1 == null || ch1.GetChannelCount() <= 0)
                return null;
            DTChannel RR = null;
            if (ch1 != null && ch1.GetChannelCount() > 0)
            {
                for (int i = 0; i < ch1.Size; i++)
                {
                    if (ch1.GetChannel(i) != null && ch1.GetChannel(i).GetSize() > 4)
                    {
                        RR = ch1.GetChannel(i);
                        break;
                    }
                }
            }
            else
                RR = null;
            return RR;
        }

        public DTSignal GetRR(DTSignal sig)
        {
            return GetRR1(sig);
        }

        /// <summary>
        /// Converts each DTChannel of sig with the signal's own test and copies patient,
        /// measurement and signal info; null input gives null.
        /// </summary>
        public static DTSignal GetRR1(DTSignal sig)
        {
            DTSignal dsr = null;
            if (sig == null)
            {
                dsr = null;
                return null;
            }
            else
            {
                dsr = new DTSignal();
                dsr.patientinfo = sig.patientinfo;
                dsr.measurementinfo = sig.measurementinfo;
                dsr.signalinfo = sig.signalinfo;

                for (int i = 0; i < sig.Size; i++)
                {
                    DTChannel ch = sig.GetChannel(i) as DTChannel;

                    // A channel that is not a DTChannel is left out of the result.
                    if (ch == null)
                    {
                        continue;
                    }
                    DTChannel RR = GetRR(ch, sig.test);

                    dsr.AddChannel(RR, false);
                    // Once an ECG or pulse channel has produced more than 120 intervals, later
                    // channels are not converted at all.
                    if ((ch.ch_cattype == DTChCatType.ECG || ch.ch_cattype == DTChCatType.PL) && RR != null && RR.GetSize() > 120)
                        break;
                }
            }
            return dsr;
        }

        public override void InitContext()
        {
            base.InitContext();
        }

        [System.ComponentModel.Bindable(false)]
        public override DTSignal Signal
        {
            get => this.signal;
            set
            {
                // Clearing RR through its setter also clears RRChannel and resets the results
                // status, so both are rebuilt from the new signal on the next read.
                this.signal = value;
                this.RR = null;
            }
        }

        [System.ComponentModel.Bindable(false)]
        public DTSignal RR
        {
            get
            {
                // Lazily converts the current signal on first read; assigning through the setter
                // also picks RRChannel.
                if (this.sRR == null && this.signal != null)
                    this.RR = GetRR(this.signal);
                return this.sRR;
            }
            set
            {
                this.sRR = value;
                DTChannel ch = null;
                // Picks the first channel with more than four samples, so very short results are
                // skipped.
                if (this.sRR != null && this.sRR.GetChannelCount() > 0)
                {
                    for (int i = 0; i < this.sRR.Size; i++)
                    {
                        if (this.sRR.GetChannel(i) != null && this.sRR.GetChannel(i).GetSize() > 4)
                        {
                            ch = this.sRR.GetChannel(i);
                            break;
                        }
                    }
                }
                else
                    ch = null;
                this.RRChannel = ch;
                if (this.Results != null)
                {
                    this.Results.status = (int)DTContextStatus.NONE;
                }
            }
        }

        [System.ComponentModel.Bindable(false)]
        public DTChannel RRChannel
        {
            get
            {
                if (this.chRR == null && this.signal != null)
                {
                    // RR is read only for its side effect: the RR setter assigns chRR.
                    DTSignal ch = this.RR;
                }
                return this.chRR;
            }
            set
            {
                // Setting a channel directly leaves sRR unchanged.
                this.chRR = value;

                if (this.Results != null)
                {
                    this.Results.status = (int)DTContextStatus.NONE;
                }
            }
        }



    }
}

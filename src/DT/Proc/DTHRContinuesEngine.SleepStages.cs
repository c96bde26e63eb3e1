/*
 * Derives a sleep-stage code and a set of heart-rate-variability values from the "hr" or "rr"
 * channel, for the samples added since the previous call. It steps through the new range 10
 * samples at a time. At each step it takes a 128-sample window of cleaned RR intervals and
 * computes the mean interval, SDNN, an RMS of successive differences and the VLF/LF/HF/TP band
 * powers. The band powers come from a whole-span CWT prepared once up front for long spans, or
 * from an FFT of each window otherwise. The band ratios give a raw code, which is pushed into the
 * sleep_stage_buffer field and smoothed by a vote across that buffer before it is written to the
 * sleep_stage channel. The buffer and the channels_info indices persist across calls, so each call
 * resumes where the last one stopped.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Base;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Signal.Filter;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Calc.CaBP;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Proc.Ca;

namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine : DTObjectBase
    {

        /// <summary>
        /// Returns 1 both when there is nothing new to process and after a completed pass.
        /// </summary>
        public virtual int Calculate_SleepStages()
        {
            string rid = "hr";
            if (channels_info.channel[rid] == null) rid = "rr";
            DTChannel channel_hr = channels_info.channel[rid];
            DTChannel channel_hr2 = channels_info.channel["hr"];
            // The main channel and the interval source are "hr", or "rr" if "hr" is absent. The
            // method returns -1 when sleep stages are disabled or both channels are missing.
            if (channel_hr2 == null) channel_hr2 = channels_info.channel["rr"];
            if (!Enable_SleepStages || channel_hr == null || channel_hr2 == null) return -1;

            // ch_main_freq is the main channel's sample rate, used to convert between seconds and
            // sample counts throughout.
            double ch_main_freq = channel_hr.frequency;

            double k1 = 1;
            // k1 converts a main-channel sample index into a sleep_stage channel index. For
            // example, with a main rate of 4 and a sleep_stage rate of 1, k1 = 0.25, so main index
            // 400 maps to sleep_stage index 100.
            if (channels_info.channel["sleep_stage"] != null && channel_hr != null && channels_info.channel["sleep_stage"].frequency != ch_main_freq)
            {
                k1 = channels_info.channel["sleep_stage"].frequency / ch_main_freq;
            }

            double k2 = 1;
            // k2 does the same for the HRV outputs. It defaults to 1 when hrv_tp is
            // absent or has the same frequency.
            if (channels_info.channel["hrv_tp"] != null && channel_hr != null && channels_info.channel["hrv_tp"].frequency != ch_main_freq)
            {
                k2 = channels_info.channel["hrv_tp"].frequency / ch_main_freq;
            }

            double VLF = 0;
            double LF = 0;
            double HF = 0;
            double VLF1 = 0;
            double TP = 0;
            double LF_HF = 0;
            double HF_percent = 0;
            double RelaxValue = 0;
            double SDNN = 0;
            double SD2 = 0;
            double AvgRR = 0;


            if (channel_hr == null) return -1;
            // ChannelRealWidth is the exclusive end of processing, in main-channel samples.
            double ChannelRealWidth = GetChannelSize(channel_hr);


            // Converts the stored sleep_stage progress back into main-channel samples, e.g. 100 /
            // 0.25 = 400.
            double CurrentDataPosition = channels_info.last_update_index["sleep_stage"] / k1;
            // If the truncated end equals the stored position, no new samples have arrived, and
            // the method returns without touching any state.
            if ((long)ChannelRealWidth == (long)CurrentDataPosition)
                return 1;

            // Caps the end so that the processed range does not exceed TimeMax, expressed in the
            // units of XStep.
            if (TimeMax > 0 && ChannelRealWidth * channel_hr.XStep > TimeMax)
                ChannelRealWidth = TimeMax / channel_hr.XStep;

            // Moves the start forward so that processing does not begin before TimeStart.
            if (TimeStart > 0 && CurrentDataPosition * channel_hr.XStep < TimeStart)
                CurrentDataPosition = TimeStart / channel_hr.XStep;

            // Starts slightly before the stored position: 100 / (1000 / f) equals f / 10 samples,
            // plus 3 more. At f = 250 that is 25 + 3 = 28 samples back.
            int rrPos = (int)(CurrentDataPosition - (100 / (1000 / ch_main_freq)) - 3);
            // When the span is longer than SignalOffLimit seconds, only the last f *
            // SignalOffLimit samples are processed. For example, f = 4 and a limit of 600 leave
            // 2400 samples.
            if (SignalOffLimit > 0 && (ChannelRealWidth - rrPos) / ch_main_freq > SignalOffLimit)
            {
                rrPos = (int)(ChannelRealWidth - (ch_main_freq * SignalOffLimit));
            }
            if (rrPos < 0) rrPos = 0;

            // rrMin and rrMax are exclusive bounds on the intervals that enter the mean and SDNN.
            // They are taken from the ECG RR state if present, else from the PL state, else they
            // default to 400 and 1400.
            int rrMin = 400;
            if (channel_ecg_rrstate != null) rrMin = channel_ecg_rrstate.rr_min_hrv;
            else if (channel_pl_rrstate != null) rrMin = channel_pl_rrstate.rr_min_hrv;
            int rrMax = 1400;
            if (channel_ecg_rrstate != null) rrMax = channel_ecg_rrstate.rr_max_hrv;
            else if (channel_pl_rrstate != null) rrMax = channel_pl_rrstate.rr_max_hrv;

            DTChannel rrchannel = channel_hr2;
            DTChannelData2D CWT_result_rr = null;
            double cwt_k = 1;
            // pos stays fixed as the CWT origin, so each window later reads its CWT column at
            // offset i - pos.
            int pos = rrPos;
            int ch2_size = (int)(ChannelRealWidth - rrPos);
            // The CWT is computed only when the newly added span, measured from
            // CurrentDataPosition rather than rrPos, exceeds 900 seconds.
            if (Enable_HRV_CWT && (ChannelRealWidth - CurrentDataPosition) / ch_main_freq > 15 * 60)//HRV CWT only for record bigger then 15 min
            {
                double freq_start1 = 0;
                // Scales run from 0 to half the RR channel rate in 64 equal steps. At a rate of 4
                // that gives an end of 2 and a step of 0.03125.
                double freq_end1 = rrchannel.frequency / 2.0;

                int count = 64;
                double step = (freq_end1 - freq_start1) / count;
                double[] rr_array = DTCaHRV.GetCleanRR_Array(rrchannel, rrchannel.ch_cattype == DTChCatType.HeartRate, false, QRS_Detection_Mode, pos, ch2_size, true);
                if (rr_array != null)
                {
                    // The CWT length becomes the length of the cleaned interval array rather than
                    // the raw sample span.
                    ch2_size = rr_array.Length;
                    CWT_result_rr = new DTChannelData2D();

                    cwt_k = DTMainMath.MakeCWT1(rrchannel, pos, ch2_size, 4, 1, rrchannel.frequency, 0, freq_start1, freq_end1, step, CWT_result_rr);
                    // A non-positive scale factor discards the CWT, and every window then falls
                    // back to its own FFT.
                    if (cwt_k <= 0) CWT_result_rr = null;
                }
            }

            // Each iteration produces one HRV sample and one sleep_stage sample, at indices
            // derived from i.
            for (int i = rrPos; i < ChannelRealWidth; i += 10)
            {
                // A value of 0 means the window was not classified. It is still pushed into the
                // vote buffer.
                uint sleep_stage = 0;

                if (rrchannel != null)
                {
                    // Reset per window, so that a window failing the checks below does not carry
                    // over the previous window's values.
                    SDNN = 0;
                    VLF = 0;
                    LF = 0;
                    HF = 0;
                    VLF1 = 0;
                    TP = 0;
                    LF_HF = 0;
                    HF_percent = 0;
                    RelaxValue = 0;
                    SD2 = 0;
                    AvgRR = 0;


                    int LFc = 0;
                    // The window covers the 128 samples before i.
                    double[] rr_array = DTCaHRV.GetCleanRR_Array(rrchannel, rrchannel.ch_cattype == DTChCatType.HeartRate, false, QRS_Detection_Mode, i - 128, 128, false);
                    // A null result becomes an empty array, so the loops below do nothing and defs
                    // becomes 128.
                    if (rr_array == null) rr_array = new double[0];
                    // defs counts the intervals missing from the 128-sample window. A spectrum is
                    // computed only when defs < 40, which means at least 89 intervals.
                    int defs = 128 - rr_array.Length;
                    for (int j = 0; j < rr_array.Length; j++)
                    {
                        double x = rr_array[j];
                        // Only intervals strictly between rrMin and rrMax count toward the mean.
                        // If none qualify, AvgRR stays 0.
                        if (x < rrMax && x > rrMin)
                        {
                            AvgRR += x;
                            LFc++;
                        }
                    }
                    if (LFc != 0) AvgRR = AvgRR / (double)LFc;

                    LFc = 0;
                    for (int j = 0; j < rr_array.Length; j++)
                    {
                        double x = rr_array[j];
                        // Index 0 is skipped so that j - 1 exists. Only the current interval is
                        // range-checked, not its predecessor. For [800, 820, 790]: AvgRR ≈ 803.3,
                        // SD2 = sqrt((400 + 900) / 2) ≈ 25.5, and SDNN = sqrt((16.7² + 13.3²) / 2)
                        // ≈ 15.1.
                        if (j > 0 && x < rrMax && x > rrMin)
                        {
                            SD2 += ((rr_array[j] - rr_array[j - 1]) * (rr_array[j] - rr_array[j - 1]));
                            SDNN += ((rr_array[j] - AvgRR) * (rr_array[j] - AvgRR));
                            LFc++;
                        }
                    }
                    if (LFc != 0) SDNN = System.Math.Sqrt(SDNN / (double)LFc);
                    if (LFc != 0) SD2 = System.Math.Sqrt(SD2 / (double)LFc);
                    if (defs < 40)
                    {
                        DTCaTrend.ProcessFFT_Result FFT_result = null;
                        // With a CWT, the window's spectrum is read at column i - pos and scaled
                        // by cwt_k. Otherwise it is computed by FFT from the window's intervals.
                        if (CWT_result_rr != null)
                        {
                            FFT_result = DTCaTrend.ProcessFFTfromCWT(CWT_result_rr, i - pos, cwt_k, 1);
                        }
                        else
                        {
                            FFT_result = DTCaTrend.ProcessFFT(rr_array, 0, rr_array.Length, 1);
                        }
                        // Classification and the HRV output both require every band power to be
                        // positive. Otherwise sleep_stage stays 0 for this step.
                        if (FFT_result != null && FFT_result.SpectarSize > 0 && FFT_result.TP > 0 && FFT_result.VLF > 0 && FFT_result.LF > 0 && FFT_result.HF > 0)
                        {
                            TP = FFT_result.TP;
                            VLF = FFT_result.VLF;
                            LF = FFT_result.LF;
                            HF = FFT_result.HF;
                            VLF1 = FFT_result.VLF1;
                            // LF_HF holds the sum VLF + LF + HF. RelaxValue is LF / HF, and
                            // HF_percent is LF as a percentage of that sum. With VLF = 100, LF =
                            // 300 and HF = 200, the sum is 600, RelaxValue is 1.5 and HF_percent
                            // is 50.
                            LF_HF = VLF + LF + HF;
                            if (HF > 0)
                            {
                                RelaxValue = LF / HF;
                            }
                            if (LF_HF > 0)
                            {
                                HF_percent = LF * 100.0 / LF_HF;
                            }

                            if (Enable_HRV)
                            {
                                // im is the HRV output index, rescaled to the hrv_tp channel's
                                // rate when that channel exists, and i otherwise.
                                long im = i;
                                if (channels_info.channel["hrv_tp"] != null)
                                    im = (long)(i * channels_info.channel["hrv_tp"].frequency / ch_main_freq);
                                channels_info.last_realdata_time["hrv"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hrv"] = im;
                                channels_info.last_value["hrv_sdnn"] = SDNN;
                                channels_info.last_realdata_time["hrv_sdnn"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hrv_sdnn"] = im;

                                double k = 1d;

                                channels_info.last_value["hrv_vlf"] = VLF / k;
                                channels_info.last_realdata_time["hrv_vlf"] = DSDateTime.NowTicks();
                                channels_info.last_value["hrv_lf"] = LF / k;
                                channels_info.last_realdata_time["hrv_lf"] = DSDateTime.NowTicks();
                                channels_info.last_value["hrv_hf"] = HF / k;
                                channels_info.last_realdata_time["hrv_hf"] = DSDateTime.NowTicks();
                                channels_info.last_value["hrv_lfhf"] = RelaxValue;
                                channels_info.last_realdata_time["hrv_lfhf"] = DSDateTime.NowTicks();
                                channels_info.last_value["hrv_tp"] = TP;
                                channels_info.last_realdata_time["hrv_tp"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hrv_tp"] = im;
                                channels_info.last_value["hrv_relax"] = HF_percent;
                                channels_info.last_realdata_time["hrv_relax"] = DSDateTime.NowTicks();

                                if (channels_info.channel["hrv_tp"] != null && !ContinuesMode && im - channels_info.last_realdata_index["hrv_tp"] > expire_time_hrv * channels_info.channel["hrv_tp"].frequency)
                                {
                                    channels_info.last_value["hrv_sdnn"] = 0;
                                    channels_info.last_value["hrv_vlf"] = 0;
                                    channels_info.last_value["hrv_lf"] = 0;
                                    channels_info.last_value["hrv_hf"] = 0;
                                    channels_info.last_value["hrv_tp"] = 0;
                                    channels_info.last_value["hrv_lfhf"] = 0;
                                    channels_info.last_value["hrv_relax"] = 0;
                                }
                                if (channels_info.channel["hrv_sdnn"] != null)
                                {
                                    // Each HRV channel is grown to im + 1 before index im is
                                    // written. Channels that do not exist are skipped, but their
                                    // last_value entries are still kept.
                                    channels_info.channel["hrv_sdnn"].SetSizeC((int)im + 1);
                                    channels_info.channel["hrv_sdnn"][(int)im] = channels_info.last_value["hrv_sdnn"];
                                }
                                if (channels_info.channel["hrv_vlf"] != null)
                                {
                                    channels_info.channel["hrv_vlf"].SetSizeC((int)im + 1);
                                    channels_info.channel["hrv_vlf"][(int)im] = channels_info.last_value["hrv_vlf"];
                                }
                                if (channels_info.channel["hrv_lf"] != null)
                                {
                                    channels_info.channel["hrv_lf"].SetSizeC((int)im + 1);
                                    channels_info.channel["hrv_lf"][(int)im] = channels_info.last_value["hrv_lf"];
                                }
                                if (channels_info.channel["hrv_hf"] != null)
                                {
                                    channels_info.channel["hrv_hf"].SetSizeC((int)im + 1);
                                    channels_info.channel["hrv_hf"][(int)im] = channels_info.last_value["hrv_hf"];
                                }
                                if (channels_info.channel["hrv_tp"] != null)
                                {
                                    channels_info.channel["hrv_tp"].SetSizeC((int)im + 1);
                                    channels_info.channel["hrv_tp"][(int)im] = channels_info.last_value["hrv_tp"];
                                }
                                if (channels_info.channel["hrv_lfhf"] != null)
                                {
                                    channels_info.channel["hrv_lfhf"].SetSizeC((int)im + 1);
                                    // The LF/HF ratio and HF_percent are stored multiplied by 100
                                    // in their channels.
                                    channels_info.channel["hrv_lfhf"][(int)im] = channels_info.last_value["hrv_lfhf"] * 100;
                                }
                                if (channels_info.channel["hrv_relax"] != null)
                                {
                                    channels_info.channel["hrv_relax"].SetSizeC((int)im + 1);
                                    channels_info.channel["hrv_relax"][(int)im] = channels_info.last_value["hrv_relax"] * 100;
                                }
                                if (Enable_HRV_Spectogram && channels_info.channel["hrv_spect"] != null)
                                {
                                    if (FFT_result?.SpectarData != null)
                                    {
                                        // mp is 256 / 15000. mk starts at 2, is multiplied by 4
                                        // when the spectrum came from the CWT, and is then
                                        // multiplied by the spectrum size. Each bin is written as
                                        // value * mp * mk + 1, capped at 255.
                                        double mp = 256.0 / (250 * 60);
                                        double mk = 2;
                                        if (CWT_result_rr != null) mk *= 4;
                                        mk = mk * FFT_result.SpectarSize / 1;
                                        DTChannel Achannel_sp = channels_info.channel["hrv_spect"];
                                        Achannel_sp.SetSizeC((int)im + 1);
                                        // Only the first half of the spectrum is written, and
                                        // writing stops early at the end of the spectrum data or
                                        // at the channel's YSize.
                                        for (int sp = 0; sp < FFT_result.SpectarSize / 2; sp++)
                                        {
                                            if (sp >= FFT_result.SpectarData.size || sp >= Achannel_sp.YSize) break;
                                            double value = FFT_result.SpectarData[sp] * mp * mk + 1;
                                            if (value > 255) value = 255;
                                            Achannel_sp[(int)im, sp, 0, 0] = value;
                                        }
                                    }
                                }
                            }

                            // The raw code is chosen from the VLF/TP share, LF/HF and VLF1/VLF,
                            // checked in this order. For example, VLF = 100 and TP = 1000 give 0.1
                            // ≤ 0.11; with LF/HF = 1.5 the first test fails and the code is 2016.
                            // Only 2011, 2012, 2016 and 2018 are produced here.
                            if (VLF / TP <= 0.11 && LF / HF < 1.1)
                            {
                                sleep_stage = 2018;
                            }
                            else
                            if (VLF / TP <= 0.11)
                            {
                                sleep_stage = 2016;
                            }
                            else
                            if (VLF / TP <= 0.14 && VLF1 / VLF > 0.6)
                            {
                                sleep_stage = 2012;
                            }
                            else
                            {
                                sleep_stage = 2011;
                            }
                        }
                    }
                }
                // Shifts the history right by one so the newest code sits at index 0. The buffer
                // is a field, so the vote also covers windows from earlier calls.
                for (int j = sleep_stage_buffer.Length - 1; j > 0; j--)
                {
                    sleep_stage_buffer[j] = sleep_stage_buffer[j - 1];
                }
                sleep_stage_buffer[0] = (int)sleep_stage;
                // The vote runs only for a classified window, so unclassified windows leave
                // last_value unchanged.
                if (sleep_stage > 0)
                {
                    // Counters for the vote. c8 counts codes 2012 to 2019, c10 counts the same set
                    // without 2013, c6 counts 2015 to 2019, and the others count a single code
                    // each.
                    int c1 = 0;
                    int c2 = 0;
                    int c3 = 0;
                    int c4 = 0;
                    int c5 = 0;
                    int c6 = 0;
                    int c7 = 0;
                    int c8 = 0;
                    int c9 = 0;
                    int c10 = 0;
                    int c11 = 0;
                    for (int j = 0; j < sleep_stage_buffer.Length; j++)
                    {
                        if (sleep_stage_buffer[j] == 2010)
                        {
                            c1++;
                        }
                        if (sleep_stage_buffer[j] == 2011)
                        {
                            c2++;
                        }
                        if (sleep_stage_buffer[j] == 2012)
                        {
                            c3++;
                            c10++;
                            c8++;
                        }
                        if (sleep_stage_buffer[j] == 2013)
                        {
                            c8++;
                        }
                        if (sleep_stage_buffer[j] == 2014)
                        {
                            c9++;
                            c10++;
                            c8++;
                        }
                        if (sleep_stage_buffer[j] == 2015)
                        {
                            c6++;
                            c10++;
                            c8++;
                        }
                        if (sleep_stage_buffer[j] == 2016)
                        {
                            c5++;
                            c6++;
                            c10++;
                            c8++;
                        }
                        if (sleep_stage_buffer[j] == 2017)
                        {
                            c7++;
                            c6++;
                            c10++;
                            c8++;
                        }
                        if (sleep_stage_buffer[j] == 2018)
                        {
                            c4++;
                            c6++;
                            c10++;
                            c8++;
                        }
                        if (sleep_stage_buffer[j] == 2019)
                        {
                            c11++;
                            c6++;
                            c10++;
                            c8++;
                        }
                    }
                    // The first match wins, in this order. Code 2012 needs more than a third of
                    // the buffer, and every other case needs more than half, using integer
                    // division. With a buffer of 12, that means at least 5 versus at least 7
                    // entries.
                    int cr = 0;
                    if (c3 > sleep_stage_buffer.Length / 3)
                    {
                        cr = 2012;
                    }
                    else
                        if (c11 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2019;
                    }
                    else
                            if (c4 + c11 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2018;
                    }
                    else
                            if (c7 + c4 + c11 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2017;
                    }
                    else
                            if (c5 + c7 + c4 > sleep_stage_buffer.Length / 2)
                    {
                        // This tests the combined share of 2016, 2017 and 2018. Both the 2014-only
                        // count and the broader c10 count map to 2014.
                        cr = 2016;
                    }
                    else
                                if (c9 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2014;
                    }
                    else
                                    if (c10 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2014;
                    }
                    else
                                        if (c6 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2015;
                    }
                    else
                                            if (c8 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2013;
                    }
                    else
                                                if (c2 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2011;
                    }
                    else
                                                    if (c1 > sleep_stage_buffer.Length / 2)
                    {
                        cr = 2010;
                    }
                    // If no code reaches its share, cr stays 0 and the previously voted value
                    // stays in place.
                    if (cr > 0)
                    {
                        channels_info.last_value["sleep_stage"] = cr;
                        channels_info.last_realdata_time["sleep_stage"] = DSDateTime.NowTicks();
                        // The update index is stored in sleep_stage channel units, which is what
                        // the expiry check below compares against.
                        channels_info.last_realdata_index["sleep_stage"] = (long)(i * k1);
                    }
                }

                if (channels_info.channel["sleep_stage"] != null)
                {
                    // Outside continuous mode, the output drops to 0 once no vote has succeeded
                    // for expire_time_sleep_events seconds' worth of sleep_stage samples. For
                    // example, 60 at a rate of 1 means a gap of more than 60 samples.
                    if (!ContinuesMode && i * k1 - channels_info.last_realdata_index["sleep_stage"] > expire_time_sleep_events * channels_info.channel["sleep_stage"].frequency)
                    {
                        channels_info.last_value["sleep_stage"] = 0;
                    }
                    // The index i * k1 is truncated, so with k1 = 0.25, i = 410 writes index 102.
                    channels_info.channel["sleep_stage"].SetSizeC((int)(i * k1) + 1);
                    channels_info.channel["sleep_stage"][(int)(i * k1)] = channels_info.last_value["sleep_stage"];
                }
            }
            // After the loop, the channel is sized to the full, possibly TimeMax-capped, width.
            if (channels_info.channel["sleep_stage"] != null)
                channels_info.channel["sleep_stage"].SetSizeC(ChannelRealWidth * k1);
            // Stored in sleep_stage units, so the next call divides it by k1 to get back
            // ChannelRealWidth and resumes from there.
            channels_info.last_update_index["sleep_stage"] = ChannelRealWidth * k1;
            // The HRV progress is stored in hrv_tp units through k2.
            channels_info.last_update_index["hrv"] = ChannelRealWidth * k2;
            if (Enable_HRV)
            {
                // Every HRV channel is resized to the end of the range, and its update index is
                // recorded even when the channel itself does not exist.
                double ik = ChannelRealWidth * k2;
                if (channels_info.channel["hrv_sdnn"] != null)
                {
                    channels_info.channel["hrv_sdnn"].SetSizeC(ik);
                }
                channels_info.last_update_index["hrv_sdnn"] = ik;
                if (channels_info.channel["hrv_vlf"] != null)
                {
                    channels_info.channel["hrv_vlf"].SetSizeC(ik);
                }
                channels_info.last_update_index["hrv_vlf"] = ik;
                if (channels_info.channel["hrv_lf"] != null)
                {
                    channels_info.channel["hrv_lf"].SetSizeC(ik);
                }
                channels_info.last_update_index["hrv_lf"] = ik;
                if (channels_info.channel["hrv_hf"] != null)
                {
                    channels_info.channel["hrv_hf"].SetSizeC(ik);
                }
                channels_info.last_update_index["hrv_hf"] = ik;
                if (channels_info.channel["hrv_tp"] != null)
                {
                    channels_info.channel["hrv_tp"].SetSizeC(ik);
                }
                channels_info.last_update_index["hrv_tp"] = ik;
                if (channels_info.channel["hrv_lfhf"] != null)
                {
                    channels_info.channel["hrv_lfhf"].SetSizeC(ik);
                }
                channels_info.last_update_index["hrv_lfhf"] = ik;
                if (channels_info.channel["hrv_relax"] != null)
                {
                    channels_info.channel["hrv_relax"].SetSizeC(ik);
                }
                channels_info.last_update_index["hrv_relax"] = ik;
                // The spectrogram index advances only while the spectrogram option is on.
                if (Enable_HRV_Spectogram)
                {
                    if (channels_info.channel["hrv_spect"] != null)
                    {
                        channels_info.channel["hrv_spect"].SetSizeC(ik);
                    }
                    channels_info.last_update_index["hrv_spect"] = ik;
                }
            }
            // Returns 1 once all new samples have been processed.
            return 1;
        }
    }
}

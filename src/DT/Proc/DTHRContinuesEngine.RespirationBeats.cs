using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.AR;
using GALRALIX.DT.Lib2.Analyze;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc
{
    // Обработка непрерывного сигнала из прибора
    public partial class DTHRContinuesEngine : DTObjectBase
    {
        /// <summary>
        /// Prepares the beat-sampled respiration path. The three-slot beat history and the three
        /// last values are cleared before the guard, so even a skipped init leaves them at 0. Only
        /// when respiration is enabled and both the ECG channel and channel_ecg_bits exist does it
        /// reset timing and index bookkeeping and configure the rate filter. Returns -1 when
        /// skipped, 1 otherwise.
        /// </summary>
        public virtual int Init_Respiration()
        {
            // Slot 0 holds the newest beat and slots 1 and 2 the two before it;
            // Calculate_Respiration shifts these and needs all three indices above 0 before it
            // feeds the filter.
            last_respiration_index = new long[3];
            last_respiration = new double[3];

            channels_info.last_value["respiration_calcimp"] = 0;
            channels_info.last_value["respiration_rate"] = 0;
            channels_info.last_value["respiration_tension"] = 0;

            if (!Enable_Respiration || channels_info.channel["ecg"] == null || channel_ecg_bits == null)
            {
                return -1;
            }

            channels_info.last_update_time["respiration_calcimp"] = 0;
            channels_info.last_update_time["respiration_rate"] = 0;
            channels_info.last_update_time["respiration_tension"] = 0;

            channels_info.last_realdata_time["respiration_calcimp"] = 0;
            channels_info.last_realdata_time["respiration_rate"] = 0;
            channels_info.last_realdata_time["respiration_tension"] = 0;

            // Zeroing last_update_index makes the next Calculate_Respiration start from sample 0,
            // subject to TimeStart and SignalOffLimit.
            channels_info.last_update_index["respiration_calcimp"] = 0;
            channels_info.last_update_index["respiration_rate"] = 0;
            channels_info.last_update_index["respiration_tension"] = 0;

            // All filter settings scale with the calcimp output rate, which defaults to 4 when
            // that channel is absent; unlike Calculate_Respiration, a reported frequency of 0 is
            // not replaced here.
            double ch_frequency = 4;

            if (channels_info.channel["respiration_calcimp"] != null)
            {
                ch_frequency = channels_info.channel["respiration_calcimp"].frequency;
            }

            DTBeatToBeatFilterMovingAverage filter = new DTBeatToBeatFilterMovingAverage();

            // Worked example at 4: HighPass_Coeff 48, LowPass_Coeff 2, BufferSize 4, Waves_Coeff
            // (int)0.8 = 0 (raised to 1 below), WavesMin_Coeff 4, WavesMax_Coeff 80.
            filter.HighPass_Coeff = ch_frequency * 12;
            filter.LowPass_Coeff = ch_frequency * 0.5;
            filter.BufferSize = (int)(ch_frequency * 1);
            filter.Waves_Coeff = (int)(ch_frequency * 0.2);

            // The integer cast yields 0 for any rate below 5, so Waves_Coeff is kept at least 1.
            if (filter.Waves_Coeff <= 0)
            {
                filter.Waves_Coeff = 1;
            }

            filter.WavesBufferSize = 4;
            filter.WavesMin_Coeff = ch_frequency * 1;
            filter.WavesMax_Coeff = ch_frequency * 20;

            // The filter table is created lazily and kept; the "respiration" entry overwrites any
            // filter Init_RespirationRate stored under the same key.
            if (filters == null)
            {
                filters = new DSHashtable<DTBeatToBeatFilter>();
            }
            filters["respiration"] = filter;

            // Prepares the smoothing that CalculateFilters2 applies to respiration_rate; it is
            // called without checking whether that channel exists.
            SetFilters2(channels_info.channel["respiration_rate"], "respiration_rate");

            return 1;
        }

        /// <summary>
        /// Processes new samples up to the length of channel_ecg_bits. At each beat mark it records
        /// the ECG value at that sample, draws a straight line in the calcimp output from the
        /// previous beat, and once three beats are in history feeds that line to the filter to
        /// estimate a rate. Every sample also writes the held last values into both outputs.
        /// Returns -1 when disabled or inputs are missing, 1 otherwise, including when nothing new
        /// arrived.
        /// </summary>
        public virtual int Calculate_Respiration()
        {
            if (!Enable_Respiration || channels_info.channel["ecg"] == null || channel_ecg_bits == null)
            {
                return -1;
            }

            // ch_frequency is the calcimp output rate, falling back to 4 when that channel is
            // missing or reports 0.
            double ch_frequency = 4;

            if (channels_info.channel["respiration_calcimp"] != null && channels_info.channel["respiration_calcimp"].frequency != 0)
            {
                ch_frequency = channels_info.channel["respiration_calcimp"].frequency;
            }

            // mult maps an ECG index to a calcimp index; for example ECG at 250 and calcimp at 4
            // give 0.016, so ECG sample 1000 lands on calcimp index 16.
            double mult = 1;

            if (channels_info.channel["ecg"] != null && channels_info.channel["ecg"].frequency != ch_frequency)
            {
                mult = ch_frequency / channels_info.channel["ecg"].frequency;
            }

            // mult1 maps an ECG index directly to a respiration_rate index.
            double mult1 = 1;

            if (channels_info.channel["respiration_rate"] != null && channels_info.channel["ecg"] != null && channels_info.channel["respiration_rate"].frequency != channels_info.channel["ecg"].frequency)
            {
                mult1 = channels_info.channel["respiration_rate"].frequency / channels_info.channel["ecg"].frequency;
            }

            // If respiration_rate has the same rate as ch_frequency, mult2 stays at 1.
            double mult2 = 1;

            // mult2 maps a calcimp index to a rate index. Because each factor equals its frequency
            // ratio whether or not the rates differ, mult * mult2 equals mult1 up to rounding, so
            // rate writes from the beat loop and from the per-sample loop land on the same index
            // scale.
            if (channels_info.channel["respiration_rate"] != null && channels_info.channel["respiration_rate"].frequency != ch_frequency)
            {
                mult2 = channels_info.channel["respiration_rate"].frequency / ch_frequency;
            }

            // new_size is the number of mark samples available; last_i turns the stored calcimp
            // index back into ECG samples by dividing by mult.
            double new_size = GetChannelSize(channel_ecg_bits);
            double last_i = channels_info.last_update_index["respiration_calcimp"] / mult;

            // Comparing truncated values returns early when no whole new sample has arrived since
            // the last call.
            if ((long)new_size == (long)last_i)
            {
                return 1;
            }

            // TimeMax caps the end at that X position (index times XStep); TimeStart moves an
            // earlier start forward to it.
            if (TimeMax > 0 && new_size * channel_ecg_bits.XStep > TimeMax)
            {
                new_size = TimeMax / channel_ecg_bits.XStep;
            }
            if (TimeStart > 0 && last_i * channel_ecg_bits.XStep < TimeStart)
            {
                last_i = TimeStart / channel_ecg_bits.XStep;
            }

            // When the backlog exceeds SignalOffLimit times the ECG frequency in samples, only
            // that many trailing samples are processed; for example frequency 250, limit 10 and
            // 5000 new samples give 20 > 10, so the start moves to new_size - 2500.
            if (SignalOffLimit > 0)
            {
                if ((new_size - last_i) / channels_info.channel["ecg"].frequency > SignalOffLimit)
                {
                    last_i = (int)(new_size - channels_info.channel["ecg"].frequency * SignalOffLimit);
                }
            }

            for (int i = (int)last_i; i < new_size; i++)
            {
                // Codes 11 and 101 to 189 in the mark channel count as beats here; code 21, which
                // Calculate_ECG_Bits also tracks, does not.
                if (channel_ecg_bits[i] == 11 || (channel_ecg_bits[i] > 100 && channel_ecg_bits[i] < 190))
                {
                    // Shifts the history one slot toward older entries, dropping slot 2.
                    for (int j = 1; j >= 0; j--)
                    {
                        last_respiration[j + 1] = last_respiration[j];
                        last_respiration_index[j + 1] = last_respiration_index[j];
                    }
                    // If the gap to the previous beat, as index difference times XStep times 1000,
                    // is above 3000, the whole history is cleared so no line or rate spans the
                    // gap; for example XStep 0.004 and a gap of 800 samples give 3200.
                    if ((i - last_respiration_index[1]) * 1000 * channel_ecg_bits.XStep > 3000)
                    {
                        last_respiration = new double[3];
                        last_respiration_index = new long[3];
                    }
                    last_respiration_index[0] = i;
                    last_respiration[0] = channels_info.channel["ecg"][i];

                    // Index 0 is treated as empty, so a mark at sample 0 never updates the last
                    // value nor starts interpolation.
                    if (last_respiration_index[0] > 0)
                    {
                        channels_info.last_value["respiration_calcimp"] = last_respiration[0];
                        channels_info.last_realdata_time["respiration_calcimp"] = DSDateTime.NowTicks();
                        // last_realdata_index is stored in calcimp units, matching the i * mult
                        // compared against it in the expiry check.
                        channels_info.last_realdata_index["respiration_calcimp"] = (long)(i * mult);
                    }

                    //Интерполяция
                    if (channels_info.channel["respiration_calcimp"] != null && last_respiration_index[0] > 0 && last_respiration_index[1] > 0)
                    {
                        // Overwrites the calcimp output from the previous beat (i2) to the current
                        // one (i1) with a straight line, replacing held values that per-sample
                        // writes put in that span. For example 100 at i2 = 10 and 120 at i1 = 14
                        // give 105, 110 and 115 at indices 11 to 13.
                        int i2 = (int)(last_respiration_index[1] * mult);
                        int i1 = (int)(last_respiration_index[0] * mult);
                        channels_info.channel["respiration_calcimp"].SetSizeC(i1 + 1);
                        channels_info.channel["respiration_calcimp"][i1] = last_respiration[0];
                        channels_info.channel["respiration_calcimp"][i2] = last_respiration[1];
                        for (int j = i2 + 1; j < i1; j++)
                        {
                            channels_info.channel["respiration_calcimp"][j] = last_respiration[1] + (last_respiration[0] - last_respiration[1]) * (j - i2) / (i1 - i2);
                        }

                    }
                    // The rate path waits until three beats are in history, so after a reset it
                    // starts on the third beat. It walks the same line as above, including both
                    // end points, and skips points whose value is 0.
                    if (last_respiration_index[0] > 0 && last_respiration_index[1] > 0 && last_respiration_index[2] > 0 && filters != null && filters["respiration"] != null)
                    {
                        {

                            int i3 = (int)(last_respiration_index[1] * mult);
                            int i1 = (int)(last_respiration_index[0] * mult);
                            for (int i_mult = i3; i_mult <= i1; i_mult++)
                            {
                                double tmp = last_respiration[1] + (last_respiration[0] - last_respiration[1]) * (i_mult - i3) / (i1 - i3);
                                if (tmp == 0) { continue; }
                                filters["respiration"].Calculate1(tmp, i_mult);
                                // A positive len is used as a wave length in calcimp samples,
                                // giving 60 * ch_frequency / len per minute; for example 16
                                // samples at 4 give 15. Only results from 4 to 40 are smoothed by
                                // CalculateFilters2 and accepted; otherwise the previous value is
                                // held.
                                long len = filters["respiration"].CalculateWaves(tmp, i_mult);
                                if (len > 0)
                                {
                                    double calc_mark = 60 * ch_frequency / len;
                                    if (calc_mark >= 4 && calc_mark <= 40)
                                    {
                                        calc_mark = CalculateFilters2("respiration_rate", (long)(i_mult * mult2), calc_mark);
                                        channels_info.last_value["respiration_rate"] = calc_mark;
                                        channels_info.last_realdata_time["respiration_rate"] = DSDateTime.NowTicks();
                                        channels_info.last_realdata_index["respiration_rate"] = (long)(i_mult * mult2);
                                    }
                                }

                                // Writes the current rate, new or held, at i_mult * mult2, after
                                // zeroing it when the last accepted rate is more than
                                // expire_time_respiration times the rate channel frequency in
                                // samples old; ContinuesMode turns that expiry off.
                                if (channels_info.channel["respiration_rate"] != null)
                                {
                                    if (!ContinuesMode)
                                    {
                                        if ((i_mult * mult2 - channels_info.last_realdata_index["respiration_rate"]) > expire_time_respiration * channels_info.channel["respiration_rate"].frequency)
                                        {
                                            channels_info.last_value["respiration_rate"] = 0;
                                        }
                                    }
                                    channels_info.channel["respiration_rate"].SetSizeC((int)(i_mult * mult2) + 1);
                                    channels_info.channel["respiration_rate"][(int)(i_mult * mult2)] = channels_info.last_value["respiration_rate"];
                                }
                            }
                        }
                    }

                }

                // Every ECG sample writes the held calcimp value at i * mult. Several ECG samples
                // map to one calcimp index, so the last of them wins, and the line drawn at the
                // next beat later overwrites the held span.
                if (channels_info.channel["respiration_calcimp"] != null)
                {
                    if (!ContinuesMode)
                    {
                        // This expiry sets last_value["respiration_calcimp"], which is the value
                        // written to the channel below.
                        if ((i * mult - channels_info.last_realdata_index["respiration_calcimp"]) > expire_time_respiration * channels_info.channel["respiration_calcimp"].frequency)
                        {
                            channels_info.last_value["respiration_calcimp"] = 0;
                        }
                    }
                    channels_info.channel["respiration_calcimp"].SetSizeC((int)(i * mult) + 1);
                    channels_info.channel["respiration_calcimp"][(int)(i * mult)] = channels_info.last_value["respiration_calcimp"];
                }

                // Respiration_rate
                if (channels_info.channel["respiration_rate"] != null)
                {
                    // Expiry example: rate channel at 4 and expire_time_respiration 10 zero the
                    // value once i * mult1 is more than 40 past the last accepted rate index.
                    if (!ContinuesMode)
                    {
                        if ((i * mult1 - channels_info.last_realdata_index["respiration_rate"]) > expire_time_respiration * channels_info.channel["respiration_rate"].frequency)
                        {
                            channels_info.last_value["respiration_rate"] = 0;
                        }
                    }
                    channels_info.channel["respiration_rate"].SetSizeC((int)(i * mult1) + 1);
                    channels_info.channel["respiration_rate"][(int)(i * mult1)] = channels_info.last_value["respiration_rate"];
                }
            }

            // Respiration
            if (channels_info.channel["respiration_calcimp"] != null)
            {
                // After the loop both outputs are sized to new_size scaled into their own units.
                channels_info.channel["respiration_calcimp"].SetSizeC(new_size * mult);
            }

            // Respiration_rate
            if (channels_info.channel["respiration_rate"] != null)
            {
                channels_info.channel["respiration_rate"].SetSizeC(new_size * mult1);
            }

            // The stored indices are in output units, and the next call divides by mult or mult1
            // to resume in ECG samples. With TimeMax set, later calls are capped to the same end
            // and process nothing.
            channels_info.last_update_index["respiration_calcimp"] = new_size * mult;
            channels_info.last_update_index["respiration_rate"] = new_size * mult1;
            return 1;
        }

        /// <summary>
        /// Prepares rate estimation from the "respiration" channel itself. The rate's last value is
        /// zeroed even when skipped; otherwise bookkeeping is reset and a filter with the same
        /// settings as Init_Respiration is built, scaled by the respiration channel's frequency,
        /// and stored under the shared "respiration" key.
        /// </summary>
        public virtual int Init_RespirationRate()
        {
            channels_info.last_value["respiration_rate"] = 0;

            if (!Enable_RespirationRate || channels_info.channel["respiration"] == null)
            {
                return -1;
            }

            channels_info.last_update_time["respiration_rate"] = 0;
            channels_info.last_realdata_time["respiration_rate"] = 0;
            channels_info.last_update_index["respiration_rate"] = 0;

            double ch_frequency = 4;

            if (channels_info.channel["respiration"] != null)
            {
                ch_frequency = channels_info.channel["respiration"].frequency;
            }

            DTBeatToBeatFilterMovingAverage filter = new DTBeatToBeatFilterMovingAverage();

            filter.HighPass_Coeff = ch_frequency * 12;
            filter.LowPass_Coeff = ch_frequency * 0.5;
            filter.BufferSize = (int)(ch_frequency * 1);
            // As in Init_Respiration, Waves_Coeff is forced to 1 whenever the frequency is below
            // 5.
            filter.Waves_Coeff = (int)(ch_frequency * 0.2);

            if (filter.Waves_Coeff <= 0)
            {
                filter.Waves_Coeff = 1;
            }

            filter.WavesBufferSize = 4;
            filter.WavesMin_Coeff = ch_frequency * 1;
            filter.WavesMax_Coeff = ch_frequency * 20;

            if (filters == null)
            {
                filters = new DSHashtable<DTBeatToBeatFilter>();
            }
            filters["respiration"] = filter;
            SetFilters2(channels_info.channel["respiration_rate"], "respiration_rate");

            return 1;
        }

        /// <summary>
        /// Feeds each new nonzero valid respiration sample to the "respiration" filter and turns
        /// any positive wave length into a per-minute rate, holding the last accepted value with
        /// expiry and writing it into respiration_rate at the scaled index. Returns -1 when
        /// disabled or when the channel or filter is missing.
        /// </summary>
        public virtual int Calculate_RespirationRate()
        {
            if (!Enable_RespirationRate || channels_info.channel["respiration"] == null || filters == null || filters["respiration"] == null )
            {
                return -1;
            }

            DTChannel ch_resp = channels_info.channel["respiration"];

            double ch_frequency = ch_resp.frequency;

            // mult1 maps a respiration index to a rate index; it stays 1 when the rate channel is
            // missing or both rates match.
            double mult1 = 1;

            if (channels_info.channel["respiration_rate"] != null && ch_resp != null && channels_info.channel["respiration_rate"].frequency != ch_frequency)
            {
                mult1 = channels_info.channel["respiration_rate"].frequency / ch_frequency;
            }

            double new_size = GetChannelSize(ch_resp);
            // Resumes from the stored rate index divided by mult1; Calculate_Respiration writes
            // the same last_update_index key in its own units.
            double last_i = channels_info.last_update_index["respiration_rate"] / mult1;

            if ((long)new_size == (long)last_i)
            {
                return 1;
            }

            if (TimeMax > 0 && new_size * ch_resp.XStep > TimeMax)
            {
                new_size = TimeMax / ch_resp.XStep;
            }
            if (TimeStart > 0 && last_i * ch_resp.XStep < TimeStart)
            {
                last_i = TimeStart / ch_resp.XStep;
            }

            // The backlog limit here is measured with the respiration channel's frequency.
            if (SignalOffLimit > 0)
            {
                if ((new_size - last_i) / ch_frequency > SignalOffLimit)
                {
                    last_i = (int)(new_size - ch_frequency * SignalOffLimit);
                }
            }

            double tmp = 0;

            for (int i = (int)last_i; i < new_size; i++)
            {
                tmp = ch_resp[i];
                // Zeros and the channel's invalid value are skipped outright: they neither reach
                // the filter nor write output for that index.
                if (tmp == 0 || ch_resp.IsInvalidValue(tmp)) { continue; }

                filters["respiration"].Calculate1(tmp, i);
                long len = filters["respiration"].CalculateWaves(tmp, i);

                if (len > 0)
                {
                    // For example input at 25 and len 100 give 15 per minute; values outside 4 to
                    // 40 are dropped and the previous value is held.
                    tmp = 60 * ch_frequency / len;
                    if (tmp >= 4 && tmp <= 40)
                    {
                        tmp = CalculateFilters2("respiration_rate", (long)(i * mult1), tmp);
                        channels_info.last_value["respiration_rate"] = tmp;
                        channels_info.last_realdata_time["respiration_rate"] = DSDateTime.NowTicks();
                        channels_info.last_realdata_index["respiration_rate"] = (long)(i * mult1);
                    }
                }

                if (channels_info.channel["respiration_rate"] != null)
                {
                    if (!ContinuesMode)
                    {
                        if ((i * mult1 - channels_info.last_realdata_index["respiration_rate"]) > expire_time_respiration * channels_info.channel["respiration_rate"].frequency)
                        {
                            channels_info.last_value["respiration_rate"] = 0;
                        }
                    }
                    channels_info.channel["respiration_rate"].SetSizeC((int)(i * mult1) + 1);
                    channels_info.channel["respiration_rate"][(int)(i * mult1)] = channels_info.last_value["respiration_rate"];
                }
            }


            // Respiration_rate
            if (channels_info.channel["respiration_rate"] != null)
            {
                channels_info.channel["respiration_rate"].SetSizeC(new_size * mult1);
            }

            // Stored in rate units so the next call resumes after new_size.
            channels_info.last_update_index["respiration_rate"] = new_size * mult1;
            return 1;
        }

        /// <summary>
        /// Zeroes the tension last value even when disabled. When enabled with a respiration
        /// channel it resets bookkeeping and the running average, so the next accepted swing seeds
        /// the average afresh.
        /// </summary>
        public virtual int Init_RespirationTension()
        {
            channels_info.last_value["respiration_tension"] = 0;
            if (!Enable_RespirationTension || channels_info.channel["respiration"] == null)
            {
                return -1;
            }

            channels_info.last_update_time["respiration_tension"] = 0;
            channels_info.last_realdata_time["respiration_tension"] = 0;
            channels_info.last_update_index["respiration_tension"] = 0;
            respiration_tension_avarage = 0;
            return 1;
        }

        /// <summary>
        /// Estimates a relative breathing depth at steps of about 2 s: for each step it takes the
        /// swing between maximum and minimum over the 8 s before i, normalises it against a running
        /// average of swings, and paints the held result over the 4 s ending at i in
        /// respiration_tension. Returns -1 when disabled or the respiration channel is missing.
        /// </summary>
        public virtual int Calculate_RespirationTension()
        {
            if (!Enable_RespirationTension || channels_info.channel["respiration"] == null)
            {
                return -1;
            }

            DTChannel ch_resp = channels_info.channel["respiration"];

            double ch_frequency = ch_resp.frequency;

            // mult maps a respiration index to a tension index; it stays 1 when the tension
            // channel is missing or rates match.
            double mult = 1;

            if (channels_info.channel["respiration_tension"] != null && ch_resp != null && channels_info.channel["respiration_tension"].frequency != ch_frequency)
            {
                mult = channels_info.channel["respiration_tension"].frequency / ch_frequency;
            }

            double new_size = GetChannelSize(ch_resp);
            double last_i = channels_info.last_update_index["respiration_tension"] / mult;
            if ((long)new_size == (long)last_i)
            {
                return 1;
            }

            if (TimeMax > 0 && new_size * ch_resp.XStep > TimeMax)
            {
                new_size = TimeMax / ch_resp.XStep;
            }
            if (TimeStart > 0 && last_i * ch_resp.XStep < TimeStart)
            {
                last_i = TimeStart / ch_resp.XStep;
            }

            if (SignalOffLimit > 0)
            {
                if ((new_size - last_i) / ch_frequency > SignalOffLimit)
                {
                    last_i = (int)(new_size - ch_frequency * SignalOffLimit);
                }
            }


            // min_value starts at a large sentinel and max_value at 0; if either is unchanged
            // after the scan, the window counts as holding no usable data. count_in_avarage sets
            // the averaging weight and time_in_sec the window length.
            double min_value = 10000000;
            double max_value = 0;
            double converted = 0;
            double count_in_avarage = 30;
            double time_in_sec = 8;

            for (int i = (int)last_i; i < new_size; i++)
            {
                min_value = 10000000;
                max_value = 0;
                // The window covers indices i - ch_frequency * 8 up to i - 1; for example at 25
                // with i = 500 it scans 300 to 499. Out-of-range indices, zeros and invalid values
                // are skipped.
                for (int j = 0; j < ch_frequency * time_in_sec; j++)
                { // Искать в диапазоне
                    int ind = (int)(i - ch_frequency * time_in_sec + j);
                    if (ind < 0 || ind >= new_size)
                    {
                        continue;
                    }

                    double temp = ch_resp[ind];
                    if (temp == 0 || ch_resp.IsInvalidValue(temp)) { continue; }
                    if (temp > max_value)
                    {
                        max_value = temp;
                    }
                    if (temp < min_value)
                    {
                        min_value = temp;
                    }
                }
                // With no usable data the step jumps ahead by 2 s of samples plus the loop's own
                // increment and writes no output.
                if (min_value == 10000000 || max_value == 0)
                {
                    i += (int)(ch_frequency * 2);
                    continue;
                }

                converted = max_value - min_value;

                // Swings below 10 are skipped the same way, without touching the average or the
                // output.
                if (converted < 10)
                {
                    i += (int)(ch_frequency * 2);
                    continue;
                }

                // The first accepted swing after Init seeds the average;
                // respiration_tension_avarage persists between calls.
                if (respiration_tension_avarage == 0)
                {
                    respiration_tension_avarage = converted;
                }

                // Exponential average with weight 1/30, then the swing is scaled so that a swing
                // equal to the average gives 15. For example average 200 and swing 260 give a new
                // average (29 * 200 + 260) / 30 = 202 and a tension of 260 / 202 * 15 ≈ 19.3.
                respiration_tension_avarage = ((count_in_avarage - 1) * respiration_tension_avarage + converted) / count_in_avarage;
                converted = (double)converted / respiration_tension_avarage * 15;

                // Values outside 4 to 40 are not accepted; the previous value is held and may
                // expire just below.
                if (converted >= 4 && converted <= 40)
                {
                    channels_info.last_value["respiration_tension"] = converted;
                    channels_info.last_realdata_time["respiration_tension"] = DSDateTime.NowTicks();
                    channels_info.last_realdata_index["respiration_tension"] = (long)(i * mult);
                }

                if (channels_info.channel["respiration_tension"] != null)
                {
                    if (!ContinuesMode)
                    {
                        if ((i * mult - channels_info.last_realdata_index["respiration_tension"]) > expire_time_respiration * channels_info.channel["respiration_tension"].frequency)
                        {
                            channels_info.last_value["respiration_tension"] = 0;
                        }
                    }

                    channels_info.channel["respiration_tension"].SetSizeC((int)(i * mult) + 1);
                    // Writes the held value over the 4 s of samples ending at i, mapped through
                    // mult; since steps are about 2 s, these spans overlap and later steps
                    // overwrite earlier ones.
                    for (int j = 0; j < ch_frequency * 4; j++)
                    {
                        if (i - j < 0 || i - j >= new_size)
                        {
                            continue;
                        }
                        channels_info.channel["respiration_tension"][(int)((i - j) * mult)] = channels_info.last_value["respiration_tension"];
                    }
                }

                // Together with the loop's i++ this advances 2 s plus one sample per evaluation.
                i += (int)(ch_frequency * 2);
            }

            // Respiration_tension
            if (channels_info.channel["respiration_tension"] != null)
            {
                channels_info.channel["respiration_tension"].SetSizeC(new_size * mult);
            }
            // Stored in tension units; the next call divides by mult to resume.
            channels_info.last_update_index["respiration_tension"] = new_size * mult;
            return 1;
        }

        /// <summary>
        /// Creates, once, a byte channel parallel to the ECG channel for beat marks and a detector
        /// state from QRS_Detection_Mode and PatienInfo. Each call that passes the guard resets the
        /// detector counters and the last two mark indices, even when both objects are reused.
        /// Returns -1 when disabled or the ECG channel is missing.
        /// </summary>
        public virtual int Init_ECG_Bits()
        {
            if (!Enable_ECG_Bits || channels_info.channel["ecg"] == null)
            {
                return -1;
            }

            channels_info.last_update_time["ecg_bits"] = 0;

            if (channel_ecg_bits == null)
            {
                channel_ecg_bits = new DTChannel();
                // DoCopy1 takes the ECG channel's settings, then the data store is replaced with
                // byte storage, buffered like the ECG channel and sized 0, so marks start empty.
                channel_ecg_bits.DoCopy1(channels_info.channel["ecg"]);
                channel_ecg_bits.ch_cattype = DTChCatType.Unknown;
                channel_ecg_bits.data = new DTChannelData1DByte();
                channel_ecg_bits.DataType = DSDataType.Byte;
                // The chunk size follows the ECG channel only when its data uses empty chunks.
                if (channels_info.channel["ecg"]?.data?.EnableEmptyChunks == true)
                {
                    SetupChannelChunkSize(channel_ecg_bits, channels_info.channel["ecg"].data_chunk_size);
                }
                channel_ecg_bits.initDataWithBuffer(channels_info.channel["ecg"].GetBufferSize(), (int)channels_info.channel["ecg"].GetSize(0));
                channel_ecg_bits.SetSizeC(0);
                // Invalid value 0 means an unmarked sample reads 0; the vertical scale starts at 0
                // with step 1.
                channel_ecg_bits.SetInvalidValue(0, 0, 0);
                channel_ecg_bits.VLabel = "";
                channel_ecg_bits.VStart = 0;
                channel_ecg_bits.VStep = 1;
                // StartDate and datetime_mode are copied so mark indices line up in time with ECG
                // samples.
                channel_ecg_bits.StartDate = channels_info.channel["ecg"].StartDate;
                channel_ecg_bits.datetime_mode = channels_info.channel["ecg"].datetime_mode;
            }

            if (channel_ecg_rrstate == null)
            {
                channel_ecg_rrstate = DTUtilsStatic.GetQRSSettings(QRS_Detection_Mode, PatienInfo, 1);
                channel_ecg_rrstate.InitChannel(channels_info.channel["ecg"]);
            }

            channel_ecg_rrstate.rrup = 0;
            channel_ecg_rrstate.rrdown = 0;
            channel_ecg_rrstate.k = 0;
            channel_ecg_rrstate.k1 = 0;
            last_ecg_bit = 0;
            last_ecg_bit1 = 0;

            return 1;
        }

        /// <summary>
        /// Extends the mark channel to the ECG length, runs AutoDetectRRfromSignal1 over the new
        /// range, then records the two latest mark indices. Returns 1 early when both channels
        /// already have the same size, -1 when disabled or inputs are missing.
        /// </summary>
        public virtual int Calculate_ECG_Bits()
        {
            if (!Enable_ECG_Bits || channels_info.channel["ecg"] == null || channel_ecg_bits == null)
            {
                return -1;
            }

            double new_size = GetChannelSize(channels_info.channel["ecg"]);
            double new_size1 = GetChannelSize(channel_ecg_bits);
            if ((long)new_size == (long)new_size1)
            {
                return 1;
            }

            if (TimeMax > 0 && new_size * channel_ecg_bits.XStep > TimeMax)
            {
                new_size = TimeMax / channel_ecg_bits.XStep;
            }
            if (TimeStart > 0 && new_size1 * channel_ecg_bits.XStep < TimeStart)
            {
                new_size1 = TimeStart / channel_ecg_bits.XStep;
            }

            // Starting 4 samples before the end of existing marks reruns detection over that short
            // overlap; for example 1000 existing marks start the scan at 996.
            int i_pos = (int)(new_size1 - 4);
            // SignalOffLimit applies only when it is above 0. The start is then clamped at 0.
            if (SignalOffLimit > 0 && (new_size - i_pos) / channels_info.channel["ecg"].frequency > SignalOffLimit)
            {
                i_pos = (int)(new_size - channels_info.channel["ecg"].frequency * SignalOffLimit);
            }

            if (i_pos < 0) { i_pos = 0; }

            int i_min = i_pos;
            int i_end = (int)new_size;

            // When the length changes, the mark data takes the ECG data's offset and offset_enable
            // before resizing so both use the same index offset.
            if (new_size != channel_ecg_bits.GetSize(0))
            {
                channel_ecg_bits.data.SetOffset(channels_info.channel["ecg"].data.offset);
                channel_ecg_bits.data.offset_enable = channels_info.channel["ecg"].data.offset_enable;
                channel_ecg_bits.SetSize((int)new_size);
            }

            // Detection runs over i_min up to i_end only when the ECG channel holds at least i_end
            // samples; marks go into channel_ecg_bits through channel_ecg_rrstate, which is reused
            // across calls.
            if (GetChannelSize(channels_info.channel["ecg"]) >= i_end)
            {
                DTMainMath.AutoDetectRRfromSignal1(channels_info.channel["ecg"], channel_ecg_bits, channel_ecg_rrstate, i_min, i_end, 0);
            }

            channel_ecg_bits.SetSizeC(new_size);
            // Codes 11, 21 and 101 to 189 count as marks. last_ecg_bit only moves forward, so
            // marks in the rescanned overlap are not counted twice; last_ecg_bit1 keeps the mark
            // before it.
            for (int i = i_pos; i < new_size; i++)
            {
                double value = channel_ecg_bits[i];
                if (value == 11 || value == 21 || (value > 100 && value < 190))
                {
                    if (last_ecg_bit < i)
                    {
                        last_ecg_bit1 = last_ecg_bit;
                        last_ecg_bit = i;
                    }
                }
            }
            return 1;
        }


        /// <summary>
        /// Same steps as Init_ECG_Bits for the "pl" channel, with its own byte mark channel,
        /// detector state and last two mark indices.
        /// </summary>
        public virtual int Init_PL_Bits()
        {
            if (!Enable_PL_Bits || channels_info.channel["pl"] == null)
            {
                return -1;
            }

            channels_info.last_update_time["pl_bits"] = 0;

            if (channel_pl_bits == null)
            {
                channel_pl_bits = new DTChannel();
                channel_pl_bits.DoCopy1(channels_info.channel["pl"]);
                channel_pl_bits.data = new DTChannelData1DByte();
                channel_pl_bits.DataType = DSDataType.Byte;
                channel_pl_bits.ch_cattype = DTChCatType.Unknown;
                if (channels_info.channel["pl"]?.data?.EnableEmptyChunks == true)
                {
                    SetupChannelChunkSize(channel_pl_bits, channels_info.channel["pl"].data_chunk_size);
                }
                channel_pl_bits.initDataWithBuffer(channels_info.channel["pl"].GetBufferSize(), (int)channels_info.channel["pl"].GetSize(0));
                channel_pl_bits.SetSizeC(0);
                channel_pl_bits.SetInvalidValue(0, 0, 0);
                channel_pl_bits.VLabel = "";
                channel_pl_bits.VStart = 0;
                channel_pl_bits.VStep = 1;
                channel_pl_bits.StartDate = channels_info.channel["pl"].StartDate;
                channel_pl_bits.datetime_mode = channels_info.channel["pl"].datetime_mode;
            }

            if (channel_pl_rrstate == null)
            {
                channel_pl_rrstate = DTUtilsStatic.GetQRSSettings(QRS_Detection_Mode, PatienInfo, 1);
                channel_pl_rrstate.InitChannel(channels_info.channel["pl"]);
            }

            channel_pl_rrstate.rrup = 0;
            channel_pl_rrstate.rrdown = 0;
            channel_pl_rrstate.k = 0;
            channel_pl_rrstate.k1 = 0;
            last_pl_bit = 0;
            last_pl_bit1 = 0;

            return 1;
        }

        /// <summary>
        /// Same steps as Calculate_ECG_Bits for the "pl" channel, writing into channel_pl_bits and
        /// tracking last_pl_bit and last_pl_bit1.
        /// </summary>
        public virtual int Calculate_PL_Bits()
        {
            if (!Enable_PL_Bits || channels_info.channel["pl"] == null || channel_pl_bits == null)
            {
                return -1;
            }

            double new_size = GetChannelSize(channels_info.channel["pl"]);
            double new_size1 = GetChannelSize(channel_pl_bits);
            if ((long)new_size == (long)new_size1)
            {
                return 1;
            }

            if (TimeMax > 0 && new_size * channel_pl_bits.XStep > TimeMax)
            {
                new_size = TimeMax / channel_pl_bits.XStep;
            }
            if (TimeStart > 0 && new_size1 * channel_pl_bits.XStep < TimeStart)
            {
                new_size1 = TimeStart / channel_pl_bits.XStep;
            }

            // Rescans 4 samples of overlap, applies the SignalOffLimit backlog cap, then clamps
            // the start at 0, as for ECG marks.
            int i_pos = (int)(new_size1 - 4);
            if (SignalOffLimit > 0 && (new_size - i_pos) / channels_info.channel["pl"].frequency > SignalOffLimit)
            {
                i_pos = (int)(new_size - channels_info.channel["pl"].frequency * SignalOffLimit);
            }

            if (i_pos < 0) { i_pos = 0; }

            int i_min = i_pos;
            int i_end = (int)new_size;

            if (new_size != channel_pl_bits.GetSize(0))
            {
                channel_pl_bits.data.SetOffset(channels_info.channel["pl"].data.offset);
                channel_pl_bits.data.offset_enable = channels_info.channel["pl"].data.offset_enable;
                channel_pl_bits.SetSize((int)new_size);
            }

            if (GetChannelSize(channels_info.channel["pl"]) >= i_end)
            {
                DTMainMath.AutoDetectRRfromSignal1(channels_info.channel["pl"], channel_pl_bits, channel_pl_rrstate, i_min, i_end, 0);

            }


            channel_pl_bits.SetSizeC(new_size);
            for (int i = i_pos; i < new_size; i++)
            {
                double value = channel_pl_bits[i];
                if (value == 11 || value == 21 || (value > 100 && value < 190))
                {
                    if (last_pl_bit < i)
                    {
                        last_pl_bit1 = last_pl_bit;
                        last_pl_bit = i;
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// Clears the last QRS result and zeroes value, time and index bookkeeping for qrs and each
        /// interval and ST key before the guard, so they are cleared even when QRS is disabled. It
        /// then returns -1 when disabled or when the ECG channel or channel_ecg_bits is missing, 1
        /// otherwise.
        /// </summary>
        public virtual int Init_ECG_QRS()
        {
            last_ecg_qrs = null;
            channels_info.last_realdata_time["qrs"] = 0;
            channels_info.last_value["qrs"] = 0;
            channels_info.last_update_time["qrs"] = 0;
            channels_info.last_realdata_time["qrs"] = 0;
            channels_info.last_update_index["qrs"] = 0;

            channels_info.last_value["qrs_st_interval"] = 0;
            channels_info.last_update_time["qrs_st_interval"] = 0;
            channels_info.last_realdata_time["qrs_st_interval"] = 0;
            channels_info.last_update_index["qrs_st_interval"] = 0;

            channels_info.last_value["qrs_qt_interval"] = 0;
            channels_info.last_update_time["qrs_qt_interval"] = 0;
            channels_info.last_realdata_time["qrs_qt_interval"] = 0;
            channels_info.last_update_index["qrs_qt_interval"] = 0;

            // For the two ST elevation average keys only last_value is reset.
            channels_info.last_value["qrs_st_elevation_avarage"] = 0;
            channels_info.last_value["qrs_st_elevation_avarage1"] = 0;
            channels_info.last_value["qrs_st_elevation"] = 0;
            channels_info.last_update_time["qrs_st_elevation"] = 0;
            channels_info.last_realdata_time["qrs_st_elevation"] = 0;
            channels_info.last_update_index["qrs_st_elevation"] = 0;

            channels_info.last_value["qrs_st_delta"] = 0;
            channels_info.last_update_time["qrs_st_delta"] = 0;
            channels_info.last_realdata_time["qrs_st_delta"] = 0;
            channels_info.last_update_index["qrs_st_delta"] = 0;

            channels_info.last_value["qrs_pr_interval"] = 0;
            channels_info.last_update_time["qrs_pr_interval"] = 0;
            channels_info.last_realdata_time["qrs_pr_interval"] = 0;
            channels_info.last_update_index["qrs_pr_interval"] = 0;

            if (!Enable_ECG_QRS || channels_info.channel["ecg"] == null || channel_ecg_bits == null)
            {
                return -1;
            }
            return 1;
        }
    }
}

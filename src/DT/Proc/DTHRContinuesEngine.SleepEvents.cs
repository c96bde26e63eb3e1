/*
 * Detects sleep-breathing events step by step along a base "respiration" channel and prepares
 * state for sleep staging and HRV. Calculate_SleepEvents resumes from the position saved in
 * channels_info.last_update_index["sleep_events"]. On each base step it feeds the matching samples
 * of the SpO2, heart-rate, flow, belt and snore channels into their named filters. It then reads
 * those same filters back to fill three derived channels: belt phase, respiratory sinus arrhythmia
 * and inhale/exhale ratio. It also writes an event code into "sleep_events". Init_SleepStages
 * creates the "sleep_stage" channel when absent and zeroes the progress counters that staging and
 * HRV use in the shared channels_info tables.
 */
using System;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib2.Collect;

namespace GALRALIX.DT.Proc
{
    /// <summary>
    /// Continues stress
    /// </summary>
    public partial class DTHRContinuesEngine : DTObjectBase
    {
        /// <summary>
        /// Calculate sleep events
        /// </summary>
        /// <returns></returns>
        public virtual int Calculate_SleepEvents()
        {
            // Returns -1 when sleep events are disabled or the base channel is missing, and 1
            // otherwise, including when there was nothing new to process.
            string ch_base="respiration";//base frequency has more high value in to the channels
            DTChannel ch1= channels_info.channel[ch_base];
            if (!Enable_SleepEvents || ch1 == null) return -1;
            double frequency = ch1.frequency;
            // k converts a base-channel index into a "sleep_events" index. It stays 1 when
            // "sleep_events" is absent or shares the base rate. With a 25 Hz base and 1 Hz
            // sleep_events, k = 0.04, so base index 500 maps to sleep_events index 20.
            double k = 1;
            if (channels_info.channel["sleep_events"] != null && ch1 != null && channels_info.channel["sleep_events"].frequency != frequency)
                k = channels_info.channel["sleep_events"].frequency / frequency;
            double last_Value = 0;
            if (ch1 != null)
            {
                double channel_size = GetChannelSize(ch1);//get size of the channel
                //check process the channel
                double calculated_size = channels_info.last_update_index["sleep_events"] / k;
                // calculated_size is the saved progress turned back into base samples. With 400
                // saved and k = 0.04 that is 10000. If the base channel is still 10000 samples
                // long, the integer parts match and the method returns before touching any filter.
                if ((long)channel_size == (long)calculated_size) return 1;
                // TimeMax and TimeStart are compared against sample counts multiplied by XStep, so
                // they are in XStep units. They only cap the end and raise the start when they are
                // positive.
                if (TimeMax > 0 && channel_size * ch1.XStep > TimeMax) channel_size = TimeMax / ch1.XStep;//set stop time for demosh signal
                if (TimeStart > 0 && calculated_size * ch1.XStep < TimeStart) calculated_size = TimeStart / ch1.XStep;//from time start computing
                // The start is pulled back by 100 ms worth of base samples plus 3 more, so a few
                // samples are processed again. At 25 Hz one sample is 40 ms, so 100 ms is 2.5
                // samples. With calculated_size 1000 this gives 1000 - 2.5 - 3 = 994.5, which
                // truncates to 994.
                int start_index = (int)(calculated_size - (100 / (1000.0 / frequency)) - 3);//100 milliseconds

                //if channel is much longer than SignalOffLimit
                if (SignalOffLimit > 0 && (channel_size - start_index)/frequency > SignalOffLimit) {
                    // When the unprocessed span, in seconds at the base rate, exceeds
                    // SignalOffLimit, only its last SignalOffLimit seconds are processed. At 25
                    // Hz, a limit of 60, channel_size 10000 and start 0, the span is 400 s. The
                    // start moves to 10000 - 1500 = 8500.
                    start_index = (int)(channel_size - frequency * SignalOffLimit);
                }

                // Both the pull-back and the SignalOffLimit jump can go below zero near the
                // beginning of a recording.
                if (start_index < 0) start_index = 0;
                // The order inside one base step matters. Every source channel first pushes its
                // samples for this step into its filters. Only after that does the code read
                // filter state for phase, ratio and apnea decisions. Moving the reads above the
                // feeding would make them use state from the previous step.
                for (int i = start_index; i < channel_size; i++)
                {
                    //SPO2
                    if (channels_info.channel["spo2"] != null)
                    {
                        string ch = "spo2";
                        // k2 is the number of samples this channel has per base sample. Samples j
                        // run from i*k2 up to, but not including, (i+1)*k2. For spo2 at 1 Hz
                        // against a 25 Hz base, k2 = 0.04, so index j changes only once every 25
                        // base steps. Starting at the ceiling of start feeds each sample only once.
                        double k2 = CalcDivide(channels_info.channel[ch].frequency, frequency);
                        // For a channel faster than the base, for example 250 Hz against 25 Hz, k2
                        // = 10. Step i = 7 then covers source samples 70 through 79.
                        double start = i * k2;
                        double end = (i + 1) * k2;
                        // Filters are looked up by channel name plus a suffix. A missing filter is
                        // skipped, but the sample is still read into last_Value.
                        var filter = filters[ch + "_apnea"];
                        for (int j = (int)Math.Ceiling(start); j < end; j++)
                        {
                            last_Value = channels_info.channel[ch][j];
                            if (filter != null)
                            {
                                // Each sample goes through Calculate1 and then CalculateWaves with
                                // j, its index in its own channel. Filter indices are therefore in
                                // that channel's sample units, which is why later time values
                                // divide by each channel's own frequency.
                                filter.Calculate1(last_Value, j);
                                filter.CalculateWaves(last_Value, j);
                            }
                        }
                    }
                    //hr - electrodes
                    if (channels_info.channel[hr_ch] != null)
                    {
                        string ch = hr_ch;
                        double k2 = CalcDivide(channels_info.channel[ch].frequency, frequency);
                        double start = i * k2;
                        double end = (i + 1) * k2;
                        // Both rate filters on the heart-rate channel receive the same raw
                        // samples. The "_rate2" filter is the one read back later for the sinus
                        // arrhythmia phase.
                        var filter1 = filters[ch + "_rate"];
                        var filter2 = filters[ch + "_rate2"];
                        for (int j = (int)Math.Ceiling(start); j < end; j++)
                        {
                            last_Value = channels_info.channel[ch][j];
                            if (filter1 != null)
                            {
                                filter1.Calculate1(last_Value, j);
                                filter1.CalculateWaves(last_Value, j);
                            }
                            if (filter2 != null)
                            {
                                filter2.Calculate1(last_Value, j);
                                filter2.CalculateWaves(last_Value, j);
                            }
                        }
                    }
                    //respiration - flow
                    if (channels_info.channel[respiration_flow_ch] != null)
                    {
                        string ch = respiration_flow_ch;
                        double k2 = CalcDivide(channels_info.channel[ch].frequency, frequency);
                        double start = i * k2;
                        double end = (i + 1) * k2;
                        var filter1 = filters[ch + "_rate"];
                        var filter2 = filters[ch + "_rate2"];
                        // "_rate" feeds the inhale/exhale ratio and "_rate2" feeds the phase
                        // measures. "_apnea" smooths the raw flow, and "_apnea2" runs on a value
                        // derived from "_apnea" instead of on samples.
                        var filter3 = filters[ch + "_apnea"];
                        var filter4 = filters[ch + "_apnea2"];
                        for (int j = (int)Math.Ceiling(start); j < end; j++)
                        {
                            last_Value = channels_info.channel[ch][j];
                            if (filter1 != null)
                            {
                                filter1.Calculate1(last_Value, j);
                                filter1.CalculateWaves(last_Value, j);
                            }
                            if (filter2 != null)
                            {
                                filter2.Calculate1(last_Value, j);
                                filter2.CalculateWaves(last_Value, j);
                            }
                            if (filter3 != null)
                            {
                                filter3.Calculate1(last_Value, j);
                                filter3.CalculateWaves(last_Value, j);
                            }
                            if (filter4 != null && filter3 != null)
                            {
                                // The "_apnea2" input is the spread between the "_apnea" filter's
                                // AvarageMax_Last and AvarageMin_Last, taken right after that
                                // filter consumed sample j. For example, 1.8 - 0.6 gives 1.2.
                                // "_apnea" must therefore run first. "_apnea2" is fed only when
                                // both filters exist.
                                last_Value = filter3.AvarageMax_Last - filter3.AvarageMin_Last;
                                filter4.Calculate1(last_Value, j);
                                filter4.CalculateWaves(last_Value, j);
                            }
                        }
                    }
                    //respiration - effort_belt
                    if (channels_info.channel[respiration_effort_belt_ch] != null)
                    {
                        // The first effort belt uses the same four-filter chain as the flow
                        // channel. Its "_apnea2" output drives the belt-side apnea mark further
                        // down.
                        string ch = respiration_effort_belt_ch;
                        double k2 = CalcDivide(channels_info.channel[ch].frequency, frequency);
                        double start = i * k2;
                        double end = (i + 1) * k2;
                        var filter1 = filters[ch + "_rate"];
                        var filter2 = filters[ch + "_rate2"];
                        var filter3 = filters[ch + "_apnea"];
                        var filter4 = filters[ch + "_apnea2"];
                        for (int j = (int)Math.Ceiling(start); j < end; j++)
                        {
                            last_Value = channels_info.channel[ch][j];
                            if (filter1 != null)
                            {
                                filter1.Calculate1(last_Value, j);
                                filter1.CalculateWaves(last_Value, j);
                            }
                            if (filter2 != null)
                            {
                                filter2.Calculate1(last_Value, j);
                                filter2.CalculateWaves(last_Value, j);
                            }
                            if (filter3 != null)
                            {
                                filter3.Calculate1(last_Value, j);
                                filter3.CalculateWaves(last_Value, j);
                            }
                            if (filter4 != null && filter3 != null)
                            {
                                last_Value = filter3.AvarageMax_Last - filter3.AvarageMin_Last;
                                filter4.Calculate1(last_Value, j);
                                filter4.CalculateWaves(last_Value, j);
                            }
                        }
                    }
                    //respiration - effort_belt2
                    if (channels_info.channel[respiration_effort_belt2_ch] != null)
                    {
                        // The second belt gets the same chain. Of its filters, only "_rate2" is
                        // read back in this method, for the belt-to-belt phase.
                        string ch = respiration_effort_belt2_ch;
                        double k2 = CalcDivide(channels_info.channel[ch].frequency, frequency);
                        double start = i * k2;
                        double end = (i + 1) * k2;
                        var filter1 = filters[ch + "_rate"];
                        var filter2 = filters[ch + "_rate2"];
                        var filter3 = filters[ch + "_apnea"];
                        var filter4 = filters[ch + "_apnea2"];
                        for (int j = (int)Math.Ceiling(start); j < end; j++)
                        {
                            last_Value = channels_info.channel[ch][j];
                            if (filter1 != null)
                            {
                                filter1.Calculate1(last_Value, j);
                                filter1.CalculateWaves(last_Value, j);
                            }
                            if (filter2 != null)
                            {
                                filter2.Calculate1(last_Value, j);
                                filter2.CalculateWaves(last_Value, j);
                            }
                            if (filter3 != null)
                            {
                                filter3.Calculate1(last_Value, j);
                                filter3.CalculateWaves(last_Value, j);
                            }
                            if (filter4 != null && filter3 != null)
                            {
                                last_Value = filter3.AvarageMax_Last - filter3.AvarageMin_Last;
                                filter4.Calculate1(last_Value, j);
                                filter4.CalculateWaves(last_Value, j);
                            }
                        }
                    }
                    //hr from red wave
                    if (channels_info.channel["hr"] != null)
                    {
                        // The "hr" channel is distinct from hr_ch and has only an "_apnea" filter,
                        // fed sample by sample like the others.
                        string ch = "hr";
                        double k2 = CalcDivide(channels_info.channel[ch].frequency, frequency);
                        double start = i * k2;
                        double end = (i + 1) * k2;
                        var filter1 = filters[ch + "_apnea"];
                        for (int j = (int)Math.Ceiling(start); j < end; j++)
                        {
                            last_Value = channels_info.channel[ch][j];
                            if (filter1 != null)
                            {
                                filter1.Calculate1(last_Value, j);
                                filter1.CalculateWaves(last_Value, j);
                            }
                        }
                    }
                    //sleep_snore
                    if (channels_info.channel["sleep_snore"] != null)
                    {
                        string ch = "sleep_snore";
                        double k2 = CalcDivide(channels_info.channel[ch].frequency, frequency);
                        double start = i * k2;
                        double end = (i + 1) * k2;
                        // The "_average" filter on snore samples is the one whose LastOutputValue
                        // is compared against the snore threshold later in the same step.
                        var filter_average = filters[ch + "_average"];
                        for (int j = (int)Math.Ceiling(start); j < end; j++)
                        {
                            last_Value = channels_info.channel[ch][j];
                            if (filter_average != null)
                            {
                                filter_average.Calculate1(last_Value, j);
                                filter_average.CalculateWaves(last_Value, j);
                            }
                        }
                    }
                    // last_time is the current base position in seconds. The freshness windows of
                    // 20, 15 and 5 seconds below are measured from it.
                    double last_time = i / frequency;
                    //respiration_effort_belt_phase
                    double last_phase = 0;
                    if (channels_info.channel[respiration_effort_belt_ch] != null)
                    {
                        // A null second-belt name is replaced by an empty key before the lookup.
                        if (channels_info.channel[respiration_effort_belt2_ch ?? ""] != null)
                        {
                            var filter1 = filters[respiration_effort_belt_ch + "_rate2"];
                            var filter2 = filters[respiration_effort_belt2_ch + "_rate2"];
                            // t1 and t2 are each filter's last good wave index, converted to
                            // seconds with that channel's own frequency.
                            double t1 = filter1.WavesLastIndexGood / channels_info.channel[respiration_effort_belt_ch].frequency;
                            double t2 = filter2.WavesLastIndexGood / channels_info.channel[respiration_effort_belt2_ch].frequency;
                            // A phase is computed only when both filters report
                            // WavesLastIndex1Good == 0, the first belt's wave buffer holds a
                            // positive period, and both last good waves fall within 20 s of
                            // last_time. Otherwise last_value keeps its earlier phase.
                            if (filter1.WavesLastIndex1Good == 0 && filter2.WavesLastIndex1Good == 0 && filter1.GetWavesBuffer(0) > 0 && last_time - t1 < 20 && last_time - t2 < 20)
                            {
                                // The time offset between the two belts is expressed as degrees of
                                // the first belt's period, which is GetWavesBuffer(0) in samples
                                // divided by its frequency. With t1 = 100, t2 = 101 and a period
                                // of 100 samples at 25 Hz (4 s), the phase is 360 / 4 = 90
                                // degrees.
                                last_phase = Math.Abs((t2 - t1) * 360 / (filter1.GetWavesBuffer(0) / channels_info.channel[respiration_effort_belt_ch].frequency));
                                if (last_phase >= 360) last_phase %= 360;
                                // The result is folded into 0 to 180 degrees: 450 becomes 90 after
                                // the modulo, and 270 becomes 360 - 270 = 90.
                                if (last_phase > 180) last_phase = 360 - last_phase;
                                channels_info.last_value["respiration_effort_belt_phase"] = last_phase;
                                channels_info.last_realdata_time["respiration_effort_belt_phase"] = DSDateTime.NowTicks();
                                // last_realdata_index is stored in the output channel's own index
                                // units, so the expiry test below compares like with like.
                                if (channels_info.channel["respiration_effort_belt_phase"] != null) channels_info.last_realdata_index["respiration_effort_belt_phase"] = (long)(i * CalcDivide(channels_info.channel["respiration_effort_belt_phase"].frequency, frequency));
                            }
                            if (channels_info.channel["respiration_effort_belt_phase"] != null)
                            {
                                double k2 = CalcDivide(channels_info.channel["respiration_effort_belt_phase"].frequency, frequency);
                                // Outside ContinuesMode, a phase not refreshed for more than
                                // expire_time_sleep_events seconds drops to 0. With 30 s at 1 Hz
                                // output, that is more than 30 output samples since the last real
                                // value. In ContinuesMode the last value is held indefinitely.
                                if (!ContinuesMode && i * k2 - channels_info.last_realdata_index["respiration_effort_belt_phase"] > expire_time_sleep_events * channels_info.channel["respiration_effort_belt_phase"].frequency)
                                    channels_info.last_value["respiration_effort_belt_phase"] = 0;
                                // Each step grows the output channel to cover index i*k2 and
                                // writes the held last_value there, so values persist between real
                                // updates. With 1 Hz output on a 25 Hz base, i = 250 writes index
                                // 10, and the 25 base steps that share an index overwrite one
                                // another.
                                channels_info.channel["respiration_effort_belt_phase"].SetSizeC((int)(i * k2) + 1);
                                channels_info.channel["respiration_effort_belt_phase"][(int)(i * k2)] = channels_info.last_value["respiration_effort_belt_phase"];
                            }
                        }
                    }
                    //respiratory_sinus_arrhythmia
                    double last_phase2 = 0;
                    if (channels_info.channel[respiration_effort_belt_ch] != null || channels_info.channel[respiration_flow_ch] != null)
                    {
                        if (channels_info.channel[hr_ch ?? ""] != null)
                        {
                            string ch_respiration = respiration_flow_ch;
                            // The flow channel is preferred as the respiration reference, and the
                            // first belt is used only when flow is absent.
                            if (channels_info.channel[respiration_flow_ch] != null) ch_respiration = respiration_flow_ch;
                            else if (channels_info.channel[respiration_effort_belt_ch] != null) ch_respiration = respiration_effort_belt_ch;
                            var filter1 = filters[ch_respiration + "_rate2"];
                            var filter2 = filters[hr_ch + "_rate2"];
                            double t1 = filter1.WavesLastIndexGood / channels_info.channel[ch_respiration].frequency;
                            double t2 = filter2.WavesLastIndexGood / channels_info.channel[hr_ch].frequency;
                            // Same freshness and period conditions as the belt phase. The phase is
                            // the offset between the respiration and heart-rate "_rate2" waves in
                            // degrees of the respiration period.
                            if (filter1.WavesLastIndex1Good == 0 && filter2.WavesLastIndex1Good == 0 && filter1.GetWavesBuffer(0) > 0 && last_time - t1 < 20 && last_time - t2 < 20)
                            {
                                last_phase2 = Math.Abs((t2 - t1) * 360 / (filter1.GetWavesBuffer(0) / channels_info.channel[ch_respiration].frequency));
                                if (last_phase2 >= 360) last_phase2 %= 360;
                                if (last_phase2 > 180) last_phase2 = 360 - last_phase2;
                                channels_info.last_value["respiratory_sinus_arrhythmia"] = last_phase2;
                                channels_info.last_realdata_time["respiratory_sinus_arrhythmia"] = DSDateTime.NowTicks();
                                // As with the belt phase, the index is stored in the output
                                // channel's own index units so that the expiry check stays
                                // consistent.
                                if (channels_info.channel["respiratory_sinus_arrhythmia"] != null) channels_info.last_realdata_index["respiratory_sinus_arrhythmia"] = (long)(i * CalcDivide(channels_info.channel["respiratory_sinus_arrhythmia"].frequency, frequency));
                            }
                            if (channels_info.channel["respiratory_sinus_arrhythmia"] != null)
                            {
                                double k2 = CalcDivide(channels_info.channel["respiratory_sinus_arrhythmia"].frequency, frequency);
                                // Same expiry and sample-and-hold handling as the belt phase,
                                // applied to the sinus arrhythmia channel.
                                if (!ContinuesMode && i * k2 - channels_info.last_realdata_index["respiratory_sinus_arrhythmia"] > expire_time_sleep_events * channels_info.channel["respiratory_sinus_arrhythmia"].frequency)
                                    channels_info.last_value["respiratory_sinus_arrhythmia"] = 0;
                                channels_info.channel["respiratory_sinus_arrhythmia"].SetSizeC((int)(i * k2) + 1);
                                channels_info.channel["respiratory_sinus_arrhythmia"][(int)(i * k2)] = channels_info.last_value["respiratory_sinus_arrhythmia"];
                            }
                        }
                    }
                    //respiration_inhale_exhale
                    double last_phase3 = 0;
                    if (channels_info.channel[respiration_effort_belt_ch] != null || channels_info.channel[respiration_flow_ch] != null)
                    {
                        string ch_respiration = respiration_flow_ch;
                        if (channels_info.channel[respiration_flow_ch] != null) ch_respiration = respiration_flow_ch;
                        else if (channels_info.channel[respiration_effort_belt_ch] != null) ch_respiration = respiration_effort_belt_ch;
                        // This uses the respiration "_rate" filter, not "_rate2", and needs no
                        // heart-rate channel.
                        var filter1 = filters[ch_respiration + "_rate"];
                        double t1 = filter1.WavesLastIndexGood / channels_info.channel[ch_respiration].frequency;
                        // The first three entries of the wave index buffer must all be positive,
                        // and the last good wave must be under 15 s old.
                        if (filter1.WavesLastIndex1Good == 0 && filter1.GetWavesIndexBuffer(0) > 0 && filter1.GetWavesIndexBuffer(1) > 0 && filter1.GetWavesIndexBuffer(2) > 0 && last_time - t1 < 15)
                        {
                            // The ratio is the gap between index entries 0 and 1 over the gap
                            // between entries 0 and 2. With 1000, 960 and 900 it is 40 / 100 =
                            // 0.4.
                            last_phase3 =  ((double)filter1.GetWavesIndexBuffer(0) - (double)filter1.GetWavesIndexBuffer(1)) / ((double)filter1.GetWavesIndexBuffer(0) - (double)filter1.GetWavesIndexBuffer(2));
                            channels_info.last_value["respiration_inhale_exhale"] = last_phase3;
                            channels_info.last_realdata_time["respiration_inhale_exhale"] = DSDateTime.NowTicks();
                            if (channels_info.channel["respiration_inhale_exhale"] != null) channels_info.last_realdata_index["respiration_inhale_exhale"] = (long)(i * CalcDivide(channels_info.channel["respiration_inhale_exhale"].frequency, frequency));
                        }
                        if (channels_info.channel["respiration_inhale_exhale"] != null)
                        {
                            double k2 = CalcDivide(channels_info.channel["respiration_inhale_exhale"].frequency, frequency);
                            // Same expiry and sample-and-hold handling, applied to the
                            // inhale/exhale channel.
                            if (!ContinuesMode && i * k2 - channels_info.last_realdata_index["respiration_inhale_exhale"] > expire_time_sleep_events * channels_info.channel["respiration_inhale_exhale"].frequency)
                                channels_info.last_value["respiration_inhale_exhale"] = 0;
                            channels_info.channel["respiration_inhale_exhale"].SetSizeC((int)(i * k2) + 1);
                            channels_info.channel["respiration_inhale_exhale"][(int)(i * k2)] = channels_info.last_value["respiration_inhale_exhale"];
                        }
                    }

                    //sunns events analysing
                    uint event_mark = 0;
                    int apnea_mark = 0;
                    double apnea_last_time = 0;
                    int apnea_mark2 = 0;
                    double apnea_last_time2 = 0;
                    // apnea_mark describes flow and apnea_mark2 describes the first belt. Each is
                    // 0 (none), 1 or 2, and is judged only when its "_apnea2" filter has a good
                    // wave under 5 s old.
                    if (channels_info.channel[respiration_flow_ch] != null)
                    {
                        var filter1 = filters[respiration_flow_ch + "_apnea2"];
                        double t1 = filter1.WavesLastIndexGood / channels_info.channel[respiration_flow_ch].frequency;
                        if (filter1.WavesLastIndex1Good == 0 && filter1.GetWavesBuffer(0) > 0 && last_time - t1 < 5)
                        {
                            if (filter1.HighPass_Last * 2 / 3 < filter1.WavesAmplitude_Last) apnea_mark = 1;
                            // Mark 2 is tested after mark 1 and overrides it. For positive
                            // HighPass_Last the 4/5 test implies the 2/3 test. With HighPass_Last
                            // = 30, an amplitude of 22 passes only 20 < 22, giving 1. An amplitude
                            // of 25 also passes 24 < 25, giving 2.
                            if (filter1.HighPass_Last * 4 / 5 < filter1.WavesAmplitude_Last) apnea_mark = 2;
                            // Entry 1 of the wave index buffer, in seconds, is where the event is
                            // later back-filled from.
                            apnea_last_time = filter1.GetWavesIndexBuffer(1) / channels_info.channel[respiration_flow_ch].frequency;
                        }
                    }
                    if (channels_info.channel[respiration_effort_belt_ch] != null)
                    {
                        var filter1 = filters[respiration_effort_belt_ch + "_apnea2"];
                        double t1 = filter1.WavesLastIndexGood / channels_info.channel[respiration_effort_belt_ch].frequency;
                        if (filter1.WavesLastIndex1Good == 0 && filter1.GetWavesBuffer(0) > 0 && last_time - t1 < 5)
                        {
                            if (filter1.HighPass_Last * 2 / 3 < filter1.WavesAmplitude_Last) apnea_mark2 = 1;
                            if (filter1.HighPass_Last * 4 / 5 < filter1.WavesAmplitude_Last) apnea_mark2 = 2;
                            apnea_last_time2 = filter1.GetWavesIndexBuffer(1) / channels_info.channel[respiration_effort_belt_ch].frequency;
                        }
                    }
                    //other variant : belt / flow
                    if (channels_info.channel[respiration_flow_ch] != null && channels_info.channel[respiration_effort_belt_ch] != null)
                    {
                        // With both channels present, the flow mark must be non-zero for any code
                        // to be set. Flow mark 2 gives 2004 or 2005 and flow mark 1 gives 2006 or
                        // 2007, depending on whether the belt mark is 2. A belt mark alone sets
                        // nothing here.
                        if (apnea_mark == 2 && apnea_mark2 <= 1) event_mark = 2004;//b-obstructive
                        if (apnea_mark == 2 && apnea_mark2 == 2) event_mark = 2005;//c-mixed with slow
                        if (apnea_mark == 1 && apnea_mark2 <= 1) event_mark = 2006;//b-obstructive
                        if (apnea_mark == 1 && apnea_mark2 == 2) event_mark = 2007;//c-mixed
                    }
                    //central apnea
                    else if (channels_info.channel[respiration_effort_belt_ch] != null)
                    {
                        // With only the belt present, belt mark 2 gives 2002 and belt mark 1 gives
                        // 2003.
                        if (apnea_mark2 == 2) event_mark = 2002;//a-central with slow
                        if (apnea_mark2 == 1) event_mark = 2003;//a-central
                    }
                    //obstructive apnea with snore
                    else if (channels_info.channel[respiration_flow_ch] != null)
                    {
                        // With only flow present, the same two codes are taken from the flow mark.
                        if (apnea_mark == 2) event_mark = 2002;//a-central with slow
                        if (apnea_mark == 1) event_mark = 2003;//a-central
                    }

                    //obstructive apnea from snore
                    if (event_mark <= 0 && channels_info.channel["sleep_snore"] != null)
                    {
                        var filter1 = filters["sleep_snore_average"];
                        if (filter1 != null && filter1.LastOutputValue > 40000)
                        {
                            event_mark = 2024;//b-mild-obstructive
                        }
                    }
                    //obstructive apnea from flow
                    else if (event_mark <= 0 && channels_info.channel[respiration_flow_ch] != null)
                    {
                    }
                    if (event_mark > 0)
                    {
                        // k2 here is the "sleep_events" index for this base step, not a rate
                        // ratio.
                        double k2 = i * k;
                        channels_info.last_value["sleep_events"] = event_mark;
                        channels_info.last_realdata_time["sleep_events"] = DSDateTime.NowTicks();
                        channels_info.last_realdata_index["sleep_events"] = (long)k2;
                        if (channels_info.channel["sleep_events"] != null)
                        {
                            channels_info.channel["sleep_events"].SetSizeC((int)k2 + 1);
                            channels_info.channel["sleep_events"][(int)k2] = event_mark;
                            if (apnea_last_time > 0)
                            {
                                // The event code is back-filled from the start time of the
                                // detected wave up to, but not including, the current index. With
                                // apnea_last_time = 120 s, 1 Hz sleep_events and k2 = 130, indices
                                // 120 to 129 are set. Flow timing wins over belt timing.
                                for (int j = (int)(apnea_last_time * channels_info.channel["sleep_events"].frequency); j < k2; j++)
                                {
                                    channels_info.channel["sleep_events"][j] = event_mark;
                                }
                            } 
                            else if (apnea_last_time2 > 0)
                            {
                                for (int j = (int)(apnea_last_time2 * channels_info.channel["sleep_events"].frequency); j < k2; j++)
                                {
                                    channels_info.channel["sleep_events"][j] = event_mark;
                                }
                            }
                        }
                    }
                    //expire sleep events
                    if (channels_info.channel["sleep_events"] != null)
                    {
                        // last_value["sleep_events"] expires like the phase channels. The channel
                        // sample at i*k, however, always receives this step's own event_mark,
                        // which is 0 when nothing was detected. When several base steps share one
                        // index, the last of them decides its value.
                        if (!ContinuesMode && i * k - channels_info.last_realdata_index["sleep_events"] > expire_time_sleep_events * channels_info.channel["sleep_events"].frequency)
                            channels_info.last_value["sleep_events"] = 0;
                        channels_info.channel["sleep_events"].SetSizeC((int)( i * k) + 1);
                        channels_info.channel["sleep_events"][(int)(i * k)] = event_mark;
                    }
                }
                if (channels_info.channel["sleep_events"] != null)
                {
                    // After the loop, the output length is set to the processed base length
                    // expressed in "sleep_events" units.
                    channels_info.channel["sleep_events"].SetSizeC(channel_size * k);
                }
                // The progress is saved in "sleep_events" units. The next call divides it by k to
                // find where to resume and to detect that no new data has arrived.
                channels_info.last_update_index["sleep_events"] = channel_size * k;
            }
            return 1;
        }
        /// <summary>
        /// Init sleep stages process
        /// </summary>
        /// <returns></returns>
        public virtual int Init_SleepStages()
        {
            // Sleep staging needs the "hr" channel, or "rr" when "hr" is absent. Without either,
            // or when staging is disabled, nothing is initialised.
            string rid = "hr";
            if (channels_info.channel[rid] == null) rid = "rr";
            if (!Enable_SleepStages || channels_info.channel[rid] == null) return -1;
            // The channel is created only when it is absent. An existing "sleep_stage" channel
            // keeps all its settings.
            if (channels_info.channel["sleep_stage"] == null)
            {
                DTChannel ch1 = new DTChannel();
                ch1.frequency = 1;//sleep staging real rate is 30 seconds epoch
                ch1.DataType = DSDataType.UInt16;
                SetupChannelData(ch1, data_chunk_size_sec, 300, 0, 0, 0, 0, 1, 1);//get data by chunks of data_chunk_size_sec and with keep buffer 5 minutes long
                ch1.ch_cattype = DTChCatType.Stage;
                ch1.ch_type1 = 4;//sleep_stage
                ch1.status = 0;
                ch1.XStart = 0;
                ch1.XStep = 1;
                ch1.VStart = -2000;
                ch1.VStep = 1;
                ch1.XLabel = "s";
                ch1.VLabel = "";
                ch1.Min = 0;
                ch1.Max = 5000;
                ch1.view_type = 3;
                // Start date and datetime mode are copied from that channel so that the stage
                // timeline lines up with the heart-rate channel.
                ch1.StartDate = channels_info.channel[rid].StartDate;
                ch1.datetime_mode = channels_info.channel[rid].datetime_mode;

                // Registering the channel in channels_info makes it visible to every later lookup
                // by the "sleep_stage" key.
                channels_info.channel["sleep_stage"] = ch1;
            }
            // The progress counters are zeroed on every call, even for an existing channel, so
            // staging restarts from index 0.
            channels_info.last_update_time["sleep_stage"] = 0;
            channels_info.last_realdata_time["sleep_stage"] = 0;
            channels_info.last_update_index["sleep_stage"] = 0;

            //buffers init
            sleep_stage_buffer = new int[60];

            //hrv init
            if (Enable_HRV)
            {
                // Each HRV band (vlf, lf, hf, tp, lfhf, relax) gets its last_value and three
                // progress counters zeroed. The "hrv" key itself gets only the counters.
                channels_info.last_update_time["hrv"] = 0;
                channels_info.last_realdata_time["hrv"] = 0;
                channels_info.last_update_index["hrv"] = 0;
                channels_info.last_value["hrv_vlf"] = 0;
                channels_info.last_update_time["hrv_vlf"] = 0;
                channels_info.last_realdata_time["hrv_vlf"] = 0;
                channels_info.last_update_index["hrv_vlf"] = 0;
                channels_info.last_value["hrv_lf"] = 0;
                channels_info.last_update_time["hrv_lf"] = 0;
                channels_info.last_realdata_time["hrv_lf"] = 0;
                channels_info.last_update_index["hrv_lf"] = 0;
                channels_info.last_value["hrv_hf"] = 0;
                channels_info.last_update_time["hrv_hf"] = 0;
                channels_info.last_realdata_time["hrv_hf"] = 0;
                channels_info.last_update_index["hrv_hf"] = 0;
                channels_info.last_value["hrv_tp"] = 0;
                channels_info.last_update_time["hrv_tp"] = 0;
                channels_info.last_realdata_time["hrv_tp"] = 0;
                channels_info.last_update_index["hrv_tp"] = 0;
                channels_info.last_value["hrv_lfhf"] = 0;
                channels_info.last_update_time["hrv_lfhf"] = 0;
                channels_info.last_realdata_time["hrv_lfhf"] = 0;
                channels_info.last_update_index["hrv_lfhf"] = 0;
                channels_info.last_value["hrv_relax"] = 0;
                channels_info.last_update_time["hrv_relax"] = 0;
                channels_info.last_realdata_time["hrv_relax"] = 0;
                channels_info.last_update_index["hrv_relax"] = 0;
                if (Enable_HRV_Spectogram)
                {
                    // The spectrogram keeps only an update index, reset only when both HRV and the
                    // spectrogram are enabled.
                    channels_info.last_update_index["hrv_spect"] = 0;
                }
            }
            // Returns 1 once the channel and counters are ready, and -1 only from the early check
            // above.
            return 1;
        }
    }//class DTHRContinuesEngine
}//namespace GALRALIX.DT.Proc

/*
 * Derives sample-by-sample output channels from beat-marker channels: QRS measurements from the
 * ecg markers, RR intervals and heart rate from the ecg or pl markers, and HRV measures from the
 * rr or hr channel. Each Calculate method resumes from an index kept in
 * channels_info.last_update_index and works out a target size from its source channel. TimeMax,
 * TimeStart and SignalOffLimit clamp that range, and the method writes the latest held value into
 * every output channel at each index. It then trims the outputs to the target and stores the
 * target as the next resume index. Fresh results are held in channels_info.last_value, and outside
 * continuous mode they are zeroed when none arrives within an expiry window. Calculate_RR fills
 * the rr and hr channels that Calculate_HRV_RealTimeOnly reads, and the Init methods reset the
 * indices, times and values those Calculate methods depend on.
 */
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Base;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DA.Channel;
using GALRALIX.Lib.DA.HW;
using Accord.Math;

namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine : Lib2.Base.DTObjectBase
    {
        /// <summary>
        /// Returns -1 when disabled, when ecg inputs are missing or when the range is empty, and
        /// returns 1 otherwise, including when nothing new has arrived. Outside continuous mode,
        /// each output index is checked for a marker in the ecg bit samples it covers. In
        /// continuous mode only the beat at last_ecg_bit1 is processed, and only at the first index
        /// of the range.
        /// </summary>
        public virtual int Calculate_ECG_QRS()
        {
            // Cleared first so that callers see null unless this call produces a QRS result.
            last_ecg_qrs = null;
            if (!Enable_ECG_QRS || channels_info.channel["ecg"] == null || channel_ecg_bits == null) return -1;

            // frec_mod converts ecg sample indices to qrs output indices, and frec_mod2 is its
            // inverse, the number of ecg samples per output index. When the two frequencies are
            // equal both stay 1, and output index i reads only ecg sample i.
            double frec_mod = 1;
            if (channels_info.channel["qrs"] != null && channels_info.channel["ecg"] != null && channels_info.channel["qrs"].frequency != channels_info.channel["ecg"].frequency)
            {
                frec_mod = channels_info.channel["qrs"].frequency / channels_info.channel["ecg"].frequency;
            }
            double frec_mod2 = 1 / frec_mod;

            // The target end is in qrs output units. Continuous mode measures it from last_ecg_bit
            // instead of the whole bit channel.
            double vsize = GetChannelSize(channel_ecg_bits) * frec_mod;
            if (ContinuesMode) vsize = last_ecg_bit * frec_mod;
            double lasti = channels_info.last_update_index["qrs"];
            // Returns early when the stored resume point already equals the target, so repeated
            // calls with no new data do nothing.
            if ((long)vsize == (long)lasti) return 1;
            // XStep is the time per bit sample, so vsize * XStep is compared as a time against
            // TimeMax and turned back into an index.
            if (TimeMax > 0 && vsize * channel_ecg_bits.XStep > TimeMax) vsize = (TimeMax * frec_mod) / channel_ecg_bits.XStep;
            if (TimeStart > 0 && lasti * channel_ecg_bits.XStep < TimeStart) lasti = (TimeStart * frec_mod) / channel_ecg_bits.XStep;
            if (!ContinuesMode)
            {
                // Outside continuous mode the scan restarts two indices before the stored point,
                // clamped at 0, so the last two output indices are recomputed. The TimeStart clamp
                // is then applied again because this assignment overwrote the earlier one.
                lasti = channels_info.last_update_index["qrs"] - 2;
                if (lasti < 0) lasti = 0;
                if (TimeStart > 0 && lasti * channel_ecg_bits.XStep < TimeStart) lasti = (TimeStart * frec_mod) / channel_ecg_bits.XStep;
            }
            // When the backlog is longer than SignalOffLimit seconds at the ecg rate, the start
            // jumps forward. For example, ecg at 250, a limit of 10 and vsize 10000 from lasti 0
            // gives 40 s, so lasti becomes 10000 - 2500 = 7500.
            if (SignalOffLimit > 0 && (vsize - lasti) / channels_info.channel["ecg"].frequency > SignalOffLimit)
            {
                lasti = (int)(vsize - channels_info.channel["ecg"].frequency * SignalOffLimit);
            }
            // A range that is empty or inverted by the clamps returns -1 and leaves all stored
            // indices unchanged.
            if (vsize <= lasti) return -1;

            // In continuous mode, a bit channel that runs 10 or more time units past last_ecg_bit
            // counts as a catch-up. was_start goes false and vsize stretches to the full bit
            // channel, so the loop only fills held values and processes no beat.
            bool was_start = true;
            if (ContinuesMode && channel_ecg_bits != null)
            {
                if (!((channel_ecg_bits.GetSize(0) - last_ecg_bit) * channel_ecg_bits.XStep < 10))
                {
                    was_start = false;
                    vsize = channel_ecg_bits.GetSize(0) * (frec_mod);
                }
            }

            long ind = -1;
            for (int i = (int)lasti; i < vsize; i++)
            {
                // ind stays -1 unless a marker is found for this index; -1 skips the measurement
                // step.
                ind = -1;

                if (ContinuesMode)
                {
                    // Only the first index of a continuous-mode call takes the beat position, and
                    // only when no catch-up was detected.
                    if (was_start && i == (int)lasti) ind = last_ecg_bit1;
                }
                else for (int j = (int)(i * (frec_mod2)); j < (i + 1) * frec_mod2; j++)
                    {
                        double v = channel_ecg_bits[j];
                        if (v == 11 || v == 21 || v > 100 && v < 190)
                        {
                            ind = j;
                            break;
                        }
                    }
                // Needs a positive sample index; the -1 sentinel means no marker was found for
                // this index.
                if (ind > 0)
                {
                    var hr_result = new DTDOQRSResult();

                    // A new DTCaECG is built for each beat, with bit-wave output off and the RR
                    // state settings from channel_ecg_rrstate. ProcessQRS gets the ecg channel
                    // twice, the bit channel and the marker sample, and fills hr_result; a result
                    // above 0 counts as success.
                    var alg = new DTCaECG(DSC);
                    alg.DoBitsWave = 0;
                    alg.QRSSettings = channel_ecg_rrstate;
                    // mind is the marker position converted to output units and is later stored as
                    // the time of the last real QRS result.
                    var mind = (int)(ind * frec_mod);
                    if (alg.ProcessQRS(channels_info.channel["ecg"], channels_info.channel["ecg"], channel_ecg_bits, (int)ind, 0, 0, hr_result, null, 0, 0) > 0)
                    {
                        if (hr_result != null)
                        {
                            // A zero vST is treated as "no ST value" and skips both averages. A
                            // stored average of 0 means unset, so the first nonzero vST seeds it
                            // directly.
                            if (hr_result.vST != 0)
                            {
                                // The delta is measured against the long average as it stood
                                // before this beat updates it.
                                if (channels_info.last_value["qrs_st_elevation_avarage"] != 0)
                                    hr_result.vSTx = hr_result.vST - channels_info.last_value["qrs_st_elevation_avarage"];

                                // The long average moves 1/360 toward each new vST. For example,
                                // an average of 0.10 and a vST of 0.46 give (0.10*359 + 0.46)/360
                                // = 0.101.
                                if (channels_info.last_value["qrs_st_elevation_avarage"] == 0)
                                    channels_info.last_value["qrs_st_elevation_avarage"] = hr_result.vST;
                                else
                                    channels_info.last_value["qrs_st_elevation_avarage"] = (channels_info.last_value["qrs_st_elevation_avarage"] * (360 - 1) + hr_result.vST) / 360;

                                // The short average moves 1/20 toward each new vST: 0.10 and 0.46
                                // give (0.10*19 + 0.46)/20 = 0.118. This smoothed value replaces
                                // the reported vST.
                                if (channels_info.last_value["qrs_st_elevation_avarage1"] == 0)
                                    channels_info.last_value["qrs_st_elevation_avarage1"] = hr_result.vST;
                                else
                                    channels_info.last_value["qrs_st_elevation_avarage1"] = (channels_info.last_value["qrs_st_elevation_avarage1"] * (20 - 1) + hr_result.vST) / 20;

                                hr_result.vST = channels_info.last_value["qrs_st_elevation_avarage1"];
                            }

                            // Publishes every measurement into last_value with a wall-clock time.
                            // The loop writes these held values into the output channels until a
                            // newer beat or the expiry replaces them.
                            last_ecg_qrs = hr_result;
                            channels_info.last_realdata_time["qrs"] = DSDateTime.NowTicks();
                            channels_info.last_value["qrs"] = hr_result.QRS;
                            channels_info.last_realdata_time["qrs"] = DSDateTime.NowTicks();
                            channels_info.last_value["qrs_st_interval"] = hr_result.STint;
                            channels_info.last_realdata_time["qrs_st_interval"] = DSDateTime.NowTicks();
                            channels_info.last_value["qrs_qt_interval"] = hr_result.QTc;
                            channels_info.last_realdata_time["qrs_qt_interval"] = DSDateTime.NowTicks();
                            channels_info.last_value["qrs_st_elevation"] = hr_result.vST;
                            channels_info.last_realdata_time["qrs_st_elevation"] = DSDateTime.NowTicks();
                            channels_info.last_value["qrs_st_delta"] = hr_result.vSTx;
                            channels_info.last_realdata_time["qrs_st_delta"] = DSDateTime.NowTicks();
                            channels_info.last_value["qrs_pr_interval"] = hr_result.PRint;
                            channels_info.last_realdata_time["qrs_pr_interval"] = DSDateTime.NowTicks();
                            // Stored in qrs output units and compared with the loop index in the
                            // expiry test below.
                            channels_info.last_realdata_index["qrs"] = mind;
                        }
                    }
                }
                // Outside continuous mode, all held QRS values are zeroed once more than
                // expire_time_ecg_qrs seconds of qrs samples pass with no new beat. For example, 5
                // s at 1 Hz means more than 5 indices.
                if (channels_info.channel["qrs"] != null && !ContinuesMode && i - channels_info.last_realdata_index["qrs"] > expire_time_ecg_qrs * channels_info.channel["qrs"].frequency)
                {
                    channels_info.last_value["qrs"] = 0;
                    channels_info.last_value["qrs_st_interval"] = 0;
                    channels_info.last_value["qrs_qt_interval"] = 0;
                    channels_info.last_value["qrs_st_elevation"] = 0;
                    channels_info.last_value["qrs_st_delta"] = 0;
                    channels_info.last_value["qrs_pr_interval"] = 0;
                }

                // Each output channel that exists is grown to i + 1 and gets the current held
                // value, so the outputs stay step-like between beats.
                if (channels_info.channel["qrs"] != null)
                {
                    channels_info.channel["qrs"].SetSizeC(i + 1);
                    channels_info.channel["qrs"][i] = channels_info.last_value["qrs"];
                }
                if (channels_info.channel["qrs_st_interval"] != null)
                {

                    channels_info.channel["qrs_st_interval"].SetSizeC(i + 1);
                    channels_info.channel["qrs_st_interval"][i] = channels_info.last_value["qrs_st_interval"];
                }
                if (channels_info.channel["qrs_qt_interval"] != null)
                {
                    channels_info.channel["qrs_qt_interval"].SetSizeC(i + 1);
                    channels_info.channel["qrs_qt_interval"][i] = channels_info.last_value["qrs_qt_interval"];
                }
                if (channels_info.channel["qrs_st_elevation"] != null)
                {
                    channels_info.channel["qrs_st_elevation"].SetSizeC(i + 1);
                    // ST elevation is stored as value*1000 + 5000, so 0.12 becomes 5120 and -0.05
                    // becomes 4950, which keeps negative values above zero.
                    channels_info.channel["qrs_st_elevation"][i] = channels_info.last_value["qrs_st_elevation"] * 1000 + 5000;
                }
                if (channels_info.channel["qrs_st_delta"] != null)
                {
                    channels_info.channel["qrs_st_delta"].SetSizeC(i + 1);
                    // The ST delta uses the same *1000 + 5000 mapping as the elevation.
                    channels_info.channel["qrs_st_delta"][i] = channels_info.last_value["qrs_st_delta"] * 1000 + 5000;
                }
                if (channels_info.channel["qrs_pr_interval"] != null)
                {
                    channels_info.channel["qrs_pr_interval"].SetSizeC(i + 1);
                    channels_info.channel["qrs_pr_interval"][i] = channels_info.last_value["qrs_pr_interval"];
                }
            }
            // The outputs are trimmed to the target size. This drops samples left beyond vsize,
            // for example after the two-index rewind or the clamps.
            if (channels_info.channel["qrs"] != null)
            {
                channels_info.channel["qrs"].SetSizeC(vsize);
            }
            // The resume index is stored for every QRS key even when its channel is absent, so the
            // next call starts from vsize.
            channels_info.last_update_index["qrs"] = vsize;

            if (channels_info.channel["qrs_st_interval"] != null)
            {
                channels_info.channel["qrs_st_interval"].SetSizeC(vsize);
            }
            channels_info.last_update_index["qrs_st_interval"] = vsize;
            if (channels_info.channel["qrs_qt_interval"] != null)
            {

                channels_info.channel["qrs_qt_interval"].SetSizeC(vsize);
            }
            channels_info.last_update_index["qrs_qt_interval"] = vsize;
            if (channels_info.channel["qrs_st_elevation"] != null)
            {
                channels_info.channel["qrs_st_elevation"].SetSizeC(vsize);
            }
            channels_info.last_update_index["qrs_st_elevation"] = vsize;
            if (channels_info.channel["qrs_st_delta"] != null)
            {
                channels_info.channel["qrs_st_delta"].SetSizeC(vsize);
            }
            channels_info.last_update_index["qrs_st_delta"] = vsize;
            if (channels_info.channel["qrs_pr_interval"] != null)
            {
                channels_info.channel["qrs_pr_interval"].SetSizeC(vsize);
            }
            channels_info.last_update_index["qrs_pr_interval"] = vsize;
            return 1;
        }

        /// <summary>
        /// Clears the last PWV result and its real-data time.
        /// </summary>
        public virtual int Init_PL_PWV()
        {
            last_pl_pwv = null;
            channels_info.last_realdata_time["pwv"] = 0;
            return 1;
        }
        /// <summary>
        /// Returns -1 when disabled or when the pl inputs are missing, otherwise 1. It writes no
        /// channel, and last_pl_pwv stays null after the call.
        /// </summary>
        public virtual int Calculate_PL_PWV()
        {
            last_pl_pwv = null;
            if (!Enable_PL_PWV || channels_info.channel["pl"] == null || channel_pl_bits == null) return -1;
            var hr_result = new DTDOPWVResult();

            return 1;
        }


        /// <summary>
        /// Creates the rr channel if it does not exist, copying its start date and datetime mode
        /// from ecg, or from pl when ecg is absent. It then resets the RR and HR resume state and
        /// the hr filter.
        /// </summary>
        public virtual int Init_RR()
        {
            // && binds tighter than ||, so this returns -1 when RR is disabled or when neither the
            // ecg pair nor the pl pair is fully present.
            if (!Enable_RR || (channels_info.channel["ecg"] == null || channel_ecg_bits == null) && (channels_info.channel["pl"] == null || channel_pl_bits == null)) return -1;
            if (channels_info.channel["rr"] == null)
            {
                var channel_res = new GALRALIX.DT.Lib1.DO.Signal.DTChannel();
                // The rr channel holds one value per beat in milliseconds, bounded 0 to 5000, with
                // XStep 1 per beat rather than per time unit.
                channel_res.frequency = 1;
                channel_res.DataType = DSDataType.UInt16;
                SetupChannelData(channel_res, data_chunk_size_sec, 300, 0, 0, 0, 0, 1, 1);
                channel_res.ch_cattype = DTChCatType.RR;
                channel_res.status = 0;
                channel_res.XStart = 0;
                channel_res.XStep = 1;
                channel_res.VStart = 0;
                channel_res.VStep = 1;
                channel_res.XLabel = "nb";
                channel_res.VLabel = "ms";
                channel_res.Min = 0;
                channel_res.Max = 5000;
                if (channels_info.channel["ecg"] != null)
                {
                    channel_res.StartDate = channels_info.channel["ecg"].StartDate;
                    channel_res.datetime_mode = channels_info.channel["ecg"].datetime_mode;
                }
                else if (channels_info.channel["pl"] != null)
                {
                    channel_res.StartDate = channels_info.channel["pl"].StartDate;
                    channel_res.datetime_mode = channels_info.channel["pl"].datetime_mode;
                }
                channels_info.channel["rr"] = channel_res;
            }
            channels_info.last_update_time["rr"] = 0;
            channels_info.last_realdata_time["rr"] = 0;
            channels_info.last_realdata_time["hr"] = 0;
            channels_info.last_update_index["rr"] = 0;
            channels_info.last_update_index["hr"] = 0;
            // With the last-beat positions at 0, the first marker found yields an interval
            // measured from sample 0.
            last_ecg_bit2 = 0; last_pl_bit2 = 0;

            // Resets the "hr" filter chain that CalculateFilters2 applies to each new heart-rate
            // value.
            SetFilters2(channels_info.channel["hr"], "hr");

            return 1;
        }
        /// <summary>
        /// Ecg markers are used when the ecg pair is present, otherwise the pl markers. Each marker
        /// after the previous beat appends one interval in ms to rr and updates the held hr value.
        /// The hr channel gets a value at every scanned sample.
        /// </summary>
        public virtual int Calculate_RR()
        {
            if (!Enable_RR || (channels_info.channel["ecg"] == null || channel_ecg_bits == null) && (channels_info.channel["pl"] == null || channel_pl_bits == null)) return -1;
            int size = 0;
            // size is the current rr length, and new intervals are appended at that position.
            if (channels_info.channel["rr"] != null) size = (int)GetChannelSize(channels_info.channel["rr"]);
            var main_ch = channels_info.channel["ecg"];
            if (main_ch == null) main_ch = channels_info.channel["pl"];

            // frec_mod converts marker sample indices to hr channel indices.
            double frec_mod = 1;
            if (channels_info.channel["hr"] != null && main_ch != null && channels_info.channel["hr"].frequency != main_ch.frequency)
            {
                frec_mod = channels_info.channel["hr"].frequency / main_ch.frequency;
            }
            if (channels_info.channel["ecg"] != null && channel_ecg_bits != null)
            {
                // Continuous mode stops at last_ecg_bit1 rather than at the end of the bit
                // channel.
                double vsize = last_ecg_bit1;
                if (!ContinuesMode) vsize = GetChannelSize(channel_ecg_bits);
                // The stored resume index is in hr units, so it is divided by frec_mod to get back
                // to ecg samples.
                double lasti = channels_info.last_update_index["hr"] / (frec_mod);
                if ((long)vsize == (long)lasti) return 1;

                if (TimeMax > 0 && vsize * channel_ecg_bits.XStep > TimeMax) vsize = TimeMax / channel_ecg_bits.XStep;
                if (TimeStart > 0 && lasti * channel_ecg_bits.XStep < TimeStart) lasti = TimeStart / channel_ecg_bits.XStep;
                // The scan starts about 250 ms plus 3 samples before the resume point.
                // 1000/frequency is ms per sample, so at 250 Hz that is 250/4 = 62.5 samples, and
                // lasti 1000 starts at 934. The last_ecg_bit2 guard keeps markers already counted
                // from being added twice.
                int start_offset = (int)(lasti - (250 / (1000 / channel_ecg_bits.frequency)) - 3);
                if (SignalOffLimit > 0 && (vsize - start_offset) / channels_info.channel["ecg"].frequency > SignalOffLimit)
                {
                    start_offset = (int)(vsize - channels_info.channel["ecg"].frequency * SignalOffLimit);
                }
                // Clamped so that early resume points never index before sample 0.
                if (start_offset < 0) start_offset = 0;

                bool was_off = false;
                for (int i = start_offset; i < vsize; i++)
                {
                    double v = channel_ecg_bits[i];
                    // A sample coded 7 marks the next interval: it still goes into rr but does not
                    // update hr.
                    if (v == 7)
                    {
                        was_off = true;
                    }
                    if (v == 11 || v == 21 || v > 100 && v < 190)
                    {
                        // Only markers after the last counted beat add intervals, which makes the
                        // overlapping rescan harmless.
                        if (last_ecg_bit2 < i)
                        {
                            // Converts the sample gap to ms. For example, beats at 1000 and 1200
                            // at 250 Hz give 200*1000/250 = 800 ms, and the heart rate is
                            // 60000/800 = 75 bpm before filtering.
                            double mv = (i - last_ecg_bit2) * 1000.0 / channel_ecg_bits.frequency;
                            if (channels_info.channel["rr"] != null)
                            {
                                channels_info.channel["rr"].SetSizeC(size + 1);
                                channels_info.channel["rr"][size] = mv;
                            }
                            if (!was_off)
                            {
                                double hr_bpm2 = 60000.0 / mv;
                                // The raw rate goes through the "hr" filters set up in Init_RR,
                                // keyed by its position in hr units.
                                hr_bpm2 = CalculateFilters2("hr", (long)(i * frec_mod), hr_bpm2);
                                channels_info.last_value["hr"] = hr_bpm2;
                                channels_info.last_realdata_time["hr"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hr"] = (long)(i * frec_mod);
                            }
                            channels_info.last_value["rr"] = mv;
                            channels_info.last_realdata_time["rr"] = DSDateTime.NowTicks();
                            // The rr real-data index is a beat count, unlike hr, which stores a
                            // sample position.
                            channels_info.last_realdata_index["rr"] = size;
                            size++;
                            last_ecg_bit2 = i;
                        }
                        // Cleared at every marker, so a 7 only affects the one interval ending at
                        // this marker.
                        was_off = false;
                    }

                    if (channels_info.channel["hr"] != null)
                    {
                        // Outside continuous mode, the held hr drops to 0 after more than
                        // expire_time_hr seconds of hr samples without a counted beat.
                        if (!ContinuesMode && i * frec_mod - channels_info.last_realdata_index["hr"] > expire_time_hr * channels_info.channel["hr"].frequency)
                        {
                            channels_info.last_value["hr"] = 0;
                        }
                        // Several bit samples can map to one hr index when frec_mod is below 1;
                        // the last write wins.
                        channels_info.channel["hr"].SetSizeC((int)(i * (frec_mod)) + 1);
                        channels_info.channel["hr"][(int)(i * (frec_mod))] = channels_info.last_value["hr"];
                    }
                }
                if (channels_info.channel["hr"] != null)
                {
                    // Trims hr to the target in hr units and rr to the number of intervals
                    // counted.
                    channels_info.channel["hr"].SetSizeC(vsize * frec_mod);
                }

                if (channels_info.channel["rr"] != null)
                {
                    channels_info.channel["rr"].SetSizeC(size);
                }
                // Stored in hr units; the next call divides it back by frec_mod.
                channels_info.last_update_index["hr"] = (vsize * frec_mod);

            }
            else if (channels_info.channel["pl"] != null && channel_pl_bits != null)
            {
                // The pl branch always reads to the end of the pl bit channel, with no
                // continuous-mode end point.
                double vsize = GetChannelSize(channel_pl_bits);
                double lasti = channels_info.last_update_index["hr"] / (frec_mod);
                if ((long)vsize == (long)lasti) return 1;

                if (TimeMax > 0 && vsize * channel_pl_bits.XStep > TimeMax) vsize = TimeMax / channel_pl_bits.XStep;
                if (TimeStart > 0 && lasti * channel_pl_bits.XStep < TimeStart) lasti = TimeStart / channel_pl_bits.XStep;
                int start_offset = (int)(lasti - (250 / (1000 / channel_pl_bits.frequency)) - 3);
                if (SignalOffLimit > 0 && (vsize - start_offset) / channels_info.channel["pl"].frequency > SignalOffLimit)
                {

                    start_offset = (int)(vsize - channels_info.channel["pl"].frequency * SignalOffLimit);
                }
                if (start_offset < 0) start_offset = 0;

                bool was_off = false;
                for (int i = start_offset; i < vsize; i++)
                {
                    double v = channel_pl_bits[i];
                    if (v == 7)
                    {
                        was_off = true;
                    }
                    // Unlike the ecg branch, code 21 is not accepted here; only 11 and values
                    // strictly between 100 and 190 count.
                    if (v == 11 || v > 100 && v < 190)
                    {
                        if (last_pl_bit2 < i)
                        {
                            double mv = (i - last_pl_bit2) * 1000.0 / channel_pl_bits.frequency;
                            if (channels_info.channel["rr"] != null)
                            {
                                channels_info.channel["rr"].SetSizeC(size + 1);
                                channels_info.channel["rr"][size] = mv;
                            }
                            if (!was_off)
                            {
                                double hr_bpm2 = 60000.0 / mv;
                                hr_bpm2 = CalculateFilters2("hr", (long)(i * frec_mod), hr_bpm2);
                                channels_info.last_value["hr"] = hr_bpm2;
                                channels_info.last_realdata_time["hr"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hr"] = (long)(i * frec_mod);
                            }
                            channels_info.last_value["rr"] = mv;
                            channels_info.last_realdata_time["rr"] = DSDateTime.NowTicks();
                            channels_info.last_realdata_index["rr"] = size;
                            size++;
                            // The pl branch keeps its own last-beat position, separate from
                            // last_ecg_bit2.
                            last_pl_bit2 = i;
                        }
                        was_off = false;
                    }
                    if (channels_info.channel["hr"] != null)
                    {
                        if (!ContinuesMode && i * frec_mod - channels_info.last_realdata_index["hr"] > expire_time_hr * channels_info.channel["hr"].frequency)
                        {
                            channels_info.last_value["hr"] = 0;
                        }
                        channels_info.channel["hr"].SetSizeC((int)(i * frec_mod) + 1);
                        channels_info.channel["hr"][(int)(i * frec_mod)] = channels_info.last_value["hr"];
                    }
                }
                if (channels_info.channel["hr"] != null)
                {
                    channels_info.channel["hr"].SetSizeC(vsize * frec_mod);
                }

                if (channels_info.channel["rr"] != null)
                {
                    channels_info.channel["rr"].SetSizeC(size);
                }
                channels_info.last_update_index["hr"] = (vsize * frec_mod);

            }
            return 1;
        }

        /// <summary>
        /// Zeroes the value, times and indices for every HRV key, and the spectrogram index only
        /// when it is enabled. The reset happens before the enable check, so it runs even when the
        /// method then returns -1.
        /// </summary>
        public virtual int Init_HRV()
        {
            channels_info.last_update_time["hrv"] = 0;
            channels_info.last_realdata_time["hrv"] = 0;
            channels_info.last_update_index["hrv"] = 0;
            last_hrv = null;

            channels_info.last_value["hrv_sdnn"] = 0;
            channels_info.last_update_time["hrv_sdnn"] = 0;
            channels_info.last_realdata_time["hrv_sdnn"] = 0;
            channels_info.last_update_index["hrv_sdnn"] = 0;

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
                channels_info.last_update_index["hrv_spect"] = 0;
            }

            // HRV needs either an rr or an hr channel as its source.
            if (!Enable_HRV || (channels_info.channel["rr"] == null && channels_info.channel["hr"] == null)) return -1;

            return 1;
        }
        /// <summary>
        /// Continuous mode goes to the real-time path; otherwise Calculate_HRV1 does the work.
        /// </summary>
        public virtual int Calculate_HRV()
        {
            if (ContinuesMode) return Calculate_HRV_RealTimeOnly();
            else return Calculate_HRV1();
        }

        /// <summary>
        /// For each output index in range it runs DTCaHRV.ProcessRR over a 64-sample window of the
        /// rr or hr channel and holds the resulting measures. Those values are written into each
        /// HRV output channel, the channels are trimmed and the resume indices stored.
        /// </summary>
        public virtual int Calculate_HRV_RealTimeOnly()
        {
            if (!Enable_HRV) return -1;

            // channel_main is found through the fallback chain primary, ecg, pl, hr, rr, and is
            // used only for its frequency when scaling continuous-mode positions.
            var channel_main = channels_info.channel["primary"];
            if (channel_main == null) channel_main = channels_info.channel["ecg"];
            if (channel_main == null) channel_main = channels_info.channel["pl"];
            if (channel_main == null) channel_main = channels_info.channel["hr"];
            if (channel_main == null) channel_main = channels_info.channel["rr"];

            // rr is the preferred ProcessRR source unless it is missing or empty. Outside
            // continuous mode hr takes priority whenever it exists.
            var main_ch = channels_info.channel["rr"];
            if (main_ch == null || main_ch.GetSize(0) <= 0) main_ch = channels_info.channel["hr"];
            if (channels_info.channel["hr"] != null && !ContinuesMode) main_ch = channels_info.channel["hr"];
            // Fewer than 34 samples in the source returns -1 with no state changed.
            if (channel_main == null || main_ch == null || main_ch.GetSize(0) < 34) return -1;


            double frec_mod = 1;
            double frec_mod2 = 1;
            double frec_mod3 = 1;
            // The output rate is the hrv_tp frequency (1 when that channel is absent). frec_mod
            // scales channel_main indices and frec_mod2 scales main_ch indices to it.
            if (channels_info.channel["hrv_tp"] != null)
            {
                frec_mod3 = channels_info.channel["hrv_tp"].frequency;

                if (channel_main != null && frec_mod3 != channel_main.frequency)
                {
                    frec_mod = frec_mod3 / channel_main.frequency;
                }
                if (main_ch != null && frec_mod3 != main_ch.frequency)
                {
                    frec_mod2 = frec_mod3 / main_ch.frequency;
                }
            }

            // Outside continuous mode the target is the source size in output units. Continuous
            // mode uses last_ecg_bit scaled by frec_mod.
            double vsize = GetChannelSize(main_ch) * (frec_mod2);
            if (ContinuesMode) vsize = last_ecg_bit * (frec_mod);
            double lasti = channels_info.last_update_index["hrv"];
            if ((long)vsize == (long)lasti) return 1;
            if (TimeMax > 0 && vsize * main_ch.XStep > TimeMax) vsize = (TimeMax * (frec_mod2)) / main_ch.XStep;
            if (TimeStart > 0 && lasti * main_ch.XStep < TimeStart) lasti = (TimeStart * (frec_mod2)) / main_ch.XStep;

            // The backlog is measured in output samples at frec_mod3, and any excess over
            // SignalOffLimit seconds is skipped.
            if (SignalOffLimit > 0 && (vsize - lasti) / frec_mod3 > SignalOffLimit)
            {
                lasti = (int)(vsize - frec_mod3 * SignalOffLimit);
            }
            if (vsize <= lasti) return -1;

            // This uses the same catch-up detection as Calculate_ECG_QRS. With a catch-up, no
            // ProcessRR runs and only held values are written.
            bool was_start = true;
            if (ContinuesMode && channel_ecg_bits != null)
            {
                if (!((channel_ecg_bits.GetSize(0) - last_ecg_bit) * channel_ecg_bits.XStep < 10))
                {
                    was_start = false;
                    vsize = channel_ecg_bits.GetSize(0) * (frec_mod);
                }
            }



            for (int i = (int)lasti; i < vsize; i++)
            {
                // Outside continuous mode every output index computes a new HRV result. In
                // continuous mode only the first index does, when there is no catch-up.
                if (!ContinuesMode || was_start && i == (int)lasti)
                {
                    var hrv_result = new DTDOHRVResultBase();
                    hrv_result.type = DTDOResultType.DTDOPhysicalActivityResult;
                    var alg = new DTCaHRV(DSC, hrv_result);

                    // j is the source index matching output index i. In continuous mode the window
                    // instead ends at the current end of main_ch.
                    var j = (int)(i / frec_mod2);

                    var mind = i;
                    if (ContinuesMode)
                    {
                        mind = (int)(last_ecg_bit * frec_mod);
                        j = (int)main_ch.GetSize(0);
                    }
                    // The window given to ProcessRR is the 64 source samples just before j.
                    if (alg.ProcessRR(main_ch, j - 64, 64, 0) > 0)
                    {
                        if (hrv_result != null)
                        {
                            last_hrv = hrv_result;


                            channels_info.last_realdata_time["hrv"] = DSDateTime.NowTicks();

                            channels_info.last_realdata_index["hrv"] = mind;

                            // Total is VLF+LF+HF. For example, 200, 300 and 500 give 1000, and
                            // hrv_relax becomes 300*100/1000 = 30.
                            double Total = hrv_result.VLF + hrv_result.LF + hrv_result.HF;

                            channels_info.last_value["hrv_sdnn"] = hrv_result.SDNN;
                            channels_info.last_realdata_time["hrv_sdnn"] = DSDateTime.NowTicks();
                            channels_info.last_realdata_index["hrv_sdnn"] = mind;
              
                            channels_info.last_value["hrv_tp"] = hrv_result.TP;
                            channels_info.last_realdata_time["hrv_tp"] = DSDateTime.NowTicks();
                            channels_info.last_realdata_index["hrv_tp"] = mind;

                            channels_info.last_value["hrv_vlf"] = hrv_result.VLF;
                            channels_info.last_realdata_time["hrv_vlf"] = DSDateTime.NowTicks();

                            channels_info.last_value["hrv_lf"] = hrv_result.LF;
                            channels_info.last_realdata_time["hrv_lf"] = DSDateTime.NowTicks();
         
                            channels_info.last_value["hrv_hf"] = hrv_result.HF;
                            channels_info.last_realdata_time["hrv_hf"] = DSDateTime.NowTicks();

                            channels_info.last_value["hrv_lfhf"] = 0;
                            // The ratio uses LFs/HFs and stays 0 unless both HF and HFs are
                            // nonzero, which avoids dividing by zero.
                            if (hrv_result.HF != 0 && hrv_result.HFs != 0) channels_info.last_value["hrv_lfhf"] = hrv_result.LFs / hrv_result.HFs;
                            channels_info.last_realdata_time["hrv_lfhf"] = DSDateTime.NowTicks();

                            channels_info.last_value["hrv_relax"] = 0;
                            if (Total != 0) channels_info.last_value["hrv_relax"] = hrv_result.LF * 100 / Total;
                            channels_info.last_realdata_time["hrv_relax"] = DSDateTime.NowTicks();
                        }
                    }
                }

                // The held HRV values are zeroed after more than expire_time_hrv seconds of output
                // samples since the last hrv_tp result.
                if (channels_info.channel["hrv_tp"] != null && !ContinuesMode && i - channels_info.last_realdata_index["hrv_tp"] > expire_time_hrv * frec_mod3)
                {
                    channels_info.last_value["hrv_sdnn"] = 0;
                    channels_info.last_value["hrv_tp"] = 0;
                    channels_info.last_value["hrv_vlf"] = 0;
                    channels_info.last_value["hrv_lf"] = 0;
                    channels_info.last_value["hrv_hf"] = 0;
                    channels_info.last_value["hrv_lfhf"] = 0;
                    channels_info.last_value["hrv_relax"] = 0;
                }

                if (channels_info.channel["hrv_sdnn"] != null)
                {
                    channels_info.channel["hrv_sdnn"].SetSizeC(i + 1);
                    channels_info.channel["hrv_sdnn"][i] = channels_info.last_value["hrv_sdnn"];
                }

                if (channels_info.channel["hrv_vlf"] != null)
                {
                    channels_info.channel["hrv_vlf"].SetSizeC(i + 1);
                    channels_info.channel["hrv_vlf"][i] = channels_info.last_value["hrv_vlf"];
                }
                if (channels_info.channel["hrv_lf"] != null)
                {
                    channels_info.channel["hrv_lf"].SetSizeC(i + 1);
                    channels_info.channel["hrv_lf"][i] = channels_info.last_value["hrv_lf"];
                }
                if (channels_info.channel["hrv_hf"] != null)
                {
                    channels_info.channel["hrv_hf"].SetSizeC(i + 1);
                    channels_info.channel["hrv_hf"][i] = channels_info.last_value["hrv_hf"];
                }
                if (channels_info.channel["hrv_tp"] != null)
                {
                    channels_info.channel["hrv_tp"].SetSizeC(i + 1);
                    channels_info.channel["hrv_tp"][i] = channels_info.last_value["hrv_tp"];
                }
                if (channels_info.channel["hrv_lfhf"] != null)
                {
                    channels_info.channel["hrv_lfhf"].SetSizeC(i + 1);
                    // The ratio and relax values are stored times 100, so a ratio of 0.6 becomes
                    // 60 and a relax of 30 becomes 3000.
                    channels_info.channel["hrv_lfhf"][i] = channels_info.last_value["hrv_lfhf"] * 100;
                }
                if (channels_info.channel["hrv_relax"] != null)
                {
                    channels_info.channel["hrv_relax"].SetSizeC(i + 1);
                    channels_info.channel["hrv_relax"][i] = channels_info.last_value["hrv_relax"] * 100;
                }

            }
            // The resume index is stored in output units, and the matching per-key indices below
            // use the same target.
            channels_info.last_update_index["hrv"] = vsize;
            if (Enable_HRV)
            {
                double mind = vsize;
                if (channels_info.channel["hrv_vlf"] != null)
                {
                    channels_info.channel["hrv_vlf"].SetSizeC(mind);
                }
                channels_info.last_update_index["hrv_vlf"] = mind;

                if (channels_info.channel["hrv_lf"] != null)
                {
                    channels_info.channel["hrv_lf"].SetSizeC(mind);
                }
                channels_info.last_update_index["hrv_lf"] = mind;

                if (channels_info.channel["hrv_hf"] != null)
                {
                    channels_info.channel["hrv_hf"].SetSizeC(mind);
                }
                channels_info.last_update_index["hrv_hf"] = mind;

                if (channels_info.channel["hrv_tp"] != null)
                {
                    channels_info.channel["hrv_tp"].SetSizeC(mind);
                }
                channels_info.last_update_index["hrv_tp"] = mind;

                if (channels_info.channel["hrv_lfhf"] != null)
                {
                    channels_info.channel["hrv_lfhf"].SetSizeC(mind);
                }
                channels_info.last_update_index["hrv_lfhf"] = mind;
                if (channels_info.channel["hrv_relax"] != null)
                {
                    channels_info.channel["hrv_relax"].SetSizeC(mind);
                }
                channels_info.last_update_index["hrv_relax"] = mind;

                // The spectrogram channel is only trimmed and its index advanced here; no
                // spectrogram values are written in this method.
                if (Enable_HRV_Spectogram)
                {
                    if (channels_info.channel["hrv_spect"] != null)
                    {
                        channels_info.channel["hrv_spect"].SetSizeC(mind);
                    }
                    channels_info.last_update_index["hrv_spect"] = mind;
                }
            }

            return 1;
        }
    }
}

/*
 * Computes heart rate variability figures over sliding windows of RR or heart-rate samples and
 * keeps ECG, EEG and generic event channels up to date. All of it goes through the shared
 * channels_info tables of channels, last values, update indices and timestamps. Each Calculate
 * method resumes from its stored last_update_index and returns 1 at once when the source has not
 * grown. It honours TimeStart, TimeMax and SignalOffLimit when choosing its range, and stores the
 * new index at the end. Init_ECGEvents must run before Calculate_ECGEvents because it creates
 * last_qrs_list. Every method returns -1 when its feature is disabled or its input is missing,
 * otherwise 1.
 */
using System;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.DT.Proc.Ca.FFTW;
using GALRALIX.DT.Lib1.DO;

namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine : GALRALIX.DT.Lib2.Base.DTObjectBase
    {
        /// <summary>
        /// Walks the RR source in steps of 10 samples, taking at each step the 128 samples ending
        /// there. From in-range intervals it computes SDNN and RMSSD, and VLF, LF and HF band
        /// powers, from a wavelet transform when one was built, else from an FFT of the window. It
        /// writes them into the hrv_* channels at the matching hrv_tp index. Returns -1 when HRV is
        /// off, no hr or rr channel exists, or the channel has fewer than 64 samples; otherwise 1.
        /// </summary>
        public virtual int Calculate_HRV1()
        {
            if (Enable_HRV == false) return -1;

            // The hr channel is preferred and rr is only looked up when hr is absent; both locals
            // then refer to the same channel.
            DTChannel channel = channels_info.channel["hr"];
            if (channel == null) channel = channels_info.channel["rr"];
            DTChannel channel_rr = channel;

            if (channel_rr == null || channel == null)
            {
                return -1;
            }

            // Fewer than 64 samples in dimension 0 is treated as not enough data to start.
            if (channel.GetSize(0) < 64) return -1;

            var channel_rr_fs = channel_rr.frequency;

            double channel_time_step_coeficient = 1;
            // Output indices are kept in hrv_tp samples while the loop runs in source samples, and
            // this ratio converts between them; it stays 1 when hrv_tp is absent or runs at the
            // source frequency.
            if (channels_info.channel["hrv_tp"] != null && channel_rr != null && channels_info.channel["hrv_tp"].frequency != channel_rr_fs)
            {
                channel_time_step_coeficient = channels_info.channel["hrv_tp"].frequency / channel_rr_fs;
            }

            double spectar_vlf = 0;
            double spectar_lf = 0;
            double spectar_hf = 0;
            double spectar_vlf1 = 0;
            double spectar_lf1 = 0;
            double spectar_hf1 = 0;
            double spectar_sum = 0;
            double spectar_tp = 0;
            double spectar_lfhf = 0;
            double spectar_relax = 0;

            double SDNN = 0;
            double RMSSD = 0;

            double rr_mean = 0;
            int rr_mean_count = 0;

            double data_size = GetChannelSize(channel_rr);
            // Stored progress is in hrv_tp units, so dividing brings it back to source samples:
            // with a ratio of 2, a stored 2000 becomes 1000. The ratio is multiplied back in when
            // progress is saved after the loop.
            double last_hrv_update_index = channels_info.last_update_index["hrv"] / channel_time_step_coeficient;


            // Nothing new since the last call, so success is reported without touching any output.
            if ((long)data_size == (long)last_hrv_update_index) return 1;
            // TimeMax and TimeStart are in XStep units and become sample indices by dividing by
            // XStep. TimeMax caps the end, and TimeStart lifts a start that lies before it.
            if (TimeMax > 0 && data_size * channel_rr.XStep > TimeMax) data_size = TimeMax / channel_rr.XStep;

            if (TimeStart > 0 && last_hrv_update_index * channel_rr.XStep < TimeStart)
            {
                last_hrv_update_index = TimeStart / channel_rr.XStep;
            }

            // Backs up a tenth of a second's worth of samples (fs * 100 / 1000) plus 3, so windows
            // near the previous end are computed again; at fs 10 this is the stored index minus 4.
            int i = (int)(last_hrv_update_index - channel_rr_fs * 100 / 1000 - 3);

            // Caps the backlog at SignalOffLimit seconds of samples: with data_size 10000, fs 10
            // and a limit of 60, a start leaving more than 600 samples is moved to 9400.
            if (SignalOffLimit > 0 && (data_size - i) / channel_rr_fs > SignalOffLimit)
            {
                i = (int)(data_size - channel_rr_fs * SignalOffLimit);
            }

            if (i < 0) i = 0;

            // Intervals outside the open range (rr_min, rr_max) are left out of the statistics.
            // The defaults 400 and 1400 are replaced by channel_ecg_rrstate when present, else by
            // channel_pl_rrstate.
            int rr_min = 400;

            if (channel_ecg_rrstate != null)
            {
                rr_min = channel_ecg_rrstate.rr_min_hrv;
            }
            else if (channel_pl_rrstate != null)
            {
                rr_min = channel_pl_rrstate.rr_min_hrv;
            }

            int rr_max = 1400;

            if (channel_ecg_rrstate != null)
            {
                rr_max = channel_ecg_rrstate.rr_max_hrv;
            }
            else if (channel_pl_rrstate != null)
            {
                rr_max = channel_pl_rrstate.rr_max_hrv;
            }

            var dtch = channel;

            // cwt_d stays null unless a wavelet transform succeeds, and that null is what selects
            // the per-window FFT path later; cwt_index0 is both the loop start and the origin for
            // CWT column offsets.
            DTChannelData2D cwt_d = null;
            double cwt_total_s = 1;
            int cwt_index0 = i;
            int cwt_length = (int)(data_size - i);

            if (Enable_HRV_CWT)
            {
                // The transform is only built when the unprocessed span divided by the frequency
                // exceeds 900, so short incremental updates always take the FFT path.
                if ((data_size - last_hrv_update_index) / channel_rr_fs > 90 * 10)
                {
                    double freq_min = 0;
                    // The scale grid runs from 0 to half the channel frequency in 64 equal steps;
                    // at 4 Hz that is 0 to 2 in steps of 0.03125.
                    double freq_max = dtch.frequency / 2;
                    int freq_size = 64;
                    double freq_res = (freq_max - freq_min) / freq_size;

                    double[] rrarray = DTCaHRV.GetCleanRR_Array(dtch,
                        dtch.ch_cattype == DTChCatType.HeartRate,
                        false,
                        QRS_Detection_Mode,
                        cwt_index0,
                        cwt_length
                        );

                    if (rrarray != null)
                    {
                        // The cleaned array can be shorter than the requested span, and the
                        // transform length follows the cleaned length.
                        cwt_length = rrarray.Length;
                        cwt_d = new DTChannelData2D();
                        cwt_total_s = DTMainMath.MakeCWT1(dtch, cwt_index0, cwt_length, 4, 1, dtch.frequency, 0, freq_min, freq_max, freq_res, cwt_d);

                        // A non-positive total from MakeCWT1 counts as failure and falls back to
                        // the FFT path; a positive total is passed on to ProcessFFTfromCWT for
                        // every window.
                        if (cwt_total_s <= 0)
                        {
                            cwt_d = null;
                        }
                    }
                }
            }

            var dtch_size = GetChannelSize(dtch);


            // Steps by 10 samples, so a result is written at most once per 10 input samples.
            for (i = cwt_index0; i < data_size; i = i + 10)
            {
                if (dtch != null)
                {
                    // Reset for every window because SDNN, RMSSD and rr_mean are built up by
                    // addition below; without it, sums would carry over from the previous window.
                    // VLF1, LF1 and HF1 are not reset here.
                    spectar_vlf = 0;
                    spectar_lf = 0;
                    spectar_hf = 0;
                    spectar_sum = 0;
                    spectar_tp = 0;
                    spectar_lfhf = 0;
                    spectar_relax = 0;
                    SDNN = 0;
                    RMSSD = 0;
                    rr_mean_count = 0;
                    rr_mean = 0;

                    // Requests the 128 samples ending just before i; a null result is handled as
                    // an empty window.
                    double[] rr_array = DTCaHRV.GetCleanRR_Array(dtch, dtch.ch_cattype == DTChCatType.HeartRate,
                        false,
                        QRS_Detection_Mode,
                        i - 128,
                        128);

                    if (rr_array == null) rr_array = new double[0];

                    // Counts how many of the 128 requested samples did not come back; the spectrum
                    // is only computed when fewer than 40 are missing.
                    int rr_dots_count = 128 - rr_array.Length;

                    // First pass: the mean of the intervals strictly inside (rr_min, rr_max).
                    for (int rrindex = 0; rrindex < rr_array.Length; rrindex++)
                    {
                        var eachASC_item_res = rr_array[rrindex];

                        if (eachASC_item_res < rr_max && eachASC_item_res > rr_min)
                        {
                            rr_mean = rr_mean + eachASC_item_res;
                            rr_mean_count++;
                        }
                    }

                    if (rr_mean_count != 0)
                    {
                        rr_mean = rr_mean / rr_mean_count;
                    }

                    // The second pass reuses rr_mean_count as the shared divisor for SDNN and
                    // RMSSD. Index 0 is skipped because RMSSD needs a predecessor, and the
                    // predecessor itself is not range-checked. With 800, 820 and 790 the mean is
                    // 803.33, and squared differences 400 and 900 give RMSSD sqrt(650) = 25.5.
                    // Squared deviations of 820 and 790 give SDNN sqrt(227.8) = 15.1.
                    rr_mean_count = 0;
                    for (int rrindex = 0; rrindex < rr_array.Length; rrindex++)
                    {
                        var rr_value = rr_array[rrindex];

                        if (rrindex > 0 && rr_value < rr_max && rr_value > rr_min)
                        {
                            RMSSD = RMSSD + (rr_array[rrindex] - rr_array[rrindex - 1]) * (rr_array[rrindex] - rr_array[rrindex - 1]);
                            SDNN = SDNN + (rr_array[rrindex] - rr_mean) * (rr_array[rrindex] - rr_mean);
                            rr_mean_count++;
                        }
                    }

                    // With no usable interval both figures stay 0, which avoids a division by
                    // zero.
                    if (rr_mean_count != 0)
                    {
                        SDNN = Math.Sqrt(SDNN / rr_mean_count);
                    }

                    if (rr_mean_count != 0)
                    {
                        RMSSD = Math.Sqrt(RMSSD / rr_mean_count);
                    }

                    if (rr_dots_count < 40)
                    {
                        //FFT vlf lf hf
                        DTCaTrend.ProcessFFT_Result fft_result = null;
                        // The CWT column for this window is its offset from cwt_index0.
                        if (cwt_d != null)
                        {
                            fft_result = DTCaTrend.ProcessFFTfromCWT(cwt_d, i - cwt_index0, cwt_total_s);
                        }
                        else
                        {
                            fft_result = DTCaTrend.ProcessFFT(rr_array, 0, rr_array.Length);
                        }

                        // The result is accepted only when the spectrum is non-empty and TP, VLF,
                        // LF and HF are all positive; otherwise nothing is written for this step.
                        if (fft_result != null && fft_result.SpectarSize > 0 && fft_result.TP > 0 && fft_result.VLF > 0 && fft_result.LF > 0 && fft_result.HF > 0)
                        {
                            spectar_tp = fft_result.TP;
                            spectar_vlf = fft_result.VLF;
                            spectar_lf = fft_result.LF;
                            spectar_hf = fft_result.HF;
                            spectar_vlf1 = fft_result.VLF1;
                            spectar_lf1 = fft_result.LF1;
                            spectar_hf1 = fft_result.HF1;

                            // Example: VLF 500, LF 300 and HF 200 give lfhf 1.5, a sum of 1000 and
                            // relax 30, which is LF as a percentage of the three-band sum.
                            spectar_sum = spectar_vlf + spectar_lf + spectar_hf;
                            if (spectar_hf > 0)
                            {
                                spectar_lfhf = (spectar_lf / spectar_hf);
                            }
                            if (spectar_sum > 0)
                            {
                                spectar_relax = (spectar_lf * 100 / spectar_sum);
                            }

                            if (Enable_HRV)
                            {
                                // Maps the source index to an hrv_tp index: i = 400, with hrv_tp
                                // at 1 and the source at 4, gives 100. Without an hrv_tp channel
                                // the source index is used as is.
                                long channel_time_index = i;

                                if (channels_info.channel["hrv_tp"] != null)
                                {
                                    channel_time_index = (long)((i * channels_info.channel["hrv_tp"].frequency / channel_rr_fs));
                                }

                                // Each metric gets its value and the current ticks as its
                                // real-data time; hrv, hrv_sdnn and hrv_tp also get the output
                                // index.
                                channels_info.last_realdata_time["hrv"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hrv"] = channel_time_index;

                                channels_info.last_value["hrv_sdnn"] = SDNN;
                                channels_info.last_realdata_time["hrv_sdnn"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hrv_sdnn"] = channel_time_index;

                                // norm is 1, so the band values are stored unscaled.
                                var norm = 1;
                                channels_info.last_value["hrv_vlf"] = spectar_vlf / norm;
                                channels_info.last_realdata_time["hrv_vlf"] = DSDateTime.NowTicks();
                                channels_info.last_value["hrv_lf"] = spectar_lf / norm;
                                channels_info.last_realdata_time["hrv_lf"] = DSDateTime.NowTicks();
                                channels_info.last_value["hrv_hf"] = spectar_hf / norm;
                                channels_info.last_realdata_time["hrv_hf"] = DSDateTime.NowTicks();

                                channels_info.last_value["hrv_lfhf"] = spectar_lfhf;
                                channels_info.last_realdata_time["hrv_lfhf"] = DSDateTime.NowTicks();
                                channels_info.last_value["hrv_tp"] = spectar_tp;
                                channels_info.last_realdata_time["hrv_tp"] = DSDateTime.NowTicks();
                                channels_info.last_realdata_index["hrv_tp"] = channel_time_index;
                                channels_info.last_value["hrv_relax"] = spectar_relax;
                                channels_info.last_realdata_time["hrv_relax"] = DSDateTime.NowTicks();

                                if (channels_info.channel["hrv_tp"] != null && this.ContinuesMode == false && (channel_time_index - channels_info.last_realdata_index["hrv_tp"]) > (this.expire_time_hrv * channels_info.channel["hrv_tp"].frequency))
                                {
                                    channels_info.last_value["hrv_sdnn"] = 0;
                                    channels_info.last_value["hrv_vlf"] = 0;
                                    channels_info.last_value["hrv_lf"] = 0;
                                    channels_info.last_value["hrv_hf"] = 0;
                                    channels_info.last_value["hrv_tp"] = 0;
                                    channels_info.last_value["hrv_lfhf"] = 0;
                                    channels_info.last_value["hrv_relax"] = 0;
                                }

                                // Each output channel is grown with SetSizeC to index + 1 before
                                // the sample at that index is written, and is skipped when the
                                // channel does not exist.
                                if (channels_info.channel["hrv_sdnn"] != null)
                                {
                                    channels_info.channel["hrv_sdnn"].SetSizeC((long)channel_time_index + 1);
                                    channels_info.channel["hrv_sdnn"][(int)channel_time_index] = channels_info.last_value["hrv_sdnn"];
                                }

                                if (channels_info.channel["hrv_vlf"] != null)
                                {
                                    channels_info.channel["hrv_vlf"].SetSizeC((long)channel_time_index + 1);
                                    channels_info.channel["hrv_vlf"][(int)channel_time_index] = channels_info.last_value["hrv_vlf"];
                                }

                                if (channels_info.channel["hrv_lf"] != null)
                                {
                                    channels_info.channel["hrv_lf"].SetSizeC((long)channel_time_index + 1);
                                    channels_info.channel["hrv_lf"][(int)channel_time_index] = channels_info.last_value["hrv_lf"];
                                }

                                if (channels_info.channel["hrv_hf"] != null)
                                {
                                    channels_info.channel["hrv_hf"].SetSizeC((long)channel_time_index + 1);
                                    channels_info.channel["hrv_hf"][(int)channel_time_index] = channels_info.last_value["hrv_hf"];
                                }

                                if (channels_info.channel["hrv_tp"] != null)
                                {
                                    channels_info.channel["hrv_tp"].SetSizeC((long)channel_time_index + 1);
                                    channels_info.channel["hrv_tp"][(int)channel_time_index] = channels_info.last_value["hrv_tp"];
                                }

                                if (channels_info.channel["hrv_lfhf"] != null)
                                {
                                    channels_info.channel["hrv_lfhf"].SetSizeC((long)channel_time_index + 1);
                                    // lfhf and relax are written to their channels multiplied by
                                    // 100, while last_value keeps the unscaled figures, so an lfhf
                                    // of 1.5 is stored as 150.
                                    channels_info.channel["hrv_lfhf"][(int)channel_time_index] = channels_info.last_value["hrv_lfhf"] * 100;
                                }

                                if (channels_info.channel["hrv_relax"] != null)
                                {
                                    channels_info.channel["hrv_relax"].SetSizeC((long)channel_time_index + 1);
                                    channels_info.channel["hrv_relax"][(int)channel_time_index] = channels_info.last_value["hrv_relax"] * 100;
                                }

                                // Needs the spectrogram flag, an hrv_spect channel and spectrum
                                // data on the result.
                                if (Enable_HRV_Spectogram && channels_info.channel["hrv_spect"] != null && fft_result.SpectarData != null)
                                {
                                    // Each bin is scaled by spect_coef times total_spectar_s,
                                    // offset by 1 and capped at 255. total_spectar_s is 2 times
                                    // SpectarSize, with a further factor of 4 on the CWT path;
                                    // with 64 bins and no CWT it is 128.
                                    double spect_coef = 0.017066666666666667;

                                    double total_spectar_s = 2;
                                    if (cwt_d != null) total_spectar_s = total_spectar_s * 4;

                                    total_spectar_s = total_spectar_s * fft_result.SpectarSize / 1;

                                    var spect_item = channels_info.channel["hrv_spect"];
                                    spect_item.SetSizeC((long)channel_time_index + 1);

                                    // Only the lower half of the bins is written, and the loop
                                    // stops early when the spectrum data or the channel's YSize
                                    // runs out.
                                    for (int y0 = 0; y0 < fft_result.SpectarSize / 2; y0++)
                                    {
                                        if (y0 >= fft_result.SpectarData.size) break;
                                        if (y0 >= spect_item.YSize) break;

                                        double schl_data_value = fft_result.SpectarData[y0] * spect_coef * total_spectar_s + 1;
                                        if (schl_data_value > 255) schl_data_value = 255;

                                        // Bin y0 goes into row y0 of the column at
                                        // channel_time_index.
                                        spect_item[channel_time_index, y0, 0, 0] = schl_data_value;
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // Progress is saved in hrv_tp units at the end of the range, including steps that
            // wrote nothing.
            channels_info.last_update_index["hrv"] = data_size * channel_time_step_coeficient;

            if (Enable_HRV)
            {
                // Every output channel is set to the same converted length and each output's
                // last_update_index to the same value, so all hrv outputs report equal progress;
                // hrv_spect only does so when the spectrogram is enabled.
                double it = data_size * channel_time_step_coeficient;

                if (channels_info.channel["hrv_sdnn"] != null)
                {
                    channels_info.channel["hrv_sdnn"].SetSizeC(it);
                }
                channels_info.last_update_index["hrv_sdnn"] = it;

                if (channels_info.channel["hrv_vlf"] != null)
                {
                    channels_info.channel["hrv_vlf"].SetSizeC(it);
                }
                channels_info.last_update_index["hrv_vlf"] = it;

                if (channels_info.channel["hrv_lf"] != null)
                {
                    channels_info.channel["hrv_lf"].SetSizeC(it);
                }
                channels_info.last_update_index["hrv_lf"] = it;

                if (channels_info.channel["hrv_hf"] != null)
                {
                    channels_info.channel["hrv_hf"].SetSizeC(it);
                }
                channels_info.last_update_index["hrv_hf"] = it;

                if (channels_info.channel["hrv_tp"] != null)
                {
                    channels_info.channel["hrv_tp"].SetSizeC(it);
                }
                channels_info.last_update_index["hrv_tp"] = it;

                if (channels_info.channel["hrv_lfhf"] != null)
                {
                    channels_info.channel["hrv_lfhf"].SetSizeC(it);
                }
                channels_info.last_update_index["hrv_lfhf"] = it;

                if (channels_info.channel["hrv_relax"] != null)
                {
                    channels_info.channel["hrv_relax"].SetSizeC(it);
                }
                channels_info.last_update_index["hrv_relax"] = it;

                if (Enable_HRV_Spectogram)
                {
                    if (channels_info.channel["hrv_spect"] != null)
                    {
                        channels_info.channel["hrv_spect"].SetSizeC(it);
                    }
                    channels_info.last_update_index["hrv_spect"] = it;
                }

            }
            return 1;
        }


        /// <summary>
        /// Resets alert bookkeeping, so the value, update time, real-data time and update index all
        /// start at 0.
        /// </summary>
        public virtual int Init_Alert()
        {
            if (Enable_Alert == false) return -1;

            channels_info.last_value["alert"] = 0;

            channels_info.last_update_time["alert"] = 0;
            channels_info.last_realdata_time["alert"] = 0;
            channels_info.last_update_index["alert"] = 0;

            return 1;
        }

        /// <summary>
        /// Returns -1 when alerts are disabled and 1 otherwise; no alert value is computed.
        /// </summary>
        public virtual int Calculate_Alert()
        {
            if (Enable_Alert == false) return -1;

            return 1;
        }

        /// <summary>
        /// Clears the event bookkeeping so that Calculate_Event starts scanning from index 0;
        /// returns -1 when events are off or no event channel exists.
        /// </summary>
        public virtual int Init_Event()
        {
            if (Enable_Event == false || channels_info.channel["event"] == null) return -1;

            channels_info.last_value["event"] = 0;

            channels_info.last_update_time["event"] = 0;
            channels_info.last_realdata_time["event"] = 0;
            channels_info.last_update_index["event"] = 0;

            return 1;
        }

        /// <summary>
        /// Keeps last_value of event at the most recent positive sample of the event channel and
        /// last_realdata_index at its position. Zero or negative samples change neither, so a value
        /// stays until a later positive sample replaces it or Init_Event clears it.
        /// </summary>
        public virtual int Calculate_Event()
        {
            if (Enable_Event == false || channels_info.channel["event"] == null) return -1;

            // Without channel_ecg_bits nothing is scanned and the stored progress is left as is,
            // yet 1 is still returned.
            if (channels_info.channel["event"] != null && channel_ecg_bits != null)
            {

                double data_size = this.GetChannelSize(channels_info.channel["event"]);
                // Event progress is kept directly in event-channel samples, with no frequency
                // ratio.
                double last_calcualte_index1 = channels_info.last_update_index["event"];



                if ((long)data_size == (long)last_calcualte_index1) return 1;

                if (TimeMax > 0 && data_size * channels_info.channel["event"].XStep > TimeMax) data_size = TimeMax / channels_info.channel["event"].XStep;
                if (TimeStart > 0 && last_calcualte_index1 * channels_info.channel["event"].XStep < TimeStart)
                {
                    last_calcualte_index1 = TimeStart / channels_info.channel["event"].XStep;
                }




                // Starts one sample before the stored index, so the last sample of the previous
                // pass is checked again.
                int last_index = (int)(last_calcualte_index1 - 1);

                // The same backlog cap as the HRV path, measured in event-channel samples.
                if (SignalOffLimit > 0 && (data_size - last_index) / channels_info.channel["event"].frequency > SignalOffLimit)
                {
                    last_index = (int)(data_size - channels_info.channel["event"].frequency * SignalOffLimit);
                }

                if (last_index < 0) last_index = 0;


                // A later positive sample overwrites an earlier one, so the last positive value in
                // the range wins.
                for (int i = last_index; i < data_size; i++)
                {
                    if (channels_info.channel["event"][i] > 0)
                    {
                        channels_info.last_value["event"] = channels_info.channel["event"][i];
                        channels_info.last_realdata_index["event"] = i;
                    }
                }

                channels_info.last_update_index["event"] = data_size;
            }

            return 1;
        }


        /// <summary>
        /// Creates an ecg_events channel when none exists and resets the bookkeeping for ecg_events
        /// and for ecg_events2, which has values but no channel. It also creates last_qrs_list,
        /// which Calculate_ECGEvents reads and appends to, so this must run first.
        /// </summary>
        public virtual int Init_ECGEvents()
        {
            if (Enable_ECGEvents == false || channels_info.channel["ecg"] == null || channel_ecg_bits == null) return -1;

            if (channels_info.channel["ecg_events"] == null)
            {
                // The new channel is UInt16 at frequency 1 with XStep 1, set up with 300 and a 300
                // buffer and a 0 to 5000 range. It takes StartDate and datetime_mode from the ecg
                // channel so both time axes line up.
                var dtch = new DTChannel();
                dtch.frequency = 1;
                dtch.DataType = DSDataType.UInt16;
                SetupChannelData(dtch, this.data_chunk_size_sec, 300, 0, 0, 0, 0, 1, 1);
                dtch.initDataWithBuffer(300, 0);

                dtch.ch_cattype = DTChCatType.Events;
                dtch.ch_type1 = 2;
                dtch.status = 0;
                dtch.XStart = 0;
                dtch.XStep = 1;
                dtch.VStart = 0;
                dtch.VStep = 1;
                dtch.XLabel = "s";
                dtch.VLabel = "";
                dtch.Min = 0;
                dtch.Max = 5000;
                dtch.view_type = 3;
                dtch.StartDate = channels_info.channel["ecg"].StartDate;
                dtch.datetime_mode = channels_info.channel["ecg"].datetime_mode;

                channels_info.channel["ecg_events"] = dtch;
            }

            channels_info.last_update_time["ecg_events"] = 0;
            channels_info.last_realdata_time["ecg_events"] = 0;
            channels_info.last_update_index["ecg_events"] = 0;


            channels_info.last_update_time["ecg_events2"] = 0;
            channels_info.last_realdata_time["ecg_events2"] = 0;
            channels_info.last_update_index["ecg_events2"] = 0;

            // Replaced on each Init, so the QRS history from before a reset is dropped.
            last_qrs_list = new DSQueue<DTDOQRSResult>(100);

            return 1;
        }

        /// <summary>
        /// For each beat marker in channel_ecg_bits it builds a QRS result, appends it to
        /// last_qrs_list and analyses the recent beats. The resulting annotation types become
        /// primary and secondary codes in the ecg_events and ecg_events2 last values. For every ECG
        /// sample processed, the held primary value is also written four seconds' worth of event
        /// samples back into the ecg_events channel.
        /// </summary>
        public virtual int Calculate_ECGEvents()
        {
            if (Enable_ECGEvents == false || channels_info.channel["ecg"] == null || channel_ecg_bits == null) return -1;

            // Ratio from ecg sample indices to ecg_events indices; stored progress is kept in
            // ecg_events units and divided by this on entry.
            double events_cicle_time_step_coeficient = 1;
            if (channels_info.channel["ecg_events"] != null && channels_info.channel["ecg"] != null && channels_info.channel["ecg_events"].frequency != channels_info.channel["ecg"].frequency)
            {
                events_cicle_time_step_coeficient = channels_info.channel["ecg_events"].frequency / channels_info.channel["ecg"].frequency;
            }


            // A new handler is built for each call, given the ECG R-R settings, and has DoBitsWave
            // set to 0 before use.
            DTCaECG ecg_handler = new DTCaECG((IDSContext)DSC);
            ecg_handler.DoBitsWave = 0;

            ecg_handler.QRSSettings = channel_ecg_rrstate;


            if (channels_info.channel["ecg"] != null && channel_ecg_bits != null)
            {
                // Progress is measured against channel_ecg_bits rather than the ecg channel
                // itself.
                double data_size = this.GetChannelSize((DTChannel)(this.channel_ecg_bits));
                double last_calcualte_index11 = channels_info.last_update_index["ecg_events"] / events_cicle_time_step_coeficient;

                if ((long)data_size == (long)last_calcualte_index11) return 1;

                if (TimeMax > 0 && data_size * channel_ecg_bits.XStep > TimeMax) data_size = TimeMax / channel_ecg_bits.XStep;
                if (TimeStart > 0 && last_calcualte_index11 * channel_ecg_bits.XStep < TimeStart)
                {
                    last_calcualte_index11 = TimeStart / channel_ecg_bits.XStep;
                }



                // Samples per millisecond: at 250 Hz, 1 / (1000 / 250) = 0.25.
                double ecg_time_coeff = 1.0 / (1000.0 / channel_ecg_bits.frequency);

                // Goes back three samples before the stored index, so they are processed again.
                int ticks_buffer_offset = (int)(last_calcualte_index11 - 3);

                if (SignalOffLimit > 0 && (data_size - ticks_buffer_offset) / channels_info.channel["ecg"].frequency > SignalOffLimit)
                {
                    ticks_buffer_offset = (int)(data_size - channels_info.channel["ecg"].frequency * SignalOffLimit);
                }

                if (ticks_buffer_offset < 0) ticks_buffer_offset = 0;


                // The last 200 ms, 50 samples at 250 Hz, are left for a later call. If that would
                // put the end before the stored index, the end stays at the stored index.
                data_size = (int)(data_size - ecg_time_coeff * 200);
                if (data_size < last_calcualte_index11) data_size = last_calcualte_index11;


                // Index of the most recent beat marker, starting from last_ecg_bit; after the loop
                // it is used to detect a long run without beats.
                long last_bit_index = last_ecg_bit;

                for (var i = ticks_buffer_offset; i < data_size; i++)
                {
                    var bit = this.channel_ecg_bits[i];

                    // Only samples whose bit code is 11, 21, or strictly between 100 and 190 are
                    // processed as beats; every other sample only updates the output channel
                    // further down.
                    if (bit == 11 || bit == 21 || bit > 100 && bit < 190)
                    {
                        last_bit_index = i;
                        var newqrs = new DTDOQRSResult();

                        int ecgres = ecg_handler.ProcessQRS(this.channels_info.channel["ecg"], this.channels_info.channel["ecg"], this.channel_ecg_bits, i, 0, 0, newqrs, (DTDOECGResult)null, 0, 0);

                        // A non-positive ProcessQRS result is kept as the result's Status, and the
                        // result is still added to the list.
                        if (ecgres <= 0)
                        {
                            newqrs.Status = ecgres;
                        }

                        // The previous beat's rrNext is set to this sample index before the new
                        // beat is added, so each listed result points at the marker after it.
                        var last1 = last_qrs_list.GetLast(0);
                        if (last1 != null)
                        {
                            last1.rrNext = i;
                        }

                        last_qrs_list.Add(newqrs);

                        // Analysis is asked for position Count - 4 of the list, a few beats behind
                        // the newest.
                        DTDOQRSResult lv = ecg_handler.DoQRSAnalyses(null, last_qrs_list.Count - 4, last_qrs_list, channels_info.channel["ecg"], channel_ecg_bits, 0);


                        // Checks AnnotationType3, then AnnotationType, then AnnotationType2,
                        // skipping R_peak, ECG_V_peak and 0. Each accepted type pushes the earlier
                        // choice into anntotation2, so the last accepted ends up primary and the
                        // one before it secondary. Type3 = A, Type = 0 and Type2 = B give primary
                        // B and secondary A.
                        int anntotation = 0;
                        int anntotation2 = 0;
                        {
                            if (lv != null)
                            {
                                if (lv.AnnotationType3 != DTAnnotationType.R_peak && lv.AnnotationType3 != DTAnnotationType.ECG_V_peak && (int)lv.AnnotationType3 != 0)
                                {
                                    if (anntotation > 0)
                                    {
                                        anntotation2 = anntotation;
                                        anntotation = (int)lv.AnnotationType3;
                                    }
                                    else
                                    {
                                        anntotation = (int)lv.AnnotationType3;
                                    }
                                }

                                if (lv.AnnotationType != DTAnnotationType.R_peak && lv.AnnotationType != DTAnnotationType.ECG_V_peak && (int)lv.AnnotationType != 0)
                                {
                                    if (anntotation > 0)
                                    {
                                        anntotation2 = anntotation;
                                        anntotation = (int)lv.AnnotationType;
                                    }
                                    else
                                    {
                                        anntotation = (int)lv.AnnotationType;
                                    }
                                }
                                if (lv.AnnotationType2 != DTAnnotationType.R_peak && lv.AnnotationType2 != DTAnnotationType.ECG_V_peak && (int)lv.AnnotationType2 != 0)
                                {
                                    if (anntotation > 0)
                                    {
                                        anntotation2 = anntotation;
                                        anntotation = (int)lv.AnnotationType2;
                                    }
                                    else
                                    {
                                        anntotation = (int)lv.AnnotationType2;
                                    }
                                }
                            }
                        }


                        // Filters the primary code against the previous primary value. 49, 9, 14
                        // and 15 are kept only when the previous value is 0, so each is reported
                        // once until cleared, and 9 is reported as 49. 38, 8, 41, 42, 55, 65 and
                        // 66 become 0; any other code passes unchanged.
                        double last_anntotation = channels_info.last_value["ecg_events"];

                        if (anntotation == 49 || anntotation == 9) //af
                        {
                            anntotation = 0;
                            if (last_anntotation == 0) anntotation = 49;
                        }
                        else if (anntotation == 38 || anntotation == 8) //-normal
                        {
                            anntotation = 0;
                        }
                        else if (anntotation == 14) //atach
                        {
                            anntotation = 0;
                            if (last_anntotation == 0) anntotation = 14;
                        }
                        else if (anntotation == 15) //brady
                        {
                            anntotation = 0;
                            if (last_anntotation == 0) anntotation = 15;
                        }
                        else if (anntotation == 41) //VF
                        {
                            anntotation = 0;
                        }
                        else if (anntotation == 42) //VT
                        {
                            anntotation = 0;
                        }
                        else if (anntotation == 55) ///STArtUK
                        {
                            anntotation = 0;
                        }
                        else if (anntotation == 65) //PACED_NO_CAPTURE
                        {
                            anntotation = 0;
                        }
                        else if (anntotation == 66)
                        {
                            anntotation = 0;
                        }

                        // The same filtering applies to the secondary code, checked against the
                        // previous secondary value.
                        var last_anntotation2 = channels_info.last_value["ecg_events2"];

                        if (anntotation2 == 49 || anntotation2 == 9) //af 
                        {
                            anntotation2 = 0;
                            if (last_anntotation2 == 0) anntotation2 = 49;
                        }
                        else if (anntotation2 == 38 || anntotation2 == 8) //-normal
                        {
                            anntotation2 = 0;
                        }
                        else if (anntotation2 == 14) //atach
                        {
                            anntotation2 = 0;
                            if (last_anntotation2 == 0) anntotation2 = 14;
                        }
                        else if (anntotation2 == 15) //brady
                        {
                            anntotation2 = 0;
                            if (last_anntotation2 == 0) anntotation2 = 15;
                        }
                        else if (anntotation2 == 41) //VF
                        {
                            anntotation2 = 0;
                        }
                        else if (anntotation2 == 42) //VT
                        {
                            anntotation2 = 0;
                        }
                        else if (anntotation2 == 55) ///STArtUK
                        {
                            anntotation2 = 0;
                        }
                        else if (anntotation2 == 65) //PACED_NO_CAPTURE
                        {
                            anntotation2 = 0;
                        }
                        else if (anntotation2 == 66)
                        {
                            anntotation2 = 0;
                        }

                        // A secondary code equal to the primary is dropped.
                        if (anntotation == anntotation2) anntotation2 = 0;

                        // A non-zero primary code is stored with its time and its index in
                        // ecg_events units. With no new code, a held value of 49, 38, 9, 8 or 7 is
                        // cleared, while any other held value stays.
                        if (anntotation > 0)
                        {
                            channels_info.last_value["ecg_events"] = (double)anntotation;
                            channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                            channels_info.last_realdata_index["ecg_events"] = (long)(i * events_cicle_time_step_coeficient);
                        }
                        else
                        {
                            if (last_anntotation == 49 || last_anntotation == 38 || last_anntotation == 9 || last_anntotation == 8 || last_anntotation == 7)
                            {
                                channels_info.last_value["ecg_events"] = (double)0;
                            }
                        }

                        // The secondary is handled the same way. In addition, when no new
                        // secondary arrives and the held secondary equals the held primary, the
                        // secondary is cleared.
                        if (anntotation2 > 0)
                        {
                            channels_info.last_value["ecg_events2"] = (double)anntotation2;
                            channels_info.last_realdata_time["ecg_events2"] = DSDateTime.NowTicks();
                            channels_info.last_realdata_index["ecg_events2"] = (long)(i * events_cicle_time_step_coeficient);
                        }
                        else
                        {
                            if (last_anntotation2 == 49 || last_anntotation2 == 38 || last_anntotation2 == 9 || last_anntotation2 == 8 || last_anntotation2 == 7)
                            {
                                channels_info.last_value["ecg_events2"] = (double)0;
                            }

                            if (channels_info.last_value["ecg_events"] == channels_info.last_value["ecg_events2"])
                            {
                                channels_info.last_value["ecg_events2"] = 0;
                            }
                        }
                    }

                    if (channels_info.channel["ecg_events"] != null)
                    {
                        // In non-continuous mode the primary value is cleared once the position is
                        // more than expire_time_ecg_events seconds of ecg_events samples past the
                        // last stored event index.
                        if (this.ContinuesMode == false && ((double)i * events_cicle_time_step_coeficient - channels_info.last_realdata_index["ecg_events"]) > (this.expire_time_ecg_events * channels_info.channel["ecg_events"].frequency))
                        {
                            channels_info.last_value["ecg_events"] = 0;
                        }

                        // Writes the held primary value four seconds' worth of ecg_events samples
                        // behind the current position: at 1 Hz, position 10 writes index 6, and
                        // positions below 4 write nothing. Several ECG samples can map to one
                        // index, and the last write wins.
                        channels_info.channel["ecg_events"].SetSizeC((long)(i * events_cicle_time_step_coeficient) + 1);

                        int index_ee = (int)(i * events_cicle_time_step_coeficient - channels_info.channel["ecg_events"].frequency * 4);

                        if (index_ee >= 0) channels_info.channel["ecg_events"][index_ee] = channels_info.last_value["ecg_events"];
                    }

                }


                // After more than 15 XStep units without a beat marker, an empty primary value is
                // set to 38; a held non-zero value is kept.
                if ((data_size - last_bit_index) * channel_ecg_bits.XStep > 15)
                {
                    if (channels_info.last_value["ecg_events"] == 0)
                    {
                        uint v = 38;

                        channels_info.last_value["ecg_events"] = (double)v;
                        channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                    }
                }

                if (channels_info.channel["ecg_events"] != null)
                {
                    // The cast applies to data_size alone, before the ratio. Progress is saved in
                    // ecg_events units at the end held back above.
                    channels_info.channel["ecg_events"].SetSizeC((long)data_size * events_cicle_time_step_coeficient);
                }
                channels_info.last_update_index["ecg_events"] = (long)data_size * events_cicle_time_step_coeficient;
            }

            return 1;
        }

        /// <summary>
        /// Creates the eeg_events channel the same way as the ECG variant, with ch_type1 4 and the
        /// eeg channel's dates, and resets the bookkeeping for eeg_events and eeg_events2.
        /// </summary>
        public virtual int Init_EEGEvents()
        {
            if (Enable_EEGEvents == false || channels_info.channel["eeg"] == null)
            {
                return -1;
            }

            if (channels_info.channel["eeg_events"] == null)
            {
                var dtch = new DTChannel();
                dtch.frequency = 1;
                dtch.DataType = DSDataType.UInt16;
                SetupChannelData(dtch, this.data_chunk_size_sec, 300, 0, 0, 0, 0, 1, 1);
                dtch.initDataWithBuffer(300, 0);

                dtch.ch_cattype = DTChCatType.Events;

                dtch.ch_type1 = 4;
                dtch.status = 0;
                dtch.XStart = 0;
                dtch.XStep = 1;
                dtch.VStart = 0;
                dtch.VStep = 1;
                dtch.XLabel = "s";
                dtch.VLabel = "";
                dtch.Min = 0;
                dtch.Max = 5000;
                dtch.view_type = 3;
                dtch.StartDate = channels_info.channel["eeg"].StartDate;
                dtch.datetime_mode = channels_info.channel["eeg"].datetime_mode;

                channels_info.channel["eeg_events"] = dtch;
            }

            channels_info.last_update_time["eeg_events"] = 0;
            channels_info.last_realdata_time["eeg_events"] = 0;
            channels_info.last_update_index["eeg_events"] = 0;


            channels_info.last_update_time["eeg_events2"] = 0;
            channels_info.last_realdata_time["eeg_events2"] = 0;
            channels_info.last_update_index["eeg_events2"] = 0;

            return 1;
        }



        /// <summary>
        /// No EEG detection happens here. For each EEG sample in range, the held last value of
        /// eeg_events is copied into the eeg_events channel, and in non-continuous mode it is first
        /// cleared once expired against last_realdata_index of eeg_events.
        /// </summary>
        public virtual int Calculate_EEGEvents()
        {
            if (Enable_EEGEvents == false || channels_info.channel["eeg"] == null) return -1;

            double events_cicle_time_step_coeficient = 1;
            if (channels_info.channel["eeg_events"] != null && channels_info.channel["eeg"] != null && channels_info.channel["eeg_events"].frequency != channels_info.channel["eeg"].frequency)
            {
                events_cicle_time_step_coeficient = channels_info.channel["eeg_events"].frequency / channels_info.channel["eeg"].frequency;
            }

            if (channels_info.channel["eeg"] != null)
            {
                double data_size = this.GetChannelSize(channels_info.channel["eeg"]);
                // Stored progress is in eeg_events units and is converted back to EEG samples by
                // the ratio.
                double last_calcualte_index1 = channels_info.last_update_index["eeg_events"] / events_cicle_time_step_coeficient;



                if ((long)data_size == (long)last_calcualte_index1) return 1;

                if (TimeMax > 0 && data_size * channels_info.channel["eeg"].XStep > TimeMax) data_size = TimeMax / channels_info.channel["eeg"].XStep;
                if (TimeStart > 0 && last_calcualte_index1 * channels_info.channel["eeg"].XStep < TimeStart)
                {
                    last_calcualte_index1 = TimeStart / channels_info.channel["eeg"].XStep;
                }

                // Backs up 100 ms of samples plus 3: at 250 Hz, 100 / 4 = 25, so the start is the
                // stored index minus 28.
                int ttt1 = (int)(last_calcualte_index1 - 100 / (1000.0 / channels_info.channel["eeg"].frequency) - 3);

                if (SignalOffLimit > 0 && (data_size - ttt1) / channels_info.channel["eeg"].frequency > SignalOffLimit)
                {
                    ttt1 = (int)(data_size - channels_info.channel["eeg"].frequency * SignalOffLimit);
                }

                if (ttt1 < 0) ttt1 = 0;

                // Each EEG sample maps to an event index through the ratio; when several samples
                // share one index, the last write wins.
                for (int i = ttt1; i < data_size; i++)
                {
                    if (channels_info.channel["eeg_events"] != null)
                    {
                        if (this.ContinuesMode == false && (i * events_cicle_time_step_coeficient - channels_info.last_realdata_index["eeg_events"]) > (this.expire_time_eeg_events * channels_info.channel["eeg_events"].frequency))
                        {
                            channels_info.last_value["eeg_events"] = 0;
                        }

                        channels_info.channel["eeg_events"].SetSizeC((long)(i * events_cicle_time_step_coeficient) + 1);
                        channels_info.channel["eeg_events"][(int)(i * events_cicle_time_step_coeficient)] = channels_info.last_value["eeg_events"];
                    }
                }

                if (channels_info.channel["eeg_events"] != null)
                {
                    // The channel is set to the full converted length, and progress is saved in
                    // eeg_events units.
                    channels_info.channel["eeg_events"].SetSizeC(data_size * events_cicle_time_step_coeficient);
                }
                channels_info.last_update_index["eeg_events"] = data_size * events_cicle_time_step_coeficient;
            }

            return 1;
        }

    }
}

/*
 * Derives impedance-cardiography values (cardiac output, stroke volume, TFC, SVRI) and estimated
 * systolic and diastolic pressure from ECG beat markers, an ICG signal and a pulse (pl) signal.
 * Each pair of methods works the same way: Init_* resets the held last values, timestamps and
 * running state and returns -1 when the feature is disabled or a needed channel is missing.
 * Calculate_* then processes only the samples added since the last stored index and writes a
 * sample-and-hold value into each output channel for every processed sample. The two features
 * share channels_info.last_value: Calculate_CoSv reads "bp_sys_calc" and "bp_dia_calc", and both
 * read WHR, which Init_BloodPressure sets.
 */
using System;
using System.Numerics;
using System.Xml.Serialization;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.ECG;
using GALRALIX.DT.Lib1.DO.Events;
using GALRALIX.DT.Lib1.DO.PPG_SpO2;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;

namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine : DTObjectBase
    {
        /// <summary>
        /// Resets the CoSv state and builds the filters and the derivative channel that
        /// Calculate_CoSv needs; it must run before Calculate_CoSv, because channel_icg2 is
        /// dereferenced there without a null check.
        /// </summary>
        public virtual int Init_CoSv( )
		{
            // The held values are zeroed before the guard, so a disabled or misconfigured engine
            // still reports 0 rather than stale numbers.
            channels_info.last_value["cardiac_output"] = 0;
            channels_info.last_value["stroke_volume"] = 0;
            channels_info.last_value["TFC"] = 0;
            channels_info.last_value["SVRI"] = 0;

            if (Enable_CoSv == false
				|| channels_info.channel["ecg"] == null
				|| channels_info.channel["icg"] == null
				|| channels_info.channel["cardiac_output"] == null

				)
				return -1;

            channels_info.last_update_time["cardiac_output"] = 0;
            channels_info.last_realdata_time["cardiac_output"] = 0;

            // Calculate_CoSv treats 0 in these running averages as "not yet seeded" and replaces
            // it with the first sample, so zeroing them restarts the adaptation.
            icg_hpf_moving_avarage = 0;
            icg_hpf_moving_avarage1 = 0;
            icg_hpf_moving_avarage_diff = 0;
            icg_lpf_moving_avarage = 0;
            icg_lpf_moving_avarage_diff = 0;
            icg_last_icg1 = 0;
            icg_last_icg2 = 0;
            // 0 means no previous beat, so the first ECG beat after init only records its
            // position.
            icg_last_beat = 0;
            channels_info.last_update_time["icg"] = 0;

            double frequency = channels_info.channel["icg"].frequency;


			// An existing derivative channel is reused, then an "icg2" channel from the channel
			// set; a new one is built only when neither exists.
			if (channel_icg2 == null)
				channel_icg2 = channels_info.channel["icg2"];

			if (channel_icg2 == null)
            {
				// The new channel copies the ICG settings and then overrides type and range,
				// because it stores first differences, which can be negative.
				channel_icg2 = new DTChannel();
				channel_icg2.DoCopy1(channels_info.channel["icg"]);
				channel_icg2.ch_cattype = DTChCatType.ICG;
				channel_icg2.ch_type1 = 102;
				channel_icg2.DataType = DSDataType.Double64;
				channel_icg2.Min = -50000;
				channel_icg2.Max = 50000;
				// Chunking is copied only when the source ICG data uses empty chunks, so the two
				// channels share their storage layout.
				if (channels_info.channel["icg"] ?.data?.EnableEmptyChunks == true)
					SetupChannelChunkSize(channel_icg2, channels_info.channel["icg"] .data_chunk_size);
				// The buffer is sized from the ICG channel so that derivative index ich matches
				// ICG sample ich; SetSizeC(0) then starts it empty.
				channel_icg2.initDataWithBuffer((int)channels_info.channel["icg"].GetBufferSize(), (int)channels_info.channel["icg"].GetSize(0));
				channel_icg2.SetSizeC(0);
				channel_icg2.SetInvalidValue(0, 0, 0);
				channel_icg2.VLabel = "";
				channel_icg2.VStart = 0;
				channel_icg2.VStep = 1;
				channel_icg2.StartDate = channels_info.channel["icg"].StartDate;
				channel_icg2.datetime_mode = channels_info.channel["icg"].datetime_mode;
			}

            // Definition kind 1 with parameter 0.8. Item1 and Item2 are the A and B coefficient
            // arrays. If either is missing, icg_hpf keeps its previous value, and when that is
            // null Calculate_CoSv subtracts the 3-second running mean instead.
            var hpf = DTFilterIIRDefinitions.GetFilterIIRDefinitions(1, frequency, 0.8);
			if(hpf.Item1 != null && hpf.Item2 != null)
            {
                var hpv = new DTQFilterIIR();
                hpv.FilterType = 1;
                hpv.FilterType1 = 1;
                hpv.invalid_value = 0;
                hpv.CoefA = hpf.Item1;
                hpv.CoefB = hpf.Item2;
                // The state buffers are sized to the coefficient counts, so the filter starts from
                // zero history.
                hpv.BufX = new double[hpv.CoefA.Length];
                hpv.BufY = new double[hpv.CoefB.Length];
                // Item3 and Item4 are an optional second coefficient stage, set up only when both
                // are present.
                if (hpf.Item3 != null && hpf.Item4 != null)
                {
                    hpv.CoefA2 = hpf.Item3;
                    hpv.CoefB2 = hpf.Item4;
                    hpv.BufX2 = new double[hpv.CoefA2.Length];
                    hpv.BufY2 = new double[hpv.CoefB2.Length];
                }
                icg_hpf = hpv;
            }
            // Kind 2 with parameter 3 smooths the detrended signal just before differentiation.
            // When it is unavailable, the signal passes through unchanged.
            var lpf = DTFilterIIRDefinitions.GetFilterIIRDefinitions(2, frequency, 3);
			if(lpf.Item1 != null && lpf.Item2 != null)
			{

				var lpv = new DTQFilterIIR();
				lpv.FilterType = 1;
				lpv.FilterType1 = 2;
				lpv.invalid_value = 0;
				lpv.CoefA = lpf.Item1;
                lpv.CoefB = lpf.Item2;
				lpv.BufX = new double[lpv.CoefA.Length];
				lpv.BufY = new double[lpv.CoefB.Length];
                if (lpf.Item3 != null && lpf.Item4 != null)
                {
                    lpv.CoefA2 = lpf.Item3;
                    lpv.CoefB2 = lpf.Item4;
                    lpv.BufX2 = new double[lpv.CoefA2.Length];
                    lpv.BufY2 = new double[lpv.CoefB2.Length];
                }

                icg_lpf = lpv;
			}
			// This filter runs first, on every raw ICG sample, before any clipping or detrending.
			var lpf2 = DTFilterIIRDefinitions.GetFilterIIRDefinitions(2, frequency, 15, 0, 4);
			if(lpf2.Item1 != null && lpf2.Item2 != null)
			{ 

				var lpv2 = new DTQFilterIIR();
				lpv2.FilterType = 1;
				lpv2.FilterType1 = 2;
				lpv2.invalid_value = 0;
				lpv2.CoefA = lpf2.Item1;
                lpv2.CoefB = lpf2.Item2;
				lpv2.BufX = new double[lpv2.CoefA.Length];
				lpv2.BufY = new double[lpv2.CoefB.Length];
                if (lpf2.Item3 != null && lpf2.Item4 != null)
                {
                    lpv2.CoefA2 = lpf2.Item3;
                    lpv2.CoefB2 = lpf2.Item4;
                    lpv2.BufX2 = new double[lpv2.CoefA2.Length];
                    lpv2.BufY2 = new double[lpv2.CoefB2.Length];
                }

                icg_lpf2 = lpv2;
			}

			return 1;
        }

		/// <summary>
		/// Processes ICG samples from last_update_index["icg"] up to the ECG-marker count. Each
		/// sample is filtered, clipped, detrended, smoothed and differentiated into channel_icg2.
		/// Each accepted ECG beat then locates features in that derivative to compute the
		/// hemodynamic values. Every processed sample finally writes the held values into the
		/// output channels.
		/// </summary>
		public virtual int Calculate_CoSv( )
		{

			if (Enable_CoSv == false
					|| channels_info.channel["ecg"] == null
					|| channels_info.channel["icg"] == null
					|| channels_info.channel["cardiac_output"] == null || PatienInfo == null || PatienInfo.height <= 0 || channel_ecg_bits == null)
				return -1;

            // age holds the height divided by 100, with a fallback of 1.72. It enters the
            // stroke-volume formula cubed, after scaling by 0.17.
            double age = PatienInfo.height / 100.0;
            if (age <= 0)
                age = 1.72;


            double frequency = channels_info.channel["icg"].frequency;
            int coef = 1;
            // The end of the batch is the number of ECG beat markers (coef is 1), so ICG samples
            // past the ECG marker data wait for the next call.
            double size = GetChannelSize(channel_ecg_bits) * coef;
            double sizea = channels_info.last_update_index["icg"];
            // When the marker count equals the stored index, nothing new has arrived and the call
            // returns early without touching any channel.
            if ((long)size == (long)sizea)
                return 1;


			// TimeMax caps the end and TimeStart raises the start, both converted to samples by
			// dividing by the derivative channel's XStep.
			if (TimeMax > 0 && size * channel_icg2.XStep > TimeMax)
				size = TimeMax / channel_icg2.XStep;
			if (TimeStart > 0 && sizea * channel_icg2.XStep < TimeStart)
				sizea = TimeStart / channel_icg2.XStep;


			// Ratio between output and ICG sample rates. For example, output at 50 Hz and ICG at
			// 200 Hz gives 0.25, so ICG sample 400 writes output index 100.
			double daq_step = 1;
			if (channels_info.channel["cardiac_output"] != null
					&& channels_info.channel["icg"] != null
					&& channels_info.channel["cardiac_output"].frequency != channels_info.channel["icg"].frequency)
				daq_step = (channels_info.channel["cardiac_output"].frequency / channels_info.channel["icg"].frequency);


			int last_index = (int)sizea;

			// A backlog longer than SignalOffLimit seconds is skipped. For example, with 250 Hz, a
			// limit of 10, size 10000 and start 0, the backlog is 40 s, so the start moves to
			// 10000 - 2500 = 7500.
			if (SignalOffLimit > 0 && ((((size - last_index)) / channels_info.channel["icg"].frequency) > SignalOffLimit))
			{
				last_index = (int)(size - (channels_info.channel["icg"].frequency) * SignalOffLimit);
			}

			if (last_index < 0)
				last_index = 0;

			// Both derived channels are resized to the new end and take the ICG data offset, so
			// their indices stay aligned with the source.
			if (channel_icg1 != null && size != channel_icg1.GetSize(0))
			{
				channel_icg1.data.SetOffset(channels_info.channel["icg"].data.offset);
				channel_icg1.data.offset_enable = channels_info.channel["icg"].data.offset_enable;
				channel_icg1.SetSize((int)size);
			}
			if (channel_icg2 != null && size != channel_icg2.GetSize(0))
			{
				channel_icg2.data.SetOffset(channels_info.channel["icg"].data.offset);
				channel_icg2.data.offset_enable = channels_info.channel["icg"].data.offset_enable;
				channel_icg2.SetSize((int)size);
			}
			// k_d2 is 0, so every write and lookup uses the ICG index unshifted.
			int k_d2 = 0;
			double slope_factor = 4 / 3d;
			for (int ich = last_index; ich < size; ich++)
			{
				double y = channels_info.channel["icg"][ich];

				if (icg_lpf2 != null)
				{
					y = icg_lpf2.Calculate1(y, ich);
				}

					if (icg_hpf_moving_avarage1 == 0)
						icg_hpf_moving_avarage1 = y;
					// These are exponential means with time constants of 3 s and 2 s of samples.
					// At 200 Hz, the 3-second mean becomes (avg*599 + y)/600.
					icg_hpf_moving_avarage1 = (icg_hpf_moving_avarage1 * (frequency * 3 - 1) + y) / (frequency * 3);
					if (icg_hpf_moving_avarage == 0)
						icg_hpf_moving_avarage = y;
					icg_hpf_moving_avarage = (icg_hpf_moving_avarage * (frequency * 2 - 1) + y) / (frequency * 2);


					// This is soft clipping: the part of a deviation beyond 4/3 of the mean
					// absolute deviation is divided by 5. For example, with mean 10 and mean
					// deviation 3, the limit is 4, so y = 19 (deviation 9) becomes 10 + 4 + 5/5 =
					// 15.
					double val_diff = Math.Abs(y - icg_hpf_moving_avarage);
					double act_diff = icg_hpf_moving_avarage_diff * slope_factor;
					if (val_diff > act_diff)
					{
						double diff_div = 5;
						if (y - icg_hpf_moving_avarage > 0)
						{
							y = icg_hpf_moving_avarage + act_diff + (val_diff - act_diff) / diff_div;
						}
						else
						{
							y = icg_hpf_moving_avarage - act_diff - (val_diff - act_diff) / diff_div;
						}
					}

					if (icg_hpf_moving_avarage_diff == 0)
						icg_hpf_moving_avarage_diff = val_diff;
					// The mean deviation is updated with the unclipped deviation over a 1-second
					// constant, so it still follows real amplitude changes.
					icg_hpf_moving_avarage_diff = (icg_hpf_moving_avarage_diff * (frequency - 1) + val_diff) / frequency;


					double y1 = y;
					// This step removes the baseline, using either the configured filter or the
					// 3-second mean.
					if (icg_hpf != null)
					{
						y1 = icg_hpf.Calculate1(y, ich);
					}
					else
					{
						y1 = y - icg_hpf_moving_avarage1;
					}
					if (icg_lpf_moving_avarage == 0)
						icg_lpf_moving_avarage = y1;
					// This mean uses a third of a second of samples, and its deviation uses 3 s.
					// Values further than twice that deviation from the mean are hard-clamped to
					// the limit.
					icg_lpf_moving_avarage = (icg_lpf_moving_avarage * (frequency / 3 - 1) + y1) / (frequency / 3);
					y = y1;

					double val_diff1 = Math.Abs(y - icg_lpf_moving_avarage);
					double act_diff1 = icg_lpf_moving_avarage_diff * 2;
					if (val_diff1 > act_diff1)
					{
						if (y - icg_lpf_moving_avarage > 0)
						{
							y = icg_lpf_moving_avarage + act_diff1;
						}
						else
						{
							y = icg_lpf_moving_avarage - act_diff1;
						}
					}

					if (icg_lpf_moving_avarage_diff == 0)
						icg_lpf_moving_avarage_diff = val_diff1;
					icg_lpf_moving_avarage_diff = (icg_lpf_moving_avarage_diff * (frequency * 3 - 1) + val_diff1) / (frequency * 3);



				double y2 = y;
				if (icg_lpf != null)
				{
					y2 = icg_lpf.Calculate1(y, ich);
				}

				// channel_icg1 receives the smoothed signal when it exists; channel_icg2 always
				// receives the derivative.
				if (channel_icg1 != null)
					channel_icg1[ich - k_d2] = y2;


				// The derivative is the difference from the previous smoothed sample, and indices
				// 0 and 1 get 0. icg_last_icg1 persists between calls, so the difference continues
				// across batch boundaries.
				double val_be = 0;
				if (ich - 1 > 0)
					val_be = y2 - icg_last_icg1;

				channel_icg2[ich - k_d2] = val_be;
				icg_last_icg1 = y2;
				icg_last_icg2 = val_be;
			}
			if (channel_icg1 != null)
				channel_icg1.SetSizeC((int)(size));
			if (channel_icg2 != null)
				channel_icg2.SetSizeC((int)(size));

			
			// The beat scan stops at the processed ICG end, because it reads channel_icg2 ahead of
			// each beat.
			double k_ecg_size = GetChannelSize(channel_ecg_bits) * coef;
			if(k_ecg_size > size)
				k_ecg_size = size;

			// window_0 is 0.15 s in samples; all later search spans are also expressed in seconds
			// times frequency.
			double window_0 = 0.15 * frequency;
			for (int ich = last_index - k_d2; ich < k_ecg_size - k_d2; ich++)
			{
				double bit = channel_ecg_bits[ich];
				// Beat codes 11, 21 and 101 to 189 count as beats; any other marker value is
				// ignored.
				if (bit == 11 || bit == 21 || (bit > 100 && bit < 190))
				{
					// A beat more than 1.6 s after the previous one (320 samples at 200 Hz), or
					// the first beat, only re-anchors icg_last_beat, since no usable interval
					// exists.
					double beat_len = frequency * 1.6;
					if (icg_last_beat == 0 || (ich - icg_last_beat) > beat_len)
					{
						icg_last_beat = ich;
						continue;
					}
					double beat_samples = ich - icg_last_beat;
					icg_last_beat = ich;

					// The windows start 0.15 s and 0.11 s after the beat. The derivative must dip
					// below zero between beat + 0.01 s and beat + 0.15 s, or the beat is skipped.
					double window_0_2 = ich + window_0;
					double window = window_0_2 - 0.04 * frequency;
					int first_maximum = 0;
					int left_maximum = 0;
					int right_minimum = 0;
					int right_maximum = 0;
					double left_minimal_value= 0;
					double left_maximal_value= 0;
					double right_minimal_value= 0;
					double right_maximal_value= 0;

					left_minimal_value = double.MaxValue;
					int min_int = (int)(window - 0.1 * frequency);
					while (min_int < window_0_2)
					{
						double val = channel_icg2[min_int];
						if (val < left_minimal_value)
						{
							left_minimal_value = val;
						}
						min_int++;
					}
					if (left_minimal_value >= 0)
						continue;

					// The first positive derivative sample after window, searched up to 0.5 s past
					// the beat, marks left_maximum; its value is the baseline for the peak height.
					first_maximum = (int)(window);
					while (first_maximum < window_0_2+0.35*frequency)
					{
						double val = channel_icg2[first_maximum];
						if (val > 0)
						{
							left_maximal_value = val;
							left_maximum = first_maximum;
							break;
						}
						first_maximum++;
					}

					// The search climbs to the derivative peak within 0.2 s, stopping once more
					// than 5 samples have fallen below the running maximum. A non-positive peak
					// skips the beat.
					right_maximal_value = double.MinValue;
					int k_ds = 0;
					int l=left_maximum;
					while (l < left_maximum + 0.2 * frequency)
					{
						double val = channel_icg2[l];
						if (val > right_maximal_value)
						{
							right_maximal_value = val;
							right_minimum = l;
						}
						if (val < right_maximal_value)
						{
							k_ds++;
						}
						if(k_ds > 5)
							break;
						l++;
					}
					if (right_maximal_value <= 0)
						continue;

					// From the peak, the search looks up to 0.6 s for the following minimum, with
					// the same stop rule, and requires that minimum to be negative.
					right_minimal_value = double.MaxValue;

					k_ds = 0;
					int k = right_minimum;
					while (k < right_minimum + 0.6 * frequency)
					{
						double val = channel_icg2[k];

						if (val < right_minimal_value)
						{
							right_minimal_value = val;
							right_maximum = k;
						}
						if (val > right_minimal_value)
						{	
							k_ds++;
						}

						if(k_ds > 5)
							break;
						k++;
					}
					if (right_minimal_value >= 0)
						continue;

					double right_maximum_50perc = double.MinValue;
					k_ds = 0;
					int m=right_maximum;
					while (m < right_maximum + 0.4 * frequency)
					{
						double val = channel_icg2[m];
						if (val > right_maximum_50perc)
							right_maximum_50perc = val;
						if (val < right_maximum_50perc)
						{
							k_ds++;
						}
						if(k_ds > 5)
							break;
						m++;
					}
					if (right_maximal_value <= 0)
						continue;
					// LVET is the span from window to left_maximum in ms. At 200 Hz, with window
					// at beat + 22 and left_maximum at beat + 60, it is 38*1000/200 = 190.
					double LVET = ((left_maximum - window) * 1000) / frequency;
					double DZDT_max = (right_maximal_value - left_maximal_value);
					// ZO is the 2-second running mean of the filtered signal; a zero value would
					// divide by zero, so the beat is skipped.
					double ZO = icg_hpf_moving_avarage;
					if (ZO == 0)
						continue;
					// Body-size correction: 70 kg and 170 cm give sqrt(11900/3600), about 1.82.
					double CORR = Math.Sqrt(PatienInfo.weight * PatienInfo.height / 3600);
					double fit_a = PatienInfo.weight / GetFitWeightGoal((int)PatienInfo.sex, PatienInfo.height);

					// Rate from the beat interval: 160 samples at 200 Hz is 800 ms, which gives
					// 75.
					double HR = 60000 / ((beat_samples) * 1000 / frequency);



                    // Stroke volume scales with fit_a, the cube of 0.17*age over 4.25, and
                    // LVET*DZDT_max/ZO. Cardiac output is that value times the rate divided by
                    // 1000.
                    double dz = fit_a * ((0.17 * age) * (0.17 * age) * (0.17 * age) / 4.25) * ((LVET * DZDT_max) / ZO);
					double CO = dz * HR / 1000;

					double OHM = 1000 / ZO;

					double MAP = 0;

                    // The pressure inputs come from Calculate_BloodPressure's held values when
                    // they are positive. Otherwise they are derived from WHR (0.83 gives 69.18)
                    // and from dz/1.75.
                    MAP = channels_info.last_value["bp_dia_calc"];
                    if(MAP<=0)
                        MAP = 36.89 + 38.9 * WHR;
					double dz2 = dz / 1.75;
					double SBP = channels_info.last_value["bp_sys_calc"];
					if(SBP<=0)
					{
						double mean = dz2;
						SBP = MAP + mean;
					}
					// PP is one third of the way from MAP to SBP. With Pm = 6 it drives SVRIah,
					// which is divided by CORR.
					double PP = MAP + (SBP - MAP) / 3;
					int Pm = 6;
					double SVRIah = 0;
					if (CO > 0)
						SVRIah = 79.92 * (PP - Pm) / CO;

					double SVRI = 0;
					if (CORR > 0)
						SVRI = SVRIah / CORR;

					// Only positive results replace the held values; each is stamped with the
					// current time and its output-channel index.
					if (CO > 0)
					{
                        channels_info.last_value["cardiac_output"] = CO;
                        channels_info.last_realdata_time["cardiac_output"] = DSDateTime.NowTicks();
                        channels_info.last_realdata_index["cardiac_output"] = (long)((ich) * daq_step);
                    }
                    if (dz > 0)
                    {
                        channels_info.last_value["stroke_volume"] = dz;
                        channels_info.last_realdata_time["stroke_volume"] = DSDateTime.NowTicks();
                        channels_info.last_realdata_index["stroke_volume"] = (long)((ich) * daq_step);
                    }
                    if (OHM > 0)
                    {
                        channels_info.last_value["TFC"] = OHM;
                        channels_info.last_realdata_time["TFC"] = DSDateTime.NowTicks();
                        channels_info.last_realdata_index["TFC"] = (long)((ich) * daq_step);
                    }
                    if (SVRI > 0)
                    {
                        channels_info.last_value["SVRI"] = SVRI;
                        channels_info.last_realdata_time["SVRI"] = DSDateTime.NowTicks();
                        channels_info.last_realdata_index["SVRI"] = (long)((ich) * daq_step);
                    }
				}


                //set the values for the last known value 
                if (channels_info.channel["cardiac_output"] != null)
                {
                    // Outside continuous mode, a held value is zeroed once its last real update is
                    // older than expire_time_CoSv seconds, measured in output samples.
                    if(ContinuesMode == false && (ich * daq_step - channels_info.last_realdata_index["cardiac_output"]) > expire_time_CoSv * channels_info.channel["cardiac_output"].frequency)
                        channels_info.last_value["cardiac_output"] = 0;
                    // The channel is grown to include the current index before the held value is
                    // written there, so each processed sample gets a value.
                    channels_info.channel["cardiac_output"].SetSizeC((int)(ich * daq_step) + 1);
                    channels_info.channel["cardiac_output"][(int)(ich * daq_step)] = channels_info.last_value["cardiac_output"];
                }
                if (channels_info.channel["stroke_volume"] != null)
                {
                    if (ContinuesMode == false && (ich * daq_step - channels_info.last_realdata_index["stroke_volume"]) > expire_time_CoSv * channels_info.channel["stroke_volume"].frequency)
                        channels_info.last_value["stroke_volume"] = 0;
                    channels_info.channel["stroke_volume"].SetSizeC((int)(ich * daq_step) + 1);
                    channels_info.channel["stroke_volume"][(int)(ich * daq_step)] = channels_info.last_value["stroke_volume"];
                }
                if (channels_info.channel["TFC"] != null)
                {
                    if (ContinuesMode == false && (ich * daq_step - channels_info.last_realdata_index["TFC"]) > expire_time_CoSv * channels_info.channel["TFC"].frequency )
                        channels_info.last_value["TFC"] = 0;
                    channels_info.channel["TFC"].SetSizeC((int)(ich * daq_step) + 1);
                    channels_info.channel["TFC"][(int)(ich * daq_step)] = channels_info.last_value["TFC"];
                }
                if (channels_info.channel["SVRI"] != null)
                {
                    if (ContinuesMode == false && (ich * daq_step - channels_info.last_realdata_index["SVRI"]) > expire_time_CoSv * channels_info.channel["SVRI"].frequency )
                        channels_info.last_value["SVRI"] = 0;
                    channels_info.channel["SVRI"].SetSizeC((int)(ich * daq_step) + 1);
                    channels_info.channel["SVRI"][(int)(ich * daq_step)] = channels_info.last_value["SVRI"];
                }

            }
            // The final size is set from the batch end even when the loop did not run.
            if (channels_info.channel["cardiac_output"] != null)
                channels_info.channel["cardiac_output"].SetSizeC(size * daq_step);
            if (channels_info.channel["stroke_volume"] != null)
                channels_info.channel["stroke_volume"].SetSizeC(size * daq_step);
            if (channels_info.channel["TFC"] != null)
                channels_info.channel["TFC"].SetSizeC(size * daq_step);
            if (channels_info.channel["SVRI"] != null)
                channels_info.channel["SVRI"].SetSizeC(size * daq_step);

            channels_info.last_update_index["icg"] = size;

            return 1;
		}



        /// <summary>
        /// Resets the blood-pressure state and estimates WHR from BMI; it must run before
        /// Calculate_BloodPressure so that last_ptt and the stored index start from zero.
        /// </summary>
        public virtual int Init_BloodPressure()
        {
            channels_info.last_value["bp_sys_calc"] = 0;
            channels_info.last_value["bp_dia_calc"] = 0;

			if (Enable_BloodPressure == false
				|| channels_info.channel["ecg"] == null
				|| channel_ecg_bits == null
				|| channels_info.channel["pl"] == null
				|| channel_pl_bits == null
				)
				return -1;


            // Defaults to 0.83. Sex 2 uses 0.006*BMI + 0.58 clamped to [0.7, 0.85]; otherwise
            // 0.009*BMI + 0.7 clamped to [0.8, 1.0]. BMI 24.2 in the second case gives 0.918. When
            // the guard fails, WHR keeps its previous value, which Calculate_CoSv also reads.
            WHR = 0.83;
            if (PatienInfo != null && PatienInfo.weight > 0 && PatienInfo.height > 0)
            {
                double BMI = GetFitBMI((int)PatienInfo.sex, PatienInfo.weight, PatienInfo.height);
                if (PatienInfo.sex == 2)
                {
                    WHR = BMI * 0.006 + 0.58;
                    if (WHR > 0.85)
                        WHR = 0.85;
                    if (WHR < 0.7)
                        WHR = 0.7;
                }
                else
                {
                    WHR = BMI * 0.009 + 0.7;
                    if (WHR > 1.0)
                        WHR = 1.0;
                    if (WHR < 0.8)
                        WHR = 0.8;
                }
            }

			channels_info.last_update_time["bp_sys_calc"] = 0;
			channels_info.last_update_time["bp_dia_calc"] = 0; 
			channels_info.last_realdata_time["bp_sys_calc"] = 0;
			channels_info.last_realdata_time["bp_dia_calc"] = 0; 


            // A zero index makes the next Calculate_BloodPressure start from the beginning of the
            // ECG markers.
            channels_info.last_update_index["bp_sys_calc"] = 0;

            // Starting from 0, the first transit time always differs from last_ptt by more than
            // 15%, so it is only recorded and never produces a pressure.
            last_ptt = 0;

            // This configures the filter that CalculateFilters2 applies to systolic estimates
            // under the same "bp_sys_calc" key.
            SetFilters2(channels_info.channel["bp_sys_calc"], "bp_sys_calc");

			return 1;
        }


		public static double GetFitBMI(int gender, double weight, double height)
		{
            // Height is in cm: 70 kg and 170 cm give 70/170/170*10000 = 24.2.
            double BMI = weight / height / height * 10000;
			return BMI;
		}

		public static double GetFitWeightGoal(int gender, double height)
		{
			// Height in inches; the later tests run in order, so a later match overrides an
			// earlier one.
			double hc = height / 2.54; // inches
			double full_uciety = 0;
			if (gender == 2)
			{
				if (hc == 60)
					full_uciety = 100;
				if (hc > 60)
					full_uciety = 100 + 5 * (hc % 12);
				if (hc == 72)
					full_uciety = 160;
				if (hc > 72)
					full_uciety = 160 + 5 * (hc % 12);

				if (hc == 48)
					full_uciety = 70;
				if (hc < 60)
					full_uciety = 70 + 2.5 * (hc % 12);
			}
			else
			{
				if (hc == 60)
					full_uciety = 106;
				// For example, 170 cm is 66.93 in; the second branch gives 106 + 6*(66.93 % 12) =
				// 147.6, which becomes about 66.9 kg after the pound conversion.
				if (hc > 60)
					full_uciety = 106 + 6 * (hc % 12);
				if (hc == 72)
					full_uciety = 178;
				if (hc > 72)
					full_uciety = 178 + 6 * (hc % 12);

				if (hc == 48)
					full_uciety = 76;
				if (hc < 60)
					full_uciety = 76 + 2.5 * (hc % 12);
			}
			full_uciety /= 2.20462262; // to kg
			return full_uciety;
		}

		/// <summary>
		/// Pairs each ECG beat with the next pulse marker to get a transit time, turns it into
		/// pulse-wave velocity and then a systolic estimate, and holds the latest values in the
		/// bp_sys_calc and bp_dia_calc channels.
		/// </summary>
		public virtual int Calculate_BloodPressure()
		{
			if (Enable_BloodPressure == false 
				|| channels_info.channel["ecg"] == null
				|| channel_ecg_bits == null
				|| channels_info.channel["pl"] == null
				|| channel_pl_bits == null
				)
				return -1;

			// last_index is the previous beat within this call; 0 means no beat yet, so the first
			// beat found only sets it.
			int last_index = 0;
            double frequency = 1;
            // frequency, diastolic, frequency_sys and frequency_dia are ratios of each channel's
            // rate to the ECG rate, used to map ECG index i to channel indices; they are not
            // rates.
            if (channels_info.channel["bp_sys_calc"] != null && channels_info.channel["ecg"] != null && channels_info.channel["bp_sys_calc"].frequency != channels_info.channel["ecg"].frequency)
                frequency = (channels_info.channel["bp_sys_calc"].frequency / channels_info.channel["ecg"].frequency);


            double diastolic = 1;
            if (channels_info.channel["bp_dia_calc"] != null && channels_info.channel["ecg"] != null && channels_info.channel["bp_dia_calc"].frequency != channels_info.channel["ecg"].frequency)
                diastolic = (channels_info.channel["bp_dia_calc"].frequency / channels_info.channel["ecg"].frequency);

            double frequency_sys = 1;
            if (channels_info.channel["bp_sys"] != null && channels_info.channel["ecg"] != null && channels_info.channel["bp_sys"].frequency != channels_info.channel["ecg"].frequency)
                frequency_sys = (channels_info.channel["bp_sys"].frequency / channels_info.channel["ecg"].frequency);

            double frequency_dia = 1;
            if (channels_info.channel["bp_dia"] != null && channels_info.channel["ecg"] != null && channels_info.channel["bp_dia"].frequency != channels_info.channel["ecg"].frequency)
                frequency_dia = (channels_info.channel["bp_dia"].frequency / channels_info.channel["ecg"].frequency);



            // Only samples covered by both the ECG and the pulse marker channels are processed.
            double buff_size = GetChannelSize(channel_ecg_bits);
            double buff_pl_size = GetChannelSize(channel_pl_bits);
            if (buff_pl_size < buff_size)
                buff_size = buff_pl_size;
            // The stored index is in bp_sys_calc samples; dividing by the ratio converts it back
            // to ECG samples.
            double size = channels_info.last_update_index["bp_sys_calc"] / frequency;
            if ((long)buff_size == (long)size)
                return 1;

            if (TimeMax > 0 && buff_size * channel_ecg_bits.XStep > TimeMax)
                buff_size = TimeMax / channel_ecg_bits.XStep;

			if (TimeStart > 0 && size * channel_ecg_bits.XStep < TimeStart)
				size = TimeStart / channel_ecg_bits.XStep;


			// Processing restarts 2 s of ECG earlier (2f samples, so 500 at 250 Hz), so the
			// previous beat is found again and beat pairs spanning the batch boundary are not
			// lost.
			int first_index = (int)(size - (2000.0 / (1000 / channel_ecg_bits.frequency)));

			if (SignalOffLimit > 0 && (((buff_size - first_index) / channels_info.channel["ecg"].frequency) > SignalOffLimit))
            {
                first_index = (int)(buff_size - (channels_info.channel["ecg"].frequency) * SignalOffLimit);
            }


            if (first_index < 0)
                first_index = 0;


            // window_0 is 100 ms in ECG samples (25 at 250 Hz).
            double window_0 = (100.0 / (1000.0 / channel_ecg_bits.frequency));


			for (int i = first_index; i < buff_size; i++)
            {
                double bit = channel_ecg_bits[i];

                if (bit == 11 || (bit > 100 && bit < 190))
				{
					if (last_index > 0)
					{
						// The code looks up to 600 ms past the beat for a pulse marker, and stops
						// at the next ECG beat or at the end of either marker channel.
						for (int k = i + 1; k < i + window_0 * 6; k++)
						{
							if (GetChannelSize(channel_ecg_bits) <= k || GetChannelSize(channel_pl_bits) <= k || channel_ecg_bits[k] == 11 || (channel_ecg_bits[k] > 100 && channel_ecg_bits[k] < 190))
								break;
							double bit2 = channel_pl_bits[k];
							if (bit2 == 11 || (bit2 > 100 && bit2 < 190))
							{

								int min = -1;
								double minval = 99999999;
								// The pulse foot is the lowest pl sample in the 300 ms before the
								// pulse marker, and it must lie after the ECG beat.
								for (int j = k; j > k - window_0 * 3; j--)
								{
									if (j <= 0)
										break;
									if (minval > channels_info.channel["pl"][j])
									{
										min = j;
										minval = channels_info.channel["pl"][j];
									}
								}

								if (min > 0 && min > i)
								{
									double height = PatienInfo != null ? PatienInfo.height : 0;
									if (height <= 0)
										height = 172;

									// Transit time in ms: 50 samples with XStep 0.004 gives 200.
									double ptt = (min - i) * channel_ecg_bits.XStep * 1000;
									double dzdtmax = 0;
									double pwa_fr = 0;
									double pwa_ratio = 0;

									DTDOPWVResult hrv = null;
									double ss = 0;
									if (hrv != null)
									{
										if (hrv.PV >= hrv.TV)
										{
											ss = hrv.PV;
											if (ss != 0)
											{
												dzdtmax = (hrv.DV) / ss;
											}
											if ((hrv.DT - hrv.PT) != 0)
												pwa_fr = height / (((hrv.DT - hrv.PT) * (double)hrv.XStep) / 10.0);
											if(ss != 0)
												pwa_ratio = (hrv.TV - hrv.PV) / ss;
										}
										else
										{
											ss = hrv.TV;
											if (ss != 0)
											{
												dzdtmax = (hrv.DV) / ss;
											}
											if ((hrv.DT - hrv.TT) != 0)
												pwa_fr = height / (((hrv.DT - hrv.TT) * (double)hrv.XStep) / 10.0);
											if(ss != 0)
												pwa_ratio =  (hrv.TV - hrv.PV) / ss;
										}
									}
									// A time outside 40–400 ms, or one differing from the previous
									// by more than 15%, is skipped but still becomes the
									// reference. For example, after 200, a value of 240 is
									// rejected (40 > 36), but a following 250 is accepted.
									if (ptt < 40.0 || ptt > 400.0 || (Math.Abs(last_ptt - ptt) > ptt * 0.15))
									{
										last_ptt = ptt;
										continue;

									}
									last_ptt = ptt;

									// For 172 cm and 200 ms this gives 0.8*0.983/0.2 = 3.93.
									// Sensor types 1, 6 and 11 use the 0.7 factor instead.
									double pwv = 0.8 * height / 175.0 / (ptt / 1000.0);

									{
										if( PL_Sensor_Type == 1 || PL_Sensor_Type == 6 || PL_Sensor_Type == 11)
										pwv = 0.7 * height / 175.0 / (ptt / 1000.0);
									}


									// Beat interval in ms since the previous beat. Only 300–1600
									// ms is used, and tss1 converts it to beats per minute.
									double ptt_sys = (i - last_index) * channel_ecg_bits.XStep * 1000;
									double BP_SYS_calc = 0;
									double BP_DIA_calc;
									BP_DIA_calc = 0;

									if (pwa_fr > 0.5 && pwa_fr < 25)
									{

										double DBP_new = 17.84 + 72.23*WHR + 2.7*pwa_fr;
										if (DBP_new < 50)
											DBP_new = 0;
										if (DBP_new > 255)
											DBP_new = 0;
										double SBP_new = 19.17+42.03*WHR + 2.1*pwa_fr;
										if (SBP_new < 50)
											SBP_new = 0;
										if (SBP_new > 220)
											SBP_new = 0;
										if (DBP_new > 0)
										{
											BP_SYS_calc = DBP_new;
										}
										if (SBP_new > 0)
										{
											BP_DIA_calc = SBP_new;
										}

									}

									if (pwv > 1 && ptt_sys > 300 && ptt_sys < 1600)
									{
										double tss1 = 60000.0 / (double)ptt_sys;
										// With WHR 0.918, pwv 3.93 and 800 ms: 26.93 + 47.27 +
										// 62.17 - 28.13 = 108.2. Results outside 50–255 are
										// dropped.
										double BP_SYS_ptt = 26.93 + 51.49*WHR + 15.82*pwv - 0.375*tss1;
										if (BP_SYS_ptt < 50)
											BP_SYS_ptt = 0;
										if (BP_SYS_ptt > 255)
											BP_SYS_ptt = 0;
										if (BP_SYS_ptt > 0)
											BP_SYS_calc = BP_SYS_ptt;

									}

                                    double bp_sys_value = 0;
                                    // Reference readings come from bp_sys and bp_dia only when
                                    // those channels exist and are not the computed channels
                                    // themselves.
                                    if(channels_info.channel["bp_sys"] != null && channels_info.channel["bp_sys"] != channels_info.channel["bp_sys_calc"])
                                        bp_sys_value = channels_info.channel["bp_sys"][(int)(i * frequency_sys)];

                                    double bp_dia_value = 0;
                                    if (channels_info.channel["bp_dia"] != null && channels_info.channel["bp_dia"] != channels_info.channel["bp_dia_calc"])
                                        bp_dia_value = channels_info.channel["bp_dia"][(int)(i * frequency_dia)];


                                    // With both references positive and a plausible estimate, the
                                    // ratio reference/estimate becomes a lasting multiplicative
                                    // correction. For example, 120/108.2 = 1.109 scales later
                                    // estimates until a new reference replaces it.
                                    if (bp_sys_value > 0 && bp_dia_value > 0 && BP_SYS_calc > 70)
                                    {
                                        bp_sys_correction_additive = 0;
                                        bp_sys_correction_multiplicative = bp_sys_value / BP_SYS_calc;
                                    }
                                    if (bp_sys_value > 0 && bp_dia_value > 0 && BP_DIA_calc > 60)
                                    {
                                        bp_dia_correction_additive = 0;
                                        bp_dia_correction_multiplicative = bp_dia_value / BP_DIA_calc;
                                    }
                                    if (BP_SYS_calc > 0)
                                    {
                                        if (bp_sys_correction_multiplicative != 0)
                                            BP_SYS_calc *= bp_sys_correction_multiplicative;
										if (bp_sys_correction_additive != 0)
                                            BP_SYS_calc += bp_sys_correction_additive;  

                                         // Only the systolic value passes through the filter set
                                         // up in Init_BloodPressure, indexed by its output sample.
                                         BP_SYS_calc = CalculateFilters2("bp_sys_calc", (long)(i * frequency), BP_SYS_calc);


                                        channels_info.last_value["bp_sys_calc"] = BP_SYS_calc;
                                        channels_info.last_realdata_time["bp_sys_calc"] = DSDateTime.NowTicks();
                                        channels_info.last_realdata_index["bp_sys_calc"] = (long)(i * frequency);

                                    }
                                    if (BP_DIA_calc > 0)
                                    {
                                        if (bp_dia_correction_multiplicative != 0)
                                            BP_DIA_calc *= bp_dia_correction_multiplicative;
                                        if (bp_dia_correction_additive != 0)
                                            BP_DIA_calc += bp_dia_correction_additive;

                                        channels_info.last_value["bp_dia_calc"] = BP_DIA_calc;
                                        channels_info.last_realdata_time["bp_dia_calc"] = DSDateTime.NowTicks();
                                        channels_info.last_realdata_index["bp_dia_calc"] = (long)(i * diastolic);
                                    }

								}
							}
						}
					}
						
					// Every beat updates last_index, including one whose pairing failed, so the
					// next beat interval is always measured from the latest beat.
					last_index = i;
                }
				if (channels_info.channel["bp_sys_calc"] != null)
                {
                    // Each ECG sample writes the held value, which is zeroed outside continuous
                    // mode once it is older than expire_time_bp seconds of output samples.
                    if (ContinuesMode == false && (i * frequency - channels_info.last_realdata_index["bp_sys_calc"]) > expire_time_bp * channels_info.channel["bp_sys_calc"].frequency)
                        channels_info.last_value["bp_sys_calc"] = 0;
                    channels_info.channel["bp_sys_calc"].SetSizeC((int)(i * frequency) + 1);
					channels_info.channel["bp_sys_calc"][(int)(i * frequency)] = channels_info.last_value["bp_sys_calc"];
				}
				if (channels_info.channel["bp_dia_calc"] != null )
                {
                    if (ContinuesMode == false && (i * frequency - channels_info.last_realdata_index["bp_dia_calc"]) > expire_time_bp * channels_info.channel["bp_dia_calc"].frequency)
                        channels_info.last_value["bp_dia_calc"] = 0;
					channels_info.channel["bp_dia_calc"].SetSizeC((int)(i * diastolic) + 1);
					channels_info.channel["bp_dia_calc"][(int)(i * diastolic)] = channels_info.last_value["bp_dia_calc"];
                }
            }
            if (channels_info.channel["bp_sys_calc"] != null)
				channels_info.channel["bp_sys_calc"].SetSizeC(buff_size * frequency);
			if (channels_info.channel["bp_dia_calc"] != null)
				channels_info.channel["bp_dia_calc"].SetSizeC(buff_size * diastolic);
			channels_info.last_update_index["bp_sys_calc"] = buff_size * frequency;

			return 1;
        }
    }

}

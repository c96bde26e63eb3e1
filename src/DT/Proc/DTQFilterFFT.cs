/*
 * Removes or rescales chosen frequency bands of a sampled signal. It takes the FFT of a
 * SpectrumSize-sample window, rescales the selected bins in CleanData and transforms back. The
 * per-sample Calculate keeps two rings of SpectrumSize values. New samples go into the input ring.
 * The output ring first takes the raw samples, then each filtered window overwrites it, and the
 * oldest output slot is returned, so results lag about SpectrumSize samples. The block Calculate
 * filters a whole array with windows Step apart and no lag. Flush runs a last transform and copies
 * the output ring out. Three counters, which bad input resets, decide when filtering starts and
 * when the next window is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Proc;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc
{
    /// <summary>
    /// One band to treat in the spectrum. FrequencyFrom and FrequencyTo are in the units of
    /// SampleFrequency. They become bin numbers as frequency / SampleFrequency * SpectrumSize,
    /// truncated, and the band covers bins from the first up to but not including the second.
    /// </summary>
    public class DTQFilterFFTFrequencyRange
    {
        public double FrequencyFrom = 0;
        public double FrequencyTo = 0;
        /// <summary>
        /// Selects how CleanData picks the band's gain. MinusFixed uses ParamValue, MarginWithNoise
        /// and PeakWithNoise compare the band with its neighbours, and any other value leaves the
        /// gain at 0, which zeroes the treated bins.
        /// </summary>
        public int CType = 0;    // DTSignalUtils.FilterCType
        /// <summary>
        /// Gain applied to the band for MinusFixed, and for the noise types when the CriteriaValue
        /// test picks it.
        /// </summary>
        public double ParamValue = 0;
        /// <summary>
        /// For the noise types, how many bins on each side of the band are sampled as neighbours; 0
        /// means 3.
        /// </summary>
        public double TimeValue = 0;
        /// <summary>
        /// Threshold on band power divided by neighbour power for the noise types. A positive value
        /// applies ParamValue when the quotient is below it, a negative value applies ParamValue
        /// when the quotient is above its magnitude, and 0 never applies ParamValue.
        /// </summary>
        public double CriteriaValue = 0;

        public DTQFilterFFTFrequencyRange()
        {

        }
    }

    public class DTQFilterFFT : DTQFilterBase
    {
        /////////////////
        // PARAM

        public DSArrayList<DTQFilterFFTFrequencyRange> FrequencyRanges = null;

        /// <summary>
        /// After a bad sample the gating counters are set to minus this value. Filtering therefore
        /// resumes only after about BadDataWait plus SpectrumSize good samples.
        /// </summary>
        public int BadDataWait = 1;

        /////////////////
        // TEMPORARY DATA

        public long filter_index2 = 0;

        /// <summary>
        /// Window length in samples and the size of both rings. Below 32, the per-sample Calculate
        /// passes samples through unchanged.
        /// </summary>
        public int SpectrumSize = 0;
        /// <summary>
        /// Samples between successive windows; 0 or less means one window every SpectrumSize
        /// samples, with no overlap.
        /// </summary>
        public int Step = 0;
        /// <summary>
        /// Sampling rate used to turn band frequencies into bin numbers; 0 disables the per-sample
        /// Calculate.
        /// </summary>
        public double SampleFrequency = 0;

        /// <summary>
        /// Ring of the last SpectrumSize raw samples, newest at in_buffer_index. It is allocated on
        /// first write with the size SpectrumSize had then.
        /// </summary>
        private double[] in_buffer;
        /// <summary>
        /// Ring of output values. Each slot first holds the raw sample and is overwritten when a
        /// later window covering it is filtered.
        /// </summary>
        private double[] out_buffer;
        private int in_buffer_index = -1;
        private int out_buffer_index = -1;
        /// <summary>
        /// Samples since the rings were allocated; while below SpectrumSize the raw input is
        /// returned.
        /// </summary>
        private int input_index1 = -1;
        /// <summary>
        /// Good samples since start or since the last bad sample. While below SpectrumSize, values
        /// come from the output ring without new transforms.
        /// </summary>
        private int input_index2 = -1;
        /// <summary>
        /// Samples since the last transform; a new window is filtered when this reaches Step, or
        /// SpectrumSize.
        /// </summary>
        private int input_index3 = -1;

        public DTQFilterFFT()
        {
            FilterType = (int)DTSignalUtils.QFilterType.FFT;
        }

        // Math Functions ****

        public override double Calculate(double input_value, long input_index, out int filter_offset)
        {
            // Without bands, with a window under 32 samples or with no sample rate, the filter is
            // a pass-through with zero lag.
            if (FrequencyRanges == null || FrequencyRanges.Count <= 0 || SpectrumSize < 32 || SampleFrequency == 0)
            {
                filter_offset = 0;
                return input_value;
            }
            // Reported lag, since the value returned is the oldest of the last SpectrumSize output
            // slots.
            filter_offset = SpectrumSize;

            bool check_res = false;
            input_value = InputDataCheck(input_index, input_value, out check_res);
            // A bad sample sets both gating counters negative, so BadDataWait more good samples
            // are needed before filtering restarts. input_index1 is not reset, so warm-up is not
            // repeated.
            if (!check_res)
            {
                input_index2 = -BadDataWait;
                input_index3 = -BadDataWait;
            }

            // The sample goes into both rings. The output slot holds the raw value until a later
            // transform overwrites it, so untreated stretches come out unchanged.
            PutValueIn(input_value);
            PutValueOut(input_value);
            // Warm-up: for the first SpectrumSize samples the raw input is returned at once,
            // without lag.
            if (input_index1 < BufferOutSize)
            {
                input_index1++;
                if (check_res)
                {
                    input_index2++;
                    input_index3++;
                }
                LastOutputValue = input_value;
                filter_index2++;
                return OutputDataCheck(input_index, LastOutputValue, out check_res);
            }
            input_index1++;
            // After warm-up or a bad sample, values are read with full lag from the output ring,
            // which still holds raw values, until enough good samples have come.
            if (input_index2 < BufferOutSize)
            {
                if (check_res)
                {
                    input_index2++;
                    input_index3++;
                }
                // Offset -(SpectrumSize - 1) is the oldest slot; with SpectrumSize 512 and the
                // newest at slot 10, (10 - 511) % 512 = -501 wraps to slot 11.
                LastOutputValue = GetValueOut(-(BufferOutSize - 1));
                filter_index2++;
                return OutputDataCheck(input_index, LastOutputValue, out check_res);
            }
            input_index2++;
            input_index3++;
            // Transforms once every Step samples, or every SpectrumSize samples when Step is 0 or
            // less. With Step 128 and SpectrumSize 512, overlapping windows each shift by 128.
            if ((input_index3 >= Step && Step > 0) || input_index3 >= SpectrumSize)
            {
                input_index3 = 0;

                double[] d_in = new double[SpectrumSize];
                for (int i = 0; i < SpectrumSize; i++)
                {
                    // Window from oldest to newest. AjustVStart is taken off before the transform
                    // and added back on write.
                    d_in[i] = GetValueIn(-(SpectrumSize - 1) + i) - AjustVStart;
                }
                double[] spec_data = new double[SpectrumSize];
                double[] spec_real = new double[SpectrumSize];
                double[] spec_imag = new double[SpectrumSize];
                DTMainMath.MakeSpectrum(d_in, 0, SpectrumSize, (int)DTSignalUtils.SpectrumType.FFT, 0, 0, spec_data, spec_real, spec_imag, 1);

                CleanData(spec_data, spec_real, spec_imag);

                // The inverse transform writes into the same array as the input window, which is
                // no longer needed.
                double[] d_out = d_in;
                DTMainMath.MakeSignalFromSpectrum(d_out, 0, SpectrumSize, (int)DTSignalUtils.SpectrumType.FFT, 0, false, spec_real, spec_imag, SpectrumSize);
                // The whole filtered window replaces the output slots of the same samples. With
                // overlapping windows, each slot ends with the result of the latest window that
                // covered it.
                for (int i = 0; i < SpectrumSize; i++)
                {
                    SetValueOut(d_out[i] + AjustVStart, -(SpectrumSize - 1) + i);
                }

            }
            LastOutputValue = GetValueOut(-(BufferOutSize - 1));
            filter_index2++;
            return OutputDataCheck(input_index, LastOutputValue, out check_res);

        }

        /// <summary>
        /// Runs a final transform when more than one sample has arrived since the last one, then
        /// copies the whole output ring, oldest first, into output. A given output gets a block
        /// ending just before input_last_index + in_offset + out_offset; otherwise a new
        /// SpectrumSize array is filled from 0. Returns the array, the adjusted last index, the
        /// start position and the count.
        /// </summary>
        public override (IList<double>, long, long, long) Flush(long input_last_index = -1, long in_offset = 0, IList<double> output = null, long out_offset = 0)
        {
            if (input_last_index == -1)
            {
                input_last_index = input_index_last;
            } else
            {
                // A given index is decremented by one before use; the default input_index_last is
                // used as is.
                input_last_index--;
            }

            long __start = 0;
            if (output != null)
            {
                __start = input_last_index + in_offset + out_offset - SpectrumSize;
            }
            else
            {
                __start = 0;
                output = new double[SpectrumSize];
            }
            if (input_index3 > 1)
            {
                int pos = Step;
                if (pos <= 0)
                {
                    pos = SpectrumSize;
                }
                // pos0 is the overlap with the previous window. Only its second half onward is
                // rewritten, so the front half keeps the earlier window's result: SpectrumSize 512
                // and Step 128 give pos0 384, and writing starts at slot 192 of the window.
                int pos0 = SpectrumSize - pos;
                // Equal counters mean no transform has run since start or since the last bad
                // sample. There is then nothing earlier to keep, and the whole window is written.
                if (input_index2 == input_index3)
                {
                    pos0 = 0;
                }
                input_index3 = 0;

                double[] d_in = new double[SpectrumSize];
                for (int i = 0; i < SpectrumSize; i++)
                {
                    d_in[i] = GetValueIn(-(SpectrumSize - 1) + i) - AjustVStart;
                }
                double[] spec_data = new double[SpectrumSize];
                double[] spec_real = new double[SpectrumSize];
                double[] spec_imag = new double[SpectrumSize];
                DTMainMath.MakeSpectrum(d_in, 0, SpectrumSize, (int)DTSignalUtils.SpectrumType.FFT, 0, 0, spec_data, spec_real, spec_imag, 1);

                CleanData(spec_data, spec_real, spec_imag);

                double[] d_out = d_in;
                DTMainMath.MakeSignalFromSpectrum(d_out, 0, SpectrumSize, (int)DTSignalUtils.SpectrumType.FFT, 0, false, spec_real, spec_imag, SpectrumSize);
                for (int i = pos0 / 2; i < SpectrumSize; i++)
                {
                    SetValueOut(d_out[i] + AjustVStart, -(SpectrumSize - 1) + i);
                }

            }
            // The copy covers all SpectrumSize output slots whether or not a transform ran.
            for (int i = 0; i < SpectrumSize; i++)
            {
                output[(int)(__start + i)] = GetValueOut(-(SpectrumSize - 1) + i);
            }

            return (output, input_last_index, __start, SpectrumSize);
        }

        /// <summary>
        /// Filters length samples from input_start_index + in_offset in one pass with no lag.
        /// Results go to output at the same positions shifted by out_offset, or into a new array of
        /// length + out_offset starting at 0. Blocks shorter than a window go to the base class.
        /// The rings are not used; only input_index2 and filter_index2 change.
        /// </summary>
        public override IList<double> Calculate(long input_start_index, IList<double> input, long length, out int filter_offset,
            long in_offset = 0, bool auto_apply_filter_offset = false, IList<double> output = null, long out_offset = 0)
        {
            if (length < SpectrumSize)
            {
                return base.Calculate(input_start_index, input, length, out filter_offset, in_offset, auto_apply_filter_offset, output, out_offset);
            }

            filter_offset = 0;

            int pos = Step;
            if (pos <= 0)
            {
                pos = SpectrumSize;
            }
            // Window count, rounded up: length 1000 with step 512 gives 1 by integer division, and
            // since 1000 / 512 is 1.95 it becomes 2.
            int cnt_for = (int)((long)(length / pos));
            if (cnt_for != (double)length / pos)
            {
                cnt_for++;
            }
            // Overlap between consecutive windows in samples.
            int pos0 = SpectrumSize - pos;

            long __start = input_start_index;
            if (output == null)
            {
                output = new double[length + out_offset];
                __start = 0;
            }
            // In place with overlapping windows, later windows would read samples that earlier
            // output already replaced, so the input is copied first. in_offset is set so that
            // input_start_index + in_offset indexes the copy from 0.
            if (input == output && Step > 0 && Step != SpectrumSize)
            {
                double[] input_old = new double[length];
                for (int i = 0; i < length; i++)
                {
                    input_old[i] = input[(int)(input_start_index + in_offset + i)];
                }
                input = input_old;
                __start = input_start_index;
                in_offset = -input_start_index;
            }

            double[] d_in = new double[SpectrumSize];
            double[] spec_data = new double[SpectrumSize];
            double[] spec_real = new double[SpectrumSize];
            double[] spec_imag = new double[SpectrumSize];

            int b_count = 0;
            for (int i_for = 0; i_for < cnt_for; i_for++)
            {
                // Each later window writes only from half the overlap onward, keeping the first
                // half from the previous window. The first window, and the first one after bad
                // data, writes its whole length.
                int _pos0 = pos0 / 2;
                if (b_count == 0)
                {
                    _pos0 = 0;
                }
                long _in_start_index = input_start_index + in_offset + i_for * pos;
                long _out_start_index = __start + out_offset + i_for * pos;
                // A window that would run past the end is moved back to end on the last sample,
                // and its output start moves by the same amount. Example: length 1000 and
                // SpectrumSize 512 put the second window at 512, ending at 1024, so both starts
                // move back 24 to 488.
                if (_in_start_index + SpectrumSize > input_start_index + in_offset + length)
                {
                    long of = _in_start_index + SpectrumSize - (input_start_index + in_offset + length);
                    _in_start_index -= of;
                    _out_start_index -= of;
                }
                bool d_flag_check = true;
                bool check_res = false;
                for (int i = 0; i < SpectrumSize; i++)
                {
                    double d = input[(int)(_in_start_index + i)];
                    // The checks get the absolute sample index, without in_offset.
                    d = InputDataCheck(_in_start_index + i - in_offset, d, out check_res);
                    if (!check_res)
                    {
                        // Any bad sample skips the transform for the whole window and resets the
                        // streaming gate counter.
                        d_flag_check = check_res;
                        input_index2 = 0;
                    }
                    d_in[i] = d - AjustVStart;
                }
                if (d_flag_check)
                {
                    DTMainMath.MakeSpectrum(d_in, 0, SpectrumSize, (int)DTSignalUtils.SpectrumType.FFT, 0, 0, spec_data, spec_real, spec_imag, 1);

                    CleanData(spec_data, spec_real, spec_imag);

                    DTMainMath.MakeSignalFromSpectrum(d_in, 0, SpectrumSize, (int)DTSignalUtils.SpectrumType.FFT, 0, false, spec_real, spec_imag, SpectrumSize);
                    b_count++;
                }
                else
                {
                    // For a bad window, its samples after the overlap are written back only passed
                    // through the data checks, and the next window writes its whole length.
                    b_count = 0;
                    _pos0 = pos0;
                }

                for (int i = _pos0; i < SpectrumSize; i++)
                {
                    double d = d_in[i] + AjustVStart;
                    d = OutputDataCheck(_in_start_index + i - in_offset, d, out check_res);
                    output[(int)(_out_start_index + i)] = d;
                }

            }
            filter_index2 += length;
            return output;
        }

        /// <summary>
        /// Scales the bins of each frequency range in place in spec_real and spec_imag, and the
        /// mirrored bins at SpectrumSize - i, by a gain chosen per range. spec_data is only checked
        /// for null. With FilterType1 set to BANDPASS, the bins outside the range are scaled
        /// instead.
        /// </summary>
        public void CleanData(IList<double> spec_data, IList<double> spec_real, IList<double> spec_imag)
        {
            if (spec_data == null || spec_real == null || spec_imag == null)
            {
                return;
            }

            for (int i = 0; i < FrequencyRanges?.Count; i++)
            {
                DTQFilterFFTFrequencyRange r = FrequencyRanges[i];

                // Bin numbers from frequencies: 50 with SampleFrequency 1000 and SpectrumSize 512
                // gives 25.6, truncated to 25.
                int ff_ = (int)((r.FrequencyFrom) / SampleFrequency * SpectrumSize);
                int ft_ = (int)((r.FrequencyTo) / SampleFrequency * SpectrumSize);

                int i_add_f = 0;
                int i_add_t = 0;

                double av_from = 0;
                double av_to = 0;
                double av_incr = 0;
                double av_incr_i = 0;
                double av_incr_r = 0;

                // Gain for the range; it stays 0, removing the bins, when CType is none of the
                // handled kinds.
                double prognoz = 0;

                if (r.CType == (int)DTSignalUtils.FilterCType.MinusFixed)
                {
                    prognoz = r.ParamValue;
                }

                if (r.CType == (int)DTSignalUtils.FilterCType.MarginWithNoise || r.CType == (int)DTSignalUtils.FilterCType.PeakWithNoise)
                {
                    // k bins just below the band and k bins from its upper edge give the
                    // neighbouring noise level. Bin 0 and bins outside the spectrum are skipped in
                    // all three scans.
                    int k = (int)r.TimeValue;
                    if (k == 0)
                    {
                        k = 3;
                    }
                    int k_c = 0;
                    double spec_f_av = 0;
                    double spec_f_pl = 0;
                    for (int i1 = ff_ - k; i1 < ff_; i1++)
                    {
                        if (i1 <= 0 || i1 >= SpectrumSize)
                        {
                            continue;
                        }
                        // Bin power. The mean and the peak over the neighbours below the band are
                        // kept, or -1 for both if no bin was usable.
                        double t_av = spec_real[i1] * spec_real[i1] + spec_imag[i1] * spec_imag[i1];
                        if (t_av > spec_f_pl)
                        {
                            spec_f_pl = t_av;
                        }
                        spec_f_av += t_av;
                        k_c++;
                    }
                    if (k_c > 0)
                    {
                        spec_f_av /= k_c;
                    } else
                    {
                        spec_f_av = -1;
                        spec_f_pl = -1;
                    }
                    k_c = 0;
                    double spec_t_av = 0;
                    double spec_t_pl = 0;
                    for (int i1 = ft_; i1 < ft_ + k; i1++)
                    {
                        if (i1 <= 0 || i1 >= SpectrumSize)
                        {
                            continue;
                        }
                        double t_av = spec_real[i1] * spec_real[i1] + spec_imag[i1] * spec_imag[i1];
                        if (t_av > spec_t_pl)
                        {
                            spec_t_pl = t_av;
                        }
                        spec_t_av += t_av;
                        k_c++;
                    }
                    if (k_c > 0)
                    {
                        spec_t_av /= k_c;
                    }
                    else
                    {
                        spec_t_av = -1;
                        spec_t_pl = -1;
                    }

                    k_c = 0;
                    double spec_av = 0;
                    double spec_pl = 0;
                    // Same mean and peak over the band itself.
                    for (int i1 = ff_; i1 < ft_; i1++)
                    {
                        if (i1 <= 0 || i1 >= SpectrumSize)
                        {
                            continue;
                        }
                        double t_av = spec_real[i1] * spec_real[i1] + spec_imag[i1] * spec_imag[i1];
                        if (t_av > spec_pl)
                        {
                            spec_pl = t_av;
                        }
                        spec_av += t_av;
                        k_c++;
                    }
                    if (k_c > 0)
                    {
                        spec_av /= k_c;
                    }
                    else
                    {
                        spec_av = -1;
                    }

                    // A band, or both neighbour sides, without usable bins leaves the band
                    // unchanged with gain 1.
                    if (spec_av < 0)
                    {
                        prognoz = 1;
                    } else
                    {
                        if (spec_f_av < 0 && spec_t_av < 0)
                        {
                            prognoz = 1;
                        } else
                        {
                            // Neighbour level is the mean of the two sides, or of the one side
                            // that had bins.
                            double spec_max_av = 0;
                            if (spec_f_av >= 0 && spec_t_av >= 0)
                            {
                                spec_max_av = (spec_f_av + spec_t_av) / 2;
                            } else if (spec_f_av >= 0)
                            {
                                spec_max_av = spec_f_av;
                            }
                            else if (spec_t_av >= 0)
                            {
                                spec_max_av = spec_t_av;
                            }

                            double spec_max_pl = 0;
                            if (spec_f_pl >= 0 && spec_t_pl >= 0)
                            {
                                spec_max_pl = (spec_f_pl + spec_t_pl) / 2;
                            }
                            else if (spec_f_pl >= 0)
                            {
                                spec_max_pl = spec_f_pl;
                            }
                            else if (spec_t_pl >= 0)
                            {
                                spec_max_pl = spec_t_pl;
                            }

                            // ratio is neighbour power over band power, by means for
                            // MarginWithNoise and by peaks for PeakWithNoise when the band peak is
                            // not 0. A band level of 0 leaves ratio at 0.
                            double ratio = 0;
                            if (spec_av != 0)
                            {
                                ratio = spec_max_av / spec_av;
                            }
                            if (r.CType == (int)DTSignalUtils.FilterCType.PeakWithNoise && spec_pl != 0)
                            {
                                ratio = spec_max_pl / spec_pl;
                            }

                            // 1 / ratio is band power over neighbour power. Unless the
                            // CriteriaValue test picks ParamValue, gain sqrt(ratio) moves band
                            // power to the neighbour level. Example: band mean 16 and neighbours 4
                            // give ratio 0.25 and 1 / ratio 4. CriteriaValue 2 then gives gain
                            // 0.5, so power drops to 4, while CriteriaValue 5 gives ParamValue.
                            if(r.CriteriaValue > 0 && r.CriteriaValue > 1 / ratio)
                            {
                                prognoz = r.ParamValue;
                            } else if (r.CriteriaValue < 0 && -r.CriteriaValue < 1 / ratio)
                            {
                                prognoz = r.ParamValue;
                            }
                            else
                            {
                                prognoz = Math.Sqrt(ratio);

                            }

                        }
                    }
                }

                // For BANDPASS, the first pass scales bins from 0 up to the range start and the
                // second from the range end through SpectrumSize / 2, leaving the range as is.
                // Otherwise the second pass is empty.
                if (FilterType1 == (int)DTSignalUtils.FilterCType.BANDPASS)
                {
                    i_add_f = ft_;
                    i_add_t = SpectrumSize / 2 + 1;
                    ft_ = ff_;
                    ff_ = 0;
                }

                for (int k_out = 0; k_out < 2; k_out++)
                {
                    if (k_out == 1)
                    {
                        ff_ = i_add_f;
                        ft_ = i_add_t;
                    }

                    for (int i1 = ff_; i1 < ft_; i1++)
                    {
                        spec_real[i1] = spec_real[i1] * prognoz + av_from + av_incr_r * (i1 - ff_);
                        spec_imag[i1] = spec_imag[i1] * prognoz + av_to + av_incr_i * (i1 - ff_);
                        // For a real signal, bins i and SpectrumSize - i are conjugate pairs, so
                        // both get the same gain. Bin 0 and bin SpectrumSize / 2 have no partner.
                        if (i1 != 0 && SpectrumSize - i1 != i1)
                        {
                            spec_real[SpectrumSize - i1] = spec_real[SpectrumSize - i1] * prognoz + av_from + av_incr_r * (i1 - ff_);
                            spec_imag[SpectrumSize - i1] = spec_imag[SpectrumSize - i1] * prognoz + av_to + av_incr_i * (i1 - ff_);
                        }
                    }
                }
            }
        }

        private int BufferInSize
        {
            get
            {
                return SpectrumSize;
            }
        }

        /// <summary>
        /// Advances the input ring and stores v as the newest value. First use allocates the ring,
        /// which also restarts the warm-up count.
        /// </summary>
        public void PutValueIn(double v)
        {
            if (in_buffer == null)
            {
                in_buffer = new double[BufferInSize];
                in_buffer_index = -1;
                input_index1 = 0;
            }

            in_buffer_index++;
            if (in_buffer_index >= BufferInSize)
            {
                in_buffer_index = 0;
            }
            int x = in_buffer_index % BufferInSize;
            if (x < 0)
            {
                x += BufferInSize;
            }
            if (x < 0)
            {
                x += BufferInSize;
            }
            in_buffer[x] = v;

        }

        /// <summary>
        /// Overwrites the value at an offset from the newest (0 newest, -(SpectrumSize - 1) oldest)
        /// without advancing the ring.
        /// </summary>
        public void SetValueIn(double v, int offset = 0)
        {
            if (in_buffer == null)
            {
                in_buffer = new double[BufferInSize];
                in_buffer_index = -1;
                input_index1 = 0;
            }
            int pos_ = in_buffer_index + offset;
            int x = pos_ % BufferInSize;
            if (x < 0)
            {
                x += BufferInSize;
            }
            if (x < 0)
            {
                x += BufferInSize;
            }
            in_buffer[x] = v;

        }

        /// <summary>
        /// Reads the value at an offset from the newest, wrapping negative offsets into range.
        /// Returns invalid_value before anything is stored.
        /// </summary>
        public double GetValueIn(int offset = 0)
        {
            if (in_buffer == null)
            {
                return invalid_value;
            }

            int pos_ = in_buffer_index + offset;
            int x = pos_ % BufferInSize;
            if (x < 0)
            {
                x += BufferInSize;
            }
            if (x < 0)
            {
                x += BufferInSize;
            }
            return in_buffer[x];

        }

        private int BufferOutSize
        {
            get
            {
                return SpectrumSize;
            }
        }
        /// <summary>
        /// Output counterpart of PutValueIn. Both rings advance together once per sample, so one
        /// offset names the same sample in each.
        /// </summary>
        public void PutValueOut(double v)
        {
            if (out_buffer == null)
            {
                out_buffer = new double[BufferOutSize];
                out_buffer_index = -1;
                input_index1 = 0;
            }

            out_buffer_index++;
            if (out_buffer_index >= BufferOutSize)
            {
                out_buffer_index = 0;
            }
            int x = out_buffer_index % BufferOutSize;
            if (x < 0)
            {
                x += BufferOutSize;
            }
            if (x < 0)
            {
                x += BufferOutSize;
            }
            out_buffer[x] = v;

        }

        /// <summary>
        /// Writes at an offset from the newest output slot without advancing; used to lay a
        /// filtered window over the ring.
        /// </summary>
        public void SetValueOut(double v, int offset = 0)
        {
            if (out_buffer == null)
            {
                out_buffer = new double[BufferOutSize];
                out_buffer_index = -1;
                input_index1 = 0;
            }
            int x = (out_buffer_index + offset) % BufferOutSize;
            if (x < 0)
            {
                x += BufferOutSize;
            }
            if (x < 0)
            {
                x += BufferOutSize;
            }
            out_buffer[x] = v;

        }

        public double GetValueOut(int offset = 0)
        {
            if (out_buffer == null)
            {
                return invalid_value;
            }

            int x = (out_buffer_index + offset) % BufferOutSize;
            if (x < 0)
            {
                x += BufferOutSize;
            }
            if (x < 0)
            {
                x += BufferOutSize;
            }
            return out_buffer[x];

        }

        /// <summary>
        /// Copies the settings onto toQFilter, or onto a new instance when it is null, after
        /// base.CopyTo, and returns null if the target is not this type. The FrequencyRanges list
        /// object is shared, not duplicated, and rings and counters are not copied.
        /// </summary>
        public override IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null)
            {
                toQFilter = new DTQFilterFFT();
            }
            toQFilter = base.CopyTo(toQFilter);
            if (toQFilter == null || !(toQFilter is DTQFilterFFT))
            {
                return null;
            }

            DTQFilterFFT toDTQFilterMovingAverage = (DTQFilterFFT)toQFilter;

            toDTQFilterMovingAverage.FrequencyRanges = this.FrequencyRanges;
            toDTQFilterMovingAverage.SpectrumSize = this.SpectrumSize;
            toDTQFilterMovingAverage.Step = this.Step;
            toDTQFilterMovingAverage.SampleFrequency = this.SampleFrequency;
            toDTQFilterMovingAverage.BadDataWait = this.BadDataWait;

            return toDTQFilterMovingAverage;
        }

    }
}

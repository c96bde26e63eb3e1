/*
 * Holds the shared state and ring buffers for beat-to-beat filters, and turns a filtered stream
 * into zero-crossing periods. Subclasses override the per-sample Calculate to fill the input,
 * output, low-pass and high-pass rings at BufferPosition. CalculateWaves then scans the output
 * ring for changes of sign, keeps crossing indices in a separate small ring, and reports the
 * spacing between crossings in samples, or a negative code when no period is available or the
 * period is rejected. The base Calculate passes values through unchanged, and the list overload,
 * Calculate1 and Transform all end in it. Clear resets the running state and reallocates every
 * ring at its current size.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Utils;


namespace GALRALIX.DT.Proc
{
    public class DTBeatToBeatFilter: IDTQFilter, IDSTransform<double>
    {
        /// <summary>
        /// Length of the four sample rings addressed through BufferPosition; at 0 the rings are
        /// never allocated, so the buffer accessors must not be called.
        /// </summary>
        public int BufferSize = 0;
        /// <summary>
        /// Slot of the newest sample; the moving-average subclass advances it before writing offset
        /// 0, so offset i means the sample written i steps earlier.
        /// </summary>
        public int BufferPosition = 0;
        protected double[] inputBuffer = null;
        public DTChannel InputChannel;

        protected double[] outputBuffer = null;
        public DTChannel OutputChannel;

        /// <summary>
        /// Step for CalculateWaves: above 1, only indices that are multiples of it are examined,
        /// and it is also the weight given to each new window in the min/max blend.
        /// </summary>
        public int Waves_Coeff = 1;


        /// <summary>
        /// HighPass_Last and LowPass_Last carry the recursive state of the two smoothers between
        /// calls, and they are also the values written to the rings.
        /// </summary>
        public double HighPass_Last = 0;
        protected double[] highPass_Buffer = null;
        public DTChannel HighPass_Channel;

        public double LowPass_Last = 0;
        protected double[] lowPass_Buffer = null;
        public DTChannel LowPass_Channel;


        /// <summary>
        /// Index of the last computed sample; the moving-average filter returns the cached
        /// LastOutputValue when that index arrives again.
        /// </summary>
        public long LastCalculateIndex;
        public double LastInputValue;
        public double LastOutputValue;
        /// <summary>
        /// Input sentinel: the moving-average filter returns the previous output for any sample
        /// equal to it, so with the default of 0 an exact zero input is skipped.
        /// </summary>
        public double InvalidValue;

        /// <summary>
        /// Blended envelope of the low-pass ring, updated in CalculateWaves; the _Last pair keeps
        /// the raw window extremes from the latest update.
        /// </summary>
        public double AvarageMax = 0;
        public double AvarageMin = 0;
        /// <summary>
        /// Divisor of the envelope blend, which runs only when this is above 1; the buffer-size
        /// field is the number of newest low-pass samples in the window, capped at BufferSize.
        /// </summary>
        public double AvarageMinMix_Coeff = 0;
        public double AvarageMinMix_BufferSize = 0;
        public double AvarageMax_Last = 0;
        public double AvarageMin_Last = 0;


        /// <summary>
        /// Capacity of the crossing rings; the period code reads offsets 1 and 2, so it needs a
        /// size of at least 3 to stay in range.
        /// </summary>
        public int WavesBufferSize = 3;
        public int WavesBufferPosition = 0;
        protected long[] wavesIndexBuffer = null;
        public long WavesIndex_Last = 0;
        protected double[] wavesBuffer = null;
        public double Waves_Last = 0;
        public DTChannel WavesChannel;

        /// <summary>
        /// When true, crossings in both directions are recorded and a full period spans two
        /// crossings; when false, only one direction is recorded.
        /// </summary>
        public bool WavesBiDirectional = true;
        protected double[] wavesAmplitudeBuffer = null;
        public double WavesAmplitude_Last = 0;
        public DTChannel WavesAmplitudeChannel;

        /// <summary>
        /// Either 0 or 1, the side of zero the output was last found on; 0 means non-negative and 1
        /// means non-positive, as traced in CalculateWaves.
        /// </summary>
        long WavesPolarityLast = 0;
        /// <summary>
        /// WavesMin_Coeff is both the number of newest outputs that must all lie on the opposite
        /// side before a crossing counts, and the shortest accepted period; WavesMax_Coeff is the
        /// longest, with 0 meaning no limit; the amplitude pair bounds the peak and is checked only
        /// when either is above 0.
        /// </summary>
        public double WavesMin_Coeff = 0;
        public double WavesMax_Coeff = 0;
        public double WavesMin_Amplitude = 0;
        public double WavesMax_Amplitude = 0;

        /// <summary>
        /// WavesLastIndexCalculate catches repeated indices; WavesLastIndexGood is the index of the
        /// last accepted period, and WavesLastIndex1Good counts crossings since then.
        /// </summary>
        public long WavesLastIndexCalculate = 0;
        public long WavesLastIndexGood = 0;
        public long WavesLastIndex1Good = 0;
        /// <summary>
        /// Peak measure: 0 is the largest magnitude, 1 the largest positive value, 2 the largest
        /// magnitude among negative values; any other value gives amplitude 0.
        /// </summary>
        public int WavesAmplitudeType = 0;

        /// <summary>
        /// Maps a look-back offset to an array slot with a single wrap, so it holds for 0 &lt;= i
        /// &lt; BufferSize; for example, with BufferSize 5 and BufferPosition 1, offset 3 gives -2
        /// + 5 = 3.
        /// </summary>
        public int GetBufferPosition(int i)
        {
            int idx = this.BufferPosition - i;
            if (idx < 0)
            {
                idx += BufferSize;
            }
            return idx;
        }

        /// <summary>
        /// Repeats the GetBufferPosition mapping inline; the other ring getters below do the same.
        /// </summary>
        public double GetInputBuffer(int i)
        {
            int idx = this.BufferPosition - i;
            if (idx < 0)
            {
                idx += BufferSize;
            }
            return inputBuffer[idx];

        }

        public void SetInputBuffer(int i, double v)
        {
            inputBuffer[GetBufferPosition(i)] = v;
        }


        public double GetOutputBuffer(int i)
        {
            int idx = this.BufferPosition - i;
            if (idx < 0)
            {
                idx += BufferSize;
            }
            return outputBuffer[idx];

        }


        public void SetOutputBuffer(int i, double v)
        {
            outputBuffer[GetBufferPosition(i)] = v;
        }


        public double GetHighPass_Buffer(int i)
        {
            int idx = this.BufferPosition - i;
            if (idx < 0)
            {
                idx += BufferSize;
            }
            return highPass_Buffer[idx];


        }

        public void SetHighPass_Buffer(int i, double v)
        {
            highPass_Buffer[GetBufferPosition(i)] = v;
        }


        public double GetLowPass_Buffer(int i)
        {
            int idx = this.BufferPosition - i;
            if (idx < 0)
            {
                idx += BufferSize;
            }
            return lowPass_Buffer[idx];


        }
        public void SetLowPass_Buffer(int i, double v)
        {
            lowPass_Buffer[GetBufferPosition(i)] = v;
        }


        /// <summary>
        /// Identity step with no delay; subclasses replace it with their per-sample filter.
        /// </summary>
        public virtual double Calculate(double input_value, long index, out int filter_offset)
        {
            filter_offset = 0;
            return input_value;
        }

        public double Calculate1(double input_value, long input_index)
        {
            int filter_offset = 0;
            return Calculate(input_value, input_index, out filter_offset);
        }

        /// <summary>
        /// Only index0 is forwarded as the sample index; the other three are ignored.
        /// </summary>
        public virtual double Transform(double input_value, long index0 = 0, long index1 = 0, long index2 = 0, long index3 = 0)
        {
            return Calculate1(input_value, index0);
        }



        /// <summary>
        /// The array fields are nulled first, so every ring with a size above 0 is allocated anew
        /// and starts at zeros, and a ring with size 0 stays null; WavesPolarityLast, the
        /// coefficients and the channels keep their values.
        /// </summary>
        public virtual void Clear()
        {
            this.inputBuffer = null;
            this.outputBuffer = null;
            this.HighPass_Last = 0;
            this.highPass_Buffer = null;
            this.LowPass_Last = 0;
            this.lowPass_Buffer = null;

            this.LastCalculateIndex = 0;
            this.LastInputValue = 0;
            this.LastOutputValue = 0;
            this.InvalidValue = 0;
            this.BufferPosition = 0;
            if (this.BufferSize > 0)
            {
                if (this.highPass_Buffer == null || this.highPass_Buffer.Length != this.BufferSize)
                {
                    this.highPass_Buffer = new double[this.BufferSize];
                }

                if (this.lowPass_Buffer == null || this.lowPass_Buffer.Length != this.BufferSize)
                {
                    this.lowPass_Buffer = new double[this.BufferSize];
                }

                if (this.inputBuffer == null || this.inputBuffer.Length != this.BufferSize)
                {
                    this.inputBuffer = new double[this.BufferSize];
                }

                if (this.outputBuffer == null || this.outputBuffer.Length != this.BufferSize)
                {
                    this.outputBuffer = new double[this.BufferSize];
                }


            }
            this.AvarageMax = 0;
            this.AvarageMin = 0;
            this.AvarageMax_Last = 0;
            this.AvarageMin_Last = 0;

            this.WavesIndex_Last = 0;
            this.Waves_Last = 0;
            this.WavesAmplitude_Last = 0;
            this.WavesLastIndexCalculate = 0;
            this.WavesLastIndexGood = 0;
            this.WavesLastIndex1Good = 0;

            this.wavesIndexBuffer = null;
            this.wavesBuffer = null;
            this.wavesAmplitudeBuffer = null;
            this.WavesBufferPosition = 0;
            if (this.WavesBufferSize > 0)
            {
                if (this.wavesIndexBuffer == null || this.wavesIndexBuffer.Length != this.WavesBufferSize)
                {
                    this.wavesIndexBuffer = new long[this.WavesBufferSize];
                }

                if (this.wavesBuffer == null || this.wavesBuffer.Length != this.WavesBufferSize)
                {
                    this.wavesBuffer = new double[this.WavesBufferSize];
                }
                if (this.wavesAmplitudeBuffer == null || this.wavesAmplitudeBuffer.Length != this.WavesBufferSize)
                {
                    this.wavesAmplitudeBuffer = new double[this.WavesBufferSize];
                }

            }

        }


        /// <summary>
        /// Counterpart of GetBufferPosition for the crossing rings, also wrapping once.
        /// </summary>
        public int GetWavesBufferPosition(int i)
        {
            int idx = this.WavesBufferPosition - i;
            if (idx < 0)
            {
                idx += WavesBufferSize;
            }
            return idx;
        }

        public long GetWavesIndexBuffer(int i)
        {
            return this.wavesIndexBuffer[GetWavesBufferPosition(i)];

        }

        public void SetWavesIndexBuffer(int i, long v)
        {
            this.wavesIndexBuffer[GetWavesBufferPosition(i)] = v;
        }


        public double GetWavesBuffer(int i)
        {
            return this.wavesBuffer[GetWavesBufferPosition(i)];

        }

        public void SetWavesBuffer(int i, double v)
        {
            wavesBuffer[GetWavesBufferPosition(i)] = v;
        }




        public double GetWavesAmplitudeBuffer(int i)
        {
            return this.wavesAmplitudeBuffer[GetWavesBufferPosition(i)];

        }

        public void SetWavesAmplitudeBuffer(int i, double v)
        {
            wavesAmplitudeBuffer[GetWavesBufferPosition(i)] = v;
        }


        /// <summary>
        /// Returns the period in samples when a crossing yields an accepted period; otherwise -1
        /// for no crossing, -2 for a repeated or skipped index or too little history, -3 for a
        /// crossing in the direction that is not recorded, -4 for an amplitude out of range, or -5
        /// for a period out of range.
        /// </summary>
        public virtual long CalculateWaves(double input_value, long index)
        {
            int WavesBufferLocalMinMax = 0;
            // Capping keeps the polarity scan within the output ring.
            if (this.WavesMin_Coeff > this.BufferSize)
            {
                this.WavesMin_Coeff = this.BufferSize;
            }
            // Index 0 can't be caught as a repeat, because 0 in WavesLastIndexCalculate means
            // nothing has been computed yet.
            if (this.WavesLastIndexCalculate != 0 && this.WavesLastIndexCalculate == index)
            {
                return -2;
            }

            if (this.WavesBufferSize > 0)
            {
                if (this.wavesIndexBuffer == null)
                {
                    this.wavesIndexBuffer = new long[this.WavesBufferSize];
                }
                if (this.wavesBuffer == null)
                {
                    this.wavesBuffer = new double[this.WavesBufferSize];
                }
                if (this.wavesAmplitudeBuffer == null)
                {
                    this.wavesAmplitudeBuffer = new double[this.WavesBufferSize];
                }
            }

            // For example, Waves_Coeff 4 examines indices 0, 4, 8 and so on, and returns -2 for
            // the rest.
            if (Waves_Coeff > 1)
            {
                if (index % Waves_Coeff != 0)
                {
                    return -2;
                }

            }

            // The envelope is only updated once the rings have been filled, when index reaches
            // BufferSize.
            if (this.AvarageMinMix_Coeff > 1 && index >= BufferSize)
            {
                double avarage_Min = double.MaxValue;
                double avarage_Max = double.MinValue;

                if (this.AvarageMinMix_BufferSize > this.BufferSize)
                {
                    this.AvarageMinMix_BufferSize = this.BufferSize;
                }

                for (int i = 0; i < this.AvarageMinMix_BufferSize; i++)
                {
                    double v1 = GetLowPass_Buffer(i);
                    if (v1 < avarage_Min)
                    {
                        avarage_Min = v1;
                    }
                    if (v1 > avarage_Max)
                    {
                        avarage_Max = v1;
                    }

                }

                // While both averages are still 0, they are seeded with the first window so the
                // blend does not start from zero.
                if (this.AvarageMax == 0 && this.AvarageMin == 0)
                {
                    this.AvarageMin = avarage_Min;
                    this.AvarageMax = avarage_Max;
                }
                this.AvarageMin_Last = avarage_Min;
                this.AvarageMax_Last = avarage_Max;

                if (this.AvarageMin == double.MaxValue || index == 0 || index == this.BufferSize)
                {
                    this.AvarageMin = avarage_Min;
                }

                // Blend example: coefficient 10, Waves_Coeff 1, old minimum 2 and window minimum
                // 12 give (9 * 2 + 12 * 1) / 10 = 3.
                this.AvarageMin = (((this.AvarageMinMix_Coeff - this.Waves_Coeff) * this.AvarageMin) + (avarage_Min * Waves_Coeff)) / this.AvarageMinMix_Coeff;

                if (this.AvarageMax == double.MinValue || index == 0 || index == this.BufferSize)
                {
                    this.AvarageMax = avarage_Max;
                }

                this.AvarageMax = (((this.AvarageMinMix_Coeff - Waves_Coeff) * this.AvarageMax) + (avarage_Max * Waves_Coeff)) / this.AvarageMinMix_Coeff;
            }

            // During start-up, while index is at most WavesMin_Coeff, the count is forced to 1 so
            // that no crossing is reported.
            if (this.WavesMin_Coeff >= index)
            {
                WavesBufferLocalMinMax = 1;
            }
            else if (this.WavesMin_Coeff > 0)
            {
                // Counts how many of the newest outputs are still on the side given by
                // WavesPolarityLast; with WavesMin_Coeff at 0 the count stays 0, so every examined
                // index after 0 is treated as a crossing.
                for (int i = 0; i < this.WavesMin_Coeff; i++)
                {
                    double v1 = this.GetOutputBuffer(i);
                    if (this.WavesPolarityLast == 0)
                    {
                        if (v1 >= 0)
                        {
                            WavesBufferLocalMinMax++;
                        }

                    }
                    else
                    {
                        if (v1 <= 0)
                        {
                            WavesBufferLocalMinMax++;
                        }
                    }
                }
            }
            this.WavesLastIndexCalculate = index;
            // A count of 0 means every scanned output lay strictly on the other side: under
            // polarity 0 all were negative, so it flips to 1, and under polarity 1 all were
            // positive, so it flips to 0.
            if (WavesBufferLocalMinMax == 0)
            {
                if (this.WavesPolarityLast == 0)
                {
                    this.WavesPolarityLast = 1;
                }
                else
                {
                    this.WavesPolarityLast = 0;
                }

                // One-directional mode drops the flips back to polarity 0, so only crossings from
                // positive to negative are stored.
                if (this.WavesBiDirectional == false)
                {
                    if (this.WavesPolarityLast == 0)
                    {
                        return -3;
                    }
                }

                // The ring is resized if WavesBufferSize changed, then advanced so that slot 0
                // receives this crossing.
                if (this.WavesBufferSize > 0)
                {

                    if (this.wavesIndexBuffer == null || this.wavesIndexBuffer.Length != this.WavesBufferSize)
                    {
                        this.wavesIndexBuffer = new long[this.WavesBufferSize];
                    }

                    if (this.wavesBuffer == null || this.wavesBuffer.Length != this.WavesBufferSize)
                    {
                        this.wavesBuffer = new double[this.WavesBufferSize];
                    }

                    if (this.wavesAmplitudeBuffer == null || this.wavesAmplitudeBuffer.Length != this.WavesBufferSize)
                    {
                        this.wavesAmplitudeBuffer = new double[this.WavesBufferSize];
                    }

                    this.WavesBufferPosition++;
                    if (this.WavesBufferPosition >= this.WavesBufferSize)
                    {
                        this.WavesBufferPosition = 0;
                    }
                }

                this.SetWavesIndexBuffer(0, index);
                this.WavesIndex_Last = index;
                // Counts every stored crossing, and is reset only when a period is accepted.
                this.WavesLastIndex1Good++;
                // Slots start at 0, so the first crossings return -2 until three crossings with
                // positive indices are stored.
                if (this.GetWavesIndexBuffer(0) > 0
                    && this.GetWavesIndexBuffer(1) > 0
                    && this.GetWavesIndexBuffer(2) > 0)
                {
                    // Crossings alternate direction, so two crossings back is one full cycle; for
                    // crossings at 100, 150 and 200 the period is 200 - 100 = 100, while
                    // one-directional mode uses the previous crossing, which is already the same
                    // direction.
                    long waves = this.GetWavesIndexBuffer(0) - this.GetWavesIndexBuffer(2);
                    if (this.WavesBiDirectional == false)
                    {
                        waves = this.GetWavesIndexBuffer(0) - this.GetWavesIndexBuffer(1);
                    }
                    this.SetWavesBuffer(0, waves);
                    this.Waves_Last = waves;

                    if (this.WavesChannel != null)
                    {
                        this.WavesChannel.SetSizeC(index + 1);
                        this.WavesChannel[(int)index] = (double)waves;

                    }

                    if (this.WavesMin_Amplitude > 0 || this.WavesMax_Amplitude > 0)
                    {
                        // The amplitude window is the half cycle since the last crossing; in
                        // one-directional mode the gap between crossings is a full cycle, so it is
                        // halved.
                        long a_waves = this.GetWavesIndexBuffer(0) - this.GetWavesIndexBuffer(1);
                        if (this.WavesBiDirectional == false)
                        {
                            a_waves = (this.GetWavesIndexBuffer(0) - this.GetWavesIndexBuffer(1)) / 2;
                        }

                        // The window is capped at the ring length so the scan reads only stored
                        // outputs.
                        if (a_waves > this.BufferSize)
                        {
                            a_waves = this.BufferSize;
                        }

                        double amplitude = 0.0;
                        for (int i = 0; i < a_waves; i++)
                        {
                            if (i < 0 || i >= this.BufferSize)
                            {
                                break;
                            }
                            double v1 = this.GetOutputBuffer(i);
                            if (this.WavesAmplitudeType == 0)
                            {
                                if (System.Math.Abs(v1) > amplitude)
                                {
                                    amplitude = System.Math.Abs(v1);
                                }
                            }
                            else if (this.WavesAmplitudeType == 1)
                            {
                                if (v1 > amplitude)
                                {
                                    amplitude = System.Math.Abs(v1);
                                }
                            }
                            else if (this.WavesAmplitudeType == 2)
                            {
                                if ((0 - v1) > amplitude)
                                {
                                    amplitude = System.Math.Abs(v1);
                                }
                            }
                        }

                        this.SetWavesAmplitudeBuffer(0, amplitude);
                        this.WavesAmplitude_Last = amplitude;

                        if (this.WavesAmplitudeChannel != null)
                        {
                            this.WavesAmplitudeChannel.SetSizeC(index + 1);
                            this.WavesAmplitudeChannel[(int)index] = amplitude;
                        }

                        // An amplitude above a positive maximum, or below the minimum, rejects the
                        // period; it is still written to the amplitude ring and channel first.
                        if ((this.WavesMax_Amplitude > 0 && amplitude > this.WavesMax_Amplitude) || amplitude < this.WavesMin_Amplitude)
                        {
                            return -4;
                        }
                    }

                    // A period above a positive WavesMax_Coeff, or below WavesMin_Coeff, is
                    // rejected after it has already been stored in the waves ring and channel.
                    if ((this.WavesMax_Coeff > 0 && waves > this.WavesMax_Coeff) || waves < this.WavesMin_Coeff)
                    {
                        return -5;
                    }

                    // Acceptance records this index and clears the count of crossings since the
                    // last good period.
                    this.WavesLastIndexGood = index;
                    this.WavesLastIndex1Good = 0;
                    return waves;
                }
                else
                {
                    this.SetWavesBuffer(0, 0);
                    return -2;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Filters a range of a list sample by sample. It returns null for empty input, a length of
        /// 0 or less, or a start at or beyond the end. When output is null, a new array of length
        /// plus out_offset is allocated and writes start at 0 instead of input_start_index.
        /// </summary>
        public virtual IList<double> Calculate(long input_start_index, IList<double> input, long length, out int filter_offset, long in_offset = 0, bool auto_apply_filter_offset = false, IList<double> output = null, long out_offset = 0)
        {
            // The per-sample filter reports its delay through filter_offset, which starts at 0 for
            // the first sample.
            filter_offset = 0;
            if (input == null || input.Count <= 0 || length <= 0 || (input_start_index + in_offset) >= input.Count)
            {
                return null;
            }
            long start_index2 = input_start_index;
            if (output == null)
            {
                output = new double[length + out_offset];
                start_index2 = 0;
            }
            double v1 = 0;
            for (int i = 0; i < length; i++)
            {
                // Positions outside the input are skipped, and their output slots are left
                // untouched.
                if (input_start_index + in_offset + i >= 0 && input_start_index + in_offset + i < input.Count)
                {
                    v1 = input[(int)(input_start_index + in_offset + i)];
                    // When the previous sample reported a delay, the raw value is written first to
                    // its own slot, so a slot that no delayed result covers keeps the input.
                    if (auto_apply_filter_offset && filter_offset > 0)
                    {
                        output[(int)(start_index2 + i + out_offset)] = v1;
                    }
                    // The index passed on omits in_offset, so filter state follows
                    // input_start_index + i.
                    v1 = Calculate(v1, input_start_index + i, out filter_offset);

                    if (auto_apply_filter_offset)
                    {
                        // The shift is capped at i so the write never lands before the start of
                        // this call's range; for example, a delay of 3 at i = 1 writes one slot
                        // back.
                        if (filter_offset > i)
                        {
                            filter_offset = i;
                        }
                        output[(int)(start_index2 + i + out_offset - filter_offset)] = v1;
                    }
                    else
                    {
                        output[(int)(start_index2 + i + out_offset)] = v1;
                    }
                }
            }
            // Once the delay has been applied to the output positions, it is reported back as 0.
            if (auto_apply_filter_offset)
            {
                filter_offset = 0;
            }

            return output;
        }

        /// <summary>
        /// No samples are held back, so this returns the given output with a count of 0;
        /// input_last_index is decremented, for example 10 becomes 9, and the default -1 becomes 0.
        /// </summary>
        public virtual (IList<double>, long, long, long) Flush(long input_last_index = -1, long in_offset = 0, IList<double> output = null, long out_offset = 0)
        {

            if (input_last_index == -1)
            {
                input_last_index = 0;
            }
            else
            {

                input_last_index--;
            }
            return (output: output, input_last_index1: input_last_index, count: 0, out_offset1: 0);
        }



        /// <summary>
        /// Checks only the target type and copies no fields; the result is null when the target is
        /// null or not a DTBeatToBeatFilter.
        /// </summary>
        public virtual IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null || !(toQFilter is DTBeatToBeatFilter))
            {
                return null;
            }

            DTBeatToBeatFilter qFilter = (DTBeatToBeatFilter)toQFilter;
            return qFilter;
        }


    }
}

/*
 * Removes spikes from a signal using a reference channel. The previous reference sample is
 * compared with RefMOV, a slow exponential average of the reference. While they differ by more
 * than SpikeAmplitude, the buffered input is held at its oldest value. Input passes through a ring
 * of BufferDuration samples and the oldest is returned, so the output lags by the ring length.
 * RefMOV freezes when a reference spike starts, then drifts and finally follows normally if the
 * spike lasts.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Proc
{
    public class DTQFilterSpikeRef : DTQFilterBase
    {
        /////////////////
        // PARAM

        public int BufferDuration = 1;
        /// <summary>
        /// Channel indexed by sample number; index input_index - 1 gives the reference sample
        /// before the current one. Null disables the filter.
        /// </summary>
        public DTChannel RefCh = null;
        /// <summary>
        /// Averaging length for RefMOV; each normal update moves it 1 / RefMOVDuration of the way
        /// to the reference value.
        /// </summary>
        public int RefMOVDuration = 1;
        public double SpikeAmplitude = double.MaxValue;

        /////////////////
        // TEMPORARY DATA

        public long index_filter = 0;
        public double[] buffer = null;
        public double[] buffer_ref = null;

        public int buffer_index = -1;
        /// <summary>
        /// Index of the latest and of the first sample of the current reference spike, -1 when
        /// none.
        /// </summary>
        public long last_spike = -1;
        public long last_spike_start = -1;

        private double RefMOV = 0;

        public DTQFilterSpikeRef()
        {
            FilterType = (int)DTSignalUtils.QFilterType.MovingAverage;
            FilterType1 = (int)DTSignalUtils.FilterCType.DESPIKE;
        }

        // Math Functions ****

        public override double Calculate(double input_value, long input_index, out int filter_offset)
        {
            filter_offset = BufferDuration;

            if (RefCh == null || RefMOVDuration <= 0 || BufferDuration <= 0)
            {
                return input_value;
            }

            bool check_res = false;
            input_value = InputDataCheck(input_index, input_value, out check_res);
            if (!check_res)
            {
                return input_value;
            }

            // State is rebuilt on first use and whenever input_index is 0, so a pass from the
            // start clears old spikes.
            if (buffer == null || buffer_ref == null || buffer_index < 0 || input_index == 0)
            {
                buffer = new double[BufferDuration];
                buffer_ref = new double[BufferDuration];
                buffer_index = -1;
                last_spike = -1;
                last_spike_start = -1;
            }

            double arg_ref = 0;
            if (input_index > 0)
            {
                arg_ref = RefCh[input_index - 1];
            }

            buffer_index++;
            if (buffer_index >= BufferDuration)
            {
                buffer_index = 0;
            }
            buffer[buffer_index] = input_value;
            buffer_ref[buffer_index] = arg_ref;

            // During the first BufferDuration samples, and at least the first 10, RefMOV tracks
            // the reference directly and the input passes through unchanged.
            if (input_index < BufferDuration  || input_index < 10)
            {
                RefMOV = arg_ref;
                LastOutputValue = input_value;
                index_filter++;
                return LastOutputValue;
            }

            double arg_1 = input_value;
            if (buffer_index == BufferDuration - 1)
            {
                arg_1 = buffer[0];
            }
            else
            {
                arg_1 = buffer[buffer_index + 1];
            }

            // Reference spike: the whole ring is set to the oldest value, so the output holds it
            // for as long as the spike lasts.
            if (Math.Abs(arg_ref - RefMOV) > SpikeAmplitude)
            {
                if (last_spike_start < 0)
                {
                    last_spike_start = input_index;
                }
                last_spike = input_index;

                for (int i = 0; i < BufferDuration; i++)
                {
                    buffer[i] = arg_1;
                }

                // RefMOV stays put for the first 2 * BufferDuration samples of a spike. It then
                // moves 1 / (20 * RefMOVDuration) of the gap per sample, and after 8 *
                // BufferDuration it follows normally. A lasting level change in the reference thus
                // becomes the new baseline. Example: RefMOVDuration 5, RefMOV 0 and reference 100
                // move it to 1 in the middle phase.
                if (input_index - last_spike_start > BufferDuration * 8)
                {
                    RefMOV = ((RefMOVDuration - 1) * RefMOV + arg_ref) / (RefMOVDuration);
                }
                else if (input_index - last_spike_start > BufferDuration * 2)
                {
                    RefMOV = ((RefMOVDuration - 1) * RefMOV + (RefMOV + (arg_ref - RefMOV) / 20)) / (RefMOVDuration);
                }
            }
            else
            {
                // For BufferDuration samples after a spike ends, the newest slot is still
                // overwritten, so samples taken during the spike keep being held as they move
                // through the ring. After that the spike marks are cleared. With no spike marked
                // the difference is input_index + 1, so nothing is held.
                if (input_index - last_spike < BufferDuration)
                {
                    buffer[buffer_index] = arg_1;
                    RefMOV = ((RefMOVDuration - 1) * RefMOV + arg_ref) / (RefMOVDuration);
                }
                else
                {
                    last_spike = -1;
                    last_spike_start = -1;
                    RefMOV = ((RefMOVDuration - 1) * RefMOV + arg_ref) / (RefMOVDuration);
                }
            }

            LastOutputValue = arg_1;
            index_filter++;

            return LastOutputValue;
        }

        /// <summary>
        /// Copies the three numeric settings after base.CopyTo; RefCh and all running state are
        /// left as they are on the target.
        /// </summary>
        public override IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null)
            {
                toQFilter = new DTQFilterSpikeRef();
            }
            toQFilter = base.CopyTo(toQFilter);
            if (toQFilter == null || !(toQFilter is DTQFilterSpikeRef))
            {
                return null;
            }

            DTQFilterSpikeRef toDTQFilterMovingAverage = (DTQFilterSpikeRef)toQFilter;

            toDTQFilterMovingAverage.BufferDuration = this.BufferDuration;
            toDTQFilterMovingAverage.RefMOVDuration = this.RefMOVDuration;
            toDTQFilterMovingAverage.SpikeAmplitude = this.SpikeAmplitude;

            return toDTQFilterMovingAverage;
        }
    }
}

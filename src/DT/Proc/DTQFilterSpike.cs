/*
 * Removes short spikes by holding the last SpikeDurationMax samples in a ring and returning the
 * oldest, so the output lags the input. Before each output, the oldest sample is compared with the
 * sample two steps before the newest. If they are close, every buffered sample further than
 * SpikeAmplitudeMin from the oldest is overwritten with it, along with nearby slots. A spike is
 * thus cleared before it reaches the output end of the ring. Bad input restarts the ring and its
 * warm-up.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Proc
{
    public class DTQFilterSpike : DTQFilterBase
    {
        /////////////////
        // PARAM

        public double SpikeAmplitudeMin = double.MaxValue;
        /// <summary>
        /// Ring length and reported lag; 0 or less turns the filter into a pass-through. The ring
        /// keeps the size this had on first use.
        /// </summary>
        public int SpikeDurationMax = 1;

        /////////////////
        // TEMPORARY DATA

        public long index_filter = 0;
        public double[] buffer = null;

        public int buffer_index = -1;
        /// <summary>
        /// Samples since the ring was restarted; bad input sets it to 0, so the next good sample is
        /// written to slot 0.
        /// </summary>
        private int input_index1 = -1;

        public DTQFilterSpike()
        {
            FilterType = (int)DTSignalUtils.QFilterType.MovingAverage;
            FilterType1 = (int)DTSignalUtils.FilterCType.DESPIKE;
        }

        // Math Functions ****

        public override double Calculate(double input_value, long input_index, out int filter_offset)
        {
            filter_offset = SpikeDurationMax;

            bool check_res = false;
            input_value = InputDataCheck(input_index, input_value, out check_res);
            if (!check_res)
            {
                input_index1 = 0;
                return input_value;
            }

            if (SpikeDurationMax <= 0)
            {
                LastOutputValue = input_value;
                index_filter++;
                return LastOutputValue;
            }

            if (buffer == null)
            {
                buffer = new double[SpikeDurationMax];
                buffer_index = -1;
            }

            if (input_index1 == 0)
            {
                buffer_index = -1;
            }
            buffer_index++;
            if (buffer_index >= SpikeDurationMax)
            {
                buffer_index = 0;
            }
            buffer[buffer_index] = input_value;

            // Warm-up: while the ring refills, the input is returned unchanged.
            if (input_index1 < SpikeDurationMax )
            {
                input_index1++;
                LastOutputValue = input_value;
                index_filter++;
                return LastOutputValue;
            }
            input_index1++;

            // The slot after the newest holds the oldest sample, which is the one output.
            double arg_1 = input_value;
            if (buffer_index == SpikeDurationMax - 1)
            {
                arg_1 = buffer[0];
            }
            else
            {
                arg_1 = buffer[buffer_index + 1];
            }

            // Sample two steps before the newest, wrapped. The double modulo keeps the index in
            // range when buffer_index - 2 is negative: length 5 and buffer_index 1 give ((-1 % 5)
            // + 5) % 5 = 4.
            double arg_2 = input_value;
            if (buffer_index - 2 < 0)
            {
                arg_2 = buffer[((buffer_index - 2) % SpikeDurationMax + SpikeDurationMax) % SpikeDurationMax];
            }
            else
            {
                arg_2 = buffer[buffer_index - 2];
            }

            // A change of more than an eighth of SpikeAmplitudeMin leaves the ring untouched and
            // outputs the oldest sample as is.
            if (Math.Abs(arg_1 - arg_2) > SpikeAmplitudeMin / 8)
            {
                LastOutputValue = arg_1;
                index_filter++;
                return LastOutputValue;
            }

            for (int i = 0; i < SpikeDurationMax; i++)
            {
                if (Math.Abs(buffer[i] - arg_1) > SpikeAmplitudeMin)
                {
                    buffer[i] = arg_1;
                    // Slots from three before to one after the outlier are also set to the held
                    // value, wrapping around, except the newest slot and the slot after it.
                    for (int j = 0; j < 5; j++)
                    {
                        int x = (i + j - 3);
                        if (x < 0)
                        {
                            x += SpikeDurationMax;
                        }
                        if (x < 0)
                        {
                            x += SpikeDurationMax;
                        }
                        if (x >= SpikeDurationMax)
                        {
                            x -= SpikeDurationMax;
                        }
                        if (x >= SpikeDurationMax)
                        {
                            x -= SpikeDurationMax;
                        }
                        if (x != buffer_index && x != buffer_index + 1)
                        {
                            buffer[x] = arg_1;
                        }
                    }
                }
            }

            LastOutputValue = arg_1;
            index_filter++;

            return LastOutputValue;
        }

        public override IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null)
            {
                toQFilter = new DTQFilterSpike();
            }
            toQFilter = base.CopyTo(toQFilter);
            if (toQFilter == null || !(toQFilter is DTQFilterSpike))
            {
                return null;
            }

            DTQFilterSpike toDTQFilterMovingAverage = (DTQFilterSpike)toQFilter;

            toDTQFilterMovingAverage.SpikeDurationMax = this.SpikeDurationMax;
            toDTQFilterMovingAverage.SpikeAmplitudeMin = this.SpikeAmplitudeMin;

            return toDTQFilterMovingAverage;
        }
    }
}

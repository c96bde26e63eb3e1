/*
 * Removes a common level from multichannel data at each sample index. The valid channel values at
 * that index are averaged, and each value that passes the checks is replaced by its difference
 * from the average plus AjustVStart. CalculateN reads one value per channel for each sample,
 * passes that row to the per-sample CalculateM and writes the result back into the output
 * channels. The list CalculateM forwards to the base, whose CMode 2 loop calls the same per-sample
 * method. filter_offset stays 0 throughout, so outputs are never shifted.
 */
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALRALIX.DT.Proc
{
    public class DTQMFilterAvg : DTQMFilter
    {
        /// <summary>
        /// Values equal to invalid_value or double.MaxValue, NaN or infinite are left out of the
        /// average and copied to the result unchanged.
        /// </summary>
        public double invalid_value = double.MinValue;
        public double AjustVStart = 0;
       /// <summary>
       /// invalid_min and invalid_max bound accepted values inclusively; when they are equal, as by
       /// default, no range check is made.
       /// </summary>
       public double  invalid_min = 0;
       public double invalid_max = 0;
       /// <summary>
       /// Bounds on the ratio value/average, where a zero disables that side. With inputs [2,4,6]
       /// and invalid_max_dif 1.4, the first average 4 excludes 6 (ratio 1.5). The second average
       /// is 3, and 6 (ratio 2) is copied unchanged, giving [-1,1,6].
       /// </summary>
       public double invalid_min_dif = 0;
       public double invalid_max_dif = 0;

        public DTQMFilterAvg():base()
        {
            // CMode 2 makes the base list method feed one row of channel values at a time into the
            // per-sample override below.
            CMode = 2;//calculate scalar value of all channels in all samples, value by value for accurecy, min, max calculation, not sequential calculation supported.
        }
        public override IList<double> CalculateM(IList<double> input_values, long input_index, out int filter_offset)
        {
            filter_offset = 0;
            bool is_good_data = false;
            input_values = InputDataCheck(input_index, input_values, out is_good_data);
            if (!is_good_data || input_values == null || input_values.Count <= 0)
                return input_values;

            double value = 0;
            double avg = 0;
            double avg_dif = 0;
            int count = 0;
            double[] result;
            for (int i = 0; i < input_values.Count; i++)
            {
                value = input_values[i];
                if (value != invalid_value && value != double.MaxValue && !double.IsNaN(value) && !double.IsInfinity(value))
                {
                    if (invalid_min == invalid_max || (value >= invalid_min && value <= invalid_max) )
                    {
                        avg = avg + value;
                        count++;
                    }  
                }
            }
            // With fewer than two accepted values or a zero sum (for example [1,-1]), the input
            // list itself is returned with nothing subtracted.
            if (count < 2 || avg == 0)
            {
                return input_values;
            }
            avg = avg / count;

            // This second pass re-averages only the values whose ratio to the first average avg0
            // lies within the ratio bounds.
            if (invalid_min_dif != 0 || invalid_max_dif != 0)
            {
                double avg0 = avg;
                avg = 0;
                count = 0;
                for (int i = 0; i < input_values.Count; i++)
                {
                    value = input_values[i];
                    if (value != invalid_value && value != double.MaxValue && !double.IsNaN(value) && !double.IsInfinity(value))
                    {
                        if (invalid_min == invalid_max || (value >= invalid_min && value <= invalid_max))
                        {
                            avg_dif = value / avg0;
                            if (invalid_min_dif == 0 || avg_dif >= invalid_min_dif)
                                if (invalid_max_dif == 0 || avg_dif <= invalid_max_dif)
                                {
                                    avg = avg + value;
                                    count++;
                                }
                        }
                    }
                }
                if (count < 2 || avg == 0)
                {
                    return input_values;
                }
                avg = avg / count;
            }


            result = new double[input_values.Count];
            for (int i = 0; i < input_values.Count; i++)
            {
                value = input_values[i];
                result[i] = value;

                if (value != invalid_value && value != double.MaxValue && !double.IsNaN(value) && !double.IsInfinity(value))
                {
                    if (invalid_min == invalid_max || (value >= invalid_min && value <= invalid_max))
                    {
                        // The ratio here is taken against the final average, not avg0, so the
                        // values replaced can differ from the values that were averaged.
                        avg_dif = value / avg;
                        if (invalid_min_dif == 0 || avg_dif >= invalid_min_dif)
                            if (invalid_max_dif == 0 || avg_dif <= invalid_max_dif)
                                result[i] = (value - avg) + AjustVStart;
                    }
                }
            }
             
            return result;
        }

        public override double[][] CalculateM(DTChannelList input, long input_index_start, long length, out int filter_offset, long in_offset = 0, DTChannelList input_ref = null)
        { 
            // The base returns null before any sample is processed unless QFilters has at least
            // one entry, even though the averaging itself does not read QFilters.
            return base.CalculateM(input, input_index_start, length, out filter_offset, in_offset, input_ref);
        }

        public override DTChannelList CalculateN(DTChannelList input, long input_index_start, long length,  long in_offset = 0, DTChannelList output = null, long out_offset=0, DTChannelList input_ref = null)
        {
            // input must not be null, since its Count is read first. input_value is reused across
            // samples, so a channel that is null or too short for a sample keeps the value read
            // for the previous sample, or 0 before any.
            double[] input_value = new double[input.Count];
            int filter_offset_value = 0;
            // Without an output list, a new one of length + out_offset samples per channel is made
            // and indexed from 0, as the single-channel filters do with their output.
            long output_start_index = input_index_start;
            if (output == null)
            {
                output = new DTChannelList();
                for (int i = 0; i < input.Count; i++)
                    output.Add(new DTChannel(length + out_offset));
                output_start_index = 0;
            }
            for (int dt_index = 0; dt_index < length; dt_index ++)
            {

                if (input_index_start + in_offset + dt_index >= 0)
                {
                    for (int i = 0; i < input.Count; i++)//first for each channel add the data
                    {
                        DTChannel channel_input = input[i];
                        if (channel_input != null && channel_input.Count > 0 && input_index_start + in_offset + dt_index < channel_input.Count)
                        {
                            input_value[i] = channel_input[(int)(input_index_start + in_offset + dt_index)];
                        }

                    }

                    // filter_offset_value is always 0 from the override. With input_index_start
                    // 100, dt_index 3 and out_offset 0, the value goes to index 103 of a given
                    // output or to index 3 of a created one.
                    IList<double> output_values = CalculateM(input_value, input_index_start + dt_index, out filter_offset_value);
                    if (output_values != null)
                        for (int i = 0; i < output_values.Count; i++)
                        {
                            DTChannel channel_output = output[i];
                            // Channels that are null or empty, or not longer than dt_index, get no
                            // value for this sample.
                            if (channel_output != null && channel_output.Count > 0 && dt_index < channel_output.Count)
                                    channel_output[output_start_index + dt_index - filter_offset_value + out_offset,0,0,0] = output_values[i];
                        }

                }

            }
             
            return output;
        }
    }


}

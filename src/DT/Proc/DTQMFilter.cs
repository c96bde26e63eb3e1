using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALRALIX.DT.Proc
{
    //mass filter class for filtering complex value arrays.
    public class DTQMFilter : IDTQMFilter
    {
        /// <summary>
        /// Channel lists held on the instance; the calculation methods shown here take their input
        /// and output as parameters instead.
        /// </summary>
        public DTChannelList default_input;
        public DTChannelList default_output;
        /// <summary>
        /// One single-channel filter per channel, matched by position: channel i goes to
        /// QFilters[i]. Channels past the end of this list, or with a null entry, are not filtered.
        /// </summary>
        public IList<IDTQFilter> QFilters;

        /// <summary>
        /// Index of the last sample handed in. FlushM and FlushN fall back to it when called with
        /// input_last_index = -1.
        /// </summary>
        public long input_index_last = 0;
        /// <summary>
        /// Running count of samples seen: one per call to InputDataCheck, or plus length per block
        /// in CMode 1.
        /// </summary>
        public long filter_index = 0;

        /// <summary>
        /// CalculateN dispatches on this value: 1 runs whole arrays per channel, 2 runs one sample
        /// across all channels at a time, and 3 runs through CalculateM(DTChannelList,...) first.
        /// Any other value leaves the output untouched.
        /// </summary>
        public int CMode = 1; //if all data arrays has same sampling value  CMode=1. elif sequence must calculate sample by sample CMode=2; elif  No way to convert it right away, intermediate operations required CMode=3.

        public DTQMFilter()
        {
             
        }

        //counts the sample, stores its index and reports whether the input holds any values
        public virtual IList<double> InputDataCheck(long input_index, IList<double> input_values, out bool is_good_data)
        {
            // Start as bad, so a null or empty input returns unchanged with is_good_data false.
            is_good_data = false;
            // The counters move even for empty input, so filter_index counts calls, not good
            // samples.
            filter_index++;
            input_index_last = input_index;
            if (input_values == null || input_values.Count <= 0)
                return input_values;

            is_good_data = true;
            return input_values;
        }

        #region CalculateM

        //input_values: input array guaranttees to have input_values.length values. Index counter parameter is provided additionally because the input is a cyclic array.
        //filter_offset: is used for calculation of the start index for the output[]. output[] is returned will be given start index input_index_start and end index (input_index_start+ filter_offset[0]-1) 
        //if CMode=3 is selected by DTQMFilter, will use CalculateM(DTChannelList,...) instead of CalculateM(IList<double>, long, out int). If CMode=3 not selected CalculateM(IList<double>, ...) will be called by CalculateM(DTChannelList,...) 
        public virtual IList<double> CalculateM(IList<double> input_values, long input_index, out int filter_offset)
        {
            filter_offset = 0;
            bool is_good_data = false;
            // The value returned by InputDataCheck replaces the input, so a subclass override can
            // rewrite the samples before filtering.
            input_values = InputDataCheck(input_index, input_values, out is_good_data);
            if (!is_good_data || input_values == null || input_values.Count <= 0)
                return input_values;


            // With no channel filters there is nothing to compute, and null is returned instead of
            // the input.
            if (QFilters == null || QFilters.Count <= 0)
                return null;
             


            // Channels without a filter keep 0 in the result, not their input value.
            double[] result = new double[input_values.Count];
            IDTQFilter qfilter = null;
            for (int i = 0; i < input_values.Count; i++)
            {
                qfilter = null;
                if (QFilters.Count > i) qfilter = QFilters[i];
                if (qfilter != null)
                {
                    // Every filter writes the same out parameter, so the caller only sees the
                    // offset reported by the last channel that has a filter.
                    result[i] = qfilter.Calculate(input_values[i], input_index, out filter_offset);
                }
            }
            return result;
        }

        //Compex array conversion. Conversion mode  depends on CMode variable of  this DTQMFilter
        //CMode=1: convert array by array in a loop
        //CMode=2: converting value by value in a loop
        public virtual double[][] CalculateM(DTChannelList input, long input_index_start, long length, out int filter_offset, long in_offset = 0, DTChannelList input_ref = null)
        {
            filter_offset = 0;
            // A null or empty channel list, or a length of zero or less, returns null before any
            // counter moves.
            if (input == null || input.Count <= 0 || length <= 0)
                return null;


            if (QFilters == null || QFilters.Count <= 0)
                return null;

 



            IDTQFilter qfilter = null;
            int filter_offset_value = 0;
            // In CMode 1, a slot stays null when its channel has no filter. In any mode other than
            // 1 or 2, every slot is null.
            double[][] result = new double[input.Count][];// to be output



            if (CMode == 1) //convert from array to array
            {
                for (int i = 0; i < input.Count; i++)
                {
                    qfilter = null;
                    if (QFilters.Count > i) qfilter = QFilters[i];

                    if (qfilter != null)
                    {
                        IList<double> output_values = qfilter.Calculate(input_index_start, input[i], length, out filter_offset, in_offset, false, null);
                        result[i] = DSConvert.ToDoubleArray(output_values);
                    }
                }
                // Both counters move by the whole block at once. Sample-by-sample mode instead
                // moves them through InputDataCheck.
                filter_index += length;
                input_index_last = input_index_start + length;

            }
            else if (CMode == 2)// convert from point/value to point/value in a sequential loop
            {
                // This buffer is reused for every sample. A channel that is too short for the
                // current index keeps the value from the previous sample, or 0 on the first one.
                double[] input_value = new double[input.Count];

                for (int i = 0; i < input.Count; i++)
                {
                    result[i] = new double[length];
                }


                for (int dt_index = 0; dt_index < length; dt_index++)
                {
                    // Indices that land before the start of the data, after adding in_offset, are
                    // skipped. Their result entries stay 0.
                    if (input_index_start + in_offset + dt_index >= 0)
                    {

                        //get inputs
                        for (int i = 0; i < input.Count; i++)
                        {
                            DTChannel channel_input = input[i];
                            if (channel_input != null && channel_input.Count > 0 && input_index_start + in_offset + dt_index < channel_input.Count)
                            {
                                input_value[i] = channel_input[(int)(input_index_start + in_offset + dt_index)];
                            }

                        }

                        // Each call goes through the virtual single-sample CalculateM, so
                        // subclasses such as DTQMFilterAvg take over here.
                        IList<double> output_value = CalculateM(input_value, input_index_start + dt_index, out filter_offset);
                        // Output rows past the input channel count would fall outside result.
                        // Relies on the returned list being no longer than input.Count.
                        if (output_value != null)
                            for (int i = 0; i < output_value.Count; i++)
                            {
                                double[] outputs = result[i];
                                if (outputs != null && outputs.Length != 0)
                                    if (dt_index < outputs.Length)
                                        outputs[dt_index + filter_offset_value] = output_value[i];
                            }
                    }

                }
            }

            return result;
        }


        #endregion


        //Filter input channel array values, fill for output channel array  
        public virtual DTChannelList CalculateN(DTChannelList input, long input_index_start, long length,  long in_offset = 0, DTChannelList output = null, long out_offset = 0, DTChannelList input_ref = null)
        {
            // Returns null rather than the given output when there is no input to filter.
            if (input == null || input.Count <= 0 || length <= 0)
                return null;



            if (QFilters == null || QFilters.Count <= 0)
                return null;



            IDTQFilter qfilter = null;
            int filter_offset_value = 0;
            if (CMode == 1)//convert from array to array
            {
                for (int i = 0; i < input.Count; i++)//first for each channel add the data
                {
                    DTChannel channel_input = input[i];
                    if (channel_input != null)
                    {
                        qfilter = null;
                        if (QFilters.Count > i) qfilter = QFilters[i];
                        if (qfilter != null)
                        {
                            // The filter reports how many samples its output lags the input. In
                            // the loop below, each output sample is written that many positions
                            // earlier.
                            double[] output_values = DSConvert.ToDoubleArray(qfilter.Calculate(input_index_start, channel_input, length, out filter_offset_value, in_offset));
                            // output must be non-null and have at least as many channels as input.
                            // It is indexed by position without a check.
                            DTChannel channel_output = output[i];
                            // This is the larger of 0 and the lag. For example, with a lag of 3
                            // the first 3 filtered values are dropped, and value 3 lands at
                            // position input_index_start + out_offset.
                            int st_index_new = 0; if (st_index_new < filter_offset_value) st_index_new = filter_offset_value;

                            for (int dt_index = st_index_new; dt_index < output_values.Length; dt_index ++)
                            {
                                channel_output[input_index_start + dt_index - filter_offset_value + out_offset] = output_values[dt_index];
                            }
                            // The last lag positions have no filtered value after the shift, so
                            // raw input is copied into them. For example, with a length of 10 and
                            // a lag of 3, positions 7 to 9 get raw samples.
                            if (filter_offset_value > 0 && st_index_new == filter_offset_value) 
                                if ( output_values.Length > filter_offset_value)
                                    for (int dt_index = (output_values.Length - filter_offset_value); dt_index < output_values.Length; dt_index ++)
                                    {
                                        channel_output[input_index_start + dt_index + out_offset] = channel_input[input_index_start + dt_index + in_offset];
                                    }
                        }
                    }
                }
                filter_index += length;
                input_index_last = input_index_start + length;

            }
            else if (CMode == 2) {//convert from point/value to point/value

                double[] input_value = new double[input.Count];

                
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

                        IList<double> output_value = CalculateM(input_value, input_index_start + dt_index, out filter_offset_value);
                        if (output_value != null)
                            for (int i = 0; i < output_value.Count; i++)
                            {
                                DTChannel channel_output = output[i];
                                if (channel_output != null && channel_output.Count > 0 && dt_index < channel_output.Count)
                                    {
                                        // Skips writes that the lag would move to a negative
                                        // position, for the first filter_offset_value samples.
                                        if (input_index_start + dt_index - filter_offset_value >= 0)
                                            channel_output[input_index_start + dt_index - filter_offset_value + out_offset] = output_value[i];

                                        // Near the end of the block, the raw sample is also
                                        // written unshifted, so the tail holds data once the lag
                                        // moves filtered values back.
                                        if (filter_offset_value > 0 && dt_index >= (length - filter_offset_value))
                                            channel_output[input_index_start + dt_index + out_offset] = input_value[i];
                                    }
                            }
                    }

                }
            }
            else if (CMode == 3)// convert from array to array with intermediate calculations
            {
                double[][] output_values = CalculateM(input, input_index_start, length, out filter_offset_value,in_offset, input_ref);//intermediate calculations in this function
                if (output_values != null)
                {
                    for (int i = 0; i < input.Count; i++)
                    {
                        DTChannel channel_input = input[i];
                        if (channel_input != null)
                        {
                            // In this mode output channels are matched by type, not position.
                            // Input channels with no matching output are skipped.
                            DTChannel channel_output = output.GetChannelByType(channel_input.ch_cattype, channel_input.ch_type1);//find the output channels related to type of input channel.
                            if (channel_output != null)
                            {
                                // Status is carried across from each input channel to its output.
                                channel_output.status1 = channel_input.status1;
                                int st_index_new = 0; if (st_index_new < filter_offset_value) st_index_new = filter_offset_value;

                                for (long dt_index = st_index_new; dt_index < length ; dt_index ++)
                                {
                                    // Reads output_values[i] by position. This needs result rows
                                    // to be as long as length, which holds in CMode 2 but not for
                                    // every path.
                                    channel_output[(int)(input_index_start + dt_index - filter_offset_value + out_offset)] = output_values[i][dt_index];
                                }
                                if (filter_offset_value > 0 && st_index_new == filter_offset_value)
                                    if (length > filter_offset_value)
                                        for (long dt_index = (length - filter_offset_value); dt_index < length; dt_index ++)
                                        {
                                            channel_output[(int)(input_index_start + dt_index  + out_offset)] = channel_input[(int)(input_index_start + dt_index + in_offset)];
                                        }
                            }
                        }
                    }
                }

            }


            return output;
        }

        
        #region GetFlushed


        //we will call FlushM when it is the end off all input dataset
        public virtual (double[][], long, long, long) FlushM(long input_last_index = -1, long in_offset = 0)
        { 

            // -1 means "use the stored last index". Any other value is treated as one past the
            // last index and stepped back by one.
            if(input_last_index == -1 )
            { 
                input_last_index = this.input_index_last;
            }else
            {                
                input_last_index--;
            }
            
            // The base filter keeps no history, so there is nothing to flush and the flushed
            // length is 0.
            double[][] res = null; 
            return (res, input_last_index, 0, 0) ;
        }


        //we will call FlushN when it is the end off all input dataset
        public virtual (DTChannelList, long, long, long) FlushN(DTChannelList output, long input_last_index = -1, long in_offset = 0,long out_offset = 0)
        {
            if (input_last_index == -1)
            {
                input_last_index = this.input_index_last;
            }else
            {
                input_last_index--;
            }

            return (output, input_last_index, 0, 0);
        } 

        #endregion


    }


}

/*
 * Contracts for filters over double samples. IDTQFilter works on one channel, either one sample at
 * a time or in blocks; IDTQMFilter works on several channels at once. Block calls take start
 * indices and offsets into the input and output lists, and they report a filter_offset. The Flush
 * methods return the output, its count, its start index and the last filter offset as a tuple.
 */
using GALRALIX.DT.Lib1.DO.Results;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc
{
    public interface IDTQFilter : IDSTransform<double>
    {
        /// <summary>
        /// Filters the one sample at input_index and passes a filter_offset back through the out
        /// parameter.
        /// </summary>
        double Calculate(double input_value, long input_index, out int filter_offset);

        double Calculate1(double input_value, long input_index);

        IList<double> Calculate (long input_start_index, IList<double> input, long length, out int filter_offset, long in_offset = 0, bool auto_apply_filter_offset = false, IList<double> output = null, long out_offset = 0);

        (IList<double> output, long output_count, long output_start_index, long last_filter_offset) Flush(long input_last_index = -1, long in_offset = 0, IList<double> output = null, long out_offset = 0);

        IDTQFilter CopyTo(IDTQFilter toQFilter);
    }

    public interface IDTQMFilter
    {
        IList<double> CalculateM(IList<double> input_values, long input_index, out int filter_offset);

        double[][] CalculateM(DTChannelList input, long input_index_start, long length, out int filter_offset, long in_offset = 0, DTChannelList input_ref = null);
        
        DTChannelList CalculateN(DTChannelList input, long input_index_start, long length,  long in_offset = 0, DTChannelList output = null, long out_offset = 0, DTChannelList input_ref = null);

        (double[][] output, long output_count, long output_start_index, long last_filter_offset) FlushM(long input_last_index = -1, long in_offset = 0);

        (DTChannelList output, long output_count, long output_start_index, long last_filter_offset) FlushN(DTChannelList output, long input_last_index = -1, long in_offset = 0, long out_offset = 0);
    }
}

/*
 * Screens a stream of samples one at a time and, in this base form, passes each accepted sample
 * through unchanged. InputDataCheck is the shared gate. It counts every call in filter_index and
 * records the caller's sample index. It then runs a fixed order of checks: invalid markers, hard
 * reject, clamp, hold-last, jump limits, final clamp. It sets is_good_data only when a sample gets
 * past the jump checks. Calculate stores accepted samples in LastOutputValue, which the hold paths
 * later return. Calculate1, Transform and the list overload of Calculate all funnel into the
 * virtual single-sample Calculate, so a subclass that overrides it changes every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc
{
    public class DTQFilterBase : IDTQFilter, IDSTransform<double>
    {
        /// <summary>
        /// FilterType is set to 1 by DTQFilterIIR's constructor. In DTQFilterIIR, FilterType1 == 1
        /// zeroes the output history on the first sample, and any other value seeds it with that
        /// sample.
        /// </summary>
        public int FilterType = 0;
        public int FilterType1 = 1;

        /// <summary>
        /// An input or output exactly equal to this marker is passed back untouched. Samples
        /// rejected by the hard limits, jump limits or timeout are replaced by it.
        /// </summary>
        public double invalid_value = double.MinValue;
        /// <summary>
        /// Active only when the two values differ, so the default 0/0 disables it. Values outside
        /// [invalid_min, invalid_max] are returned unchanged with is_good_data false.
        /// </summary>
        public double invalid_min = 0, invalid_max = 0;

        /// <summary>
        /// Not read here. DTQFilterIIR subtracts AjustVStart before filtering and adds it back
        /// after, and DTQFilterCreator sets it to -VStart/VStep.
        /// </summary>
        public double AjustVStart = 0;
        public double AjustVStep = 1;

        /// <summary>
        /// Input windows, tested in this order: InMin2/InMax2 reject to invalid_value, InMin/InMax
        /// clamp (not good), InMin1/InMax1 hold the last output, InMin3/InMax3 clamp an accepted
        /// sample. Defaults at the double extremes leave each window off.
        /// </summary>
        public double InMin = double.MinValue, InMax = double.MaxValue;
        public double InMin1 = double.MinValue, InMax1 = double.MaxValue;
        public double InMin2 = double.MinValue, InMax2 = double.MaxValue;
        public double InMin3 = double.MinValue, InMax3 = double.MaxValue;
        /// <summary>
        /// Limits on the change between consecutive range-checked inputs. Exceeding MaxDiff2
        /// rejects the sample, exceeding MaxDiff holds the last output, and zero disables either
        /// limit.
        /// </summary>
        public double MaxDiff = 0;
        public double MaxDiff2 = 0;
        /// <summary>
        /// Output windows used by OutputDataCheck: OutMin2/OutMax2 reject, OutMin/OutMax clamp.
        /// </summary>
        public double OutMin = double.MinValue, OutMax = double.MaxValue;
        public double OutMin2 = double.MinValue, OutMax2 = double.MaxValue;

        /// <summary>
        /// When above zero, DTQFilterIIR returns its result without calling OutputDataCheck.
        /// </summary>
        public int FastMode = 0;

        /// <summary>
        /// LastInputValue is the reference for the jump tests. LastOutputValue is what held samples
        /// return.
        /// </summary>
        public double LastInputValue = 0;
        public double LastOutputValue = 0;

        /// <summary>
        /// filter_index counts every InputDataCheck call, rejected ones included. LastGoodDataIndex
        /// is the filter_index of the last accepted sample. Once more than DataTimeOut calls pass
        /// without one, hold paths return invalid_value instead; zero disables the timeout.
        /// </summary>
        public long input_index_last = 0;
        public long filter_index = 0;
        public int DataTimeOut = 0;
        public long LastGoodDataIndex = 0;

        public DTQFilterBase()
        {
        }

        /// <summary>
        /// Copies configuration only; the target's counters and last values stay as they were.
        /// Returns null when the target is not a DTQFilterBase.
        /// </summary>
        public virtual IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null || (!(toQFilter is DTQFilterBase)))
            {
                return null;
            }

            DTQFilterBase qFilter1 = (DTQFilterBase)toQFilter;
            qFilter1.FilterType = this.FilterType;
            qFilter1.FilterType1 = this.FilterType1;
            qFilter1.invalid_value = this.invalid_value;
            qFilter1.invalid_min = this.invalid_min;
            qFilter1.invalid_max = this.invalid_max;
            qFilter1.AjustVStart = this.AjustVStart;
            qFilter1.AjustVStep = this.AjustVStep;
            qFilter1.InMin = this.InMin;
            qFilter1.InMax = this.InMax;
            qFilter1.InMin1 = this.InMin1;
            qFilter1.InMax1 = this.InMax1;
            qFilter1.InMin2 = this.InMin2;
            qFilter1.InMax2 = this.InMax2;
            qFilter1.InMin3 = this.InMin3;
            qFilter1.InMax3 = this.InMax3;
            qFilter1.MaxDiff = this.MaxDiff;
            qFilter1.MaxDiff2 = this.MaxDiff2;
            qFilter1.OutMin = this.OutMin;
            qFilter1.OutMax = this.OutMax;
            qFilter1.OutMin2 = this.OutMin2;
            qFilter1.OutMax2 = this.OutMax2;

            qFilter1.FastMode = this.FastMode;
            qFilter1.DataTimeOut = this.DataTimeOut;
            return qFilter1;
        }

        /// <summary>
        /// Order decides the outcome. With InMax=100 and InMax1=80, an input of 120 is clamped to
        /// 100 (not good), while 90 returns LastOutputValue. Only a sample that passes the jump
        /// tests sets is_good_data and refreshes LastGoodDataIndex.
        /// </summary>
        public virtual double InputDataCheck(long input_index, double input_value, out bool is_good_data)
        {
            is_good_data = false;
            // Incremented before any check, so rejected samples still count toward DataTimeOut and
            // toward the first-call skip of the jump tests.
            filter_index++;
            input_index_last = input_index;

            // Exact floating-point equality, so only the marker value itself matches.
            if (input_value == invalid_value)
            {
                return input_value;
            }

            if (invalid_min != invalid_max)
            {
                if (input_value < invalid_min)
                {
                    return input_value;
                }
                if (input_value > invalid_max)
                {
                    return input_value;
                }
            }

            if (input_value > InMax2)
            {
                return invalid_value;
            }
            if (input_value < InMin2)
            {
                return invalid_value;
            }

            if (input_value > InMax)
            {
                return InMax;
            }
            if (input_value < InMin)
            {
                return InMin;
            }

            // Timeout example: DataTimeOut=5 and LastGoodDataIndex=10. At filter_index 16 the gap
            // is 6 > 5, so invalid_value is returned instead of the held output.
            if (input_value > InMax1)
            {
                if (DataTimeOut > 0)
                {
                    if (filter_index - LastGoodDataIndex > DataTimeOut)
                    {
                        return invalid_value;
                    }
                }

                return LastOutputValue;
            }
            if (input_value < InMin1)
            {
                if (DataTimeOut > 0)
                {
                    if (filter_index - LastGoodDataIndex > DataTimeOut)
                    {
                        return invalid_value;
                    }
                }

                return LastOutputValue;
            }
            // LastInputValue is updated before the jump tests, so even a rejected jump becomes the
            // new reference. With MaxDiff=5, the sequence 10, 20, 21 holds 20 but accepts 21,
            // because 21 is compared with 20.
            double previous_input_value = LastInputValue;
            LastInputValue = input_value;

            // Skipped on the first call and while LastOutputValue is still invalid_value, which is
            // how DTQFilterCreator initialises it, so the first accepted sample is never
            // jump-tested. MaxDiff2 runs first and ignores the timeout.
            if (MaxDiff2 > 0)
            {
                if (filter_index > 1)
                {
                    if (LastOutputValue != invalid_value)
                    {
                        if (Math.Abs(previous_input_value - input_value) > MaxDiff2)
                        {
                            return invalid_value;
                        }
                    }
                }
            }
            if (MaxDiff > 0)
            {
                if (filter_index > 1)
                {
                    if (LastOutputValue != invalid_value)
                    {
                        if (Math.Abs(previous_input_value - input_value) > MaxDiff)
                        {
                            if (DataTimeOut > 0)
                            {
                                if (filter_index - LastGoodDataIndex > DataTimeOut)
                                {
                                    return invalid_value;
                                }
                            }

                            return LastOutputValue;
                        }
                    }
                }
            }
            
            // The sample is good from here on, so a value clamped by InMin3/InMax3 still counts as
            // accepted.
            LastGoodDataIndex = filter_index;

            is_good_data = true;

            if(input_value>InMax3)
            {
                return InMax3;
            }
            if(input_value<InMin3)
            {
                return InMin3;
            }

            return input_value;


        }

        /// <summary>
        /// Same marker, reject and clamp order as the input side, with no hold, jump or timeout
        /// logic; no counters change.
        /// </summary>
        public virtual double OutputDataCheck(long input_index, double output_value, out bool is_good_data)
        {
            is_good_data = false;

            if (output_value == invalid_value)
            {
                return output_value;
            }

            if (invalid_min != invalid_max)
            {
                if (output_value < invalid_min)
                {
                    return output_value;
                }
                if (output_value > invalid_max)
                {
                    return output_value;
                }
            }

            if (output_value > OutMax2)
            {
                return invalid_value;
            }
            if (output_value < OutMin2)
            {
                return invalid_value;
            }

            if (output_value > OutMax)
            {
                return OutMax;
            }
            if (output_value < OutMin)
            {
                return OutMin;
            }

            is_good_data = true;

            return output_value;
        }

        /// <summary>
        /// Pass-through filter. Rejected, clamped or held values go back to the caller without
        /// replacing LastOutputValue.
        /// </summary>
        public virtual double Calculate(double input_value, long input_index, out int filter_offset)
        {
            filter_offset = 0;
            bool is_good_data;
            input_value = InputDataCheck(input_index, input_value, out is_good_data);
            if (!is_good_data) { return input_value; }
            
            LastOutputValue = input_value;

            return LastOutputValue;
        }

        public double Calculate1(double input_value, long input_index)
        {
            int filter_offset;
            return Calculate(input_value, input_index, out filter_offset);
        }

        /// <summary>
        /// Only index0 is used, as the sample index.
        /// </summary>
        public virtual double Transform(double input_value, long index0 = 0, long index1 = 0, long index2 = 0, long index3 = 0)
        {
            int filter_offset;
            return Calculate(input_value, index0, out filter_offset);
        }

        /// <summary>
        /// Returns null for null or empty input, length &lt;= 0, or a start
        /// (input_start_index+in_offset) at or past input.Count. Positions outside the input are
        /// skipped, which leaves those output slots untouched.
        /// </summary>
        public virtual IList<double> Calculate(long input_start_index, IList<double> input, long length, out int filter_offset, long in_offset = 0, bool auto_apply_filter_offset = false, IList<double> output = null, long out_offset = 0)
        {
            filter_offset = 0;
            if (input == null || input.Count <= 0 || length <= 0 || (input_start_index + in_offset >= input.Count))
            {
                return null;
            }

            IList<double> input_1 = input;
            long input_index_base = input_start_index;
            // For a DTChannel with EnableAutoVStep false and 50000 < length < 2000000, the block
            // is first copied into a local array and read from index 0. Sample indices passed to
            // Calculate still start at the original input_start_index.
            if (length > 50000 && length < 2000000 && input is GALRALIX.DT.Lib1.DO.Signal.DTChannel && ((GALRALIX.DT.Lib1.DO.Signal.DTChannel)input).EnableAutoVStep == false)
            {
                input_1 = new double[length];
                ((GALRALIX.DT.Lib1.DO.Signal.DTChannel)input).GetValues(input_1, 0, (int)(input_start_index + in_offset), (int)length);

                input_start_index = 0;
                in_offset = 0;
            }

            // A caller-supplied output is written starting at the original input_start_index plus
            // out_offset. A new array of length+out_offset is written from 0 plus out_offset.
            long output_start_index = input_index_base;
            if (output == null)
            {
                output = new double[length + out_offset];
                output_start_index = 0;
            }

            double input_value = 0;

            for (int i = 0; i < length; i++)
            {
                if ((input_start_index + in_offset + i >= 0) && (input_start_index + in_offset + i < input_1.Count))
                {
                    input_value = input_1[(int)(input_start_index + in_offset + i)];

                    // filter_offset here comes from the previous sample. When it is positive, the
                    // raw input fills the current slot before the delayed result is written
                    // filter_offset slots back.
                    if (auto_apply_filter_offset && filter_offset > 0)
                    {
                        output[(int)(output_start_index + i + out_offset)] = input_value;
                    }

                    input_value = this.Calculate(input_value, input_index_base + i, out filter_offset);

                    if (auto_apply_filter_offset)
                    {
                        // Caps the shift at i so the write index never goes below
                        // output_start_index+out_offset.
                        if (filter_offset > i)
                        {
                            filter_offset = i;
                        }
                        output[(int)(output_start_index + i + out_offset - filter_offset)] = input_value;

                    }
                    else
                    {
                        output[(int)(output_start_index + i + out_offset)] = input_value;
                    }
                }
            }

            if (auto_apply_filter_offset)
            {
                // The shift has already been applied to the output, so callers see 0.
                filter_offset = 0;
            }

            return output;
        }

        /// <summary>
        /// Emits no samples: the output is returned as given. The second item is input_index_last
        /// when input_last_index is -1, otherwise input_last_index-1. Both remaining items are 0.
        /// </summary>
        public virtual ValueTuple<IList<double>, long, long, long> Flush(long input_last_index = -1, long in_offset = 0, IList<double> output = null, long out_offset = 0)
        {
            if (input_last_index == -1)
            {
                input_last_index = this.input_index_last;
            }
            else
            {
                input_last_index = input_last_index - 1;
            }

            return new ValueTuple<IList<double>, long, long, long>(output, input_last_index, 0, 0);
        }

    }
}

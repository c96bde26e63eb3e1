/*
 * Smooths a signal one sample at a time with up to three chained first-order stages keyed by
 * HighPass_Coeff, LowPass_Coeff and Notch_Coeff. When its coefficient is above 1, the notch stage
 * replaces the input before the other two. The high and low stages each smooth that value. The
 * output is the low-stage value alone when HighPass_Coeff is 0, otherwise the low-stage value
 * minus the high-stage value. A stage uses a plain moving average over a ring only when it is the
 * single stage above 1 and its coefficient is whole, so the stages can share one ring; otherwise
 * it uses an exponential average.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Proc
{
    public class DTQFilterMovingAverage : DTQFilterBase
    {
        /////////////////
        // PARAM

        public double HighPass_Coeff = 0;
        /// <summary>
        /// A coefficient of 1 or less switches its stage off, so the stage passes its input
        /// through; above 1 it is the averaging length.
        /// </summary>
        public double LowPass_Coeff = 0;
        public double Notch_Coeff = 0;

        /////////////////
        // TEMPORARY DATA

        public double HighPass_Last = 0;
        /// <summary>
        /// Last output of each stage; invalid_value, or the first sample, re-seeds a stage with the
        /// current input.
        /// </summary>
        public double LowPass_Last = 0;
        public double Notch_Last = 0;

        public long filter_index2 = 0;

        /// <summary>
        /// Ring shared by whichever single stage uses a plain moving average.
        /// </summary>
        public double[] buffer = null;
        public int buffer_index = -1;
        /// <summary>
        /// Samples stored since the ring was reset or since bad data; the moving average is output
        /// only once this exceeds the coefficient.
        /// </summary>
        public int buffer_index1 = -1;
        /// <summary>
        /// Reported lag, fixed on the first call as the largest coefficient truncated; later
        /// coefficient changes do not update it.
        /// </summary>
        private int filter_out_offset = -1;


        public DTQFilterMovingAverage()
        {
            FilterType = (int)DTSignalUtils.QFilterType.MovingAverage;
        }

        // Math Functions ****

        public override double Calculate(double input_value, long input_index, out int filter_offset)
        {
            if (filter_out_offset == -1)
            {
                filter_out_offset = (int)HighPass_Coeff;
                if(filter_out_offset < LowPass_Coeff){
                    filter_out_offset = (int)LowPass_Coeff;
                }
                if (filter_out_offset < Notch_Coeff)
                {
                    filter_out_offset = (int)Notch_Coeff;
                }
            }
            filter_offset = filter_out_offset;

            bool check_res = false;
            input_value = InputDataCheck(input_index, input_value, out check_res);
            // Bad input is returned as checked without touching the stages, and the moving-average
            // warm-up starts over.
            if (!check_res)
            {
                buffer_index1 = -1;
                return input_value;
            }

            if (Notch_Coeff > 1)
            {
                if (Notch_Last == invalid_value || filter_index2 == 0)
                {
                    Notch_Last = input_value;
                }
                // Plain moving average only when notch is the single active stage and its
                // coefficient is whole. The ring is rebuilt at that length on first use or when
                // input_index is 0.
                if (HighPass_Coeff <= 1 && LowPass_Coeff <= 1 && Notch_Coeff == (int)Notch_Coeff)
                {
                    int k_last = (int)Notch_Coeff;
                    if (buffer == null || buffer_index < 0 || input_index == 0)
                    {
                        buffer = new double[k_last];
                        buffer_index = -1;
                        buffer_index1 = -1;
                    }
                    buffer_index++;
                    buffer_index1++;
                    if (buffer_index >= k_last)
                    {
                        buffer_index = 0;
                    }
                    buffer[buffer_index] = input_value;
                    // Until the count passes the coefficient the input is output unchanged, so a
                    // partly filled ring is never averaged. Example: coefficient 4 averages the
                    // last 4 samples from the sixth stored sample on.
                    if (buffer_index1 > Notch_Coeff)
                    {
                        double tt = 0;
                        for (int i = 0; i < k_last; i++)
                        {
                            tt += buffer[i];
                        }
                        Notch_Last = tt / k_last;
                    }
                    else
                    {
                        Notch_Last = input_value;
                    }
                }
                else
                {
                    // Exponential average with weight 1 / Notch_Coeff on the new sample:
                    // coefficient 4, last 10 and input 14 give (3 * 10 + 14) / 4 = 11.
                    Notch_Last = (((Notch_Coeff - 1) * Notch_Last) + input_value) / (Notch_Coeff);
                }
                // The notch result feeds the high and low stages.
                input_value = Notch_Last;
            }

            // At 1 or less the high stage just follows its input.
            if (HighPass_Coeff <= 1)
            {
                HighPass_Last = input_value;
            }
            else if (HighPass_Coeff != 0)
            {
                if (HighPass_Last == invalid_value || filter_index2 == 0)
                {
                    HighPass_Last = input_value;
                }
                if (LowPass_Coeff <= 1 && Notch_Coeff <= 1 && HighPass_Coeff == (int)HighPass_Coeff)
                {
                    int k_last = (int)HighPass_Coeff;
                    if (buffer == null || buffer_index < 0 || input_index == 0)
                    {
                        buffer = new double[k_last];
                        buffer_index = -1;
                        buffer_index1 = -1;
                    }
                    buffer_index++;
                    buffer_index1++;
                    if (buffer_index >= k_last)
                    {
                        buffer_index = 0;
                    }
                    buffer[buffer_index] = input_value;
                    if (buffer_index1 > HighPass_Coeff)
                    {
                        double tt = 0;
                        for (int i = 0; i < k_last; i++)
                        {
                            tt += buffer[i];
                        }
                        HighPass_Last = tt / k_last;
                    }
                    else
                    {
                        HighPass_Last = input_value;
                    }
                }
                else
                {
                    HighPass_Last = (((HighPass_Coeff - 1) * HighPass_Last) + input_value) / (HighPass_Coeff);
                }
            }

            if (LowPass_Coeff <= 1)
            {
                LowPass_Last = input_value;
            }
            else if (LowPass_Coeff != 0)
            {
                if (LowPass_Last == invalid_value || filter_index2 == 0)
                {
                    LowPass_Last = input_value;
                }
                if (HighPass_Coeff <= 1 && Notch_Coeff <= 1 && LowPass_Coeff == (int)LowPass_Coeff)
                {
                    int k_last = (int)LowPass_Coeff;
                    if (buffer == null || buffer_index < 0 || input_index == 0)
                    {
                        buffer = new double[k_last];
                        buffer_index = -1;
                        buffer_index1 = -1;
                    }
                    buffer_index++;
                    buffer_index1++;
                    if (buffer_index >= k_last)
                    {
                        buffer_index = 0;
                    }
                    buffer[buffer_index] = input_value;
                    if (buffer_index1 > LowPass_Coeff)
                    {
                        double tt = 0;
                        for (int i = 0; i < k_last; i++)
                        {
                            tt += buffer[i];
                        }
                        LowPass_Last = tt / k_last;
                    }
                    else
                    {
                        LowPass_Last = input_value;
                    }
                }
                else
                {
                    LowPass_Last = (((LowPass_Coeff - 1) * LowPass_Last) + input_value) / (LowPass_Coeff);
                }
            }

            // HighPass_Coeff 0 outputs the low stage alone. Any other value subtracts the high
            // stage, so with only the high stage above 1 the result is the input minus its
            // average.
            if (HighPass_Coeff == 0)
            {
                LastOutputValue = LowPass_Last;
            }
            else
            {
                LastOutputValue = LowPass_Last - HighPass_Last;
            }
            filter_index2++;
            return OutputDataCheck(input_index, LastOutputValue, out check_res);
        }

        /// <summary>
        /// Copies the three coefficients after base.CopyTo; running stage values, the ring and the
        /// lag stay as they are on the target.
        /// </summary>
        public override IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null)
            {
                toQFilter = new DTQFilterMovingAverage();
            }
            toQFilter = base.CopyTo(toQFilter);
            if (toQFilter == null || !(toQFilter is DTQFilterMovingAverage))
            {
                return null;
            }

            DTQFilterMovingAverage toDTQFilterMovingAverage = (DTQFilterMovingAverage)toQFilter;

            toDTQFilterMovingAverage.HighPass_Coeff = this.HighPass_Coeff;
            toDTQFilterMovingAverage.LowPass_Coeff = this.LowPass_Coeff;
            toDTQFilterMovingAverage.Notch_Coeff = this.Notch_Coeff;

            return toDTQFilterMovingAverage;
        }

    }
}

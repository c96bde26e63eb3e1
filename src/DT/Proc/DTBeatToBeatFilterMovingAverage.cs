/*
 * Per-sample moving-average stage for the beat-to-beat filter: two exponential smoothers run on
 * each valid input, and the output is the low-pass value minus the high-pass value, or just the
 * low-pass value when HighPass_Coeff is 0. All four values are written to the base-class rings at
 * the new BufferPosition, for CalculateWaves to read. Repeated indices and inputs equal to
 * InvalidValue return the previous output.
 */
using System;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Utils;


namespace GALRALIX.DT.Proc
{
    public class DTBeatToBeatFilterMovingAverage: DTBeatToBeatFilter
    {
        /// <summary>
        /// Smoothing lengths; at 1 or less, that smoother follows the input exactly.
        /// </summary>
        public double HighPass_Coeff;
        public double LowPass_Coeff;



        public override double Calculate(double input_value, long index, out int filter_offset)
        {
            filter_offset = 0;
            if (this.BufferSize > 0)
            {
                if (this.highPass_Buffer == null)
                {
                    this.highPass_Buffer = new double[this.BufferSize];
                }

                if (this.lowPass_Buffer == null)
                {
                    this.lowPass_Buffer = new double[this.BufferSize];
                }

                if (this.inputBuffer == null)
                {
                    this.inputBuffer = new double[this.BufferSize];
                }

                if (this.outputBuffer == null)
                {
                    this.outputBuffer = new double[this.BufferSize];
                }

                // The ring advances before the repeat and invalid checks, so a skipped sample
                // moves the position without writing the new slot, which keeps its older value.
                this.BufferPosition++;
                if (this.BufferPosition >= this.BufferSize)
                {
                    this.BufferPosition = 0;
                }

            }

            // A repeat is only detected once LastCalculateIndex is non-zero, so a second call at
            // index 0 is computed again.
            if (LastCalculateIndex != 0)
            {
                if (LastCalculateIndex == index)
                {
                    return LastOutputValue;
                }
            }

            if (input_value == this.InvalidValue)
            {
                return LastOutputValue;
            }

            if (this.HighPass_Coeff <= 1)
            {
                HighPass_Last = input_value;
            }
            else if (this.HighPass_Coeff != 0)
            {
                // At index 0, or with the MinValue marker, the smoother is seeded with the input
                // so it does not start from a stale value.
                if (this.HighPass_Last == double.MinValue || index == 0)
                {
                    HighPass_Last = input_value;
                }
                // Example: with coefficient 4, a previous value of 10 and an input of 14, the
                // result is (3 * 10 + 14) / 4 = 11.
                HighPass_Last = ((HighPass_Coeff - 1) * HighPass_Last + input_value) / HighPass_Coeff;
            }

            if (this.LowPass_Coeff <= 1)
            {
                this.LowPass_Last = input_value;
            }
            else if (this.LowPass_Coeff != 0)
            {
                if (this.LowPass_Last == double.MinValue || index == 0)
                {
                    this.LowPass_Last = input_value;
                }
                LowPass_Last = ((LowPass_Coeff - 1) * LowPass_Last + input_value) / LowPass_Coeff;
            }

            if (this.HighPass_Coeff == 0)
            {
                this.LastOutputValue = this.LowPass_Last;
            }
            else
            {
                // With HighPass_Coeff at 1 or less but not 0, HighPass_Last equals the input, so
                // the output is the low-pass value minus the raw sample.
                this.LastOutputValue = this.LowPass_Last - this.HighPass_Last;
            }

            if (BufferSize > 0)
            {
                SetHighPass_Buffer(0, HighPass_Last);
                SetLowPass_Buffer(0, LowPass_Last);
                SetInputBuffer(0, input_value);
                SetOutputBuffer(0, LastOutputValue);
            }

            // Each channel is grown to index + 1 and then written at the index cast to int.
            if (this.HighPass_Channel != null)
            {
                this.HighPass_Channel.SetSizeC(index + 1);
                this.HighPass_Channel[(int)(index)] = this.HighPass_Last;
            }

            if (this.LowPass_Channel != null)
            {
                this.LowPass_Channel.SetSizeC(index + 1);
                this.LowPass_Channel[(int)(index)] = this.LowPass_Last;
            }

            if (this.OutputChannel != null)
            {
                this.OutputChannel.SetSizeC(index + 1);
                this.OutputChannel[(int)(index)] = this.LastOutputValue;
            }

            // This is reached only for processed samples, so skipped ones leave LastInputValue
            // unchanged.
            LastCalculateIndex = index;
            LastInputValue = input_value;
            return this.LastOutputValue;
        }



        /// <summary>
        /// Creates a fresh instance when the target is null, and copies only the two coefficients;
        /// rings and running state are not carried over.
        /// </summary>
        public override IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null)
            {
                toQFilter = new DTBeatToBeatFilterMovingAverage();
            }
            toQFilter = base.CopyTo(toQFilter);
            if (toQFilter == null || !(toQFilter is DTBeatToBeatFilterMovingAverage))
            {
                return null;
            }

            DTBeatToBeatFilterMovingAverage qFilter = (DTBeatToBeatFilterMovingAverage)toQFilter;
            qFilter.HighPass_Coeff = this.HighPass_Coeff;
            qFilter.LowPass_Coeff = this.LowPass_Coeff;
            return qFilter;
        }
    }

}

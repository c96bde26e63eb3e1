/*
 * Each accepted sample is screened by InputDataCheck, shifted by AjustVStart, and run through a
 * difference equation. The histories shift one slot and the new input goes into BufX[0]. The
 * output is the sum of CoefB[i]*BufX[i] minus the sum of CoefA[i]*BufY[i] for i from 1, so
 * CoefA[0] is never read. That result is stored in BufY[0]. A second stage, when CoefA2 is set,
 * takes the first stage's output as its input. Histories are seeded on the first accepted sample
 * only, and results go through OutputDataCheck unless FastMode is above zero.
 */
using System;
using System.Collections.Generic;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Proc
{
    /// <summary>
    /// One or two cascaded direct-form IIR stages, worked on values shifted by AjustVStart. CopyTo
    /// shares the coefficient arrays but copies the buffer arrays, so the source and the copy
    /// keep separate filter state.
    /// </summary>
    public class DTQFilterIIR : DTQFilterBase
    {
        /// <summary>
        /// Index 0 of CoefA is skipped; feedback starts at CoefA[1].
        /// </summary>
        public double[] CoefA;
        public double[] CoefB;

        /// <summary>
        /// Index 0 holds the newest value, and values move toward the end as samples arrive.
        /// </summary>
        public double[] BufX;
        public double[] BufY;

        public double[] CoefA2;
        public double[] CoefB2;

        public double[] BufX2;
        public double[] BufY2;

        /// <summary>
        /// Counts samples that reached the filter stage; rejected samples do not advance it. Zero
        /// triggers history seeding.
        /// </summary>
        public long filter_index2 = 0;

        public DTQFilterIIR()
        {
            this.FilterType = 1;
        }


        public override double Calculate(double input_value, long input_index, out int filter_offset)
        {
            filter_offset = 0;
            bool is_good_data;
            input_value = InputDataCheck(input_index, input_value, out is_good_data);
            if (!is_good_data) { return input_value; }

            double input_value_1;

            input_value_1 = input_value - AjustVStart;

            double output_value = 0, z1, z0;
            // With FilterType1 != 1, both histories start at the first value, so a unit-gain
            // filter stays steady. Example: CoefB={0.5}, CoefA={1,-0.5}, first shifted input 10:
            // output = 0.5*10 + 0.5*10 = 10.
            if (filter_index2 == 0)
            {
                for (int i = 0; i < BufX?.Length; i++)
                {
                    BufX[i] = input_value_1;
                }

                if (this.FilterType1 != 1)
                {
                    for (int i = 0; i < BufY?.Length; i++)
                    {
                        BufY[i] = input_value_1;
                    }
                }
                else
                {
                    for (int i = 0; i < BufY?.Length; i++)
                    {
                        BufY[i] = 0;
                    }
                }

                // The second stage is seeded here with the first stage's input and reseeded below
                // with the first stage's output. That later value is what its histories hold when
                // the stage first runs.
                if (this.CoefB2 != null && this.CoefB2.Length > 0)
                {
                    for (int i = 0; i < BufX2?.Length; i++)
                    {
                        BufX2[i] = input_value_1;
                    }
                }
                if (this.CoefA2 != null && this.CoefA2.Length > 0)
                {
                    if (this.FilterType1 != 1)
                    {
                        for (int i = 0; i < BufY2?.Length; i++)
                        {
                            BufY2[i] = input_value_1;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < BufY2?.Length; i++)
                        {
                            BufY2[i] = 0;
                        }
                    }
                }
            }

            // The oldest value drops off the end; slot 0 is then overwritten with the new value.
            for (int i = BufX.Length - 1; i > 0; i--)
            {
                BufX[i] = BufX[i - 1];
            }
            for (int i = BufY.Length - 1; i > 0; i--)
            {
                BufY[i] = BufY[i - 1];
            }

            BufX[0] = input_value_1;
            z0 = 0;
            z1 = 0;
            for (int i = 0; i < CoefB?.Length; i++)
            {
                z1 = z1 + CoefB[i] * BufX[i];
            }

            for (int i = 1; i < CoefA?.Length; i++)
            {
                z0 = z0 + CoefA[i] * BufY[i];
            }


            // Stored without AjustVStart so the feedback stays in the shifted domain.
            BufY[0] = z1 - z0;
            output_value = z1 - z0 + AjustVStart;

            if (this.CoefA2 != null)
            {
                input_value_1 = output_value - AjustVStart;

                if (filter_index2 == 0)
                {
                    for (int i = 0; i < BufX2?.Length; i++)
                    {
                        BufX2[i] = input_value_1;
                    }
                    if (this.FilterType1 != 1)
                    {
                        for (int i = 0; i < BufY2?.Length; i++)
                        {
                            BufY2[i] = input_value_1;
                        }
                    }
                }

                // The second stage reads BufX2/BufY2 directly, so those arrays must exist whenever
                // CoefA2 is set.
                for (int i = BufX2.Length - 1; i > 0; i--)
                {
                    BufX2[i] = BufX2[i - 1];
                }
                for (int i = BufY2.Length - 1; i > 0; i--)
                {
                    BufY2[i] = BufY2[i - 1];
                }

                BufX2[0] = input_value_1;
                z0 = 0;
                z1 = 0;
                for (int i = 0; i < CoefB2?.Length; i++)
                {
                    z1 = z1 + CoefB2[i] * BufX2[i];
                }

                for (int i = 1; i < CoefA2?.Length; i++)
                {
                    z0 = z0 + CoefA2[i] * BufY2[i];
                }


                BufY2[0] = z1 - z0;
                output_value = z1 - z0 + AjustVStart;
            }

            LastOutputValue = output_value;

            // Advanced after both stages, so seeding happens exactly once.
            filter_index2++;

            if (FastMode > 0)
            {
                return LastOutputValue;
            }

            // LastOutputValue keeps the unclamped result, while the caller may receive a clamped
            // value or invalid_value.
            return OutputDataCheck(input_index, LastOutputValue, out is_good_data);
        }


        /// <summary>
        /// A null target is replaced by a new DTQFilterIIR. A target that is not a DTQFilterIIR
        /// yields null.
        /// </summary>
        public override IDTQFilter CopyTo(IDTQFilter toQFilter)
        {
            if (toQFilter == null)
            {
                toQFilter = new DTQFilterIIR();
            }
            toQFilter = base.CopyTo(toQFilter);

            if (toQFilter == null || (!(toQFilter is DTQFilterIIR)))
            {
                return null;
            }

            DTQFilterIIR qFilter1 = (DTQFilterIIR)toQFilter;

            qFilter1.CoefA = this.CoefA;
            qFilter1.CoefB = this.CoefB;
            qFilter1.BufX = (double[])this.BufX?.Clone();
            qFilter1.BufY = (double[])this.BufY?.Clone();

            qFilter1.CoefA2 = this.CoefA2;
            qFilter1.CoefB2 = this.CoefB2;
            qFilter1.BufX2 = (double[])this.BufX2?.Clone();
            qFilter1.BufY2 = (double[])this.BufY2?.Clone();

            return qFilter1;
        }

    }
}

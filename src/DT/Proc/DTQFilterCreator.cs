/*
 * Builds configured filters for a DTChannel. GetFilter parses an "&"/"=" settings string through
 * DSHashtable. Id 1 yields a DTQFilterIIR built from the comma-separated coefficient lists A, B,
 * A2 and B2, and id 2 yields a DTQFilterMovingAverage whose three coefficients are scaled by the
 * channel frequency. Both also read the shared screening limits. GetFilterIIR instead takes
 * coefficients from DTFilterIIRDefinitions and bounds the output by the channel's data storage
 * type. Every path copies the channel's invalid markers and VStart/VStep offset, then sets
 * LastInputValue and LastOutputValue to invalid_value so jump tests wait for the first accepted
 * sample.
 */
using System;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Proc
{
    public static class DTQFilterCreator
    {
        /// <summary>
        /// Returns null for empty settings, an unknown id, or a settings string DSHashtable cannot
        /// parse. For ids 1 and 2 the channel's fields are read directly, so ch must be non-null.
        /// </summary>
        public static IDTQFilter GetFilter(int filter_type_id, String filter_settings, DTChannel ch)
        {
            // Checked before the id, so an empty string yields no filter even for a known id.
            if ((filter_settings == null) || (filter_settings == ""))
            {
                return null;
            }

            if (filter_type_id == 1)
            {
                DTQFilterIIR iirFilter = new DTQFilterIIR();

                iirFilter.invalid_value = ch.invalid_value;
                iirFilter.invalid_min = ch.invalid_min;
                iirFilter.invalid_max = ch.invalid_max;
                // Example: VStart=-50 and VStep=0.1 give AjustVStart=500. DTQFilterIIR then
                // filters input-500 and adds 500 back.
                iirFilter.AjustVStart = -ch.VStart / ch.VStep;
                iirFilter.AjustVStep = ch.VStep;

                // Example string: "A=1,-0.9&B=0.1&InMax=100" sets two feedback coefficients, one
                // feedforward coefficient and a clamp limit.
                DSHashtable hash = DSHashtable.FromString(filter_settings, "&", "=");

                if (hash == null)
                {
                    return null;
                }

                // Each list entry is converted with a fallback of 0. BufX is sized from the A list
                // and BufY from the B list, and a key that is absent leaves both arrays null.
                if (hash["A"] != null && hash["A"].ToString() != "")
                {
                    String[] list = hash["A"].ToString().Split(',');

                    iirFilter.CoefA = new double[list.Length];
                    for (int i = 0; i < list.Length; i++)
                    {
                        iirFilter.CoefA[i] = DSConvert.ToDouble(list[i], 0);
                    }
                    iirFilter.BufX = new double[iirFilter.CoefA.Length];
                }

                if (hash["B"] != null && hash["B"].ToString() != "")
                {
                    String[] list = hash["B"].ToString().Split(',');
                    iirFilter.CoefB = new double[list.Length];
                    for (int i = 0; i < list.Length; i++)
                    {
                        iirFilter.CoefB[i] = DSConvert.ToDouble(list[i], 0);
                    }
                    iirFilter.BufY = new double[iirFilter.CoefB.Length];
                }

                // A2/B2 define the optional second stage. DTQFilterIIR runs it only when CoefA2 is
                // set.
                if (hash["A2"] != null && hash["A2"].ToString() != "")
                {
                    String[] list = hash["A2"].ToString().Split(',');
                    iirFilter.CoefA2 = new double[list.Length];
                    for (int i = 0; i < list.Length; i++)
                    {
                        iirFilter.CoefA2[i] = DSConvert.ToDouble(list[i], 0);
                    }
                    iirFilter.BufX2 = new double[iirFilter.CoefA2.Length];
                }

                if (hash["B2"] != null && hash["B2"].ToString() != "")
                {
                    String[] list = hash["B2"].ToString().Split(',');
                    iirFilter.CoefB2 = new double[list.Length];
                    for (int i = 0; i < list.Length; i++)
                    {
                        iirFilter.CoefB2[i] = DSConvert.ToDouble(list[i], 0);
                    }
                    iirFilter.BufY2 = new double[iirFilter.CoefB2.Length];
                }

                // Stored in FilterType1, which in DTQFilterIIR chooses whether output histories
                // start at zero (1) or at the first sample (other values).
                if (hash["Type"] != null && hash["Type"].ToString() != "")
                {
                    iirFilter.FilterType1 = DSConvert.ToInt(hash["Type"], 0);
                }

                // Each limit replaces its default only when the key is present and non-empty, so
                // missing keys keep the window disabled.
                if (hash["InMin"] != null && hash["InMin"].ToString() != "")
                {
                    iirFilter.InMin = DSConvert.ToDouble(hash["InMin"], 0);
                }
                if (hash["InMax"] != null && hash["InMax"].ToString() != "")
                {
                    iirFilter.InMax = DSConvert.ToDouble(hash["InMax"], 0);
                }
                if (hash["InMin1"] != null && hash["InMin1"].ToString() != "")
                {
                    iirFilter.InMin1 = DSConvert.ToDouble(hash["InMin1"], 0);
                }
                if (hash["InMax1"] != null && hash["InMax1"].ToString() != "")
                {
                    iirFilter.InMax1 = DSConvert.ToDouble(hash["InMax1"], 0);
                }
                if (hash["InMin2"] != null && hash["InMin2"].ToString() != "")
                {
                    iirFilter.InMin2 = DSConvert.ToDouble(hash["InMin2"], 0);
                }
                if (hash["InMax2"] != null && hash["InMax2"].ToString() != "")
                {
                    iirFilter.InMax2 = DSConvert.ToDouble(hash["InMax2"], 0);
                }
                if (hash["InMin3"] != null && hash["InMin3"].ToString() != "")
                {
                    iirFilter.InMin3 = DSConvert.ToDouble(hash["InMin3"], 0);
                }
                if (hash["InMax3"] != null && hash["InMax3"].ToString() != "")
                {
                    iirFilter.InMax3 = DSConvert.ToDouble(hash["InMax3"], 0);
                }

                if (hash["OutMin"] != null && hash["OutMin"].ToString() != "")
                {
                    iirFilter.OutMin = DSConvert.ToDouble(hash["OutMin"], 0);
                }
                if (hash["OutMax"] != null && hash["OutMax"].ToString() != "")
                {
                    iirFilter.OutMax = DSConvert.ToDouble(hash["OutMax"], 0);
                }
                if (hash["OutMin2"] != null && hash["OutMin2"].ToString() != "")
                {
                    iirFilter.OutMin2 = DSConvert.ToDouble(hash["OutMin2"], 0);
                }
                if (hash["OutMax2"] != null && hash["OutMax2"].ToString() != "")
                {
                    iirFilter.OutMax2 = DSConvert.ToDouble(hash["OutMax2"], 0);
                }

                if (hash["MaxDiff"] != null && hash["MaxDiff"].ToString() != "")
                {
                    iirFilter.MaxDiff = DSConvert.ToDouble(hash["MaxDiff"], 0);
                }
                if (hash["MaxDiff2"] != null && hash["MaxDiff2"].ToString() != "")
                {
                    iirFilter.MaxDiff2 = DSConvert.ToDouble(hash["MaxDiff2"], 0);
                }

                // Scaled by the channel frequency and truncated to a sample count. Example: 2.5 at
                // frequency 100 gives a timeout of 250 calls.
                if (hash["DataTimeOut"] != null && hash["DataTimeOut"].ToString() != "")
                {
                    iirFilter.DataTimeOut = (int)(DSConvert.ToDouble(hash["DataTimeOut"], 0) * ch.frequency);
                }

                if (hash["FastMode"] != null && hash["FastMode"].ToString() != "")
                {
                    iirFilter.FastMode = DSConvert.ToInt(hash["FastMode"], 0);
                }

                // Starting at invalid_value makes InputDataCheck skip the jump tests until a first
                // sample is accepted.
                iirFilter.LastInputValue = iirFilter.invalid_value;
                iirFilter.LastOutputValue = iirFilter.invalid_value;

                return iirFilter;
            }
            else if (filter_type_id == 2)
            {
                // Same preamble as the IIR branch: markers, offset and a parsed hashtable, with
                // null returned when parsing fails.
                DTQFilterMovingAverage macdFilter = new DTQFilterMovingAverage();
                macdFilter.invalid_value = ch.invalid_value;
                macdFilter.invalid_min = ch.invalid_min;
                macdFilter.invalid_max = ch.invalid_max;
                macdFilter.AjustVStart = -ch.VStart / ch.VStep;
                macdFilter.AjustVStep = ch.VStep;

                DSHashtable hash = DSHashtable.FromString(filter_settings, "&", "=");

                if (hash == null)
                {
                    return null;
                }

                if (hash["HighPassCoeff"] != null && hash["HighPassCoeff"].ToString() != "")
                {
                    // Multiplied by ch.frequency; for example, 0.5 at 200 gives 100. LowPassCoeff
                    // and NotchCoeff are scaled the same way.
                    macdFilter.HighPass_Coeff = DSConvert.ToDouble(hash["HighPassCoeff"], 0)*ch.frequency;
                }

                if (hash["LowPassCoeff"] != null && hash["LowPassCoeff"].ToString() != "")
                {
                    macdFilter.LowPass_Coeff = DSConvert.ToDouble(hash["LowPassCoeff"], 0) * ch.frequency;
                }

                if (hash["NotchCoeff"] != null && hash["NotchCoeff"].ToString() != "")
                {
                    macdFilter.Notch_Coeff = DSConvert.ToDouble(hash["NotchCoeff"], 0) * ch.frequency;
                }

                macdFilter.HighPass_Last = macdFilter.invalid_value;
                macdFilter.LowPass_Last = macdFilter.invalid_value;
                macdFilter.Notch_Last = macdFilter.invalid_value;

                if (hash["Type"] != null && hash["Type"].ToString() != "")
                {
                    macdFilter.FilterType1 = DSConvert.ToInt(hash["Type"], 0);
                }

                // The screening keys below are identical to the IIR branch, so both filter kinds
                // accept the same limit settings.
                if (hash["InMin"] != null && hash["InMin"].ToString() != "")
                {
                    macdFilter.InMin = DSConvert.ToDouble(hash["InMin"], 0);
                }

                if (hash["InMax"] != null && hash["InMax"].ToString() != "")
                {
                    macdFilter.InMax = DSConvert.ToDouble(hash["InMax"], 0);
                }
                if (hash["InMin1"] != null && hash["InMin1"].ToString() != "")
                {
                    macdFilter.InMin1 = DSConvert.ToDouble(hash["InMin1"], 0);
                }
                if (hash["InMax1"] != null && hash["InMax1"].ToString() != "")
                {
                    macdFilter.InMax1 = DSConvert.ToDouble(hash["InMax1"], 0);
                }
                if (hash["InMin2"] != null && hash["InMin2"].ToString() != "")
                {
                    macdFilter.InMin2 = DSConvert.ToDouble(hash["InMin2"], 0);
                }
                if (hash["InMax2"] != null && hash["InMax2"].ToString() != "")
                {
                    macdFilter.InMax2 = DSConvert.ToDouble(hash["InMax2"], 0);
                }
                if (hash["InMin3"] != null && hash["InMin3"].ToString() != "")
                {
                    macdFilter.InMin3 = DSConvert.ToDouble(hash["InMin3"], 0);
                }
                if (hash["InMax3"] != null && hash["InMax3"].ToString() != "")
                {
                    macdFilter.InMax3 = DSConvert.ToDouble(hash["InMax3"], 0);
                }

                if (hash["OutMin"] != null && hash["OutMin"].ToString() != "")
                {
                    macdFilter.OutMin = DSConvert.ToDouble(hash["OutMin"], 0);
                }
                if (hash["OutMax"] != null && hash["OutMax"].ToString() != "")
                {
                    macdFilter.OutMax = DSConvert.ToDouble(hash["OutMax"], 0);
                }
                if (hash["OutMin2"] != null && hash["OutMin2"].ToString() != "")
                {
                    macdFilter.OutMin2 = DSConvert.ToDouble(hash["OutMin2"], 0);
                }
                if (hash["OutMax2"] != null && hash["OutMax2"].ToString() != "")
                {
                    macdFilter.OutMax2 = DSConvert.ToDouble(hash["OutMax2"], 0);
                }

                if (hash["MaxDiff"] != null && hash["MaxDiff"].ToString() != "")
                {
                    macdFilter.MaxDiff = DSConvert.ToDouble(hash["MaxDiff"], 0);
                }
                if (hash["MaxDiff2"] != null && hash["MaxDiff2"].ToString() != "")
                {
                    macdFilter.MaxDiff2 = DSConvert.ToDouble(hash["MaxDiff2"], 0);
                }

                if (hash["DataTimeOut"] != null && hash["DataTimeOut"].ToString() != "")
                {
                    macdFilter.DataTimeOut = (int)(DSConvert.ToDouble(hash["DataTimeOut"], 0) * ch.frequency);
                }

                if (hash["FastMode"] != null && hash["FastMode"].ToString() != "")
                {
                    macdFilter.FastMode = DSConvert.ToInt(hash["FastMode"], 0);
                }

                macdFilter.LastInputValue = macdFilter.invalid_value;
                macdFilter.LastOutputValue = macdFilter.invalid_value;

                return macdFilter;
            }

            // Any id other than 1 or 2 yields no filter.
            return null;
        }



        /// <summary>
        /// Returns null when ch is null or when the definitions lack a first-stage coefficient
        /// pair. filter_type is also stored in FilterType1, so a value of 1 zeroes the output
        /// histories on the first sample.
        /// </summary>
        public static IDTQFilter GetFilterIIR(int filter_type, DTChannel ch, double filter_frequency, double filter_frequency2 = 0, int filter_order = 0)
        {
            if (ch == null)
            {
                return null;
            }

            DTQFilterIIR iirFilter = new DTQFilterIIR();

            iirFilter.invalid_value = ch.invalid_value;
            iirFilter.invalid_min = ch.invalid_min;
            iirFilter.invalid_max = ch.invalid_max;
            iirFilter.AjustVStart = -ch.VStart / ch.VStep;
            iirFilter.AjustVStep = ch.VStep;

            // Bounds OutputDataCheck's clamp to what the storage type holds: 0..255 for bytes,
            // 0..65535 for UInt16, the full Int32 range for Int32. Other data types keep the
            // unbounded defaults.
            if (ch.data is DTChannelData1DByte)
            {
                iirFilter.OutMin = 0;
                iirFilter.OutMax = 255;
            }
            else if (ch.data is DTChannelData1DUInt16)
            {
                iirFilter.OutMin = 0;
                iirFilter.OutMax = 65535;
            }
            else if (ch.data is DTChannelData1DInt32)
            {
                iirFilter.OutMin = -2147483648;
                iirFilter.OutMax = 2147483647;
            }

            // Item1/Item2 become the first stage's CoefA/CoefB. The second stage is built only
            // when Item3 and Item4 are both non-null.
            var res_11 = DTFilterIIRDefinitions.GetFilterIIRDefinitions(filter_type, ch.frequency, filter_frequency, filter_frequency2, filter_order);
            if (res_11.Item1 != null && res_11.Item2 != null)
            {
                iirFilter.CoefA = res_11.Item1;
                iirFilter.CoefB = res_11.Item2;
                iirFilter.BufX = new double[iirFilter.CoefA.Length];
                iirFilter.BufY = new double[iirFilter.CoefB.Length];

                if (res_11.Item3 != null && res_11.Item4 != null)
                {
                    iirFilter.CoefA2 = res_11.Item3;
                    iirFilter.CoefB2 = res_11.Item4;
                    iirFilter.BufX2 = new double[iirFilter.CoefA2.Length];
                    iirFilter.BufY2 = new double[iirFilter.CoefB2.Length];
                }
            }
            else
            {
                return null;
            }
            iirFilter.FilterType1 = filter_type;
            iirFilter.LastInputValue = iirFilter.invalid_value;
            iirFilter.LastOutputValue = iirFilter.invalid_value;

            return iirFilter;
        }


    }
}

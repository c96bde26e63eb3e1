/*
 * Translates between EEG channel numbers and Brodmann-area numbers, and converts head coordinates
 * between meters, MRI voxel space and sensor pixel space. GetEEGSensorClosesBrodmann() builds a
 * fixed table from channel to area-and-side scores, and its overload returns labels, area lists
 * and a side letter for one channel. GetBrodmannClosesEEGSensor goes the other way, from an area
 * and a hemisphere code to raw channel numbers. GetBrodmannsChannelTypes runs that lookup over a
 * "BA<n>" table and maps the results through DTDefinitions. The coordinate methods hold no shared
 * state and only repeat the same constants in each call.
 */
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.Neuro
{
    public static partial class DTnDefinitions
    {
        /// <summary>
        /// Builds a new nested table on every call, so callers may change the result freely. Outer
        /// keys are channel numbers as strings (the same numbers the int overload accepts, such as
        /// "12" and "27"). Each inner table maps an area number joined to an "L" or "R" suffix,
        /// such as "10L", to an integer. Every inner table holds five such pairs.
        /// </summary>
        public static DSHashtable<DSHashtable> GetEEGSensorClosesBrodmann()
        {
            var res = new DSHashtable<DSHashtable>();
            // One variable is reused for every inner table; what each channel gets depends on a
            // fresh table being assigned before that channel's pairs are written.
            DSHashtable<int> brodmanns = null;

            // A fresh DSHashtable<int> is needed here and before every later group. Without it the
            // next group would write into the table already stored under "12", and both keys would
            // end up sharing one table.
            brodmanns = new DSHashtable<int>();
            brodmanns["10L"] = 14;
            brodmanns["9L"] = 28;
            brodmanns["46L"] = 37;
            brodmanns["11L"] = 38;
            brodmanns["32L"] = 47;
            res["12"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["10L"] = 25;
            brodmanns["10R"] = 27;
            brodmanns["9L"] = 34;
            brodmanns["9R"] = 36;
            brodmanns["11R"] = 38;
            res["25"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["10R"] = 16;
            brodmanns["9R"] = 29;
            brodmanns["46R"] = 35;
            brodmanns["11R"] = 39;
            brodmanns["45R"] = 43;
            res["27"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["45L"] = 13;
            brodmanns["47L"] = 15;
            brodmanns["46L"] = 17;
            brodmanns["44L"] = 27;
            brodmanns["38L"] = 32;
            res["17"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["8L"] = 21;
            brodmanns["6L"] = 26;
            brodmanns["44L"] = 30;
            brodmanns["45L"] = 31;
            brodmanns["46L"] = 32;
            res["13"] = brodmanns;

            // Scores may tie inside one channel: here "24L" and "6R" both get 38, and in the "28"
            // group four keys share 28. Nothing in the table orders or breaks those ties.
            brodmanns = new DSHashtable<int>();
            brodmanns["8L"] = 27;
            brodmanns["8R"] = 32;
            brodmanns["32L"] = 37;
            brodmanns["24L"] = 38;
            brodmanns["6R"] = 38;
            res["20"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["8R"] = 18;
            brodmanns["9R"] = 28;
            brodmanns["6R"] = 28;
            brodmanns["44R"] = 28;
            brodmanns["46R"] = 28;
            res["28"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["45R"] = 14;
            brodmanns["47R"] = 16;
            brodmanns["46R"] = 19;
            brodmanns["44R"] = 27;
            brodmanns["38R"] = 30;
            res["32"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["44L"] = 26;
            brodmanns["47L"] = 29;
            brodmanns["22L"] = 29;
            brodmanns["38L"] = 29;
            brodmanns["21L"] = 30;
            res["26"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["6L"] = 19;
            brodmanns["4L"] = 21;
            brodmanns["3L"] = 31;
            brodmanns["44L"] = 31;
            brodmanns["2L"] = 34;
            res["23"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["6R"] = 37;
            brodmanns["5L"] = 41;
            brodmanns["6L"] = 42;
            brodmanns["4L"] = 44;
            brodmanns["5R"] = 44;
            res["21"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["6R"] = 21;
            brodmanns["4R"] = 21;
            brodmanns["44R"] = 28;
            brodmanns["3R"] = 33;
            brodmanns["2R"] = 34;
            res["39"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["47R"] = 25;
            brodmanns["38R"] = 27;
            brodmanns["44R"] = 28;
            brodmanns["21R"] = 28;
            brodmanns["22R"] = 31;
            res["42"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["21L"] = 14;
            brodmanns["42L"] = 15;
            brodmanns["22L"] = 16;
            brodmanns["41L"] = 25;
            brodmanns["20L"] = 27;
            res["18"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["2L"] = 16;
            brodmanns["4L"] = 17;
            brodmanns["1L"] = 20;
            brodmanns["3L"] = 21;
            brodmanns["40L"] = 25;
            res["14"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["5L"] = 29;
            brodmanns["5R"] = 32;
            brodmanns["1R"] = 43;
            brodmanns["1L"] = 44;
            brodmanns["4L"] = 45;
            res["35"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["4R"] = 17;
            brodmanns["2R"] = 19;
            brodmanns["1R"] = 22;
            brodmanns["3R"] = 22;
            brodmanns["40R"] = 26;
            res["29"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["21R"] = 13;
            brodmanns["22R"] = 18;
            brodmanns["41R"] = 21;
            brodmanns["42R"] = 23;
            brodmanns["20R"] = 26;
            res["33"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["21L"] = 20;
            brodmanns["42L"] = 23;
            brodmanns["22L"] = 25;
            brodmanns["37L"] = 25;
            brodmanns["41L"] = 28;
            res["24"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["40L"] = 19;
            brodmanns["2L"] = 20;
            brodmanns["1L"] = 24;
            brodmanns["7L"] = 28;
            brodmanns["3L"] = 30;
            res["22"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["5L"] = 29;
            brodmanns["5R"] = 30;
            brodmanns["7R"] = 31;
            brodmanns["7L"] = 34;
            brodmanns["31L"] = 39;
            res["37"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["40R"] = 15;
            brodmanns["1R"] = 25;
            brodmanns["2R"] = 25;
            brodmanns["5R"] = 29;
            brodmanns["3R"] = 30;
            res["38"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["37R"] = 22;
            brodmanns["21R"] = 24;
            brodmanns["22R"] = 27;
            brodmanns["42R"] = 27;
            brodmanns["20R"] = 28;
            res["40"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["37L"] = 17;
            brodmanns["39L"] = 24;
            brodmanns["19L"] = 27;
            brodmanns["21L"] = 39;
            brodmanns["41L"] = 40;
            res["19"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["39L"] = 23;
            brodmanns["7L"] = 24;
            brodmanns["19L"] = 31;
            brodmanns["40L"] = 33;
            brodmanns["2L"] = 39;
            res["15"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["7R"] = 21;
            brodmanns["7L"] = 26;
            brodmanns["31R"] = 33;
            brodmanns["31L"] = 36;
            brodmanns["5R"] = 41;
            res["36"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["39R"] = 22;
            brodmanns["40R"] = 28;
            brodmanns["7R"] = 29;
            brodmanns["19R"] = 30;
            brodmanns["1R"] = 39;
            res["30"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["37R"] = 16;
            brodmanns["39R"] = 24;
            brodmanns["19R"] = 31;
            brodmanns["42R"] = 40;
            brodmanns["22R"] = 42;
            res["34"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["18L"] = 12;
            brodmanns["17L"] = 15;
            brodmanns["19L"] = 23;
            brodmanns["17R"] = 37;
            brodmanns["39L"] = 41;
            res["16"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["17R"] = 12;
            brodmanns["17L"] = 13;
            brodmanns["18L"] = 24;
            brodmanns["18R"] = 24;
            brodmanns["19R"] = 40;
            res["41"] = brodmanns;

            brodmanns = new DSHashtable<int>();
            brodmanns["18R"] = 12;
            brodmanns["17R"] = 15;
            brodmanns["19R"] = 26;
            brodmanns["17L"] = 36;
            brodmanns["39R"] = 38;
            res["31"] = brodmanns;

            // The method returns the whole table, with one entry per channel group written above.
            // An unknown channel key gives whatever the DSHashtable indexer returns for a missing
            // key.
            return res;
        }

        /// <summary>
        /// Returns a text label, a short list of area numbers, a longer list that contains every
        /// entry of the short one, and a side string that is "L", "R" or empty. The checks run in a
        /// fixed order and the first match wins. A channel may match either by its
        /// DTEEGSensorListType member or by the raw number shown beside it.
        /// </summary>
        public static (string, int[], int[], string) GetEEGSensorClosesBrodmann(int ch_type1)
        {
            // The input is first passed through CheckChType1 for the EEG category. All comparisons
            // below use the value it returns, not the caller's original argument.
            ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);

            // Each branch accepts two forms of the same channel, which lets callers pass either
            // enum-based or plain numeric channel types. For example, F3 and 12 both return the
            // "L" frontal entry with areas {9, 10} and {9, 10, 11, 46}.
            if ((ch_type1 == (int)DTEEGSensorListType.EEG_F3_odd) || (ch_type1 == 12))
            {
                return ("Attention (logical); Working memory (visual)", 
                    new int[] { 9, 10 }, new int[] { 9, 10, 11, 46 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_F4_ev) || (ch_type1 == 27))
            {
                return ("Attention (emotional-contextual); Face and object processing",
                    new int[] { 9, 10 }, new int[] { 9, 10, 11, 46 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_Fz_odd) || (ch_type1 == 20))
            {
                // Fz, Cz and Pz return an empty side string instead of "L" or "R". Callers that
                // test the side must treat "" as a separate third case.
                return ("Focus; Attention; Motivation",
                    new int[] { 6, 8 }, new int[] { 6, 8, 9, 10, 32, 33 }, "");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_F7_odd) || (ch_type1 == 13))
            {
                return ("Working memory; Impulsivity/Response inhibition",
                    new int[] { 6, 8 }, new int[] { 6, 8, 9, 46 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_F8_ev) || (ch_type1 == 28))
            {
                return ("Impulse control/Impulsivity",
                    new int[] { 6, 8 }, new int[] { 6, 8, 9, 46 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_T3_odd) || (ch_type1 == 17))
            {
                return ("Language production & comprehension; Working memory, selective attention",
                   new int[] { 38, 44, 45 }, new int[] { 38, 44, 45, 47, 46 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_T4_ev) || (ch_type1 == 32))
            {
                return ("Emotional processing; Sustained attention",
                   new int[] { 38, 44, 45 }, new int[] { 38, 44, 45, 47, 46 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_Cz_odd) || (ch_type1 == 35))
            {
                // Cz is the only branch whose longer list adds areas beyond the next few numbers:
                // 6 and 24 join areas 1 to 5.
                return ("Short-term memory; Anxiety; Sleep quality",
                    new int[] { 1, 2, 3, 4, 5 }, new int[] { 1, 2, 3, 4, 5, 6, 24 }, "");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_C3_odd) || (ch_type1 == 14))
            {
                return ("Short-term memory; Coordination",
                   new int[] { 1, 2, 3, 4 }, new int[] { 1, 2, 3, 4 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_C4_ev) || (ch_type1 == 29))
            {
                return ("Non-verbal memory; Coordination",
                   new int[] { 1, 2, 3, 4 }, new int[] { 1, 2, 3, 4 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_T5_ev) || (ch_type1 == 18))
            {
                return ("Language comprehension, reading; Long term memory",
                    new int[] { 20, 21 }, new int[] { 20, 21, 22, 38 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_P3_odd) || (ch_type1 == 63))
            {
                // P3 and P4 repeat the label text of T5 and T6, but their longer list holds only
                // {20, 21}, without 22 and 38.
                return ("Language comprehension, reading; Long term memory",
                    new int[] { 20, 21 }, new int[] { 20, 21 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_T6_ev) || (ch_type1 == 33))
            {
                return ("Emotional regulation; Organization",
                    new int[] { 20, 21 }, new int[] { 20, 21, 22, 38 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_P4_ev) || (ch_type1 == 64))
            {
                return ("Emotional regulation; Organization",
                    new int[] { 20, 21 }, new int[] { 20, 21 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_O1_odd) || (ch_type1 == 19))
            {
                return ("Sensory processing; Information processing; Working memory",
                    new int[] { 37, 22, 36 }, new int[] { 37, 22, 36, 39, 41, 42 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_O2_ev) || (ch_type1 == 34))
            {
                return ("Emotional awareness; Emotional comprehension",
                    new int[] { 37, 22, 36 }, new int[] { 37, 22, 36, 39, 41, 42 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_Pz_odd) || (ch_type1 == 36))
            {
                return ("Verbal construction & comprehension; Verbal short-term memory",
                    new int[] { 7, 23, 31 }, new int[] { 7, 23, 31 }, "");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_P7_ev) || (ch_type1 == 15))
            {
                return ("Verbal short-term memory",
                   new int[] { 39, 40 }, new int[] { 39, 40 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_P8_odd) || (ch_type1 == 30))
            {
                // P8 is the one branch whose short list has a single area (40). Its longer list
                // also includes 39, while P7 on the other side lists {39, 40} in both arrays.
                return ("Sustained attention",
                   new int[] { 40 }, new int[] { 39, 40 }, "R");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_Oz_ev) || (ch_type1 == 16))
            {
                return ("Right visual field",
                   new int[] { 17, 18, 19 }, new int[] { 17, 18, 19 }, "L");
            }
            else if ((ch_type1 == (int)DTEEGSensorListType.EEG_Cb_ev) || (ch_type1 == 31))
            {
                return ("Left visual field",
                   new int[] { 17, 18, 19 }, new int[] { 17, 18, 19 }, "R");
            }

            // A channel that matches no branch gets a tuple whose four parts are all null. Callers
            // must check the parts before reading the arrays or the label.
            return (null, null, null, null);
        }

        /// <summary>
        /// Maps one area number and a hemisphere code to raw channel numbers. For a two-sided area,
        /// code 3 adds the channel that the overload above labels "L", code 2 adds the "R" one, and
        /// code 1 adds both, left first. For example, area 1 with code 1 gives [14, 29], and with
        /// code 2 gives [29].
        /// </summary>
        public static IList<int> GetBrodmannClosesEEGSensor(int brodmann, int hemisphere)
        {
            // The list stays null until the first channel is added, which lets the final check
            // tell "nothing matched" apart from a filled result.
            DSArrayList<int> res = null;

            // Each area block is a separate if rather than else-if. Only one block can match
            // because brodmann is compared to a different constant in each one.
            if (brodmann == 1)
            {
                // Code 1 passes both this test and the next one, which is how it collects both
                // sides of an area.
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(14);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(29);
                }
            }

            if (brodmann == 2)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(14);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(29);
                }
            }

            if (brodmann == 3)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(14);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(29);
                }
            }

            if (brodmann == 4)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(14);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(29);
                }
            }

            // Area 5 has a single channel, 35, for codes 1, 2 and 3 alike. Areas 7, 8, 24, 31 and
            // 32 follow the same single-channel pattern.
            if (brodmann == 5)
            {
                if ((hemisphere == 1) || (hemisphere == 3) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(35);
                }
            }

            if (brodmann == 6)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(13);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(28);
                }
            }

            if (brodmann == 7)
            {
                if ((hemisphere == 1) || (hemisphere == 3) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(36);
                }
            }
            
            if (brodmann == 8)
            {
                if ((hemisphere == 1) || (hemisphere == 3) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(20);
                }
            }

            if (brodmann == 9)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(12);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(27);
                }
            }

            if (brodmann == 10)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(12);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(27);
                }
            }

            if (brodmann == 11)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(17);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(25);
                }
            }

            if (brodmann == 17)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(16);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(31);
                }
            }

            if (brodmann == 18)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(16);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(31);
                }
            }

            if (brodmann == 19)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(15);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(30);
                }
            }

            // Areas 20 and 38 resolve to raw channels 63 and 64, the numbers the overload above
            // pairs with P3 and P4.
            if (brodmann == 20)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(63);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(64);
                }
            }

            if (brodmann == 21)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(18);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(33);
                }
            }

            if (brodmann == 22)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(18);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(33);
                }
            }

            // Both side tests for area 23 add 36, so code 1 returns [36, 36].
            // GetBrodmannsChannelTypes removes that repeat with its Contains check.
            if (brodmann == 23)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(36);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(36);
                }
            }

            if (brodmann == 24)
            {
                if ((hemisphere == 1) || (hemisphere == 3) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(20);
                }
            }

            if (brodmann == 31)
            {
                if ((hemisphere == 1) || (hemisphere == 3) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(36);
                }
            }

            if (brodmann == 32)
            {
                if ((hemisphere == 1) || (hemisphere == 3) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(20);
                }
            }

            if (brodmann == 37)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(19);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(34);
                }
            }

            if (brodmann == 38)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(63);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(64);
                }
            }

            if (brodmann == 39)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(15);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(30);
                }
            }

            if (brodmann == 40)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(14);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(29);
                }
            }

            if (brodmann == 41)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(18);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(33);
                }
            }

            if (brodmann == 42)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(18);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(33);
                }
            }

            if (brodmann == 44)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(17);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(32);
                }
            }

            if (brodmann == 45)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(17);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(32);
                }
            }

            if (brodmann == 46)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(17);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(32);
                }
            }

            if (brodmann == 47)
            {
                if ((hemisphere == 1) || (hemisphere == 3))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(17);
                }

                if ((hemisphere == 1) || (hemisphere == 2))
                {
                    if (res == null) res = new DSArrayList<int>();
                    res.Add(32);
                }
            }

            // Any area without a block (for example 12 to 16, 25 to 30, 43 or 48), and any
            // hemisphere code other than 1, 2 or 3, returns null rather than an empty list.
            if ((res == null) || (res.Count <= 0)) return null;
            return res;
        }

        /// <summary>
        /// Reads keys "BA0" to "BA48" from the given table. Each value is used as a hemisphere code
        /// for GetBrodmannClosesEEGSensor. The raw channel numbers are turned into channel types
        /// through DTDefinitions. The result keeps the order in which types are first seen and
        /// holds each type only once.
        /// </summary>
        public static IList<int> GetBrodmannsChannelTypes(DSHashtable brodmanns)
        {
            // A null table gives null, which is the same result as a table with no usable entries.
            if (brodmanns == null) return null;

            DSArrayListInt res = null;

            // The upper bound is inclusive, so "BA48" is read as well. Areas with no block in
            // GetBrodmannClosesEEGSensor simply add nothing.
            for (int i = 0; i <= 48; i++)
            {
                if (brodmanns["BA" + i] != null)
                {
                    // Values that convert to zero or a negative number are skipped, so an area can
                    // be switched off by storing 0.
                    if (DSConvert.ToInt(brodmanns?["BA" + i]) > 0)
                    {
                        // The stored value is passed on unchanged as the hemisphere code: 1 for
                        // both sides, 2 or 3 for one side. Any other positive value gets past the
                        // check above but matches no side.
                        int hemisphere = DSConvert.ToInt(brodmanns?["BA" + i]);

                        // Returns null when the area or code has no channel. The null-conditional
                        // Count in the loop below then ends the loop without running it.
                        IList<int> ch_types1 = GetBrodmannClosesEEGSensor(i, hemisphere);

                        for (int j = 0; j < ch_types1?.Count; j++)
                        {
                            // Deduplication works on the converted channel type, not on the raw
                            // number. For example, {"BA9": 1, "BA10": 1} yields the types for raw
                            // 12 and 27 once each, even though both areas produce them.
                            int ch_type1 = DTDefinitions.GetChannelTypeStatic(DTChCatType.EEG, ch_types1[j]);
                            if (res == null) res = new DSArrayListInt();
                            // Contains is a linear scan, which is acceptable here because at most
                            // a few dozen items can be collected.
                            if (!res.Contains(ch_type1)) res.Add(ch_type1);
                        }
                    }
                }
            }

            // Stays null when no key produced a channel, so an empty result is never returned.
            return res;
        }

        /// <summary>
        /// Maps a head point in meters to MRI voxel coordinates. Each axis is scaled, then shifted
        /// by half the volume size plus an offset. The "colin" model code moves all three offsets
        /// by -3. Any other string, or null, uses the default offsets.
        /// </summary>
        public static (double, double, double) GetHeadMetersToMRIPoint(
            double x1, double y1, double z1, string brain_mri_model_code = null)
        {
            // The voxel sizes are ints, so mri_vox_x / 2 below uses integer division: 97 gives 48
            // and 117 gives 58. The halves are truncated, not 48.5 and 58.5.
            int mri_vox_x = 97; int mri_vox_y = 117; int mri_vox_z = 97; double mri_x0 = 0; double mri_x1 = 1.0; double mri_y0 = 0.0; double mri_y1 = 1.14; double mri_z0 = -12; double mri_z1 = 1.14;
            // The string is compared with ==, so the match is exact and case-sensitive. "Colin"
            // would fall back to the default offsets.
            if (brain_mri_model_code == "colin") { mri_x0 += -3; mri_y0 += -3; mri_z0 += -3; }

            // The x factor is 1000 * 0.5 * 1.0 = 500 per meter. For example, x1 = 0.1 gives 50 +
            // 48 + 0 = 98, or 95 for "colin".
            double x2 = (x1 * 1000 * 0.5 * mri_x1) + (mri_vox_x / 2) + mri_x0;
            // The y factor is 1000 * 0.5 * 1.14 = 570 per meter, centred at 58. For example, y1 =
            // 0 gives 58, or 55 for "colin".
            double y2 = (y1 * 1000 * 0.5 * mri_y1) + (mri_vox_y / 2) + mri_y0;
            // The z axis uses the same 570 factor, but its centre is 48 - 12 = 36. For example, z1
            // = 0.05 gives 28.5 + 36 = 64.5.
            double z2 = (z1 * 1000 * 0.5 * mri_z1) + (mri_vox_z / 2) + mri_z0;

            return (x2, y2, z2);
        }

        /// <summary>
        /// Wraps the scalar conversion for a DSPointValue. A null point gives null, and the value V
        /// is copied into the new point unchanged.
        /// </summary>
        public static DSPointValue GetHeadMetersToMRIPoint(DSPointValue point, string brain_mri_model_code = null)
        {
            if (point == null) return null;

            var val = GetHeadMetersToMRIPoint(point.X, point.Y, point.Z, brain_mri_model_code);
            return new DSPointValue(val.Item1, val.Item2, val.Item3, point.V);
        }

        /// <summary>
        /// The DSPoint form works the same way but has no value to carry over. Only coordinates go
        /// into the new point.
        /// </summary>
        public static DSPoint GetHeadMetersToMRIPoint(DSPoint point, string brain_mri_model_code = null)
        {
            if (point == null) return null;

            var val = GetHeadMetersToMRIPoint(point.X, point.Y, point.Z, brain_mri_model_code);
            return new DSPoint(val.Item1, val.Item2, val.Item3);
        }

        /// <summary>
        /// Reverses GetHeadMetersToMRIPoint using the same constants and the same "colin" shift. As
        /// long as both methods keep identical numbers, a round trip returns the starting point
        /// apart from floating-point rounding.
        /// </summary>
        public static (double, double, double) GetHeadMRIToMetersPoint(
            double x1, double y1, double z1,  string brain_mri_model_code = null)
        {
            // These constants must match the forward method exactly, including the integer halving
            // of the voxel sizes. Changing one side alone breaks the round trip.
            int mri_vox_x = 97; int mri_vox_y = 117; int mri_vox_z = 97; double mri_x0 = 0; double mri_x1 = 1.0; double mri_y0 = 0.0; double mri_y1 = 1.14; double mri_z0 = -12; double mri_z1 = 1.14;
            if (brain_mri_model_code == "colin") { mri_x0 += -3; mri_y0 += -3; mri_z0 += -3; }

            // Subtracts the centre and offset, then divides by 500 * scale, the forward factor
            // (500 is 1000 * 0.5). For example, x1 = 98 gives (98 - 48 - 0) / 500 = 0.1.
            double x2 = (x1 - (mri_vox_x / 2) - mri_x0) / (500 * mri_x1);
            double y2 = (y1 - (mri_vox_y / 2) - mri_y0) / (500 * mri_y1);
            // For z, the default centre term is 48 + (-12). For example, z1 = 64.5 gives (64.5 -
            // 48 + 12) / 570 = 0.05.
            double z2 = (z1 - (mri_vox_z / 2) - mri_z0) / (500 * mri_z1);

            return (x2, y2, z2);
        }

        /// <summary>
        /// Point form of the inverse. It returns null for a null point and keeps V. There is no
        /// DSPoint form of this direction.
        /// </summary>
        public static DSPointValue GetHeadMRIToMetersPoint(DSPointValue point, string brain_mri_model_code = null)
        {
            if (point == null) return null;

            var val = GetHeadMRIToMetersPoint(point.X, point.Y, point.Z, brain_mri_model_code);
            return new DSPointValue(val.Item1, val.Item2, val.Item3, point.V);
        }

        /// <summary>
        /// Turns a sensor position in pixel units into meters. Each axis is offset and scaled to an
        /// intermediate value, and the result is divided by 1000 at the end. The Y and Z axes are
        /// first flipped against 200.
        /// </summary>
        public static DSPointValue GetEEGSensorPixToMetersPoint(DSPointValue point)
        {
            if (point == null) return null;

            // For each axis, el_p_ values are pixel offsets or flip bases, el_s_ values with
            // suffix 1 are scale factors, and el_s_ values with suffix 0 are offsets added after
            // scaling. There is no flip base for x because x is not flipped.
            double el_p_x0 = 100; double el_s_x0 = 0; double el_s_x1 = 0.9;
            double el_p_y0 = 85; double el_s_y0 = 5; double el_p_y1 = 200.0; double el_s_y1 = 0.95;
            double el_p_z0 = 110; double el_s_z0 = 25; double el_p_z1 = 200.0; double el_s_z1 = 1.1;

            // x has no flip and no added offset. For example, X = 100 gives 0, and X = 150 gives
            // 45 before the final division.
            double x2 = (point.X - el_p_x0) * el_s_x1 + el_s_x0;
            // Y is mirrored as 200 - Y before the offset. For example, Y = 115 gives (85 - 85) *
            // 0.95 + 5 = 5, and a larger Y moves the result down.
            double y2 = ((el_p_y1 - point.Y) - el_p_y0) * el_s_y1 + el_s_y0;
            // Z is mirrored the same way with offset 110. For example, Z = 90 gives (110 - 110) *
            // 1.1 + 25 = 25.
            double z2 = ((el_p_z1 - point.Z) - el_p_z0) * el_s_z1 + el_s_z0;

            // Divides by 1000 to turn the intermediate values into meters. The example above,
            // (100, 115, 90), ends as (0, 0.005, 0.025), and V is carried over.
            return new DSPointValue(x2 / 1000, y2 / 1000, z2 / 1000, point.V);
        }
    }
}

/*
 * Holds static lookups for neuro processing. GetEEGChTypesByArea turns an (area, hemisphere,
 * channel type) filter into a list of EEG type codes. GetChannelListByChTypes uses such a list to
 * pick matching EEG channels from a channel list. GetChDataScalings returns a numeric factor
 * chosen by data type, channel category and unit string. IsNeuroResearchMode reads a flag once and
 * caches it in isNeuroResearchMode. The other public static fields are mutable, and this code
 * declares them but never assigns them.
 */
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.Neuro
{
    // Definitions 
    public static partial class DTnDefinitions
    {
        /// <summary>
        /// Public and mutable, starting at 0; any caller can change it for the whole process,
        /// because the class is static.
        /// </summary>
        public static double EEG_BadSignalThreshold2 = 0;
        public static int DebugLogLevel = 0;

        /// <summary>
        /// BrainPoints, BrodmannPoints and EEGSensorLocations start as null and are never assigned
        /// here, so code that reads them must handle null.
        /// </summary>
        public static double[,] BrainPoints = null;
        public static double[,] BrodmannPoints = null;
        public static DSHashtable<double[]> EEGSensorLocations = null;

        /// <summary>
        /// Tri-state cache for IsNeuroResearchMode: -1 means not yet computed, and any value of 0
        /// or more is returned directly on later calls.
        /// </summary>
        private static int isNeuroResearchMode = -1;

        #region GALRALIX specific - not sharable

        // NOTE: Find all channels with specified ch type
        public static IList<int> GetEEGChTypesByArea(int brain_area, int hemisphere, int ct, IList<int> al = null)
        {
            // Each block below adds one code when all three of its tests pass. Area 1, hemisphere
            // 1 and type 1 appear in every test, so each acts as a wildcard for its own parameter,
            // and (1, 1, 1) returns every code. Example: (8, 3, 2) checks the six area-8 codes 10,
            // 11, 63, 64, 97 and 117. Only 10 also has hemisphere 3 and type 2, so the result is
            // [10]. A value used by no block, such as area 9 with a non-wildcard hemisphere and
            // type, matches nothing.
            var area = brain_area;
            var hemi = hemisphere;
            // A caller-supplied list is appended to, not cleared. Its existing entries stay, no
            // duplicate check is made, and the same list object is returned when it ends up
            // non-empty.
            if (al == null)
                al = new DSArrayListInt();
            // Codes 1 through 9 share one rule: area 2, hemisphere 2, type 2. With (2, 1, 1), the
            // result is 1 to 9, then 66, 67, 68, 69, 95 and 115, in block order.
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(1);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(2);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(3);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(4);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(5);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(6);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(7);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(8);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(9);
            // 10 and 11 form an area-8, type-2 pair that differs only by hemisphere: 3 for code 10
            // and 4 for code 11.
            if (area == 1 || area == 8)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 2)
                        al.Add(10);
            if (area == 1 || area == 8)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 2)
                        al.Add(11);
            // Codes 12 to 19 are type 3 with hemisphere 3, and their areas run 3, 3, 4, 5, 6, 3,
            // 7, 7. Codes 27 to 34 further down repeat the same area sequence with hemisphere 4.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(12);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(13);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(14);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(15);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(16);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(17);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(18);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(19);
            // 20 breaks the hemisphere-3 run above it; it uses hemisphere 5, so (3, 3, 3) does not
            // return it but (3, 5, 3) does.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 3)
                        al.Add(20);
            // Codes 21 to 26 switch to type 5 and mix hemispheres 5 and 3, so a type-5 query with
            // hemisphere 3 returns 22, 23, 24 and 26 from this group.
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(21);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(22);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(23);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(24);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(25);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(26);
            // Codes 27 to 34 mirror 12 to 19 with hemisphere 4. For example, (5, 4, 3) picks 30
            // here, just as (5, 3, 3) picks 15 above.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(27);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(28);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(29);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(30);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(31);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(32);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(33);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(34);
            // 35 and 36 close the type-3 run with hemisphere 5, in areas 4 and 5.
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 3)
                        al.Add(35);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 3)
                        al.Add(36);
            // Codes 37 to 42 are type 5 again, with hemispheres 5, 4, 4, 4, 5 and 4 in that order.
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(37);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(38);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(39);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(40);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(41);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(42);
            // 63 and 64 are the area-8, type-3 pair for hemispheres 3 and 4; they sit between 42
            // and 66, and 43 to 62 are never added.
            if (area == 1 || area == 8)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 3)
                        al.Add(63);
            if (area == 1 || area == 8)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 3)
                        al.Add(64);
            // 66 is area 2 but type 5 with hemisphere 5, while 67, 68 and 69 are area 2, type 2,
            // with hemispheres 2, 3 and 4.
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(66);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(67);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 2)
                        al.Add(68);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 2)
                        al.Add(69);
            // The type-5 codes from 203 on are mostly hemisphere 3 (203 to 211) or hemisphere 4
            // (215 to 222), with 212 to 214 on hemisphere 5.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(203);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(204);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(205);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(206);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(207);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(208);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(209);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(210);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(211);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(212);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(213);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(214);
            // 243 is added right after 214, so the result follows block order, not numeric order.
            // Callers that need sorted codes must sort the list themselves.
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(243);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(215);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(216);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(217);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(218);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(219);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(220);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(221);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(222);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(223);
            // 224 is the only hemisphere-5 code between 215 and 240; everything else in this
            // stretch is hemisphere 3 or 4.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(224);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(226);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(227);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(228);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(229);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(230);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(231);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(232);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(233);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(234);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(235);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(236);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 5)
                        al.Add(237);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(238);
            if (area == 1 || area == 7)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(239);
            // 241 (hemisphere 5) and 242 (hemisphere 4) are the area-6, type-5 codes that close
            // this run.
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 5)
                        al.Add(241);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 5)
                        al.Add(242);
            // 65 and 70 are added after 242 and belong to area 4, type 2, with hemispheres 5 and
            // 2. So (4, 2, 2) returns only [70].
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 2)
                        al.Add(65);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 2)
                    if (ct == 1 || ct == 2)
                        al.Add(70);
            // Codes 81 to 97 are all type 4 with hemisphere 3, and their areas run 3, 3, 3, 4 (six
            // times), 5, 5, 6, 6, 6, 2, 3, 8.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(81);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(82);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(83);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(84);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(85);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(86);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(87);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(88);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(89);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(90);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(91);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(92);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(93);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(94);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(95);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(96);
            if (area == 1 || area == 8)
                if (hemi == 1 || hemi == 3)
                    if (ct == 1 || ct == 4)
                        al.Add(97);
            // 72 and 71 are the type-4 codes for hemisphere 5, in areas 3 and 6, and they are
            // added in that descending order.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 4)
                        al.Add(72);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 5)
                    if (ct == 1 || ct == 4)
                        al.Add(71);
            // Codes 101 to 117 repeat the area sequence of 81 to 97 with hemisphere 4, so each
            // code n from 81 to 97 has a hemisphere-4 twin at n + 20.
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(101);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(102);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(103);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(104);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(105);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(106);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(107);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(108);
            if (area == 1 || area == 4)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(109);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(110);
            if (area == 1 || area == 5)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(111);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(112);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(113);
            if (area == 1 || area == 6)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(114);
            if (area == 1 || area == 2)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(115);
            if (area == 1 || area == 3)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(116);
            if (area == 1 || area == 8)
                if (hemi == 1 || hemi == 4)
                    if (ct == 1 || ct == 4)
                        al.Add(117);

            // al was assigned before the blocks and is never null here, so the result is null
            // exactly when the list is empty. This includes an empty caller-supplied list that
            // gained no codes.
            if (al != null && al.Count > 0)
                return al;
            return null;
        }

        public static DTChannelList GetChannelListByChTypes(DTChannelList channel_list, IList<int> ch_type1_list)
        {
            // Only channels of the EEG category can match, whatever codes the list holds; ECG, MEG
            // and other channels are always left out.
            var cat = DTChCatType.EEG;
            // A null result from GetEEGChTypesByArea, when passed in as ch_type1_list, gives null
            // here as well.
            if (channel_list == null || ch_type1_list == null)
                return null;
            DTChannelList ret = null;
            // Channels are visited in list order, so the result keeps the input order. Null
            // entries are skipped.
            for (int i = 0; i < channel_list.Count; i++)
            {
                var ch = channel_list[i];
                if (ch != null)
                {
                    int found = 0;
                    // An empty ch_type1_list leaves found at 0 for every channel, so the method
                    // returns null.
                    for (int j = 0; j < ch_type1_list.Count; j++)
                    {
                        var ch_type1 = ch_type1_list[j];
                        if (ch.ch_cattype == cat)
                        {
                            // A code of 0 or less matches any EEG channel. For example, [0]
                            // selects every EEG channel, and [12, 13] selects EEG channels whose
                            // ch_type1 is 12 or 13.
                            if (ch_type1 <= 0 || ch.ch_type1 == ch_type1)
                                found++;
                        }
                    }
                    // found only needs to be above 0, so a code listed twice, or a wildcard plus
                    // an exact code, still adds the channel once.
                    if (found > 0)
                    {
                        // The result list is created from channel_list only at the first match, so
                        // a call with no matches returns null, not an empty list.
                        if (ret == null)
                            ret = DTChannelList.Create(channel_list, false);
                        ret.Add(ch);
                    }
                }
            }
            return ret;
        }

        public static double GetChDataScalings(int type, string ch_units, DTChCatType ch_cattype, int ch_type1 = 0)
        {
            // The normalized ch_type1 is not read again below; the returned factor depends only on
            // type, ch_units and ch_cattype.
            ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);
            // Type 3 and type 2 return the same factors for each category. Any other type, and any
            // category not tested below, falls through to the final return of 1.
            if (type == 3)
            {
                if (ch_cattype == DTChCatType.EEG)
                {
                    // Only the exact strings "mV" and "mv" give 1000. Any other unit string,
                    // including "MV" or null, gives 1. Example: (3, "mV", EEG) returns 1000, and
                    // (3, "uV", EEG) returns 1.
                    if (ch_units == "mV" || ch_units == "mv")
                        return 1000;
                    return 1;
                }

                if (ch_cattype == DTChCatType.ECG)
                {
                    return 1;
                }

                if (ch_cattype == DTChCatType.EMG)
                {
                    return 1;
                }

                // MEG channels get 1.0e12 whatever their unit string.
                if (ch_cattype == DTChCatType.MEG)
                {
                    return 1.0e12;
                }
            }

            if (type == 2)
            {
                if (ch_cattype == DTChCatType.EEG)
                {
                    if (ch_units == "mV" || ch_units == "mv")
                        return 1000;
                    return 1;
                }

                if (ch_cattype == DTChCatType.ECG)
                {
                    return 1;
                }

                if (ch_cattype == DTChCatType.EMG)
                {
                    return 1;
                }

                if (ch_cattype == DTChCatType.MEG)
                {
                    return 1.0e12;
                }
            }

            return 1;
        }

#endregion

        #region NeuroUnique

        public static int IsNeuroResearchMode()
        {
            // Once set, the cached value is returned without reading the property or the service
            // mode again, so later changes to either are not seen.
            if (isNeuroResearchMode >= 0)
                return isNeuroResearchMode;
            // The string property is the first source; it takes priority over the service-mode
            // check below. A null result is treated as empty by the ?? test.
            var s = MivoNexContext.G().GetPropString("REGKEY", "", "NeuroResearchMode", "");
            if ((s ?? "") != "")
            {
                // The value is converted with DSConvert.ToInt, with 0 as the second argument. If
                // the converted value is below 0, the cache stays below 0 and the next call reads
                // the property again.
                isNeuroResearchMode = DSConvert.ToInt(s, 0);
                return isNeuroResearchMode;
            }

            // Service mode is checked only when the property is null or empty; a result above 0
            // caches 1.
            if (DTUtilsStatic.IsServiceMode() > 0)
            {
                isNeuroResearchMode = 1;
                return isNeuroResearchMode;
            }

            // With no property value and no service mode, 0 is cached, so later calls return 0
            // directly.
            isNeuroResearchMode = 0;
            return 0;
        }

        #endregion
    }
}

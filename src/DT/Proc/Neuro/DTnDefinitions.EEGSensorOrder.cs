/*
 * Looks up two kinds of fixed per-channel data for EEG channel codes and converts a sensor point
 * from pixel to MRI coordinates. GetEEGSensorOrder and GetEEGSensorReferences each pass the code
 * through DTDefinitions.CheckChType1 with the EEG category, then walk a first-match if/else chain.
 * GetEEGSensorOrder returns a sort position under one of three orderings. GetEEGSensorReferences
 * returns a pair of codes. GetEEGSensorPixToMRIPoint chains two conversion helpers. No method
 * keeps state, so they can be called in any order.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.NLib1.BO;

using GALRALIX.Lib.Drawing;

namespace GALRALIX.DT.Proc.Neuro
{
    public static partial class DTnDefinitions
    {
        /// <summary>
        /// Builds all three ordering values for the channel code, then returns the one that
        /// eegChannelsOrder selects. For example, code 12 yields 23 for FrontBack_LeftRight, 21 for
        /// LeftRight_FrontBack and 21 for any other ordering. A code that matches no branch returns
        /// 0 whichever ordering is asked for. Callers are expected to sort channels ascending by
        /// this value. Values are not unique across blocks, so sorting a mix of blocks can produce
        /// ties.
        /// </summary>
        public static int GetEEGSensorOrder(
            int ch_type1,
            DTnEEGChannelsOrder eegChannelsOrder)
        {
            // The parameter is overwritten with what CheckChType1 returns for the EEG category.
            // Every branch below therefore compares against that returned value, not the caller's
            // raw code, so a code the check alters can land on a different branch.
            ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);

            // All three values start at 0, and a code with no branch keeps 0 in all of them. Such
            // channels sort ahead of codes 2 to 9, whose values start at 1. For example, codes 1,
            // 70, 97, 117, 120 and 136 have pairs in GetEEGSensorReferences but no branch here, so
            // they get 0.
            int OrderFrontBackLeftRight = 0;
            // Value returned when eegChannelsOrder is LeftRight_FrontBack.
            int OrderLeftRightFrontBack = 0;
            // Value returned for every eegChannelsOrder other than the two named orderings.
            int OrderNatus_EllaVik = 0;
            // Each code appears in only one branch, so reordering the branches does not change any
            // result. A new code needs all three values set, because any value left out stays 0
            // and sorts that channel first in that ordering.
            if (ch_type1 == 2)
            {//FP1
                // Codes 2 through 9 get the same value, 1 to 8, in all three orderings. They
                // therefore keep the same relative sequence and come right after any zero-valued
                // channels, whichever ordering is chosen.
                OrderFrontBackLeftRight = 1;
                OrderLeftRightFrontBack = 1;
                OrderNatus_EllaVik = 1;
            }
            else if (ch_type1 == 3)
            {//AF1
                OrderFrontBackLeftRight = 2;
                OrderLeftRightFrontBack = 2;
                OrderNatus_EllaVik = 2;
            }
            else if (ch_type1 == 4)
            {//FZ
                OrderFrontBackLeftRight = 3;
                OrderLeftRightFrontBack = 3;
                OrderNatus_EllaVik = 3;
            }
            else if (ch_type1 == 5)
            {//FC1
                OrderFrontBackLeftRight = 4;
                OrderLeftRightFrontBack = 4;
                OrderNatus_EllaVik = 4;
            }
            else if (ch_type1 == 6)
            {//C1
                OrderFrontBackLeftRight = 5;
                OrderLeftRightFrontBack = 5;
                OrderNatus_EllaVik = 5;
            }
            else if (ch_type1 == 7)
            {//CP1
                OrderFrontBackLeftRight = 6;
                OrderLeftRightFrontBack = 6;
                OrderNatus_EllaVik = 6;
            }
            else if (ch_type1 == 8)
            {//P1
                OrderFrontBackLeftRight = 7;
                OrderLeftRightFrontBack = 7;
                OrderNatus_EllaVik = 7;
            }
            else if (ch_type1 == 9)
            {//POZ
                OrderFrontBackLeftRight = 8;
                OrderLeftRightFrontBack = 8;
                OrderNatus_EllaVik = 8;
            }
            else if (ch_type1 == 12)
            {//F1
                // From here to code 114 the front-back values form a grid. The last digit is fixed
                // within a block: 3 for codes 12 to 16, 1 for 96 to 94, 5 for 66 to 41, 7 for 27
                // to 31 and 9 for 116 to 114. The tens rise by 10 per entry, so an ascending sort
                // interleaves the blocks row by row: 23 (code 12), 25 (code 25), 27 (code 27),
                // then 31 (96), 33 (81), 35 (72), 37 (101) and 39 (116).
                OrderFrontBackLeftRight = 23;//23
                // Within this block the left-right value does not follow branch order. Code 81
                // gets 41 while code 16 gets 29, so left-right sorting regroups these channels
                // differently from the chain.
                OrderLeftRightFrontBack = 21;//21
                // Third-ordering values here run 21 to 29 in branch order and continue 30 to 36 in
                // the next block. For that ordering the chain order and the sort order match
                // across both blocks.
                OrderNatus_EllaVik = 21;
            }
            else if (ch_type1 == 81)
            {//AFF1
                OrderFrontBackLeftRight = 33;//33
                OrderLeftRightFrontBack = 41;//41
                OrderNatus_EllaVik = 22;
            }
            else if (ch_type1 == 13)
            {//FT7
                OrderFrontBackLeftRight = 43;//43
                OrderLeftRightFrontBack = 42;//42
                OrderNatus_EllaVik = 23;
            }
            else if (ch_type1 == 23)
            {//FCC1
                OrderFrontBackLeftRight = 53;//53
                OrderLeftRightFrontBack = 43;//43
                OrderNatus_EllaVik = 24;
            }
            else if (ch_type1 == 14)
            {//T7
                OrderFrontBackLeftRight = 63;//63
                OrderLeftRightFrontBack = 44;//44
                OrderNatus_EllaVik = 25;
            }
            else if (ch_type1 == 22)
            {//C1P
                OrderFrontBackLeftRight = 73;//73
                OrderLeftRightFrontBack = 45;//45
                OrderNatus_EllaVik = 26;
            }
            else if (ch_type1 == 15)
            {//TP7
                OrderFrontBackLeftRight = 83;//83
                OrderLeftRightFrontBack = 46;//46
                OrderNatus_EllaVik = 27;
            }
            else if (ch_type1 == 92)
            {//P1H
                OrderFrontBackLeftRight = 93;//93
                OrderLeftRightFrontBack = 47;//47
                OrderNatus_EllaVik = 28;
            }
            else if (ch_type1 == 16)
            {//CZ
                OrderFrontBackLeftRight = 103;//103
                OrderLeftRightFrontBack = 29;//29
                OrderNatus_EllaVik = 29;
            }
            else if (ch_type1 == 96)
            {//1H
                // Code 96 opens the block whose front-back values end in 1 (31, 41, ..., 91). Its
                // left-right value 22 slots between codes 12 (21) and 17 (23).
                OrderFrontBackLeftRight = 31;//31 
                OrderLeftRightFrontBack = 22;//22
                OrderNatus_EllaVik = 30;
            }
            else if (ch_type1 == 17)
            {//F2
                OrderFrontBackLeftRight = 41;//41
                OrderLeftRightFrontBack = 23;//23
                OrderNatus_EllaVik = 31;
            }
            else if (ch_type1 == 26)
            {//F2
                OrderFrontBackLeftRight = 51;//51
                OrderLeftRightFrontBack = 24;//24
                OrderNatus_EllaVik = 32;
            }
            else if (ch_type1 == 18)
            {//F4
                OrderFrontBackLeftRight = 61;//61
                OrderLeftRightFrontBack = 25;//25
                OrderNatus_EllaVik = 33;
            }
            else if (ch_type1 == 24)
            {//FC2
                OrderFrontBackLeftRight = 71;//71
                OrderLeftRightFrontBack = 26;//26
                OrderNatus_EllaVik = 34;
            }
            else if (ch_type1 == 19)
            {//C2
                OrderFrontBackLeftRight = 81;//81
                OrderLeftRightFrontBack = 27;//27
                OrderNatus_EllaVik = 35;
            }
            else if (ch_type1 == 94)
            {//CPP2
                OrderFrontBackLeftRight = 91;//91
                OrderLeftRightFrontBack = 28;//28
                OrderNatus_EllaVik = 36;
            }
            else if (ch_type1 == 66)
            {//FPZ
                // The third-ordering value jumps from 36 to 40 here. Values 37 and 38 go to codes
                // 63 and 10 further down, so in that ordering those two channels sort between code
                // 94 (36) and code 66 (40). No code gets 39.
                OrderFrontBackLeftRight = 15;//15
                // Left-right values for this block run 60 to 69 in branch order, after the 20s and
                // 40s of the earlier blocks.
                OrderLeftRightFrontBack = 60;//60
                OrderNatus_EllaVik = 40;
            }
            else if (ch_type1 == 25)
            {//AF2
                OrderFrontBackLeftRight = 25;//25
                OrderLeftRightFrontBack = 61;//61
                OrderNatus_EllaVik = 41;
            }
            else if (ch_type1 == 72)
            {//F3
                OrderFrontBackLeftRight = 35;//35
                OrderLeftRightFrontBack = 62;//62
                OrderNatus_EllaVik = 42;
            }
            else if (ch_type1 == 20)
            {//F5
                OrderFrontBackLeftRight = 45;//45
                OrderLeftRightFrontBack = 63;//63
                OrderNatus_EllaVik = 43;
            }
            else if (ch_type1 == 21)
            {//F7
                OrderFrontBackLeftRight = 55;//55 
                OrderLeftRightFrontBack = 64;//64
                OrderNatus_EllaVik = 44;
            }
            else if (ch_type1 == 35)
            {//M1
                // Code 35 is the one entry in this block whose front-back and left-right values
                // are equal (65).
                OrderFrontBackLeftRight = 65;//65
                OrderLeftRightFrontBack = 65;//65
                OrderNatus_EllaVik = 45;
            }
            else if (ch_type1 == 37)
            {//T8
                OrderFrontBackLeftRight = 75;//75
                OrderLeftRightFrontBack = 66;//66
                OrderNatus_EllaVik = 46;
            }
            else if (ch_type1 == 36)
            {//FT8
                OrderFrontBackLeftRight = 85;//85
                OrderLeftRightFrontBack = 67;//67
                OrderNatus_EllaVik = 47;
            }
            else if (ch_type1 == 71)
            {//FCC2
                OrderFrontBackLeftRight = 95;//95
                OrderLeftRightFrontBack = 68;//68
                OrderNatus_EllaVik = 48;
            }
            else if (ch_type1 == 41)
            {//M2
                OrderFrontBackLeftRight = 105;//105
                OrderLeftRightFrontBack = 69;//69
                OrderNatus_EllaVik = 49;
            }
            else if (ch_type1 == 27)
            {//POZ2
                // Third-ordering values restart at 61 here, skipping 50 to 60. This block
                // therefore follows the 40 to 49 block in that ordering with a gap that no branch
                // fills.
                OrderFrontBackLeftRight = 27;//27
                OrderLeftRightFrontBack = 101;//101
                OrderNatus_EllaVik = 61;
            }
            else if (ch_type1 == 101)
            {//P2
                OrderFrontBackLeftRight = 37;//37
                OrderLeftRightFrontBack = 81;//81
                OrderNatus_EllaVik = 62;
            }
            else if (ch_type1 == 28)
            {//CPZ
                OrderFrontBackLeftRight = 47;//47
                OrderLeftRightFrontBack = 82;//82
                OrderNatus_EllaVik = 63;
            }
            else if (ch_type1 == 39)
            {//CP3
                OrderFrontBackLeftRight = 57;//57
                OrderLeftRightFrontBack = 83;//83
                OrderNatus_EllaVik = 64;
            }
            else if (ch_type1 == 29)
            {//P3
                OrderFrontBackLeftRight = 67;//67
                OrderLeftRightFrontBack = 84;//84
                OrderNatus_EllaVik = 65;
            }
            else if (ch_type1 == 38)
            {//P5
                OrderFrontBackLeftRight = 77;//77
                OrderLeftRightFrontBack = 85;//85
                OrderNatus_EllaVik = 66;
            }
            else if (ch_type1 == 30)
            {//P7
                OrderFrontBackLeftRight = 87;//87
                OrderLeftRightFrontBack = 86;//86
                OrderNatus_EllaVik = 67;
            }
            else if (ch_type1 == 113)
            {//PPO1H
                OrderFrontBackLeftRight = 97;//97
                OrderLeftRightFrontBack = 87;//87
                OrderNatus_EllaVik = 68;
            }
            else if (ch_type1 == 31)
            {//PZ
                OrderFrontBackLeftRight = 107;//107
                // Code 31's left-right value 109 is above this block's other values, which top out
                // at 87. It is also above the next block's 102 to 108, so in left-right order it
                // lands after both blocks.
                OrderLeftRightFrontBack = 109;//109
                OrderNatus_EllaVik = 69;
            }
            else if (ch_type1 == 116)
            {//2H
                OrderFrontBackLeftRight = 39;//39
                OrderLeftRightFrontBack = 102;//102
                OrderNatus_EllaVik = 71;
            }
            else if (ch_type1 == 32)
            {//P4
                OrderFrontBackLeftRight = 49;//49
                OrderLeftRightFrontBack = 103;//103
                OrderNatus_EllaVik = 72;
            }
            else if (ch_type1 == 42)
            {//P6
                OrderFrontBackLeftRight = 59;//59
                OrderLeftRightFrontBack = 104;//104
                OrderNatus_EllaVik = 73;
            }
            else if (ch_type1 == 33)
            {//P8
                OrderFrontBackLeftRight = 69;//69
                OrderLeftRightFrontBack = 105;//105
                OrderNatus_EllaVik = 74;
            }
            else if (ch_type1 == 40)
            {//C4
                OrderFrontBackLeftRight = 79;//79
                OrderLeftRightFrontBack = 106;//106
                OrderNatus_EllaVik = 75;
            }
            else if (ch_type1 == 34)
            {//T4
                OrderFrontBackLeftRight = 89;//89
                OrderLeftRightFrontBack = 107;//107
                OrderNatus_EllaVik = 76;
            }
            else if (ch_type1 == 114)
            {//FCC6
                OrderFrontBackLeftRight = 99;//99
                OrderLeftRightFrontBack = 108;//108
                // Code 114's third-ordering value 77 is also assigned to code 64 below, so those
                // two tie in that ordering. How tied channels are arranged is left to the caller's
                // sort.
                OrderNatus_EllaVik = 77;
            }
            else if (ch_type1 == 10)
            {//A1
                // Codes 10 and 11 get front-back 121 and 122, above every grid value (the highest
                // is 107). In the third ordering, 38 and 78 place them inside the electrode blocks
                // instead of after them.
                OrderFrontBackLeftRight = 121;//121
                OrderLeftRightFrontBack = 121;//121
                OrderNatus_EllaVik = 38;
            }
            else if (ch_type1 == 11)
            {//A2
                OrderFrontBackLeftRight = 122;//122
                OrderLeftRightFrontBack = 126;//126
                OrderNatus_EllaVik = 78;
            }
            else if (ch_type1 == 63)
            {//EKG1
                // Code 63's left-right value 222 is the highest any branch assigns, so this
                // channel sorts last in that ordering. Its front-back value 123 keeps it in the
                // run of 120s.
                OrderFrontBackLeftRight = 123;//123
                OrderLeftRightFrontBack = 222;//222
                OrderNatus_EllaVik = 37;
            }
            else if (ch_type1 == 64)
            {//EKG+ 
                OrderFrontBackLeftRight = 124;//124
                OrderLeftRightFrontBack = 127;//127
                OrderNatus_EllaVik = 77;
            }
            else if (ch_type1 == 65)
            {//For100%Fiting 
                // Codes 65 and 67 hold 201 and 202 in all three orderings. Codes 68 and 69 hold
                // 203 and 204 in front-back and third ordering, so they sort after every electrode
                // there. In left-right order, 68 and 69 drop to 124 and 129 among the 120s of
                // codes 10, 11, 64, 95 and 115.
                OrderFrontBackLeftRight = 201;//201
                OrderLeftRightFrontBack = 201;//201
                OrderNatus_EllaVik = 201;
            }
            else if (ch_type1 == 67)
            {//Dummy-EEG01
                OrderFrontBackLeftRight = 202;//202
                OrderLeftRightFrontBack = 202;//202
                OrderNatus_EllaVik = 202;
            }
            else if (ch_type1 == 68)
            {//EMG Right
                OrderFrontBackLeftRight = 203;//203
                OrderLeftRightFrontBack = 124;//124
                OrderNatus_EllaVik = 203;
            }
            else if (ch_type1 == 69)
            {//EMG Left
                OrderFrontBackLeftRight = 204;//204
                OrderLeftRightFrontBack = 129;//129
                OrderNatus_EllaVik = 204;
            }  
            else if (ch_type1 == 203)
            {//AF7
                // For codes 203 to 210 the front-back and left-right values are the same two
                // digits swapped. For example, 204 gives 21 and 12, 209 gives 32 and 23, and 208
                // gives 22 for both, so one ordering reads this block by columns and the other by
                // rows. Third-ordering values 21 to 24 then 11 to 14 put codes 207 to 210 ahead of
                // 203 to 206.
                OrderFrontBackLeftRight = 11;//11
                OrderLeftRightFrontBack = 11;//11
                // These numbers reuse values from the earlier blocks. For example, code 203's
                // third-ordering 21 equals code 12's, and code 212's front-back 23 equals code
                // 12's, so sorting codes from both families together yields ties.
                OrderNatus_EllaVik = 21;
            }
            else if (ch_type1 == 204)
            {//FT7
                OrderFrontBackLeftRight = 21;//21
                OrderLeftRightFrontBack = 12;//12
                OrderNatus_EllaVik = 22;
            }
            else if (ch_type1 == 205)
            {//TP7
                OrderFrontBackLeftRight = 31;//31
                OrderLeftRightFrontBack = 13;//13
                OrderNatus_EllaVik = 23;
            }
            else if (ch_type1 == 206)
            {//PO7
                OrderFrontBackLeftRight = 41;//41
                OrderLeftRightFrontBack = 14;//14
                OrderNatus_EllaVik = 24;
            }
            else if (ch_type1 == 207)
            {//AF3
                OrderFrontBackLeftRight = 12;//12
                OrderLeftRightFrontBack = 21;//21
                OrderNatus_EllaVik = 11;
            }
            else if (ch_type1 == 208)
            {//F1
                OrderFrontBackLeftRight = 22;//22
                OrderLeftRightFrontBack = 22;//22
                OrderNatus_EllaVik = 12;
            }
            else if (ch_type1 == 209)
            {//FC3
                OrderFrontBackLeftRight = 32;//32
                OrderLeftRightFrontBack = 23;//23
                OrderNatus_EllaVik = 13;
            }
            else if (ch_type1 == 210)
            {//C3
                OrderFrontBackLeftRight = 42;//42
                OrderLeftRightFrontBack = 24;//24
                OrderNatus_EllaVik = 14;
            }
            else if (ch_type1 == 211)
            {//F5
                OrderFrontBackLeftRight = 13;//13
                OrderLeftRightFrontBack = 31;//31
                // For codes 211 to 222 and 243, the third-ordering value equals the left-right
                // value in every branch. Choosing either ordering gives the same sequence for
                // these codes.
                OrderNatus_EllaVik = 31;
            }
            else if (ch_type1 == 212)
            {//F3
                OrderFrontBackLeftRight = 23;//23
                OrderLeftRightFrontBack = 32;//32
                OrderNatus_EllaVik = 32;
            }
            else if (ch_type1 == 213)
            {//FC5
                OrderFrontBackLeftRight = 33;//33
                OrderLeftRightFrontBack = 33;//33
                OrderNatus_EllaVik = 33;
            }
            else if (ch_type1 == 214)
            {//FT9
                OrderFrontBackLeftRight = 43;//43
                OrderLeftRightFrontBack = 34;//34
                OrderNatus_EllaVik = 34;
            }
            else if (ch_type1 == 243)
            {
                // Code 243's values (44, 35, 35) follow code 214's (43, 34, 34) by one in each
                // ordering. It sorts as the next entry of that run, even though its branch sits
                // here and its number is far from 214.
                OrderFrontBackLeftRight = 44;//44
                OrderLeftRightFrontBack = 35;//35
                OrderNatus_EllaVik = 35;
            }
            else if (ch_type1 == 215)
            {//F6
                OrderFrontBackLeftRight = 15;//15
                OrderLeftRightFrontBack = 41;//41
                OrderNatus_EllaVik = 41;
            }
            else if (ch_type1 == 216)
            {//FC6
                OrderFrontBackLeftRight = 25;//25
                OrderLeftRightFrontBack = 42;//42
                OrderNatus_EllaVik = 42;
            }
            else if (ch_type1 == 217)
            {//FT8
                OrderFrontBackLeftRight = 35;//35
                OrderLeftRightFrontBack = 43;//43
                OrderNatus_EllaVik = 43;
            }
            else if (ch_type1 == 218)
            {//T10
                OrderFrontBackLeftRight = 45;//45
                OrderLeftRightFrontBack = 44;//44
                OrderNatus_EllaVik = 44;
            }
            else if (ch_type1 == 219)
            {//CZ
                OrderFrontBackLeftRight = 16;//16
                OrderLeftRightFrontBack = 51;//51
                OrderNatus_EllaVik = 51;
            }
            else if (ch_type1 == 220)
            {//CP4
                OrderFrontBackLeftRight = 26;//26
                OrderLeftRightFrontBack = 52;//52
                OrderNatus_EllaVik = 52;
            }
            else if (ch_type1 == 221)
            {//TP8
                OrderFrontBackLeftRight = 36;//36
                OrderLeftRightFrontBack = 53;//53
                OrderNatus_EllaVik = 53;
            }
            else if (ch_type1 == 222)
            {//T10
                OrderFrontBackLeftRight = 46;//46
                OrderLeftRightFrontBack = 54;//54
                OrderNatus_EllaVik = 54;
            }
            else if (ch_type1 == 223)
            {//AF3
                // For codes 223 to 242 the third-ordering value equals the front-back value in
                // every branch. Code 225 has no branch, so it returns 0.
                OrderFrontBackLeftRight = 11;//11
                OrderLeftRightFrontBack = 21;//21
                OrderNatus_EllaVik = 11;
            }
            else if (ch_type1 == 224)
            {//F3
                OrderFrontBackLeftRight = 12;//12
                OrderLeftRightFrontBack = 31;//31
                OrderNatus_EllaVik = 12;
            }
            else if (ch_type1 == 226)
            {//FC3
                OrderFrontBackLeftRight = 13;//13
                OrderLeftRightFrontBack = 41;//41
                OrderNatus_EllaVik = 13;
            }
            else if (ch_type1 == 227)
            {//F1
                OrderFrontBackLeftRight = 21;//21
                OrderLeftRightFrontBack = 22;//22
                OrderNatus_EllaVik = 21;
            }
            else if (ch_type1 == 228)
            {//F2
                OrderFrontBackLeftRight = 22;//22
                OrderLeftRightFrontBack = 32;//32
                OrderNatus_EllaVik = 22;
            }
            else if (ch_type1 == 229)
            {//FC4
                OrderFrontBackLeftRight = 23;//23
                OrderLeftRightFrontBack = 42;//42
                OrderNatus_EllaVik = 23;
            }
            else if (ch_type1 == 230)
            {//FP1
                OrderFrontBackLeftRight = 31;//31
                // Code 230's left-right value 11 is the lowest in this run, so it leads the
                // left-right ordering while sitting mid-run (31) in the other two.
                OrderLeftRightFrontBack = 11;//11
                OrderNatus_EllaVik = 31;
            }
            else if (ch_type1 == 231)
            {//AF4
                OrderFrontBackLeftRight = 32;//32
                OrderLeftRightFrontBack = 23;//23
                OrderNatus_EllaVik = 32;
            }
            else if (ch_type1 == 232)
            {//FC1
                OrderFrontBackLeftRight = 33;//33
                OrderLeftRightFrontBack = 33;//33
                OrderNatus_EllaVik = 33;
            }
            else if (ch_type1 == 233)
            {//FC2
                OrderFrontBackLeftRight = 34;//34
                OrderLeftRightFrontBack = 43;//43
                OrderNatus_EllaVik = 34;
            }
            else if (ch_type1 == 234)
            {//FC6
                OrderFrontBackLeftRight = 35;//35
                OrderLeftRightFrontBack = 53;//53
                OrderNatus_EllaVik = 35;
            }
            else if (ch_type1 == 235)
            {//FT10
                OrderFrontBackLeftRight = 36;//36
                OrderLeftRightFrontBack = 61;//61
                OrderNatus_EllaVik = 36;
            }
            else if (ch_type1 == 236)
            {//F5
                OrderFrontBackLeftRight = 41;//41
                OrderLeftRightFrontBack = 24;//24
                OrderNatus_EllaVik = 41;
            }
            else if (ch_type1 == 237)
            {//F6
                OrderFrontBackLeftRight = 42;//42
                OrderLeftRightFrontBack = 34;//34
                OrderNatus_EllaVik = 42;
            }
            else if (ch_type1 == 238)
            {//F7
                OrderFrontBackLeftRight = 43;//43
                OrderLeftRightFrontBack = 44;//44
                OrderNatus_EllaVik = 43;
            }
            else if (ch_type1 == 239)
            {//F8
                OrderFrontBackLeftRight = 44;//44
                OrderLeftRightFrontBack = 55;//55
                OrderNatus_EllaVik = 44;
            }
            else if (ch_type1 == 240)
            {//F7
                OrderFrontBackLeftRight = 51;//51
                OrderLeftRightFrontBack = 25;//25
                OrderNatus_EllaVik = 51;
            }
            else if (ch_type1 == 241)
            {//FC8
                OrderFrontBackLeftRight = 52;//52
                OrderLeftRightFrontBack = 35;//35
                OrderNatus_EllaVik = 52;
            }
            else if (ch_type1 == 242)
            {//FC6
                OrderFrontBackLeftRight = 53;//53
                OrderLeftRightFrontBack = 45;//45
                OrderNatus_EllaVik = 53;
            }
            else if (ch_type1 == 83)
            {//PO1
                // For codes 82 to 115 the third-ordering values lie between 91 and 127. These are
                // above every electrode value in the earlier blocks (at most 78), so in that
                // ordering these channels follow the grid blocks and codes 10 and 11 but precede
                // codes 65 to 69. Most front-back values here are even (42 to 98), so they fall
                // between the odd values of the grid blocks.
                OrderFrontBackLeftRight = 42;//42
                // Left-right values here come in runs that share a tens digit. Codes 83 to 93
                // (odd) get 31 to 36, codes 82 to 90 (even) get 51 to 55, codes 102 to 110 (even)
                // get 71 to 75, and codes 103 to 112 get 91 to 96.
                OrderLeftRightFrontBack = 31;//31
                OrderNatus_EllaVik = 101;
            }
            else if (ch_type1 == 82)
            {//O1
                OrderFrontBackLeftRight = 44;//44
                OrderLeftRightFrontBack = 51;//51
                OrderNatus_EllaVik = 91;
            }
            else if (ch_type1 == 102)
            {//OZ
                OrderFrontBackLeftRight = 46;//46
                OrderLeftRightFrontBack = 71;//71
                OrderNatus_EllaVik = 111;
            }
            else if (ch_type1 == 103)
            {//O2
                OrderFrontBackLeftRight = 48;//48
                OrderLeftRightFrontBack = 91;//91
                OrderNatus_EllaVik = 121;
            }
            else if (ch_type1 == 85)
            {//PO2
                OrderFrontBackLeftRight = 52;//52
                OrderLeftRightFrontBack = 32;//32
                OrderNatus_EllaVik = 102;
            }
            else if (ch_type1 == 84)
            {//P07
                OrderFrontBackLeftRight = 54;//54
                OrderLeftRightFrontBack = 52;//52
                OrderNatus_EllaVik = 92;
            }
            else if (ch_type1 == 104)
            {//OI2
                OrderFrontBackLeftRight = 56;//56
                OrderLeftRightFrontBack = 72;//72
                OrderNatus_EllaVik = 112;
            }
            else if (ch_type1 == 105)
            {//OI2
                OrderFrontBackLeftRight = 58;//58
                OrderLeftRightFrontBack = 92;//92
                OrderNatus_EllaVik = 122;
            }
            else if (ch_type1 == 87)
            {//P03
                OrderFrontBackLeftRight = 62;//62
                OrderLeftRightFrontBack = 33;//33
                OrderNatus_EllaVik = 103;
            }
            else if (ch_type1 == 86)
            {//CB1
                OrderFrontBackLeftRight = 64;//64
                OrderLeftRightFrontBack = 53;//53
                OrderNatus_EllaVik = 93;
            }
            else if (ch_type1 == 106)
            {//CB3
                OrderFrontBackLeftRight = 66;//66
                OrderLeftRightFrontBack = 73;//73
                OrderNatus_EllaVik = 113;
            }
            else if (ch_type1 == 107)
            {//CB4
                OrderFrontBackLeftRight = 68;//68
                OrderLeftRightFrontBack = 93;//93
                OrderNatus_EllaVik = 123;
            }
            else if (ch_type1 == 89)
            {//P06
                OrderFrontBackLeftRight = 72;//72
                OrderLeftRightFrontBack = 34;//34
                OrderNatus_EllaVik = 104;
            }
            else if (ch_type1 == 88)
            {//P08
                OrderFrontBackLeftRight = 74;//74
                OrderLeftRightFrontBack = 54;//54
                OrderNatus_EllaVik = 94;
            }
            else if (ch_type1 == 108)
            {//FT42
                OrderFrontBackLeftRight = 76;//76
                OrderLeftRightFrontBack = 74;//74
                OrderNatus_EllaVik = 114;
            }
            else if (ch_type1 == 109)
            {//FT44
                OrderFrontBackLeftRight = 78;//78
                OrderLeftRightFrontBack = 94;//94
                OrderNatus_EllaVik = 124;
            }
            else if (ch_type1 == 91)
            {//P05
                OrderFrontBackLeftRight = 82;//82
                OrderLeftRightFrontBack = 35;//35
                OrderNatus_EllaVik = 105;
            }
            else if (ch_type1 == 90)
            {//P07
                OrderFrontBackLeftRight = 84;//84
                OrderLeftRightFrontBack = 55;//55
                OrderNatus_EllaVik = 95;
            }
            else if (ch_type1 == 110)
            {//FT41
                OrderFrontBackLeftRight = 86;//86
                OrderLeftRightFrontBack = 75;//75
                OrderNatus_EllaVik = 115;
            }
            else if (ch_type1 == 111)
            {//FT43
                OrderFrontBackLeftRight = 88;//88
                OrderLeftRightFrontBack = 95;//95
                OrderNatus_EllaVik = 125;
            }
            else if (ch_type1 == 95)
            {//FT45
                // Code 95 breaks from its neighbours' pattern. Its front-back value 125 continues
                // the run 121 to 124 of codes 10, 11, 63 and 64, and code 115 below extends that
                // run to 126.
                OrderFrontBackLeftRight = 125;//125
                OrderLeftRightFrontBack = 123;//123
                OrderNatus_EllaVik = 107;
            }
            else if (ch_type1 == 93)
            {//CB2
                OrderFrontBackLeftRight = 92;//92
                OrderLeftRightFrontBack = 36;//36
                OrderNatus_EllaVik = 106;
            }
            else if (ch_type1 == 112)
            {//FT46
                OrderFrontBackLeftRight = 98;//98
                OrderLeftRightFrontBack = 96;//96
                OrderNatus_EllaVik = 126;
            }
            else if (ch_type1 == 115)
            {//FT40
                OrderFrontBackLeftRight = 126;//126
                OrderLeftRightFrontBack = 128;//128
                OrderNatus_EllaVik = 127;
            }


            // Each of the three branches below replaces the -1. The returned value therefore
            // always comes from the locals above, and an unmatched code shows up as 0, not -1.
            int retValue = -1;
            // Only the two named orderings are tested explicitly. For example, code 209 returns 32
            // for FrontBack_LeftRight and 23 for LeftRight_FrontBack.
            if (eegChannelsOrder == DTnEEGChannelsOrder.FrontBack_LeftRight)
            {
                retValue = OrderFrontBackLeftRight;
            }
            else if (eegChannelsOrder == DTnEEGChannelsOrder.LeftRight_FrontBack)
            {
                retValue = OrderLeftRightFrontBack;
            }
            else
            {
                // Any other value reaches this branch, including an integer cast to
                // DTnEEGChannelsOrder that names no member. For code 209 it returns 13.
                retValue = OrderNatus_EllaVik;
            }

            return retValue;
        }

        /// <summary>
        /// Converts a sensor point given in pixels into MRI coordinates in two steps through
        /// pixel-to-meters and meters-to-MRI helpers. brain_mri_model_code is passed through
        /// unchanged and is null when the caller omits it.
        /// </summary>
        public static DSPointValue GetEEGSensorPixToMRIPoint(
            DSPointValue point,
            string brain_mri_model_code = null)
        {
            // A null point returns null at once, and neither conversion helper is called.
            if (point == null) return null;

            // This step must run first because the MRI conversion takes the meters point as its
            // input, not the original pixel point.
            var headMetersPoint = GetEEGSensorPixToMetersPoint(point);

            // The model code reaches the helper exactly as the caller gave it. Any choice of
            // default model for a null code is made inside GetHeadMetersToMRIPoint.
            var headMriPoint = GetHeadMetersToMRIPoint(headMetersPoint, brain_mri_model_code);

            // The result is whatever the MRI conversion returns, with no further checks applied
            // here.
            return headMriPoint;
        }

        /// <summary>
        /// Returns a fixed pair of codes for an EEG channel code. Most codes, including 1 to 42,
        /// 63, 64, 66 and 71 to 136 where listed, get (1258, 0). Codes 203 to 222 and 243 get
        /// individual pairs in 1193 to 1217, such as 204 giving (1198, 18). Code 65 gets (70, 0).
        /// Codes 67 to 70 get (0, 0), which is also the fallback for any unlisted code, so a caller
        /// cannot tell them apart. Codes 223 to 242 have order values in GetEEGSensorOrder but no
        /// branch here, so they fall through to (0, 0).
        /// </summary>
        public static (int ChType1, int ColType1) GetEEGSensorReferences(int ch_type1)
        {
            // Applies the same CheckChType1 call with the EEG category that GetEEGSensorOrder
            // makes, so the matching below uses the returned code. Each code appears in only one
            // branch, so branch order does not affect the result.
            ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);

            //EEG
            if (ch_type1 == 1) return (1258, 0);
            else if (ch_type1 == 2) return (1258, 0);
            else if (ch_type1 == 3) return (1258, 0);
            else if (ch_type1 == 4) return (1258, 0);
            else if (ch_type1 == 5) return (1258, 0);
            else if (ch_type1 == 6) return (1258, 0);
            else if (ch_type1 == 7) return (1258, 0);
            else if (ch_type1 == 8) return (1258, 0);
            else if (ch_type1 == 9) return (1258, 0);
            else if (ch_type1 == 10) return (1258, 0);
            else if (ch_type1 == 11) return (1258, 0);
            else if (ch_type1 == 12) return (1258, 0);
            else if (ch_type1 == 13) return (1258, 0);
            else if (ch_type1 == 14) return (1258, 0);
            else if (ch_type1 == 15) return (1258, 0);
            else if (ch_type1 == 16) return (1258, 0);
            else if (ch_type1 == 17) return (1258, 0);
            else if (ch_type1 == 18) return (1258, 0);
            else if (ch_type1 == 19) return (1258, 0);
            else if (ch_type1 == 20) return (1258, 0);
            else if (ch_type1 == 21) return (1258, 0);
            else if (ch_type1 == 22) return (1258, 0);
            else if (ch_type1 == 23) return (1258, 0);
            else if (ch_type1 == 24) return (1258, 0);
            else if (ch_type1 == 25) return (1258, 0);
            else if (ch_type1 == 26) return (1258, 0);
            else if (ch_type1 == 27) return (1258, 0);
            else if (ch_type1 == 28) return (1258, 0);
            else if (ch_type1 == 29) return (1258, 0);
            else if (ch_type1 == 30) return (1258, 0);
            else if (ch_type1 == 31) return (1258, 0);
            else if (ch_type1 == 32) return (1258, 0);
            else if (ch_type1 == 33) return (1258, 0);
            else if (ch_type1 == 34) return (1258, 0);
            else if (ch_type1 == 35) return (1258, 0);
            else if (ch_type1 == 36) return (1258, 0);
            else if (ch_type1 == 37) return (1258, 0);
            else if (ch_type1 == 38) return (1258, 0);
            else if (ch_type1 == 39) return (1258, 0);
            else if (ch_type1 == 40) return (1258, 0);
            else if (ch_type1 == 41) return (1258, 0);
            else if (ch_type1 == 42) return (1258, 0);
            else if (ch_type1 == 203) return (1193, 17);
            else if (ch_type1 == 204) return (1198, 18);
            else if (ch_type1 == 205) return (1199, 19);
            else if (ch_type1 == 206) return (1200, 16);
            else if (ch_type1 == 207) return (1193, 13);
            else if (ch_type1 == 208) return (1194, 14);
            else if (ch_type1 == 209) return (1195, 15);
            else if (ch_type1 == 210) return (1196, 16);
            else if (ch_type1 == 211) return (1193, 20);
            else if (ch_type1 == 212) return (1201, 35);
            else if (ch_type1 == 213) return (1216, 36);
            else if (ch_type1 == 214) return (1217, 16);
            else if (ch_type1 == 243) return (1217, 31);
            else if (ch_type1 == 215) return (1208, 28);
            else if (ch_type1 == 216) return (1209, 29);
            else if (ch_type1 == 217) return (1210, 30);
            else if (ch_type1 == 218) return (1211, 31);
            else if (ch_type1 == 219) return (1208, 32);
            else if (ch_type1 == 220) return (1213, 33);
            else if (ch_type1 == 221) return (1214, 34);
            else if (ch_type1 == 222) return (1215, 31);
            //Eletrodos especiais
            else if (ch_type1 == 63) return (1258, 0);
            else if (ch_type1 == 64) return (1258, 0);
            else if (ch_type1 == 66) return (1258, 0);
            else if (ch_type1 == 67) return (0, 0);
            else if (ch_type1 == 68) return (0, 0);
            else if (ch_type1 == 69) return (0, 0);
            else if (ch_type1 == 65) return (70, 0);
            else if (ch_type1 == 70) return (0, 0);
            //SourceEEG Expanded
            else if (ch_type1 == 81) return (1258, 0);
            else if (ch_type1 == 82) return (1258, 0);
            else if (ch_type1 == 83) return (1258, 0);
            else if (ch_type1 == 84) return (1258, 0);
            else if (ch_type1 == 85) return (1258, 0);
            else if (ch_type1 == 86) return (1258, 0);
            else if (ch_type1 == 87) return (1258, 0);
            else if (ch_type1 == 88) return (1258, 0);
            else if (ch_type1 == 89) return (1258, 0);
            else if (ch_type1 == 90) return (1258, 0);
            else if (ch_type1 == 91) return (1258, 0);
            else if (ch_type1 == 92) return (1258, 0);
            else if (ch_type1 == 93) return (1258, 0);
            else if (ch_type1 == 94) return (1258, 0);
            else if (ch_type1 == 95) return (1258, 0);
            else if (ch_type1 == 96) return (1258, 0);
            else if (ch_type1 == 97) return (1258, 0);
            else if (ch_type1 == 72) return (1258, 0);
            else if (ch_type1 == 71) return (1258, 0);
            else if (ch_type1 == 101) return (1258, 0);
            else if (ch_type1 == 102) return (1258, 0);
            else if (ch_type1 == 103) return (1258, 0);
            else if (ch_type1 == 104) return (1258, 0);
            else if (ch_type1 == 105) return (1258, 0);
            else if (ch_type1 == 106) return (1258, 0);
            else if (ch_type1 == 107) return (1258, 0);
            else if (ch_type1 == 108) return (1258, 0);
            else if (ch_type1 == 109) return (1258, 0);
            else if (ch_type1 == 110) return (1258, 0);
            else if (ch_type1 == 111) return (1258, 0);
            else if (ch_type1 == 112) return (1258, 0);
            else if (ch_type1 == 113) return (1258, 0);
            else if (ch_type1 == 114) return (1258, 0);
            else if (ch_type1 == 115) return (1258, 0);
            else if (ch_type1 == 116) return (1258, 0);
            else if (ch_type1 == 117) return (1258, 0);
            else if (ch_type1 == 120) return (1258, 0);
            else if (ch_type1 == 136) return (1258, 0);
            else
                return (0, 0);
        }
    }
}

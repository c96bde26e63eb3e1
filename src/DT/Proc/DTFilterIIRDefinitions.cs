/*
 * Turns a filter kind code (1 high-pass, 2 low-pass, 3 notch, 4 band-pass, 5 band-stop, as the
 * branch comments label them), a sampling rate, an edge frequency and an order into IIR
 * coefficient arrays. GetFilterIIRDefinitions first tries hand-written rows keyed by exact
 * frequency pairs. For order 4 it then looks up two packed sections by the ratio fc in
 * GetFilterIIRCeff, and otherwise asks DSFiltersDesigner to design the filter. Every packed array,
 * from the ratio table or the designer, is split by ConvertCeffs into its leading values and a
 * second array behind a zero slot. Four arrays come back: the first section in cA and cB and, on
 * the fourth-order path, a second section in c_Low_A and c_Low_B; no state is kept between calls.
 */
using GALRALIX.DT.Proc.Maths;

namespace GALRALIX.DT.Proc
{
    /// <summary>
    /// Class contains function to return IIR(Infinite Impulse Response) filter definitions based on
    /// filter type(LP,HP,BP,Notch), sampling frequency, edge frequency and filter order
    /// </summary>
    public static class DTFilterIIRDefinitions
    {
        /// <summary>
        /// Function return filter definations in two arrays
        /// cA- at numerator, cB - at denumerator 
        /// </summary>
        /// <param name="filter_type"></param>
        /// <param name="sample_frequency"></param>
        /// <param name="filter_frequency"></param>
        /// <param name="filter_frequency2"></param>
        /// <param name="filter_order"></param>
        /// <returns></returns>
        public static (double[] cA, double[] cB, double[] c_Low_A,double[] c_Low_B
                      ) GetFilterIIRDefinitions(int filter_type, double sample_frequency, double filter_frequency, double filter_frequency2 = 0, int filter_order = 0)
        {
            // cA - at numerator, cB - at denumerator 
            double[] cA = null;
            // All four outputs start null. Each design stage below runs only while cA or cB is
            // still null, so the first stage that fills both decides the result. A null cA or cB
            // in the returned tuple is how the method reports that it produced no filter; nothing
            // is thrown for an unsupported request.
            double[] cB = null;
            // c_Low_A and c_Low_B carry a second section and are assigned only by the filter_order
            // == 4 path. Every table row and the other design paths leave them null, so a caller
            // that always cascades both sections must check them for null first.
            double[] c_Low_A = null;
            double[] c_Low_B = null;
            // fc is the edge as a fraction of the sampling rate; for example 10 / 250 = 0.04. It
            // is the key GetFilterIIRCeff compares with ==. IEEE division rounds to the nearest
            // double, so an exact ratio such as 10 / 250 lands on the same double as the literal
            // 0.04 in that table. Only filter_frequency enters fc; filter_frequency2 plays no part
            // in this guard or in the lookup.
            double fc = filter_frequency / sample_frequency;
            // Ratios above 0.45 return four nulls before any table or design step. For example 100
            // Hz at 200 Hz gives 0.5 and is refused, while 45 Hz at 100 Hz gives exactly 0.45 and
            // passes, matching the highest ratio in GetFilterIIRCeff. A sample_frequency of 0 with
            // a positive edge gives positive infinity and is refused as well; a negative or NaN
            // ratio is not caught here, because those comparisons are false.
            if (fc > 0.45)
            {
                // The early return skips every table and designer, so the c_Low arrays are null
                // here too.
                return (null, null, null, null);
            }
            // The three table blocks test different filter_type values, so at most one of them
            // runs. Each matches frequencies with exact double equality, so an edge of 59.9 or
            // 60.0001 falls through to the design paths.
            if (filter_type == 3)   // Notch filter
            {

                // Notch rows exist only for 60 and 50 at sampling rates 200, 250, 500 and 1000.
                // filter_order is not checked, so an order-4 notch that hits this table still gets
                // one three-value section, and its c_Low arrays stay null.
                if (filter_frequency == 60)
                {
                    // Each notch row keeps cA[0] at 0, repeats cB[1] in cA[1] up to the last
                    // printed digit, and sets cA[2] to 2 * cB[0] - 1. Here 2 * 0.940809296181595 -
                    // 1 = 0.88161859236319, the stored cA[2].
                    if (sample_frequency == 200)
                    {
                        // Slot 0 of every non-empty cA this method returns is 0, whether it comes
                        // from a table row like this one or from ConvertCeffs, which never writes
                        // that slot.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = 0.582601753449813;
                        cA[2] = 0.881618592363189;

                        // cB holds three values with cB[0] equal to cB[2]. The middle value is
                        // positive in this row (ratio 60 / 200 = 0.3) and negative in the 250, 500
                        // and 1000 rows (ratios 0.24, 0.12 and 0.06).
                        cB = new double[3];
                        cB[0] = 0.940809296181595;
                        cB[1] = 0.582601753449813;
                        cB[2] = 0.940809296181595;
                    }

                    else if (sample_frequency == 250)
                    {
                        // At 250 Hz the ratio is 60 / 250 = 0.24. cA[2] = 0.904203593739021 is the
                        // same as in the 50 Hz row at 250, and the same holds at 200, 500 and
                        // 1000, so within one sampling rate only the middle values depend on the
                        // notch frequency.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -0.119717140884399;
                        cA[2] = 0.904203593739021;

                        cB = new double[3];
                        cB[0] = 0.952101796869511;
                        cB[1] = -0.119717140884399;
                        cB[2] = 0.952101796869511;
                    }

                    else if (sample_frequency == 500)
                    {
                        // At 500 Hz the ratio is 0.12. cA[2] moves toward 1 as the sampling rate
                        // grows (0.8816 at 200, 0.9042 at 250, 0.9510 at 500, 0.9752 at 1000), so
                        // each rate needs its own row and one row cannot be reused at a different
                        // rate.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.422635570728523;
                        cA[2] = 0.950956781501068;

                        cB = new double[3];
                        cB[0] = 0.975478390750534;
                        cB[1] = -1.422635570728523;
                        cB[2] = 0.975478390750534;
                    }

                    else if (sample_frequency == 1000)
                    {
                        // At 1000 Hz the ratio is 0.06; cA[1] and cB[1] differ here only in their
                        // last printed digit (…456 against …455).
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.836618956431456;
                        cA[2] = 0.97517787618065;

                        cB = new double[3];
                        cB[0] = 0.987588938090325;
                        cB[1] = -1.836618956431455;
                        cB[2] = 0.987588938090325;
                    }
                    else
                    {
                        // For a notch at 60 with a sampling rate outside the table, cA and cB stay
                        // null so the design paths below build the filter.
                    }
                }

                else if (filter_frequency == 50)
                {
                    // The 50 Hz rows use the same sampling rates as the 60 Hz rows and carry the
                    // same cA[2] and, to the last digit, the same cB[0]; only the middle values
                    // differ.
                    if (sample_frequency == 200)
                    {
                        // With 50 / 200 = 0.25 both middle values are written as 0, the only notch
                        // row where that happens.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = 0;
                        cA[2] = 0.881618592363189;

                        cB = new double[3];
                        cB[0] = 0.940809296181594;
                        cB[1] = 0;
                        cB[2] = 0.940809296181594;
                    }

                    else if (sample_frequency == 250)
                    {
                        // At 250 Hz the ratio is 50 / 250 = 0.2; cA[1] and cB[1] differ only in
                        // their last printed digit (…084 against …083).
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -0.589175425344084;
                        cA[2] = 0.904203593739021;

                        cB = new double[3];
                        cB[0] = 0.95210179686951;
                        cB[1] = -0.589175425344083;
                        cB[2] = 0.95210179686951;
                    }

                    else if (sample_frequency == 500)
                    {
                        // At 500 Hz the ratio is 0.1, and the middle values are more negative than
                        // at 250 (-1.5789 against -0.5892), following the same trend as the 60 Hz
                        // rows.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.578855811110688;
                        cA[2] = 0.950956781501068;

                        cB = new double[3];
                        cB[0] = 0.975478390750535;
                        cB[1] = -1.578855811110689;
                        cB[2] = 0.975478390750535;
                    }

                    else if (sample_frequency == 1000)
                    {
                        // At 1000 Hz the ratio is 0.05. An unlisted rate falls to the empty else
                        // below and then to the design paths.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.878654120615475;
                        cA[2] = 0.975177876180649;

                        cB = new double[3];
                        cB[0] = 0.987588938090325;
                        cB[1] = -1.878654120615477;
                        cB[2] = 0.987588938090325;
                    }
                    else
                    {
                        // For a notch at 50, an unlisted sampling rate also leaves cA and cB null
                        // so the design paths below build the filter.
                    }
                }
            }

            // Low-pass rows are keyed by exact edge and sampling rate. The 1 Hz and 15 Hz rows
            // hold three values, while the 3 Hz and 4 Hz rows hold five. The array length
            // therefore depends on the row rather than on filter_order, except that the 15 Hz rows
            // are taken only for filter_order up to 2.
            if (filter_type == 2)    // Low pass filter
            {
                // For 1 Hz the rate checks are separate ifs rather than else-if; the rates differ,
                // so at most one of them assigns.
                if (filter_frequency == 1)
                {
                    // Each three-value low-pass row keeps cB[1] = 2 * cB[0] and cB[0] = cB[2].
                    // Here 2 * 0.003621681514929 = 0.007243363029858, stored as …857.
                    if (sample_frequency == 50)
                    {
                        // 1 / 50 gives the ratio 0.02, which also has an entry in
                        // GetFilterIIRCeff. This table is checked first, though, and cA is then
                        // non-null, so these three-value coefficients win for every filter_order
                        // and the fourth-order lookup is never tried.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.822694925196308;
                        cA[2] = 0.837181651256023;

                        cB = new double[3];
                        cB[0] = 0.003621681514929;
                        cB[1] = 0.007243363029857;
                        cB[2] = 0.003621681514929;
                    }

                    // 1 / 100 = 0.01 is also a GetFilterIIRCeff ratio. As with the 50 Hz row, this
                    // row takes priority for any order.
                    if (sample_frequency == 100)
                    {
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.955578240315036;
                        cA[2] = 0.956543676511203;

                        cB = new double[3];
                        cB[0] = 0.000241359049041961;
                        cB[1] = 0.000482718098083923;
                        cB[2] = 0.000241359049041961;
                    }

                    // 1 / 200 = 0.005, again a ratio that GetFilterIIRCeff lists but never reaches
                    // for this pair.
                    if (sample_frequency == 200)
                    {
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.911197067426073; ;
                        cA[2] = 0.914975834801434;

                        cB = new double[3];
                        cB[0] = 0.00094469184384;
                        cB[1] = 0.00188938368768;
                        cB[2] = 0.00094469184384;
                    }
                }
                else if (filter_frequency == 3)
                {
                    // Rows for 3 Hz hold five values each, and cB follows 1 : 4 : 6 : 4 : 1 times
                    // cB[0]. For example 4 * 8.06359865037107e-4 = 0.00322543946014843 and 6 *
                    // 8.06359865037107e-4 = 0.00483815919022264. cA again starts at 0, followed by
                    // four further values.
                    if (sample_frequency == 50)
                    {
                        // These five-value arrays come back in cA and cB as one block with c_Low_A
                        // and c_Low_B null. Their shape differs from the three-value sections the
                        // design paths produce, so a caller has to go by array length rather than
                        // by the requested order.
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.01755523868649;
                        cA[2] = 3.50719372471621;
                        cA[3] = -1.84755094411858;
                        cA[4] = 3.70814215929455e-1;

                        cB = new double[5];
                        cB[0] = 8.06359865037107e-4;
                        cB[1] = 0.00322543946014843;
                        cB[2] = 0.00483815919022264;
                        cB[3] = 0.00322543946014843;
                        cB[4] = 8.06359865037107e-4;
                    }

                    // 3 / 100 = 0.03. As the sampling rate doubles, cB[0] shrinks quickly: 8.06e-4
                    // at 50 Hz, 6.24e-5 at 100 Hz and 4.37e-6 at 200 Hz.
                    if (sample_frequency == 100)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.50778620739078;
                        cA[2] = 4.6409024126867;
                        cA[3] = -2.74265282112037;
                        cA[4] = 6.10534807561223e-1;

                        cB = new double[5];
                        cB[0] = 6.2386983548518e-5;
                        cB[1] = 2.49547934194072e-4;
                        cB[2] = 3.74321901291108e-4;
                        cB[3] = 2.49547934194072e-4;
                        cB[4] = 6.2386983548518e-5;
                    }

                    // 3 / 200 = 0.015, a ratio GetFilterIIRCeff also lists; this row wins for that
                    // pair at every order.
                    if (sample_frequency == 200)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.75376275667119;
                        cA[2] = 5.29115258416347;
                        cA[3] = -3.31893860475052;
                        cA[4] = 7.81618740279003e-1;

                        cB = new double[5];
                        cB[0] = 4.37268879772273e-06;
                        cB[1] = 1.74907551908909e-05;
                        cB[2] = 2.62361327863364e-05;
                        cB[3] = 1.74907551908909e-05;
                        cB[4] = 4.37268879772273e-06;
                    }
                }
                else if (filter_frequency == 4)
                {
                    // The 4 Hz rows use else-if between rates while the 3 Hz rows use separate
                    // ifs; either way at most one rate matches.
                    if (sample_frequency == 50)
                    {
                        // The 1 : 4 : 6 : 4 : 1 rule holds here too: 4 * 2.23489169808233e-3 =
                        // 0.00893956679232932, matching cB[1] to the stored digits.
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -2.69261098701743;
                        cA[2] = 2.86739910911139;
                        cA[3] = -1.40348467136814;
                        cA[4] = 0.264454816443504;

                        cB = new double[5];
                        cB[0] = 2.23489169808233e-3;
                        cB[1] = 0.00893956679232934;
                        cB[2] = 0.013409350188494;
                        cB[3] = 0.00893956679232934;
                        cB[4] = 2.23489169808233e-3;
                    }


                    else if (sample_frequency == 100)
                    {
                        // 4 / 100 = 0.04, which GetFilterIIRCeff also lists; this row takes
                        // priority.
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.34406783771187;
                        cA[2] = 4.23886395088407;
                        cA[3] = -2.40934285658632;
                        cA[4] = 0.517478199788041;

                        cB = new double[5];
                        cB[0] = 1.83216023369556e-4;
                        cB[1] = 7.32864093478225e-4;
                        cB[2] = 0.00109929614021734;
                        cB[3] = 7.32864093478225e-4;
                        cB[4] = 1.83216023369556e-4;
                    }

                    else if (sample_frequency == 200)
                    {
                        // 4 / 200 = 0.02. The same ratio reached with another pair, such as 20 Hz
                        // at 1000 Hz, goes to the fourth-order lookup instead when filter_order is
                        // 4.
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.671729089161937;
                        cA[2] = 5.067998386734193;
                        cA[3] = -3.115966925201748;
                        cA[4] = 0.719910327291872;

                        cB = new double[5];
                        cB[0] = 1.32937288987861e-5;
                        cB[1] = 5.31749155951444e-5;
                        cB[2] = 7.97623733927166e-5;
                        cB[3] = 5.31749155951444e-5;
                        cB[4] = 1.32937288987861e-5;
                    }
                }
                else if (filter_frequency == 15 && filter_order <= 2)
                {
                    // This 15 Hz branch is taken only for filter_order of 2 or less, which
                    // includes the default 0. For order 4 it is skipped, cA stays null and the
                    // ratio 0.3, 0.15 or 0.075 goes to GetFilterIIRCeff, which lists all three.
                    // The 50F-style literals are exact in float, so these comparisons behave like
                    // the double ones elsewhere.
                    if (sample_frequency == 50F)
                    {
                        // 15 / 50 = 0.3; cA[1] is positive in this row and negative in the 100 and
                        // 200 Hz rows.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = 0.369527377351241;
                        cA[2] = 0.195815712655833;

                        cB = new double[3];
                        cB[0] = 0.391335772501769;
                        cB[1] = 0.782671545003537;
                        cB[2] = 0.391335772501769;
                    }
                    else if (sample_frequency == 100F)
                    {
                        // 15 / 100 = 0.15; the feedback pair here is -0.7478 and 0.2722.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -0.747789178258503;
                        cA[2] = 0.272214937925007;

                        cB = new double[3];
                        cB[0] = 0.131106439916626;
                        // cB[1] is written as 2 * 0.131106439916626 = 0.262212879833252, the same
                        // 1 : 2 : 1 rule the other three-value low-pass rows follow.
                        cB[1] = (2 * 0.131106439916626);
                        cB[2] = 0.131106439916626;
                    }
                    else if (sample_frequency == 200F)
                    {
                        // 15 / 200 = 0.075. For sampling rates other than 50, 100 and 200, nothing
                        // is set and the design paths take over.
                        cA = new double[3];
                        cA[0] = 0;
                        cA[1] = -1.348967745252794;
                        cA[2] = 0.513981894219675;

                        cB = new double[3];
                        cB[0] = 0.04125353724172;
                        cB[1] = 0.082507074483441;
                        cB[2] = 0.04125353724172;
                    }
                }
            }


            // High-pass rows exist only for edges 0.8 and 0.9, compared exactly with those double
            // literals, at rates 50, 100 and 200. All of them give five-value arrays regardless of
            // filter_order.
            if (filter_type == 1)  // HighPass
            {
                if (filter_frequency == 0.8)
                {
                    // cB follows 1 : -4 : 6 : -4 : 1 times cB[0]: 4 * 0.876853889673249 =
                    // 3.507415558692996 and 6 * 0.876853889673249 = 5.261123338039494, matching
                    // cB[1] and cB[2] to the stored digits.
                    if (sample_frequency == 50)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.737353390985820;
                        cA[2] = 5.24600330601763;
                        cA[3] = -3.27743279390188;
                        cA[4] = 0.768872743866652;

                        cB = new double[5];
                        cB[0] = 0.876853889673249;
                        cB[1] = -3.50741555869300;
                        cB[2] = 5.26112333803949;
                        cB[3] = -3.50741555869300;
                        cB[4] = 0.876853889673249;
                    }
                    // 0.8 / 100 = 0.008. cB[0] rises toward 1 as the rate grows: 0.877 at 50,
                    // 0.936 at 100 and 0.968 at 200.
                    if (sample_frequency == 100)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.86865666790855;
                        cA[2] = 5.61452684963495;
                        cA[3] = -3.62276075956141;
                        cA[4] = 0.876896560840822;

                        cB = new double[5];
                        cB[0] = 0.936427552371609;
                        cB[1] = -3.74571020948643;
                        cB[2] = 5.61856531422965;
                        cB[3] = -3.74571020948643;
                        cB[4] = 0.936427552371609;
                    }
                    // 0.8 / 200 = 0.004. GetFilterIIRCeff lists that ratio too, but this row wins
                    // for this pair at any order.
                    if (sample_frequency == 200)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.93432582079874;
                        cA[2] = 5.80512542105514;
                        cA[3] = -3.80723245722885;
                        cA[4] = 0.93643324315202;

                        cB = new double[5];
                        cB[0] = 0.967694808889672;
                        cB[1] = -3.87077923555869;
                        cB[2] = 5.80616885333803;
                        cB[3] = -3.87077923555869;
                        cB[4] = 0.967694808889672;
                    }

                }
                // The 0.9 block is a separate if after the 0.8 block; filter_frequency cannot
                // equal both, so at most one of them writes.
                if (filter_frequency == 0.9)
                {
                    // The binomial pattern holds here as well: 4 * 0.862550850547179 =
                    // 3.450203402188716, matching cB[1].
                    if (sample_frequency == 50)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.70453845798319;
                        cA[2] = 5.15648369715094;
                        cA[3] = -3.19579748376260;
                        cA[4] = 0.743993969858122;
                        cB = new double[5];
                        cB[0] = 0.862550850547179;
                        cB[1] = -3.45020340218871;
                        cB[2] = 5.17530510328307;
                        cB[3] = -3.45020340218871;
                        cB[4] = 0.862550850547179;
                    }
                    // 0.9 / 100 = 0.009, a ratio GetFilterIIRCeff does not list, so this pair has
                    // coefficients only through this row or the designers.
                    if (sample_frequency == 100)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.85224075196011;
                        cA[2] = 5.56754086780219;
                        cA[3] = -3.57790124497848;
                        cA[4] = 0.862610636496063;

                        cB = new double[5];
                        cB[0] = 0.928768343827302;
                        cB[1] = -3.71507337530921;
                        cB[2] = 5.57261006296381;
                        cB[3] = -3.71507337530921;
                        cB[4] = 0.928768343827302;
                    }
                    // 0.9 / 200 = 0.0045. Any other rate with these edges leaves cA and cB null.
                    if (sample_frequency == 200)
                    {
                        cA = new double[5];
                        cA[0] = 0;
                        cA[1] = -3.92611679891017;
                        cA[2] = 5.78106752990783;
                        cA[3] = -3.78372649584322;
                        cA[4] = 0.928776380930861;

                        cB = new double[5];
                        cB[0] = 0.963730450349505;
                        cB[1] = -3.85492180139802;
                        cB[2] = 5.78238270209703;
                        cB[3] = -3.85492180139802;
                        cB[4] = 0.963730450349505;

                    }
                }
            }

            // The fourth-order path runs only when no row above matched and filter_order is
            // exactly 4. It first looks up two packed sections by fc and designs them only if the
            // lookup has no entry.
            if (cA == null || cB == null)   // for filter order == 4
            {
                // GetFilterIIRCeff knows only types 1 and 2 and exact fc values, so notch,
                // band-pass and band-stop always reach the design branch. For example, type 2 at
                // 10 Hz and 1000 Hz gives fc 0.01, which the lookup finds.
                if (filter_order == 4)
                {
                    (double[] lp_c_A, double[] lp_c_B) = GetFilterIIRCeff(filter_type, fc, filter_order);

                    // GetFilterIIRCeff sets both sections together in every entry, so checking
                    // lp_c_A alone is enough to know the lookup missed. For types 1 to 4 the
                    // design calls below then fill both sections.
                    if (lp_c_A == null)     // not in the table, design it
                    {
                        // high pass 
                        if (filter_type == 1)
                        {
                            // Types 1 to 4 each get two second-order sections from the designer.
                            // The two calls use the same sample rate and edge and differ only in
                            // the last argument: 0.5411841108345059 for the first section and
                            // 1.3065064018813692 for the second. The same pair of values is used
                            // for every type in this block.
                            lp_c_A = DSFiltersDesigner.IIR_Design_HighPass(sample_frequency, filter_frequency, 2, 0.5411841108345059);
                            lp_c_B = DSFiltersDesigner.IIR_Design_HighPass(sample_frequency, filter_frequency, 2, 1.3065064018813692);
                        }
                        //Lowpass
                        if (filter_type == 2)
                        {
                            // Low-pass follows the same two-call pattern. The first result becomes
                            // cA/cB and the second becomes c_Low_A/c_Low_B once ConvertCeffs
                            // splits them below.
                            lp_c_A = DSFiltersDesigner.IIR_Design_LowPass(sample_frequency, filter_frequency, 2, 0.5411841108345059);
                            lp_c_B = DSFiltersDesigner.IIR_Design_LowPass(sample_frequency, filter_frequency, 2, 1.3065064018813692);
                        }
                        // notch filter
                        if (filter_type == 3)
                        {
                            // The notch design takes only filter_frequency; filter_frequency2 is
                            // not passed.
                            lp_c_A = DSFiltersDesigner.IIR_Design_Notch(sample_frequency, filter_frequency, 2, 0.5411841108345059);
                            lp_c_B = DSFiltersDesigner.IIR_Design_Notch(sample_frequency, filter_frequency, 2, 1.3065064018813692);
                        }
                        // bandpass filter
                        if (filter_type == 4)
                        {
                            // Band-pass here also takes a single frequency, so filter_frequency2
                            // has no effect on a fourth-order band-pass request. The path for
                            // orders above 4 passes both edges instead.
                            lp_c_A = DSFiltersDesigner.IIR_Design_BandPass(sample_frequency, filter_frequency, 2, 0.5411841108345059);
                            lp_c_B = DSFiltersDesigner.IIR_Design_BandPass(sample_frequency, filter_frequency, 2, 1.3065064018813692);
                        }
                        // band stop filter - fc1 - should be lev edge, fc2 - right edge
                        if (filter_type == 5)
                        {
                            // Band-stop takes both edges and asks for order 4 in one call. lp_c_B
                            // keeps the null from the lookup, so for this type only cA and cB are
                            // filled and c_Low_A and c_Low_B stay null. The number of values the
                            // designer returns sets the length of each half ConvertCeffs produces.
                            lp_c_A = DSFiltersDesigner.IIR_Design_Butterworth("bandstop", filter_frequency, filter_frequency2, sample_frequency, 4);
                        }
                    }

                    // The first section goes to cA/cB. A five-value section [x0, x1, x2, y1, y2]
                    // becomes cB = [x0, x1, x2] and cA = [0, y1, y2]. For example, the 0.01
                    // low-pass entry gives cB = [0.00092, 0.00184, 0.00092] and cA = [0, -1.8866,
                    // 0.8903].
                    if (lp_c_A != null)
                    {
                        ConvertCeffs(lp_c_A, out cA, out cB);
                    }
                    // The second section goes to c_Low_A/c_Low_B in the same layout. For the 0.01
                    // entry, c_Low_B = [0.0009765625, 0.001953125, 0.0009765625] and c_Low_A = [0,
                    // -1.9492, 0.9531]. These are the only assignments to the c_Low arrays in the
                    // method.
                    if (lp_c_B != null) { ConvertCeffs(lp_c_B, out c_Low_A, out c_Low_B); }
                }
            }
            // This path is reached when nothing above set cA and cB and filter_order is 5 or more.
            // An order of exactly 4 never enters here, and orders below 4 skip straight to the
            // second-order fallback.
            if (cA == null || cB == null)   // for filter order > 4
            {
                if (filter_order > 4)
                {
                    // The fc tables hold fourth-order filters only, so higher orders are designed.
                    double[] lp_c_A = null, lp_c_B = null;

                    // Every type here goes through IIR_Design_Butterworth with the requested
                    // filter_order and yields one packed array for ConvertCeffs to split. lp_c_B
                    // is not assigned on this path, so c_Low_A and c_Low_B come back null for
                    // orders above 4.
                    if (lp_c_A == null)
                    {
                        if (filter_type == 1)  // high pass
                        {
                            // High-pass passes 0 as the second edge and names the design
                            // "highpass".
                            lp_c_A = DSFiltersDesigner.IIR_Design_Butterworth("highpass", filter_frequency, 0, sample_frequency, filter_order);
                        }
                        // low pass
                        if (filter_type == 2)
                        {
                            // Low-pass also passes 0 as the second edge.
                            lp_c_A = DSFiltersDesigner.IIR_Design_Butterworth("lowpass", filter_frequency, 0, sample_frequency, filter_order);
                        }
                        // notch filter
                        if (filter_type == 3)
                        {
                            // Type 3 is requested as a "bandpass" design with filter_frequency as
                            // both edges.
                            lp_c_A = DSFiltersDesigner.IIR_Design_Butterworth("bandpass", filter_frequency, filter_frequency, sample_frequency, filter_order);
                        }
                        // bandpass filter - fc1 is left edge, fc2- right edge
                        if (filter_type == 4)
                        {
                            // filter_frequency is the left edge and filter_frequency2 the right.
                            // The guard at the top tested only filter_frequency against 0.45.
                            lp_c_A = DSFiltersDesigner.IIR_Design_Butterworth("bandpass", filter_frequency, filter_frequency2, sample_frequency, filter_order);
                        }
                        // band stop filter - fc1 is left edge, fc2- right edge
                        if (filter_type == 5)
                        {
                            // Band-stop takes the same two edges. Any type outside 1 to 5 leaves
                            // lp_c_A null and moves on to the fallback.
                            lp_c_A = DSFiltersDesigner.IIR_Design_Butterworth("bandstop", filter_frequency, filter_frequency2, sample_frequency, filter_order);
                        }
                    }
                    // ConvertCeffs splits the packed array at K = (length + 1) / 2. For example, 9
                    // values give K = 5: the first five go to cB, and the remaining four fill
                    // cA[1] to cA[4] behind a zero.
                    if (lp_c_A != null)
                    {
                        ConvertCeffs(lp_c_A, out cA, out cB);
                    }
                    if (lp_c_B != null) { ConvertCeffs(lp_c_B, out c_Low_A, out c_Low_B); }
                }
            }

            // This is the final step for any request still without coefficients: orders 0 to 3
            // that missed the tables, and requests the steps above did not serve. For example, a
            // low-pass at 12 Hz and 250 Hz with the default order 0 ends up here.
            if (cA == null || cB == null)
            {
                // No coefficients found so far, design a second order filter
                double[] lp_c_A = null;
                // Types 1 to 4 each get one second-order section, with 0.70711 as the last
                // argument.
                if (filter_type == 1)
                { lp_c_A = DSFiltersDesigner.IIR_Design_HighPass(sample_frequency, filter_frequency, 2, 0.70711); }
                // A low-pass that missed every row, such as 2 Hz at 50 Hz, gets its single section
                // here.
                if (filter_type == 2)
                { lp_c_A = DSFiltersDesigner.IIR_Design_LowPass(sample_frequency, filter_frequency, 2, 0.70711); }
                // Type 3 gets IIR_Design_Notch here, while the path for orders above 4 used a
                // Butterworth "bandpass" call for the same type, so the design call used for a
                // notch depends on filter_order.
                if (filter_type == 3)
                { lp_c_A = DSFiltersDesigner.IIR_Design_Notch(sample_frequency, filter_frequency, 2, 0.70711); }
                // Type 5 has no branch here. A band-stop that reaches this point, and any type
                // outside 1 to 5, returns with cA and cB null.
                if (filter_type == 4)
                { lp_c_A = DSFiltersDesigner.IIR_Design_BandPass(sample_frequency, filter_frequency, 2, 0.70711); }

                // ConvertCeffs leaves cA[0] at 0 and writes the designer's values in the same
                // layout as the tables. c_Low_A and c_Low_B are not touched here, so they stay
                // null unless the order-4 path filled them.
                if (lp_c_A != null)
                {
                    ConvertCeffs(lp_c_A, out cA, out cB);
                }
            }
            // The tuple order is first-section A, first-section B, second-section A,
            // second-section B; callers that destructure by position rely on this order.
            return (cA, cB, c_Low_A, c_Low_B);
        }

        /// <summary>
        /// convert Ceffs from defined format
        /// a0,a1,a2,b0,b1,b2,  a0,a1,a2,b0,b1,b2
        /// to 
        /// a0,a1,a2
        /// b0,b1,b2
        /// </summary>
        /// <param name="inCoeffs"></param>
        /// <param name="cA"></param>
        /// <param name="cB"></param>
        public static void ConvertCeffs(double[] inCoeffs, out double[] cA, out double[] cB)
        {
            // K = (length + 1) / 2 with integer division: 5 values give K = 3, 9 give K = 5, 1
            // gives K = 1, and an empty array gives K = 0 and two empty outputs. A null inCoeffs
            // throws NullReferenceException on Length. The first K values go to cB, not to cA.
            int K = (inCoeffs.Length + 1) / 2;
            // cB takes inCoeffs[0] to inCoeffs[K - 1] unchanged, so for [x0, x1, x2, y1, y2] it
            // becomes [x0, x1, x2].
            cB = new double[K];
            for (int i = 0; i < cB.Length; ++i) { cB[i] = inCoeffs[i]; }

            // cA has the same length as cB, so both outputs can be indexed with one loop over the
            // same range.
            cA = new double[K];
            // The loop starts at 1, which leaves cA[0] at its default 0, the same leading zero
            // every table row stores. cA[i] reads inCoeffs[K + i - 1], so [x0, x1, x2, y1, y2]
            // gives cA = [0, y1, y2]. An input of odd length 2K - 1 is read completely.
            for (int i = 1; i < cA.Length; ++i) { cA[i] = inCoeffs[K + i - 1]; }

        }

        /// <summary>
        /// Returns filter coefficients in c# arrays format
        /// </summary>
        /// <param name="filter_type"></param>
        /// <param name="fc"></param>
        /// <param name="filter_order"></param>
        /// <returns></returns>
        public static (double[] cA, double[] cB
                      ) GetFilterIIRCeff(int filter_type, double fc, int filter_order = 4)
        {
            // Returns two packed five-value sections: the first in cA and the second in cB, which
            // the caller names lp_c_A and lp_c_B and uses only when filter_order is 4. Each
            // section is three leading values then two more, the layout ConvertCeffs expects. Only
            // filter_type 1 and 2 have entries; any other type, or an fc not written below,
            // returns (null, null).
            double[] cA = null;
            double[] cB = null;
            // Low-pass entries run from 0.001 to 0.45. Matching is by exact ==, so an fc of
            // 0.0105, or one computed as 1 / 3, finds nothing and the caller falls back to the
            // designer.
            if (filter_type == 2)    // Low pass filter
            {
                // In each low-pass entry the three leading values of each section follow 1 : 2 :
                // 1. Here the second section's leading values are powers of two: 2^-17 =
                // 0.00000762939453125 and 2^-16 = 0.0000152587890625.
                if (fc == 0.001)
                {
                    cA = new double[]
                    {
                    0.000012663385796102232,
                    0.000025326771592204464,
                    0.000012663385796102232,
                    -1.9884180173746584,
                    0.988457267818733
                    };
                    cB = new double[]
                    {
                    0.00000762939453125,
                    0.0000152587890625,
                    0.00000762939453125,
                    -1.9951632412838625,
                    0.9952026248755105
                    };
                }
                // fc 0.002 is reached, for example, by 2 Hz at 1000 Hz; the second section's
                // leading values are now 2^-15 and 2^-14.
                if (fc == 0.002)
                {
                    cA = new double[]
                    {
                    0.00005024138921908558,
                    0.00010048277843817116,
                    0.00005024138921908558,
                    -1.97689135428712,
                    0.9770474536429158
                    };
                    cB = new double[]
                    {
                    0.000030517578125,
                    0.00006103515625,
                    0.000030517578125,
                    -1.990271241661728,
                    0.9904283975206014
                    };
                }
                // fc 0.003, for example 3 Hz at 1000 Hz. The first section's fourth and fifth
                // values move away from -2 and 1 as fc grows: -1.9884 and 0.9885 at 0.001, -1.9654
                // and 0.9658 here.
                if (fc == 0.003)
                {
                    cA = new double[]
                    {
                    0.00012614203661854813,
                    0.00025228407323709626,
                    0.00012614203661854813,
                    -1.965419503383591,
                    0.9657687175161379
                    };
                    cB = new double[]
                    {
                    0.00006103515625,
                    0.0001220703125,
                    0.00006103515625,
                    -1.9853245870936216,
                    0.9856773379451891
                    };
                }
                // fc 0.004, for example 1 Hz at 250 Hz or 4 Hz at 1000 Hz; the second section's
                // leading value is 2^-13 = 0.0001220703125.
                if (fc == 0.004)
                {
                    cA = new double[]
                    {
                    0.00019772393992324234,
                    0.0003954478798464847,
                    0.00019772393992324234,
                    -1.954001961679803,
                    0.9546192513864591
                    };
                    cB = new double[]
                    {
                    0.0001220703125,
                    0.000244140625,
                    0.0001220703125,
                    -1.980323859118934,
                    0.9809494641889661
                    };
                }
                // Low-pass and high-pass entries for the same fc share the last two values of each
                // section; for example, -1.9426382305401138 and 0.9435972784703673 appear in both
                // 0.005 entries, and only the three leading values differ.
                if (fc == 0.005)
                {
                    cA = new double[]
                    {
                    0.0002394170340615973,
                    0.0004788340681231946,
                    0.0002394170340615973,
                    -1.9426382305401138,
                    0.9435972784703673
                    };
                    cB = new double[]
                    {
                    0.000244140625,
                    0.00048828125,
                    0.000244140625,
                    -1.975269634851873,
                    0.9762447923594398
                    };
                }
                // The second section's leading value is 2^-12 at both 0.005 and 0.006, while the
                // first section's leading value roughly doubles between them. The two arrays of an
                // entry are stored and returned together.
                if (fc == 0.006)
                {
                    cA = new double[]
                     {
                    0.0004924668399218683,
                    0.0009849336798437365,
                    0.0004924668399218683,
                    -1.9313278156555946,
                    0.932701052631051
                     };
                    cB = new double[]
                    {
                    0.000244140625,
                    0.00048828125,
                    0.000244140625,
                    -1.9701624869780452,
                    0.9715633366695601
                    };
                }
                // fc 0.008, for example 2 Hz at 250 Hz or 8 Hz at 1000 Hz.
                if (fc == 0.008)
                {
                    cA = new double[]
                    {
                    0.0007658247430796075,
                    0.001531649486159215,
                    0.0007658247430796075,
                    -1.9088649789119163,
                    0.9112790072360633
                    };
                    cB = new double[]
                    {
                    0.00048828125,
                    0.0009765625,
                    0.00048828125,
                    -1.9597916889966362,
                    0.9622701213105668
                    };
                }
                // fc 0.01 is reached by pairs such as 2.5 Hz at 250 Hz or 10 Hz at 1000 Hz. 1 Hz
                // at 100 Hz also gives 0.01, but the 1 Hz low-pass row in GetFilterIIRDefinitions
                // catches that pair first.
                if (fc == 0.01)
                {
                    cA = new double[]
                    {
                    0.0009200498139105926,
                    0.0018400996278211852,
                    0.0009200498139105926,
                    -1.8866095826215064,
                    0.8903397362840242
                    };
                    cB = new double[]
                    {
                    0.0009765625,
                    0.001953125,
                    0.0009765625,
                    -1.9492159580258417,
                    0.9530698953278909
                    };
                }
                // fc 0.012, for example 3 Hz at 250 Hz or 6 Hz at 500 Hz.
                if (fc == 0.012)
                {
                    cA = new double[]
                    {
                    0.0018778130404873698,
                    0.0037556260809747397,
                    0.0018778130404873698,
                    -1.8645578256348248,
                    0.8698703136957515
                    };
                    cB = new double[]
                    {
                    0.0009765625,
                    0.001953125,
                    0.0009765625,
                    -1.938439716019559,
                    0.9439627079625276
                    };
                }
                // 3 Hz at 200 Hz gives 0.015 but is caught by the 3 Hz low-pass row first. 1.5 Hz
                // at 100 Hz or 15 Hz at 1000 Hz reach this entry when filter_order is 4.
                if (fc == 0.015)
                {
                    cA = new double[]
                    {
                    0.002238816664483874,
                    0.004477633328967748,
                    0.002238816664483874,
                    -1.8318538630923638,
                    0.8400199367024879
                    };
                    cB = new double[]
                    {
                    0.001953125,
                    0.00390625,
                    0.001953125,
                    -1.921908893578823,
                    0.9304764162470467
                    };
                }
                if (fc == 0.016)
                {
                    cA = new double[]
                    {
                    0.00287567989062721,
                    0.00575135978125442,
                    0.00287567989062721,
                    -1.821050358261186,
                    0.8302914688064611
                    };
                    cB = new double[]
                    {
                    0.001953125,
                    0.00390625,
                    0.001953125,
                    -1.9163030327246364,
                    0.9260275129309736
                    };
                }
                // 1 Hz at 50 Hz and 4 Hz at 200 Hz are caught by rows above; 5 Hz at 250 Hz or 20
                // Hz at 1000 Hz land here.
                if (fc == 0.02)
                {
                    cA = new double[]
                    {
                    0.003403194598080742,
                    0.006806389196161484,
                    0.003403194598080742,
                    -1.7783134881394351,
                    0.7924474718329471
                    };
                    cB = new double[]
                    {
                    0.00390625,
                    0.0078125,
                    0.00390625,
                    -1.8934156010225005,
                    0.9084644129492955
                    };
                }
                if (fc == 0.022)
                {
                    cA = new double[]
                    {
                    0.0049067027474737355,
                    0.009813405494947471,
                    0.0049067027474737355,
                    -1.7572252180181789,
                    0.7741480611243557
                    };
                    cB = new double[]
                    {
                    0.00390625,
                    0.0078125,
                    0.00390625,
                    -1.881700660077739,
                    0.8998222558281112
                    };
                }
                if (fc == 0.024)
                {
                    cA = new double[]
                    {
                    0.006844135425350136,
                    0.013688270850700271,
                    0.006844135425350136,
                    -1.7363191518098462,
                    0.7562495196628967
                    };
                    cB = new double[]
                    {
                    0.00390625,
                    0.0078125,
                    0.00390625,
                    -1.8698102590459458,
                    0.89127290676215
                    };
                }
                // 3 Hz at 100 Hz is caught by the 3 Hz row for every order; 30 Hz at 1000 Hz or
                // 7.5 Hz at 250 Hz reach this entry.
                if (fc == 0.03)
                {
                    cA = new double[]
                    {
                    0.007985533894205352,
                    0.015971067788410703,
                    0.007985533894205352,
                    -1.6746609472909773,
                    0.7048586816622795
                    };
                    cB = new double[]
                    {
                    0.0078125,
                    0.015625,
                    0.0078125,
                    -1.8331252600998054,
                    0.8661804464426682
                    };
                }
                if (fc == 0.032)
                {
                    cA = new double[]
                    {
                    0.010184980921872647,
                    0.020369961843745295,
                    0.010184980921872647,
                    -1.6544507637455192,
                    0.6884647986656827
                    };
                    cB = new double[]
                    {
                    0.0078125,
                    0.015625,
                    0.0078125,
                    -1.8205716411956112,
                    0.8580009734763099
                    };
                }
                if (fc == 0.035)
                {
                    cA = new double[]
                    {
                    0.014256777676168753,
                    0.028513555352337506,
                    0.014256777676168753,
                    -1.624445835763332,
                    0.6645331847115963
                    };
                    cB = new double[]
                    {
                    0.0078125,
                    0.015625,
                    0.0078125,
                    -1.8014489204269384,
                    0.8459042724588481
                    };
                }
                // 4 Hz at 100 Hz is caught by the 4 Hz row; 10 Hz at 250 Hz or 20 Hz at 500 Hz
                // arrive here.
                if (fc == 0.04)
                {
                    cA = new double[]
                    {
                    0.02345165099131,
                    0.04690330198262,
                    0.02345165099131,
                    -1.5752399777881516,
                    0.6263342591591414
                    };
                    cB = new double[]
                    {
                    0.0078125,
                    0.015625,
                    0.0078125,
                    -1.7688278599237217,
                    0.826201332947616
                    };
                }
                if (fc == 0.044)
                {
                    cA = new double[]
                    {
                    0.016681757658131183,
                    0.03336351531626237,
                    0.016681757658131183,
                    -1.536571001678679,
                    0.5972212100150395
                    };
                    cB = new double[]
                    {
                    0.015625,
                    0.03125,
                    0.015625,
                    -1.742087061484058,
                    0.8108492228834703
                    };
                }
                if (fc == 0.048)
                {
                    cA = new double[]
                    {
                    0.022965810934780683,
                    0.045931621869561366,
                    0.022965810934780683,
                    -1.4984959033971867,
                    0.5693282483273973
                    };
                    cB = new double[]
                    {
                    0.015625,
                    0.03125,
                    0.015625,
                    -1.7148025270468699,
                    0.7958594614085954
                    };
                }
                // fc 0.05, for example 25 Hz at 500 Hz. Its fourth and fifth values reappear with
                // the sign of the fourth flipped in the 0.45 entry.
                if (fc == 0.05)
                {
                    cA = new double[]
                    {
                    0.026662349082022373,
                    0.05332469816404475,
                    0.026662349082022373,
                    -1.4796742169311934,
                    0.5558215432824889
                    };
                    cB = new double[]
                    {
                    0.015625,
                    0.03125,
                    0.015625,
                    -1.700964331943526,
                    0.7884997398152981
                    };
                }
                // 3 Hz at 50 Hz is caught by the 3 Hz row; 15 Hz at 250 Hz reaches this entry. The
                // second section's leading value here is 2^-5 = 0.03125.
                if (fc == 0.06)
                {
                    cA = new double[]
                    {
                    0.025803515681187248,
                    0.051607031362374496,
                    0.025803515681187248,
                    -1.3876197076320458,
                    0.492422887320493
                    };
                    cB = new double[]
                    {
                    0.03125,
                    0.0625,
                    0.03125,
                    -1.629935531054443,
                    0.7530401723348623
                    };
                }

                if (fc == 0.07)
                {
                    cA = new double[]
                    {
                        0.04471921149946124,
                        0.08943842299892248,
                        0.04471921149946124,
                        -1.2987617780741536,
                        0.435370189844018
                    };
                    cB = new double[]
                    {
                    0.03125,
                    0.0625,
                    0.03125,
                    -1.5561044919429061,
                    0.7197811313243699
                    };
                }
                if (fc == 0.075)
                {
                    cA = new double[]
                    {
                        0.05704351974161298,
                        0.11408703948322596,
                        0.05704351974161298,
                        -1.2554404734849924,
                        0.4090137831803122
                    };
                    cB = new double[]
                        {
                            0.03125,
                            0.0625,
                            0.03125,
                            -1.5182418440638743,
                            0.703962656667262
                        };
                }
                if (fc == 0.08)
                {
                    cA = new double[]
                    {
                        0.0715165343386344,
                        0.1430330686772688,
                        0.0715165343386344,
                        -1.2128120926202186,
                        0.3840041622865537
                    };
                    cB = new double[]
                    {
                    0.03125,
                    0.0625,
                    0.03125,
                    -1.4797988943972167,
                    0.6886769530538616
                    };
                }
                if (fc == 0.088)
                {
                    cA = new double[]
                    {
                        0.049790457673376275,
                        0.09958091534675255,
                        0.049790457673376275,
                        -1.1459676478160254,
                        0.346621714161124
                    };
                    cB = new double[]
                        {
                            0.0625,
                            0.125,
                            0.0625,
                            -1.417171940125988,
                            0.6653127258090614
                        };
                }
                if (fc == 0.09)
                {
                    cA = new double[]
                    {
                        0.053805042058918236,
                        0.10761008411783647,
                        0.053805042058918236,
                        -1.1295059120217161,
                        0.33775737827236
                    };
                    cB = new double[]
                    {
                    0.0625,
                    0.125,
                    0.0625,
                    -1.4013136354923321,
                    0.6596793652882533
                    };
                }
                // fc 0.1, for example 25 Hz at 250 Hz or 100 Hz at 1000 Hz.
                if (fc == 0.1)
                {
                    cA = new double[]
                    {
                        0.07718949372345962,
                        0.15437898744691925,
                        0.07718949372345962,
                        -1.0485995763626117,
                        0.2961403575616696
                    };
                    cB = new double[]
                    {
                    0.0625,
                    0.125,
                    0.0625,
                    -1.3209134308194261,
                    0.6327387928852763
                    };
                }
                if (fc == 0.11)
                {
                    cA = new double[]
                    {
                        0.10658138762084789,
                        0.21316277524169577,
                        0.10658138762084789,
                        -0.9698682092097193,
                        0.2587300975071497
                    };
                    cB = new double[]
                    {
                    0.0625,
                    0.125,
                    0.0625,
                    -1.2388353871052737,
                    0.6078054449036394
                    };
                }
                if (fc == 0.12)
                {
                    cA = new double[]
                    {
                        0.1426313158314083,
                        0.2852626316628166,
                        0.1426313158314083,
                        -0.8931036327062872,
                        0.22516058868743402
                    };
                    cB = new double[]
                    {
                    0.0625,
                    0.125,
                    0.0625,
                    -1.1552915050582222,
                    0.5848302129885163
                    };
                }
                // fc 0.14, for example 35 Hz at 250 Hz; the second section's leading value is now
                // 0.125.
                if (fc == 0.14)
                {
                    cA = new double[]
                    {
                        0.11861396382944589,
                        0.23722792765889178,
                        0.11861396382944589,
                        -0.7447144778643213,
                        0.16831887384397312
                    };
                    cB = new double[]
                    {
                        0.125,
                        0.25,
                        0.125,
                        -0.9845430147411519,
                        0.5445653608508165
                    };
                }
                // 15 Hz at 100 Hz gives 0.15 and reaches this entry only when filter_order is 4,
                // because for order 2 or less the 15 Hz low-pass row catches it.
                if (fc == 0.15)
                {
                    cA = new double[]
                    {
                        0.14850408501517734,
                        0.2970081700303547,
                        0.14850408501517734,
                        -0.6727409111915273,
                        0.14453519983312102
                    };
                    cB = new double[]
                    {
                    0.125,
                    0.25,
                    0.125,
                    -0.8976579400366446,
                    0.5271869046315973
                    };
                }
                if (fc == 0.16)
                {
                    cA = new double[]
                    {
                        0.18296166173032757,
                        0.36592332346065515,
                        0.18296166173032757,
                        -0.602033202257445,
                        0.12355934398734862
                    };
                    cB = new double[]
                    {
                    0.125,
                    0.25,
                    0.125,
                    -0.8099502989391328,
                    0.5115897646941701
                    };
                }
                if (fc == 0.175)
                {
                    cA = new double[]
                    {
                        0.2438821587932335,
                        0.487764317586467,
                        0.2438821587932335,
                        -0.49801975630061973,
                        0.09698277075474607
                    };
                    cB = new double[]
                    {
                        0.125,
                        0.25,
                        0.125,
                        -0.6771058813125297,
                        0.49145385575465506
                    };
                }
                if (fc == 0.18)
                {
                    cA = new double[]
                    {
                        0.26680678740888014,
                        0.5336135748177603,
                        0.26680678740888014,
                        -0.4638241941309156,
                        0.08935357665234991
                    };
                    cB = new double[]
                    {
                        0.125,
                        0.25,
                        0.125,
                        -0.6325354049721965,
                        0.48559457329907507
                    };
                }
                // fc 0.2, for example 50 Hz at 250 Hz; the second section's leading values step up
                // to 0.25, 0.5, 0.25.
                if (fc == 0.2)
                {
                    cA = new double[]
                    {
                        0.18633162654577456,
                        0.37266325309154913,
                        0.18633162654577456,
                        -0.32897567737095307,
                        0.06458765491644301
                    };
                    cB = new double[]
                    {
                        0.25,
                        0.5,
                        0.25,
                        -0.45311952065238487,
                        0.4663255707632369
                    };
                }
                if (fc == 0.22)
                {
                    cA = new double[]
                    {
                        0.251603779419986,
                        0.503207558839972,
                        0.251603779419986,
                        -0.19646640381665023,
                        0.04848449938037533
                    };
                    cB = new double[]
                    {
                        0.25,
                        0.5,
                        0.25,
                        -0.27237535566332255,
                        0.45358866899566946
                    };
                }
                if (fc == 0.24)
                {
                    cA = new double[]
                    {
                        0.33069048185197386,
                        0.6613809637039477,
                        0.33069048185197386,
                        -0.0653368104400299,
                        0.04055215548149342
                    };
                    cB = new double[]
                    {
                        0.25,
                        0.5,
                        0.25,
                        -0.090873773698254,
                        0.44725309456677015
                    };
                }
                // At fc 0.25 the fourth value of each section is of order 1e-16 (-1.1e-16 and
                // -2.2e-16) instead of a plain 0.
                if (fc == 0.25)
                {
                    cA = new double[]
                    {
                        0.37592340573517763,
                        0.7518468114703553,
                        0.37592340573517763,
                        -1.1102230246251568e-16,
                        0.03956612989658006
                    };
                    cB = new double[]
                    {
                        0.25,
                        0.5,
                        0.25,
                        -2.2204460492503136e-16,
                        0.44646269217168966
                    };
                }
                // Entries above 0.25 mirror those below. The fourth value of 0.28 is that of 0.22
                // with its sign flipped (0.19646640381665031 against -0.19646640381665023), and
                // the fifth values match. The same holds for 0.3 against 0.2 and 0.35 against
                // 0.15.
                if (fc == 0.28)
                {
                    cA = new double[]
                    {
                        0.5371851178461959,
                        1.0743702356923919,
                        0.5371851178461959,
                        0.19646640381665031,
                        0.04848449938037534
                    };
                    cB = new double[]
                    {
                        0.25,
                        0.5,
                        0.25,
                        0.2723753556633225,
                        0.45358866899566946
                    };
                }
                // 15 Hz at 50 Hz gives 0.3 and reaches this entry only for filter_order 4. The
                // second section's leading values are now 0.5, 1, 0.5.
                if (fc == 0.3)
                {
                    cA = new double[]
                    {
                        0.33435853721697967,
                        0.6687170744339593,
                        0.33435853721697967,
                        0.3289756773709529,
                        0.064587654916443
                    };
                    cB = new double[]
                    {
                        0.5,
                        1,
                        0.5,
                        0.4531195206523844,
                        0.4663255707632368
                    };
                }
                // fc 0.35, for example 35 Hz at 100 Hz; its fourth and fifth values mirror those
                // of 0.15.
                if (fc == 0.35)
                {
                    cA = new double[]
                    {
                        0.5508265761446083,
                        1.1016531522892166,
                        0.5508265761446083,
                        0.6727409111915271,
                        0.14453519983312096
                    };
                    cB = new double[]
                    {
                        0.5,
                        1,
                        0.5,
                        0.8976579400366445,
                        0.5271869046315973
                    };
                }
                if (fc == 0.35)
                {
                    cA = new double[]
                    {
                        0.5508265761446083,
                        1.1016531522892166,
                        0.5508265761446083,
                        0.6727409111915271,
                        0.14453519983312096
                    };
                    cB = new double[]
                    {
                        0.5,
                        1,
                        0.5,
                        0.8976579400366445,
                        0.5271869046315973
                    };
                }
                if (fc == 0.36)
                {
                    cA = new double[]
                    {
                        0.6047835840740277,
                        1.2095671681480553,
                        0.6047835840740277,
                        0.7447144778643214,
                        0.16831887384397318
                    };
                    cB = new double[]
                    {
                        0.5,
                        1,
                        0.5,
                        0.9845430147411521,
                        0.5445653608508165
                    };
                }
                // fc 0.4, for example 40 Hz at 100 Hz; its fourth and fifth values mirror those of
                // 0.1.
                if (fc == 0.4)
                {
                    cA = new double[]
                    {
                        0.8656932899805831,
                        1.7313865799611663,
                        0.8656932899805831,
                        1.0485995763626115,
                        0.2961403575616695
                    };
                    cB = new double[]
                    {
                        0.5,
                        1,
                        0.5,
                        1.320913430819426,
                        0.6327387928852763
                    };
                }
                if (fc == 0.44)
                {
                    cA = new double[]
                    {
                        1.21788926543134,
                        2.43577853086268,
                        1.21788926543134,
                        1.3876197076320456,
                        0.49242288732049283
                    };
                    cB = new double[]
                    {
                        0.5,
                        1,
                        0.5,
                        1.629935531054443,
                        0.7530401723348624
                    };
                }
                // 0.45 is the highest low-pass entry and equals the top ratio the guard in
                // GetFilterIIRDefinitions lets through. Its fourth and fifth values mirror those
                // of 0.05.
                if (fc == 0.45)
                {
                    cA = new double[]
                           {
                        1.3240316744052345,
                        2.648063348810469,
                        1.3240316744052345,
                        1.4796742169311932,
                        0.5558215432824887
                           };
                    cB = new double[]
                    {
                        0.5,
                        1,
                        0.5,
                        1.7009643319435257,
                        0.7884997398152979
                    };
                }
            }
            // High-pass entries run from 0.00005 to 0.45, with more points at the low end than the
            // low-pass table. The same exact-match rule applies; for example, 0.5 Hz at 1000 Hz
            // gives 0.0005, which is listed.
            if (filter_type == 1)  // HighPass
            {
                // Each high-pass section's three leading values follow 1 : -2 : 1. For the smaller
                // ratios the second section's leading values are exactly 1, -2, 1.
                if (fc == 0.00005)
                {
                    cA = new double[]
                    {
                    0.9995896153676503,
                    -1.9991792307353007,
                    0.9995896153676503,
                    -1.9994195791475082,
                    0.9994196778149136
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9997594831317484,
                    0.9997595818159276
                    };
                }
                // fc 0.0001, for example 0.05 Hz at 500 Hz; the first section's leading value is
                // 0.99918, close to 1 like the other very small ratios.
                if (fc == 0.0001)
                {
                    cA = new double[]
                    {
                    0.9991793991389905,
                    -1.998358798277981,
                    0.9991793991389905,
                    -1.9988392978080736,
                    0.9988396923632011
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9995188267602697,
                    0.999519221449531
                   };
                }
                if (fc == 0.0002)
                {
                    cA = new double[]
                    {
                    0.9983594715689859,
                    -1.9967189431379717,
                    0.9983594715689859,
                    -1.9976791534115972,
                    0.9976807307168721
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9990370958037271,
                    0.9990386741811912
                    };
                }
                if (fc == 0.00025)
                {
                    cA = new double[]
                    {
                    0.9979497600658808,
                    -1.9958995201317615,
                    0.9979497600658808,
                    -1.997099290226236,
                    0.9971017540512619
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.998796021366643,
                    0.9987984872849293
                    };
                }
                if (fc == 0.0004)
                {
                    cA = new double[]
                    {
                    0.9967216337145962,
                    -1.9934432674291924,
                    0.9967216337145962,
                    -1.99536053595231,
                    0.9953668378630168
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9980719631074417,
                    0.9980782735815993
                    };
                }
                // fc 0.0005, for example 0.5 Hz at 1000 Hz or 0.25 Hz at 500 Hz.
                if (fc == 0.0005)
                {
                    cA = new double[]
                    {
                    0.9959037221384243,
                    -1.9918074442768485,
                    0.9959037221384243,
                    -1.9942020618642575,
                    0.9942119028974503
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9975885625502152,
                    0.9975984202951879
                    };
                }
                if (fc == 0.0008)
                {
                    cA = new double[]
                    {
                    0.9934540090792627,
                    -1.9869080181585255,
                    0.9934540090792627,
                    -1.9907299720242502,
                    0.9907551213671472
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9961350311280337,
                    0.9961602487542673
                    };
                }
                // The 0.001 high-pass entry shares its fourth and fifth values with the 0.001
                // low-pass entry (-1.9884180173746584 and 0.988457267818733); only the leading
                // values and their signs differ.
                if (fc == 0.001)
                {
                    cA = new double[]
                    {
                    0.9918242120005326,
                    -1.9836484240010652,
                    0.9918242120005326,
                    -1.9884180173746584,
                    0.988457267818733
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9951632412838625,
                    0.9952026248755105
                    };
                }
                if (fc == 0.0015)
                {
                    cA = new double[]
                    {
                    0.9877613892768251,
                    -1.9755227785536502,
                    0.9877613892768251,
                    -1.9826478027009247,
                    0.9827358617327331
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9927241098599962,
                    0.992812616429613
                    };
                }
                if (fc == 0.0016)
                {
                    cA = new double[]
                    {
                    0.9869508201878125,
                    -1.973901640375625,
                    0.9869508201878125,
                    -1.9814954137463376,
                    0.9815955476313866
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9922346328188938,
                    0.9923353094050363
                    };
                }
                // fc 0.002, for example 0.5 Hz at 250 Hz or 1 Hz at 500 Hz.
                if (fc == 0.002)
                {
                    cA = new double[]
                    {
                    0.9837151741297558,
                    -1.9674303482595117,
                    0.9837151741297558,
                    -1.97689135428712,
                    0.9770474536429158
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.990271241661728,
                    0.9904283975206014
                    };
                }
                if (fc == 0.0025)
                {
                    cA = new double[]
                    {
                    0.9796854871904036,
                    -1.9593709743808072,
                    0.9796854871904036,
                    -1.971148608851042,
                    0.9713918145668796
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9878047097960423,
                    0.9880499705872483
                    };
                }
                if (fc == 0.003)
                {
                    cA = new double[]
                    {
                    0.9756722495551695,
                    -1.951344499110339,
                    0.9756722495551695,
                    -1.965419503383591,
                    0.9657687175161379
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9853245870936216,
                    0.9856773379451891
                    };
                }
                if (fc == 0.0032)
                {
                    cA = new double[]
                    {
                    0.9740715427198723,
                    -1.9481430854397446,
                    0.9740715427198723,
                    -1.9631316663256788,
                    0.9635285399937907
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9843287488398085,
                    0.9847299077853854
                    };
                }
                if (fc == 0.0035)
                {
                    cA = new double[]
                    {
                    0.9716753827825063,
                    -1.9433507655650126,
                    0.9716753827825063,
                    -1.9597039751481258,
                    0.9601779374761292
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9828309461087015,
                    0.9833105017881169
                    };
                }
                if (fc == 0.004)
                {
                    cA = new double[]
                    {
                    0.9676948088896711,
                    -1.9353896177793422,
                    0.9676948088896711,
                    -1.954001961679803,
                    0.9546192513864591
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.980323859118934,
                    0.9809494641889661
                    };
                }
                // fc 0.005, for example 0.5 Hz at 100 Hz or 1 Hz at 200 Hz; the first section's
                // leading value is 0.9598.
                if (fc == 0.005)
                {
                    cA = new double[]
                    {
                    0.9597822300872381,
                    -1.9195644601744761,
                    0.9597822300872381,
                    -1.9426382305401138,
                    0.9435972784703673
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.975269634851873,
                    0.9762447923594398
                    };
                }
                if (fc == 0.006)
                {
                    cA = new double[]
                    {
                    0.9519338983403308,
                    -1.9038677966806616,
                    0.9519338983403308,
                    -1.9313278156555946,
                    0.932701052631051
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9701624869780452,
                    0.9715633366695601
                    };
                }
                if (fc == 0.007)
                {
                    cA = new double[]
                    {
                    0.9441492059789915,
                    -1.888298411957983,
                    0.9441492059789915,
                    -1.9200702270211776,
                    0.9219288577706389
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9650029837521308,
                    0.9669051094749233
                    };
                }
                if (fc == 0.0075)
                {
                    cA = new double[]
                    {
                    0.9402805365982763,
                    -1.8805610731965525,
                    0.9402805365982763,
                    -1.9144610905921862,
                    0.9165887437442231
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9624037752498193,
                    0.9645847099256387
                    };
                }
                if (fc == 0.008)
                {
                    cA = new double[]
                    {
                    0.9364275523716067,
                    -1.8728551047432134,
                    0.9364275523716067,
                    -1.9088649789119163,
                    0.9112790072360633
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9597916889966362,
                    0.9622701213105668
                    };
                }
                // fc 0.01, for example 0.5 Hz at 50 Hz or 2 Hz at 200 Hz; neither pair has a
                // high-pass row in GetFilterIIRDefinitions, so at order 4 they land here.
                if (fc == 0.01)
                {
                    cA = new double[]
                    {
                    0.9211709934999414,
                    -1.8423419869998827,
                    0.9211709934999414,
                    -1.8866095826215064,
                    0.8903397362840242
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9492159580258417,
                    0.9530698953278909
                    };
                }
                if (fc == 0.012)
                {
                    cA = new double[]
                    {
                    0.9061595537702463,
                    -1.8123191075404925,
                    0.9061595537702463,
                    -1.8645578256348248,
                    0.8698703136957515
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.938439716019559,
                    0.9439627079625276
                    };
                }
                if (fc == 0.014)
                {
                    cA = new double[]
                    {
                    0.8913886717587558,
                    -1.7827773435175116,
                    0.8913886717587558,
                    -1.8427059736363685,
                    0.8498582486553967
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9274673141069234,
                    0.9349485816112967
                    };
                }
                if (fc == 0.015)
                {
                    cA = new double[]
                    {
                    0.8840920428665111,
                    -1.7681840857330222,
                    0.8840920428665111,
                    -1.8318538630923638,
                    0.8400199367024879
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.921908893578823,
                    0.9304764162470467
                    };
                }
                // 0.8 Hz at 50 Hz also gives 0.016 but is caught by the 0.8 Hz high-pass row
                // first; 4 Hz at 250 Hz reaches this entry.
                if (fc == 0.016)
                {
                    cA = new double[]
                    {
                    0.8768538896732486,
                    -1.7537077793464972,
                    0.8768538896732486,
                    -1.821050358261186,
                    0.8302914688064611
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9163030327246364,
                    0.9260275129309736
                    };
                }
                if (fc == 0.0175)
                {
                    cA = new double[]
                    {
                    0.8661051189841334,
                    -1.732210237968267,
                    0.8661051189841334,
                    -1.8049352569658956,
                    0.8159015674205574
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.9078064359681195,
                    0.9193977645675716
                    };
                }
                // A 1 Hz high-pass at 50 Hz has no row above, so at order 4 it lands on this 0.02
                // entry.
                if (fc == 0.02)
                {
                    cA = new double[]
                    {
                    0.8484752955243589,
                    -1.6969505910487177,
                    0.8484752955243589,
                    -1.7783134881394351,
                    0.7924474718329471
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.8934156010225005,
                    0.9084644129492955
                    };
                }
                if (fc == 0.022)
                {
                    cA = new double[]
                    {
                    0.8346230612309422,
                    -1.6692461224618844,
                    0.8346230612309422,
                    -1.7572252180181789,
                    0.7741480611243557
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.881700660077739,
                    0.8998222558281112
                    };
                }
                if (fc == 0.024)
                {
                    cA = new double[]
                    {
                    0.8209900772315546,
                    -1.6419801544631092,
                    0.8209900772315546,
                    -1.7363191518098462,
                    0.7562495196628967
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.8698102590459458,
                    0.89127290676215
                    };
                }
                // fc 0.03, for example 3 Hz at 100 Hz; the second section's leading values are
                // still 1, -2, 1 here.
                if (fc == 0.03)
                {
                    cA = new double[]
                    {
                    0.7813672655474425,
                    -1.562734531094885,
                    0.7813672655474425,
                    -1.6746609472909773,
                    0.7048586816622795
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.8331252600998054,
                    0.8661804464426682
                    };
                }
                if (fc == 0.032)
                {
                    cA = new double[]
                    {
                    0.7685723525654014,
                    -1.5371447051308027,
                    0.7685723525654014,
                    -1.6544507637455192,
                    0.6884647986656827
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.8205716411956112,
                    0.8580009734763099
                    };
                }
                if (fc == 0.035)
                {
                    cA = new double[]
                    {
                    0.7497542582289746,
                    -1.4995085164579491,
                    0.7497542582289746,
                    -1.624445835763332,
                    0.6645331847115963
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.8014489204269384,
                    0.8459042724588481
                    };
                }
                if (fc == 0.04)
                {
                    cA = new double[]
                    {
                    0.7193595528106433,
                    -1.4387191056212867,
                    0.7193595528106433,
                    -1.5752399777881516,
                    0.6263342591591414
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.7688278599237217,
                    0.826201332947616
                    };
                }
                if (fc == 0.044)
                {
                    cA = new double[]
                    {
                    0.6958852535371858,
                    -1.3917705070743716,
                    0.6958852535371858,
                    -1.536571001678679,
                    0.5972212100150395
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.742087061484058,
                    0.8108492228834703
                    };
                }
                if (fc == 0.048)
                {
                    cA = new double[]
                    {
                    0.67313085229532,
                    -1.34626170459064,
                    0.67313085229532,
                    -1.4984959033971867,
                    0.5693282483273973
                    };
                    cB = new double[]
                    {
                    1,
                    -2,
                    1,
                    -1.7148025270468699,
                    0.7958594614085954
                    };
                }
                // From 0.05 up, the second section's leading values drop to 0.5, -1, 0.5, while
                // the first section's leading value jumps above 1 (1.3240316744052347 here against
                // 0.67313085229532 at 0.048).
                if (fc == 0.05)
                {
                    cA = new double[]
                    {
                    1.3240316744052347,
                    -2.6480633488104695,
                    1.3240316744052347,
                    -1.4796742169311934,
                    0.5558215432824889
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.700964331943526,
                    0.7884997398152981
                    };
                }
                // fc 0.06, for example 3 Hz at 50 Hz or 15 Hz at 250 Hz; it shares its fourth and
                // fifth values with the 0.06 low-pass entry.
                if (fc == 0.06)
                {
                    cA = new double[]
                    {
                    1.2178892654313396,
                    -2.435778530862679,
                    1.2178892654313396,
                    -1.3876197076320458,
                    0.492422887320493
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.629935531054443,
                    0.7530401723348623
                    };
                }
                if (fc == 0.075)
                {
                    cA = new double[]
                    {
                    1.0731770622273966,
                    -2.1463541244547932,
                    1.0731770622273966,
                    -1.2554404734849924,
                    0.4090137831803122
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.5182418440638743,
                    0.703962656667262
                    };
                }
                if (fc == 0.08)
                {
                    cA = new double[]
                    {
                    1.0284936979925585,
                    -2.056987395985117,
                    1.0284936979925585,
                    -1.2128120926202186,
                    0.3840041622865537
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.4797988943972167,
                    0.6886769530538616
                    };
                }
                if (fc == 0.088)
                {
                    cA = new double[]
                    {
                    0.9604210608459235,
                    -1.920842121691847,
                    0.9604210608459235,
                    -1.1459676478160254,
                    0.346621714161124
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.417171940125988,
                    0.6653127258090614
                    };
                }
                // fc 0.1, for example 10 Hz at 100 Hz or 25 Hz at 250 Hz.
                if (fc == 0.1)
                {
                    cA = new double[]
                    {
                    0.8656932899805836,
                    -1.7313865799611672,
                    0.8656932899805836,
                    -1.0485995763626117,
                    0.2961403575616696
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.3209134308194261,
                    0.6327387928852763
                    };
                }
                if (fc == 0.11)
                {
                    cA = new double[]
                    {
                    0.7930023672557702,
                    -1.5860047345115404,
                    0.7930023672557702,
                    -0.9698682092097193,
                    0.2587300975071497
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.2388353871052737,
                    0.6078054449036394
                    };
                }
                if (fc == 0.12)
                {
                    cA = new double[]
                    {
                    0.7255377247002872,
                    -1.4510754494005744,
                    0.7255377247002872,
                    -0.8931036327062872,
                    0.22516058868743402
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -1.1552915050582222,
                    0.5848302129885163
                    };
                }
                if (fc == 0.15)
                {
                    cA = new double[]
                    {
                    0.5508265761446086,
                    -1.1016531522892172,
                    0.5508265761446086,
                    -0.6727409111915273,
                    0.14453519983312102
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -0.8976579400366446,
                    0.5271869046315973
                    };
                }
                if (fc == 0.16)
                {
                    cA = new double[]
                    {
                    0.5007540287017863,
                    -1.0015080574035726,
                    0.5007540287017863,
                    -0.602033202257445,
                    0.12355934398734862
                    };
                    cB = new double[]
                    {
                    0.5,
                    -1,
                    0.5,
                    -0.8099502989391328,
                    0.5115897646941701
                    };
                }
                // fc 0.2, for example 10 Hz at 50 Hz; the first section's leading value has fallen
                // to 0.334.
                if (fc == 0.2)
                {
                    cA = new double[]
                    {
                        0.33435853721697983,
                        -0.6687170744339597,
                        0.33435853721697983,
                        -0.32897567737095307,
                        0.06458765491644301
                    };
                    cB = new double[]
                    {
                        0.5,
                        -1,
                        0.5,
                        -0.45311952065238487,
                        0.4663255707632369
                    };
                }
                // From 0.22 the second section's leading values drop again, to 0.25, -0.5, 0.25,
                // then to 0.0625 at 0.4, 0.03125 at 0.44 and 0.015625 at 0.45.
                if (fc == 0.22)
                {
                    cA = new double[]
                    {
                        0.5371851178461959,
                        -1.0743702356923919,
                        0.5371851178461959,
                        -0.19646640381665023,
                        0.04848449938037533
                    };
                    cB = new double[]
                    {
                        0.25,
                        -0.5,
                        0.25,
                        -0.27237535566332255,
                        0.45358866899566946
                    };
                }
                if (fc == 0.24)
                {
                    cA = new double[]
                    {
                        0.42524938295042947,
                        -0.8504987659008589,
                        0.42524938295042947,
                        -0.0653368104400299,
                        0.04055215548149342
                    };
                    cB = new double[]
                    {
                        0.25,
                        -0.5,
                        0.25,
                        -0.090873773698254,
                        0.44725309456677015
                    };
                }
                if (fc == 0.3)
                {
                    cA = new double[]
                    {
                        0.18633162654577468,
                        -0.37266325309154935,
                        0.18633162654577468,
                        0.3289756773709529,
                        0.064587654916443
                    };
                    cB = new double[]
                    {
                        0.25,
                        -0.5,
                        0.25,
                        0.4531195206523844,
                        0.4663255707632368
                    };
                }
                // fc 0.4, for example 20 Hz at 50 Hz; its fourth value is positive, mirroring the
                // 0.1 entry.
                if (fc == 0.4)
                {
                    cA = new double[]
                    {
                        0.07718949372345973,
                        -0.15437898744691947,
                        0.07718949372345973,
                        1.0485995763626115,
                        0.2961403575616695
                    };
                    cB = new double[]
                    {
                        0.0625,
                        -0.125,
                        0.0625,
                        1.320913430819426,
                        0.6327387928852763
                    };
                }
                if (fc == 0.44)
                {
                    cA = new double[]
                    {
                        0.025803515681187373,
                        -0.051607031362374746,
                        0.025803515681187373,
                        1.3876197076320456,
                        0.49242288732049283
                    };
                    cB = new double[]
                    {
                        0.03125,
                        -0.0625,
                        0.03125,
                        1.629935531054443,
                        0.7530401723348624
                    };
                }
                // The 0.45 high-pass entry shares its fourth and fifth values with the 0.45
                // low-pass entry, like the other ratios both tables list.
                if (fc == 0.45)
                {
                    cA = new double[]
                           {
                        0.026662349082022637,
                        -0.053324698164045274,
                        0.026662349082022637,
                        1.4796742169311932,
                        0.5558215432824887
                           };
                    cB = new double[]
                    {
                        0.015625,
                        -0.03125,
                        0.015625,
                        1.7009643319435257,
                        0.7884997398152979
                    };
                }
            }

            // Every matched entry allocates new arrays on each call, so a caller that modifies
            // them does not affect later calls. If no entry matched, both are null.
            return (cA, cB);
        }

    }
}

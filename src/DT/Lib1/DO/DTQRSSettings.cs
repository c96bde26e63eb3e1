/*
 * Holds heart-beat and pulse detection limits in milliseconds, then turns them into sample counts
 * and amplitude thresholds for one channel. Init picks the interval limits for a detection mode
 * and reads the pulse detection mode from the global property store. InitChannel reads the rr_min,
 * rr_next, rr_minamp and rr_extended_limits values that Init sets, so Init goes first. Both clear
 * the running state through ClearStat.
 */
namespace GALRALIX.DT.Lib1.DO
{
    #region DTQRSSettings
    /// <summary>
    /// Параметры детектирования QRS
    /// </summary>
    public class DTQRSSettings
    {
        public int mode = 1;// тип детектирования
        public int p_type = 1;// тип датчика
        public int rr_extended_limits = 1; // расширенный диапазон рр
        public int wave_polarity = 1;
        public int rr_ppg_detection_mode = 1; // режим детектирования пульса на ppg
        public int qrs_min = 40;
        public int qrs_max = 130;
        public int rr_min = 270;
        public int rr_max = 1600;
        public int rr_next = 270;
        public int rr_next_skip_to = 50;
        public double rr_minamp = 0.1;
        public int rr_maxdif = 270;
        public int rr_min_hrv = 500;
        public int rr_max_hrv = 1400;
        public int rr_maxdif_hrv = 200;
        public int rr_maxdif_clean = 200;
        public int rr_min_stat = 270;
        public int rr_max_stat = 1600;

        /// <summary>
        /// The ch_ fields are in samples or raw channel units; InitChannel fills them for the
        /// channel it is given.
        /// </summary>
        public int cert_mode;
        public bool EnableVentricularWideR;
        public double ch_x_rstep;
        public int ch_qrs_glpb;
        public int ch_rr_min;
        public int ch_rr_max;
        public int ch_rr_next;
        public int ch_rr_next_skip_to;
        public double ch_rr_minamp;
        public double ch_rr_minamp2;

        /// <summary>
        /// Running state for a detector; ClearStat sets all of it back to zero.
        /// </summary>
        public int rrup;
        public int rrdown;
        public double mean;
        public double dif_mean;
        public double min_dif_mean;
        public double k;
        public double k1;
        public int last_rr;
        public int last_rr1;

        public void Init(int mode, int p_type=1, int rr_extended_limits=0)
        {
            this.mode = mode;
            this.p_type = p_type;
            this.rr_extended_limits = rr_extended_limits;
            // Read from the global property store with 1 as the default; InitChannel checks this
            // value for value 3.
            this.rr_ppg_detection_mode = (int)Lib2.Base.MivoNexContext.Global.GetPropInt("REGKEY", "",
                "rr_ppg_detection_mode", 1L);

            // Init only sets cert_mode to 1 and never clears it, so an earlier 1 stays.
            ClearStat();
            mean = 0;
            switch(mode)
            {
            case 2:
            case 5:
            case 7:
            case 8:
                rr_min = 270;
                if (rr_extended_limits > 0)
                {
                    if (Lib.DO.DTPropDataBase.IsCertificationMode() > 0 &&
                        mode != 8)
                    {
                        cert_mode = 1;
                    }
                    rr_min = 170;
                    rr_minamp = 0.15;
                }
                rr_min_hrv = 270;
                rr_max_hrv = 1500;
                rr_maxdif_hrv = 200;
                rr_maxdif_clean = 135;
                if (mode == 7)
                    rr_maxdif_clean = 180;
                if (mode == 8)
                    rr_maxdif_clean = 150;
                break;
            case 4:
                rr_min = 270;
                if (rr_extended_limits > 0)
                {
                    if (Lib.DO.DTPropDataBase.IsCertificationMode() > 0)
                    {
                        cert_mode = 1;
                    }
                    rr_min = 170;
                    rr_minamp = 0.15;
                }
                rr_min_hrv = 400;
                rr_max_hrv = 1500;
                rr_maxdif_hrv = 200;
                rr_maxdif_clean = 260;
                break;
            case 3:
                rr_min = 350;
                rr_min_hrv = 450;
                rr_max_hrv = 1600;
                rr_maxdif_hrv = 200;
                rr_maxdif_clean = 120;
                break;
            case 6:
                rr_min = 200;
                rr_min_hrv = 200;
                rr_max_hrv = 1500;
                rr_maxdif_hrv = 200;
                rr_maxdif_clean = 100;
                break;
            default:
                rr_min = 350;
                if (rr_extended_limits > 0)
                {
                    if (Lib.DO.DTPropDataBase.IsCertificationMode() > 0)
                    {
                        cert_mode = 1;
                    }
                    rr_min = 170;
                    rr_minamp = 0.15;
                }
                rr_min_hrv = 450;
                rr_max_hrv = 1500;
                rr_maxdif_hrv = 200;
                rr_maxdif_clean = 110;
                break;
            }
            // This runs after the switch, so with extended limits rr_min ends at 270 in every
            // mode, modes 3 and 6 too. rr_next then copies that value.
            if (rr_extended_limits > 0)
            {
                rr_min = 270;
            }
            rr_next = rr_min;
            rr_min_stat = 270;
            rr_max_stat = 1500;
        }
        public void InitChannel(Signal.DTChannel ch)
        {
            ClearStat();
            // Equals frequency/1000, the number of samples per millisecond; at 500 Hz it is 0.5,
            // so rr_min 270 gives 135 samples, rr_max 1600 gives 800, and rr_next gives 270*0.5-1
            // = 134.
            ch_x_rstep = 1.0/(1000.0/ch.frequency);
            ch_rr_min = (int)(rr_min*ch_x_rstep);
            ch_rr_max = (int)(rr_max*ch_x_rstep);
            ch_rr_next = (int)(rr_next*ch_x_rstep - 1);
            ch_rr_next_skip_to = (int)(rr_next_skip_to*ch_x_rstep);
            mean = 0;
            // This must come after ClearStat, which sets dif_mean to zero; here it becomes one
            // percent of the channel range in raw units.
            dif_mean = (ch.Max - ch.Min)/100.0/ch.VStep;
            if (ch.ch_cattype == DTChCatType.ECG)
            {
                wave_polarity = 1;
                EnableVentricularWideR = true;
                if (rr_extended_limits > 0)
                {
                    ch_qrs_glpb = (int)(30*ch_x_rstep);
                }
                else
                {
                    // At 200 Hz or less the window is 28 ms, so 28*0.2 = 5.6 becomes 5 samples.
                    if (ch.frequency <= 200)
                    {
                        ch_qrs_glpb = (int)(28*ch_x_rstep);
                    }
                    else
                    {
                        ch_qrs_glpb = (int)(30*ch_x_rstep);
                    }
                }

                double dif = ch.Max - ch.Min;
                // A channel with a small range is treated as a range of 4. For example, a range of
                // 2 with rr_minamp 0.1 and VStep 0.01 gives 4/10*0.1/0.01 = 4.
                if (dif < 4) dif = 4;
                ch_rr_minamp = dif/10.0*rr_minamp/ch.VStep;
                ch_rr_minamp2 = ch_rr_minamp*4.0;
                if (rr_extended_limits > 0)
                {
                    // With extended limits the second threshold is only twice the first one, not
                    // four times.
                    ch_rr_minamp2 = ch_rr_minamp*2.0;
                }
            }
            else
            {
                wave_polarity = 2;
                // Channels that are not ECG use a 294 ms window, and their minimum amplitude is
                // 0.1 percent of the range, or 1 percent for Doppler channels.
                ch_qrs_glpb = (int)(294*ch_x_rstep);
                ch_rr_minamp = (ch.Max - ch.Min)*0.001/ch.VStep;
                if (ch.ch_cattype == DTChCatType.DopplerWave)
                {
                    ch_rr_minamp = (ch.Max - ch.Min)*0.01/ch.VStep;
                }
                ch_rr_minamp2 = ch_rr_minamp*4.0;
            }
            // This runs after the ECG/non-ECG branch, so it can replace the polarity 2 set above.
            // It applies only to PL channels whose ch_type1 is not 4 to 7, and only when the
            // property store gives mode 3.
            if (ch.ch_cattype == DTChCatType.PL &&
                ch.ch_type1 != 4 && ch.ch_type1 != 5 && ch.ch_type1 != 6 && ch.ch_type1 != 7 &&
                rr_ppg_detection_mode == 3)
            {
                wave_polarity = 3;
            }
        }
        /// <summary>
        /// InitChannel calls this too, so the statistics restart for each channel.
        /// </summary>
        public void ClearStat()
        {
            last_rr = 0;
            last_rr1 = 0;
            rrup = 0;
            rrdown = 0;
            mean = 0;
            dif_mean = 0;
            min_dif_mean = 0;
            k = 0;
            k1 = 0;
        }
    }
    #endregion


}

/*
 * Computes an early-warning score from vital signs in a mode chosen at Initialize. Mode 2 sends
 * each sample to an online service on a background thread and parses the XML reply. Modes 3 and 4
 * score locally with two different band tables. Each local call turns each vital into points for
 * its band, combines the points, then blends the result with the previous score by how far
 * time_index has moved. Initialize must run first to set the mode and clear the blending state,
 * and UnInitialize clears it again. Results come back as return values and are also kept in public
 * fields.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System;

namespace GALRALIX.DT.Proc
{
    /// <summary>
    /// One instance keeps one smoothing history, so samples from two sources fed to the same
    /// instance are blended together.
    /// </summary>
    public class DTEWSEngine : DTObjectBase
    {
        /*
        engine modes:
        0: do nothing, return -1
        1: falls back to mode 3
        2: process at online
        network base, online request and latest value
        3: local calculation, EWS 3 scoring
        4: local calculation, EWS 4 scoring
        */
        public int engine_mode = 3;
        public int engine_mode1 = 1;
        /// <summary>
        /// Latest score; -1 means no valid score, and every reset path restores it.
        /// </summary>
        public double ews = -1;
        /// <summary>
        /// Set to 1 when a locally computed ews exceeds 1, otherwise 0; in mode 2 it is read from
        /// the EWS_ALERT tag.
        /// </summary>
        public int ews_alert;
        /// <summary>
        /// Per-vital shares of the score. Only GetEWSByXML fills them, and the reset paths set them
        /// to -1, so -1 means not reported.
        /// </summary>
        public double hr_contribution = -1;
        public double spo2_contribution = -1;
        public double temperature_contribution = -1;
        public double conciousness_contribution = -1;
        public double condition_contribution = -1;
        public double qrs_st_delta_contribution = -1;
        public double hrv_relax_contribution = -1;
        public double ecg_events_contribution = -1;
        public double respiration_rate_contribution = -1;
        public double bp_sys_contribution = -1;
        /// <summary>
        /// Tick count from DSDateTime.NowTicks at the last valid score; mode 2 treats a score older
        /// than 20 seconds as stale.
        /// </summary>
        public long last_update;

        //engine mode 2
        string ews_session = "";
        /// <summary>
        /// Set to 1 while a mode 2 request runs on its background thread; CalculateEWS starts no
        /// new request until it drops back to 0.
        /// </summary>
        int engine_mode2_process_status;

        //engine mode 3 & 4
        DSDateTime last_ews_calculation_date;
        /// <summary>
        /// Holds the time_index of the previous call so the next call can weigh its new score by
        /// the elapsed gap. last_ews_calculation_date stays null until the first local score.
        /// </summary>
        double last_ews_calculation_time;
        /// <summary>
        /// Smoothed score carried between calls and returned by CalculateEWS3 and CalculateEWS4.
        /// </summary>
        double last_ews;

        /// <summary>
        /// Hands the base class the session context derived from c, or null when c is null.
        /// </summary>
        public DTEWSEngine(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
        {

        }

        /// <summary>
        /// Clears the blending state so the next score counts as a fresh start, stores the mode,
        /// and returns 1 for every mode.
        /// </summary>
        public virtual int Initialize(int mode)
        {
            last_ews_calculation_date = null;
            last_ews_calculation_time = 0;
            last_ews = 0;

            engine_mode = mode;
            if (engine_mode == 2)
            {
                ews_session = DateTime.Now.ToString("yyyyMMddHHmmss") + "I" + DSConvert.Random(99999, 999999999).ToString() + "M" + DSConvert.Random(99, 999999999).ToString();
                return 1;
            }
            else if (engine_mode == 3)
            {
                return 1;
            }
            else if (engine_mode == 4)
            {
                return 1;
            }
            else if (engine_mode == 1)
            {
                // Mode 1 re-enters with 3, so engine_mode ends up as 3 and later calls use the EWS
                // 3 table.
                return Initialize(3);
            }

            // Any other mode, such as 0, is still stored, and CalculateEWS then returns -1 for it.
            return 1;
        }

        /// <summary>
        /// Undoes Initialize for the current mode. Mode 2 drops its session id, which stops further
        /// remote requests; modes 3 and 4 forget the blending history.
        /// </summary>
        public virtual int UnInitialize()
        {
            if (engine_mode == 2)
            {
                ews_session = "";
            }
            else if (engine_mode == 3)
            {
                last_ews_calculation_date = null;
                last_ews_calculation_time = 0;
                last_ews = 0;
            }
            else if (engine_mode == 4)
            {
                last_ews_calculation_date = null;
                last_ews_calculation_time = 0;
                last_ews = 0;
            }
            return 1;
        }

        //this is a main function to calculate this EWS in measurement, CalculateEWS calls functions according to engine_mode
        public virtual double CalculateEWS(DSDateTime dt, long time_index, double hr, double spo2, double temperature, double respiration_rate, double bp_sys, int conciousness, int condition, double qrs_st_delta, double hrv_relax, int ecg_events)
        {
            // Remote path: a request starts only when online access with a synced user exists, a
            // session id is set and no earlier request is running. The value returned here comes
            // from whichever earlier reply GetEWSByXML last parsed, not from this sample.
            if (engine_mode == 2)//remote calculation method
            {
                DTDBDataAccess data = GetAppContext().GetOnlineDataAccess();
                if (data != null && data.GetUserSync() != null)
                {
                    if (ews_session != null && ews_session != "" && engine_mode2_process_status != 1)
                    {
                        DSAsyncHelper.RunAsyncNewThreadCultureAware(async () =>
                        { 
                            engine_mode2_process_status = 1;
                            // The worker's culture is set to en-US before the request and the
                            // parse run on it.
                            DSAsyncHelper.SetCurrentCulture("en-US");
                            string xml = await data.GetEWSCalculate(1, 1, ews_session, (DateTime)dt, time_index, hr, spo2, temperature, respiration_rate, bp_sys, conciousness, condition, qrs_st_delta, hrv_relax, ecg_events);
                            // Parsing updates ews, ews_alert, the contributions and last_update
                            // from the worker thread; after that the busy flag returns to 0.
                            GetEWSByXML(xml);
                            engine_mode2_process_status = 0;
                        }, null);
                    }
                }
                // A result parsed in the last 20 seconds is reused. For example, a reply parsed 12
                // s ago is returned, while one 25 s old, or none at all (last_update 0), resets
                // every output to -1.
                if (last_update > 0 && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - last_update) < 20)
                {
                    return ews;
                }
                else
                {
                    ews = -1;
                    ews_alert = 0;

                    hr_contribution = -1;
                    spo2_contribution = -1;
                    temperature_contribution = -1;
                    conciousness_contribution = -1;
                    condition_contribution = -1;
                    qrs_st_delta_contribution = -1;
                    hrv_relax_contribution = -1;
                    ecg_events_contribution = -1;
                    respiration_rate_contribution = -1;
                    bp_sys_contribution = -1;
                    return ews;
                }
            }
            else if (engine_mode == 3)//array calculation method
            {
                // Local EWS 3 path: outputs are cleared first, so a rejected sample leaves ews at
                // -1 and ews_alert at 0. The contribution fields are not touched here.
                ews = -1;
                ews_alert = 0;

                double ret = CalculateEWS3((DateTime)dt, time_index, hr, spo2, temperature, respiration_rate, bp_sys, conciousness, condition, qrs_st_delta, hrv_relax, ecg_events);
                if (ret >= 0)
                {
                    ews = ret;
                    // The alert needs a smoothed score above 1; exactly 1.0 leaves ews_alert at 0.
                    if (ews > 1) ews_alert = 1;
                    // last_update is refreshed only on success, so in local modes it also dates
                    // the last valid score.
                    last_update = DSDateTime.NowTicks();
                    return ews;
                }
                else
                {
                    return -1;
                }
            }
            else if (engine_mode == 4)//array calculation method
            {
                // Same flow as mode 3, but with the EWS 4 table and a 600-unit blending window.
                ews = -1;
                ews_alert = 0;

                double ret = CalculateEWS4((DateTime)dt, time_index, hr, spo2, temperature, respiration_rate, bp_sys, conciousness, condition, qrs_st_delta, hrv_relax, ecg_events);
                if (ret >= 0)
                {
                    ews = ret;
                    if (ews > 1) ews_alert = 1;
                    last_update = DSDateTime.NowTicks();
                    return ews;
                }
                else
                {
                    return -1;
                }
            }
            else if (engine_mode == 1)
            {
                // Reached only if engine_mode was set to 1 directly rather than through
                // Initialize, which stores 3. It clears every output and returns -1.
                ews = -1;
                ews_alert = 0;
                hr_contribution = -1;
                spo2_contribution = -1;
                temperature_contribution = -1;
                conciousness_contribution = -1;
                condition_contribution = -1;
                qrs_st_delta_contribution = -1;
                hrv_relax_contribution = -1;
                ecg_events_contribution = -1;
                respiration_rate_contribution = -1;
                bp_sys_contribution = -1;
            }
            // Modes other than 2, 3 and 4 also end here with -1.
            return -1;
        }

        /// <summary>
        /// Parses a mode 2 service reply. Every output is reset to -1 (the alert to 0) first, then
        /// each tag found overwrites its field, so a tag missing from the reply leaves -1. Returns
        /// ews, which is -1 for a null or empty reply.
        /// </summary>
        public double GetEWSByXML(string xml)
        {
            if (this == null) return -1;

            ews = -1;
            ews_alert = 0;

            hr_contribution = -1;
            spo2_contribution = -1;
            temperature_contribution = -1;
            conciousness_contribution = -1;
            condition_contribution = -1;
            qrs_st_delta_contribution = -1;
            hrv_relax_contribution = -1;
            ecg_events_contribution = -1;
            respiration_rate_contribution = -1;
            bp_sys_contribution = -1;

            if (xml == null || xml.Length <= 0) return -1;
            
            string s_temp = "";

            // Tags are read one at a time in a fixed order; an empty or absent tag is skipped and
            // keeps its reset value.
            s_temp = DSXML.GetXMLNodeContent("EWS", ref xml);
            if (s_temp != null && s_temp != "") ews = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("EWS_ALERT", ref xml);
            if (s_temp != null && s_temp != "") ews_alert = DSConvert.ToInt(s_temp, 0);
            
            s_temp = DSXML.GetXMLNodeContent("HR_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") hr_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("SPO2_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") spo2_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("TEMPERATURE_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") temperature_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("CONCIOUSNESS_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") conciousness_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("CONDITION_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") condition_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("QRS_ST_DELTA_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") qrs_st_delta_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("HRV_RELAX_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") hrv_relax_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("ECG_EVENTS_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") ecg_events_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("RESPIRATION_RATE_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") respiration_rate_contribution = DSConvert.ToDouble(s_temp, 0);

            s_temp = DSXML.GetXMLNodeContent("BP_SYS_CONTRIBUTION", ref xml);
            if (s_temp != null && s_temp != "") bp_sys_contribution = DSConvert.ToDouble(s_temp, 0);

            // Only a non-negative score counts as a fresh result, so a reply without EWS doesn't
            // extend the 20-second reuse window in CalculateEWS.
            if (ews >= 0)
            {
                last_update = DSDateTime.NowTicks();
            }

            return ews;
        }
        
        /// <summary>
        /// Scores one sample with the EWS 3 table. Each vital adds 3, 2 or 1 points for its band;
        /// the points are averaged over the vitals that scored, doubled, and blended with last_ews.
        /// Example: spo2 92 (2), respiration 22 (2), hr 100 (1) and nothing else gives 5/3 = 1.67,
        /// doubled to 3.33; a first call returns 0.33.
        /// </summary>
        public virtual double CalculateEWS3(DateTime dt, long time_index, double hr, double spo2, double temperature, double respiration_rate, double bp_sys, int conciousness, int condition, double qrs_st_delta, double hrv_relax, int ecg_events)
        {
            double total_score = 0;

            // Returns -1 when none of the six vitals lies in its accepted range, such as all-zero
            // inputs, so an empty sample never changes the blending history.
            int number_param = 0;
            if (spo2 > 60 && spo2 <= 100) number_param++;
            if (respiration_rate > 4 && respiration_rate <= 80) number_param++;//EWS 3 bigger 4
            if (hr > 30 && hr <= 240) number_param++;
            if (bp_sys > 60 && bp_sys <= 280) number_param++;
            if (temperature > 33.0 && temperature <= 44.0) number_param++;
            if (conciousness > 0) number_param++;

            if (number_param < 1)
                return -1;

            // max_factor is the highest band scored so far. It only gates later bands marked
            // max_factor < 3, which are skipped once an earlier vital scored 3. Example: spo2 85
            // scores 3, then respiration 10 fails its 1-point band and matches no later one, so it
            // adds nothing and isn't counted.
            int max_factor = 0;
            int number_factor = 0;
            if (spo2 > 60 && spo2 <= 91)
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }
            else if (spo2 > 91 && spo2 <= 93)
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (spo2 > 93 && spo2 <= 95 && max_factor < 3)
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }

            // Bands form one else-if chain, so at most one matches; respiration above 11 and up to
            // 20 scores nothing.
            if (respiration_rate > 4 && respiration_rate <= 8)//EWS 3 diff
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }
            else if (respiration_rate > 8 && respiration_rate <= 11 && max_factor < 3)
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (respiration_rate > 20 && respiration_rate <= 24)//EWS 3 diff
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (respiration_rate > 24 && respiration_rate <= 80)
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }

            // Heart rate above 50 and up to 90 scores nothing.
            if (hr > 20 && hr <= 40)
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }
            else if (hr > 40 && hr <= 50 && max_factor < 3)
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (hr > 90 && hr <= 110 && max_factor < 3)
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (hr > 110 && hr <= 130)
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (hr > 130 && hr <= 250)
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }

            // Systolic pressure above 110 and up to 220 scores nothing.
            if (bp_sys > 50 && bp_sys <= 90)
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }
            else if (bp_sys > 90 && bp_sys <= 100)
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (bp_sys > 100 && bp_sys <= 110 && max_factor < 3)
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (bp_sys > 220 && bp_sys <= 280)
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }

            // Temperature above 36 and up to 38 scores nothing.
            if (temperature > 33.0 && temperature <= 35.0)
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }
            else if (temperature > 35.0 && temperature <= 36.0 && max_factor < 3)
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (temperature > 38.0 && temperature <= 39.0 && max_factor < 3)
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (temperature > 39.0 && temperature <= 43.0)
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }

            // Only consciousness codes 3 to 6 score; 1 and 2 still count as present above but add
            // nothing here.
            if (conciousness == 5)//BH
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (conciousness == 6)//HA
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }
            else if (conciousness == 4)//TS
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (conciousness == 3)//VS
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }

            // The events in the first group add just 1 point, and only while no vital has scored
            // 3; the second group always adds 2.
            if (ecg_events == 7/*"VF(7)"*/ || ecg_events == 8/*"VT(8)"*/ || ecg_events == 24/*"Asystole(24)"*/ || ecg_events == 27/*"VPC2(27)"*/ || ecg_events == 28/*"BI(28)"*/ || ecg_events == 17/*"DVPC2(17)"*/)
            {
                if (max_factor < 3)
                {
                    number_factor++;
                    total_score += 1;
                    if (max_factor < 1) max_factor = 1;
                }
            }
            else if (ecg_events == 22/*"AtF(22)"*/ || ecg_events == 23/*"SVT(23)"*/)
            {
                number_factor++;
                total_score += 2;
                if (max_factor < 2) max_factor = 2;
            }

            // An ST delta above 0.5 adds 2 points and counts as a factor, but it doesn't raise
            // max_factor.
            if (qrs_st_delta > 0.5)
            {
                number_factor++;
                total_score += 2;
            }

            // Averaging keeps the score between 0 and 3 before doubling, so the EWS 3 result stays
            // between 0 and 6. With no scored factor the total stays 0.
            if (number_factor > 0 ) total_score = total_score / number_factor;//EWS 3 diff

            total_score *= 2;

            // The first call after Initialize returns only a tenth of the score. Later calls
            // blend: a time_index gap d in (0, 900) keeps (900 - d)/900 of the old value and adds
            // d/900 of the new one. Example: old 2, new 5, d 300 gives 2*2/3 + 5/3 = 3. A gap of 0
            // or less, or of 900 or more, replaces the old value outright.
            if (last_ews_calculation_date == null) last_ews = total_score / 10;
            else
            {
                double diff_dt = time_index - last_ews_calculation_time;
                if (diff_dt > 0 && diff_dt < 900)
                {
                    double last_rate = diff_dt / 900;
                    double new_rate = (900 - diff_dt) / 900;
                    last_ews = last_ews * new_rate + total_score * last_rate;
                }
                else last_ews = total_score;
            }
            // Stored after blending, so the next call measures its gap from this sample; the date
            // only marks that a history exists.
            last_ews_calculation_time = time_index;
            last_ews_calculation_date = (DSDateTime)dt;

            return last_ews;
        }

        /// <summary>
        /// Scores one sample with the EWS 4 table. Unlike EWS 3, points are summed without
        /// averaging or doubling, ECG events and ST delta take no part, spo2 scores only at 91 and
        /// below, and blending uses a 600-unit window. Example: respiration 25 (2), hr 105 (1) and
        /// temperature 38 (1) give 4; a first call returns 0.4.
        /// </summary>
        public virtual double CalculateEWS4(DateTime dt, long time_index, double hr, double spo2, double temperature, double respiration_rate, double bp_sys, int conciousness, int condition, double qrs_st_delta, double hrv_relax, int ecg_events)
        {
            double total_score = 0;

            // Same presence check as EWS 3: returns -1 when no vital is in range.
            int number_param = 0;
            if (spo2 > 60 && spo2 <= 100) number_param++;
            if (respiration_rate > 4 && respiration_rate <= 80) number_param++;//EWS 3 bigger 4
            if (hr > 30 && hr <= 240) number_param++;
            if (bp_sys > 60 && bp_sys <= 280) number_param++;
            if (temperature > 33.0 && temperature <= 44.0) number_param++;
            if (conciousness > 0) number_param++;
            if (number_param < 1) return -1;

            // max_factor is updated, but no band in this table tests it, so every matching band
            // scores.
            int max_factor = 0;
            int number_factor = 0;
            if (spo2 > 60 && spo2 <= 91)//Severe
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }

            // Respiration above 9 and up to 15 scores nothing; unlike EWS 3, a rate above 15 and
            // up to 20 adds 1.
            if (respiration_rate > 4 && respiration_rate <= 9)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (respiration_rate > 15 && respiration_rate <= 20)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (respiration_rate > 20 && respiration_rate <= 30)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (respiration_rate > 30 && respiration_rate <= 80)//Severe
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }

            // Heart rate above 50 and up to 100 scores nothing.
            if (hr > 20 && hr <= 40)//EWS 4 diff  
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (hr > 40 && hr <= 50)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (hr > 100 && hr <= 110)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (hr > 110 && hr <= 130)
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (hr > 130 && hr <= 250)//Severe
            {
                number_factor++;
                max_factor = 3;
                total_score += 3;
            }

            // Systolic pressure above 100 and up to 200 scores nothing.
            if (bp_sys > 50 && bp_sys <= 70)
            {
                number_factor++;
                max_factor = 3;//EWS 4 diff
                total_score += 3;
            }
            else if (bp_sys > 70 && bp_sys <= 80)
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (bp_sys > 80 && bp_sys <= 100)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (bp_sys > 200 && bp_sys <= 280)
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;//EWS 4 diff
                total_score += 2;
            }

            // Temperature above 36.5 and up to 37.5 scores nothing, as does anything at or below
            // 34.
            if (temperature > 34.0 && temperature <= 35.1)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 2) max_factor = 2;
                total_score += 2;
            }
            else if (temperature > 35.1 && temperature <= 36.5)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (temperature > 37.5 && temperature <= 43.0)//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }

            // Each scored consciousness code adds a single point in this table.
            if (conciousness == 5)//BH//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (conciousness == 6)//HA//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (conciousness == 4)//TS//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }
            else if (conciousness == 3)//VS//EWS 4 diff
            {
                number_factor++;
                if (max_factor < 1) max_factor = 1;
                total_score += 1;
            }

            // Same blending as EWS 3 with a 600 window: old 2, new 4, gap 150 gives 2*0.75 +
            // 4*0.25 = 2.5.
            if (last_ews_calculation_date == null) last_ews = total_score / 10;
            else
            {
                double diff_dt = time_index - last_ews_calculation_time;
                if (diff_dt > 0 && diff_dt < 600)
                {
                    double last_rate = diff_dt / 600;
                    double new_rate = (600 - diff_dt) / 600;
                    last_ews = last_ews * new_rate + total_score * last_rate;
                }
                else last_ews = total_score;
            }
            last_ews_calculation_time = time_index;
            last_ews_calculation_date = (DSDateTime)dt;

            return last_ews;
        }
    }

}

/*
 * Runs a continuous vital-signs engine over the shared `channels_info` tables. `Init` resets each
 * feature in a fixed order and may create the EWS sub-engine. `Calculate` is polled repeatedly but
 * does work at most once every 0.4 seconds. On each working pass it first zeroes any last value
 * whose latest real data is older than that channel's expire time. It then runs each enabled
 * calculator whose own update stamp is older than its interval, and stamps it with the pass time.
 * `Calculate_EWS` scores range-checked vitals through `DTEWSEngine`, then writes the score into
 * the "ews" channel up to the length of a reference channel.
 */
using System;

using System.IO.Compression;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Struct;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Result;

namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine : DTObjectBase
    {
        /// <summary>
        /// A null context is passed to the base as null; otherwise the session context is obtained
        /// from it through `DSUIContextHelper`.
        /// </summary>
        public DTHRContinuesEngine(GALRALIX.Lib.Ctrl.IDSContext c)
        :base((c!=null)? DSUIContextHelper.GetDSSessionContext(c) : null)
        {
        }

        #region Properties

        // Continues Mode ?
        public bool ContinuesMode = true;

        // Patient ifo
        public DT.Lib1.DO.Signal.DTPatientInfo PatienInfo;

        // Enable EWS processing
        public bool Enable_EWS = false;

        // Enable Cosv processing
        public bool Enable_CoSv = false;

        // Enable BP processing
        public bool Enable_BloodPressure = false;
        /// <summary>
        /// Respiration switches. When both the full respiration path and the rate-only path are
        /// due, `Calculate` runs only the full path.
        /// </summary>
        public bool Enable_Respiration = false;
        public bool Enable_RespirationRate = false;
        public bool Enable_RespirationTension = false;

        // Enable HRV processing
        public bool Enable_ECG_Bits = false;
        /// <summary>
        /// The PL bits pass is the only place `Calculate` runs PL PWV. ECG QRS likewise runs only
        /// inside the ECG bits pass, so enabling QRS or PWV alone does nothing.
        /// </summary>
        public bool Enable_PL_Bits = false;
        /// <summary>
        /// When enabled, RR is recalculated at most every 2 seconds.
        /// </summary>
        public bool Enable_RR = false;
        public bool Enable_ECG_QRS = false;
        public bool Enable_PL_PWV = false;
        /// <summary>
        /// HRV is run by its own timer only while sleep stages are disabled. Otherwise the
        /// sleep-stage pass stamps the HRV keys instead.
        /// </summary>
        public bool Enable_HRV = false;
        public bool Enable_HRV_CWT = false;
        /// <summary>
        /// Only affects whether the "hrv_spect" stamp is refreshed alongside HRV.
        /// </summary>
        public bool Enable_HRV_Spectogram = false;
        // Events
        public bool Enable_Event = false;
        // Alert
        public bool Enable_Alert = false;
        // ecg unified events
        public bool Enable_ECGEvents = false;
        // eeg unified events
        public bool Enable_EEGEvents = false;
        // sleep unified events
        public bool Enable_SleepEvents = false;
        // sleep stages
        public bool Enable_SleepStages = false;

        /// <summary>
        /// A value of 0 or less means no lower bound. Calculate_EWS only applies it when it is
        /// above zero, lifting the fill start to TimeStart / XStep samples.
        /// </summary>
        public double TimeStart = 0;                        //in seconds
        /// <summary>
        /// A value of 0 or less, such as the default -1, means no cap. When it is positive, the EWS
        /// fill length is clipped to TimeMax / XStep samples of the reference channel.
        /// </summary>
        public double TimeMax = -1;                       //in seconds

        public int QRS_Detection_Mode = 5;

        public double SignalOffLimit = 120.0;

        // Type of Photo leth sensor - 1 - Index; 2 - Finger for calculations
        public int PL_Sensor_Type = 1;

        /// <summary>
        /// Minimum gap between runs of the BP calculator, compared against the "bp_sys_calc" update
        /// stamp.
        /// </summary>
        public double update_time_bp = 8.0;
        /// <summary>
        /// Minimum gap between HRV runs, compared against the "hrv" update stamp.
        /// </summary>
        public double update_time_hrv = 8.0;
        /// <summary>
        /// Shared interval for the full respiration, rate-only and tension calculators, each
        /// checked against its own stamp.
        /// </summary>
        public double update_time_respiration = 8.0;
        /// <summary>
        /// The expire_time_* values are the maximum age of a channel's last real data before
        /// Calculate zeroes its last value. This one also governs "rr". For example, with 8.0, an
        /// "hr" value whose real data is 9 seconds old is set to 0 on the next working pass.
        /// </summary>
        public double expire_time_hr = 8.0;
        /// <summary>
        /// Applies to both "spo2" and "spo2_2".
        /// </summary>
        public double expire_time_spo2 = 20.0;
        public double expire_time_temperature = 20.0;
        public double expire_time_ecg_events = 20.0;
        public double expire_time_eeg_events = 20.0;
        public double expire_time_sleep_events = 20.0;
        public double expire_time_battery = 30.0;
        public double expire_time_accelerometer = 30.0;
        public double expire_time_gps = 120.0;
        /// <summary>
        /// Covers respiration rate, tension and "respiration_calcimp".
        /// </summary>
        public double expire_time_respiration = 20.0;
        /// <summary>
        /// Covers cardiac output, stroke volume, "TFC" and "SVRI".
        /// </summary>
        public double expire_time_CoSv = 8.0;
        /// <summary>
        /// Used for "bp_cuff" and "bp2_cuff". The systolic and diastolic values use expire_time_bp
        /// instead.
        /// </summary>
        public double expire_time_bp_cuff = 8.0;
        /// <summary>
        /// Init overwrites this with 16 when certification mode is reported, before any calculator
        /// runs.
        /// </summary>
        public double expire_time_bp = 120.0;
        /// <summary>
        /// Also decides when the cached `last_ecg_qrs` object is dropped.
        /// </summary>
        public double expire_time_ecg_qrs = 15.0;
        /// <summary>
        /// Decides when the cached `last_pl_pwv` is dropped, measured from the "pwv" real-data
        /// time.
        /// </summary>
        public double expire_time_pl_pwv = 15.0;
        /// <summary>
        /// Used both for the individual "hrv_*" values and for dropping the cached `last_hrv`,
        /// measured from the "hrv" real-data time.
        /// </summary>
        public double expire_time_hrv = 30.0;
        public double expire_time_event = 10.0;
        public double expire_time_alert = 60.0;
        /// <summary>
        /// Also used in non-continuous mode while filling the "ews" channel, where it is multiplied
        /// by the channel frequency to give a sample count.
        /// </summary>
        public double expire_time_ews = 30.0;

        /// <summary>
        /// 1800 + 80, giving 1880 seconds.
        /// </summary>
        public double data_chunk_size_sec = (60.0 * 30.0) + 80.0;

        /// <summary>
        /// Created by Init_EWS only when EWS is enabled and the "OPT_EWS" permission check passes.
        /// While it is null, Calculate_EWS returns -1.
        /// </summary>
        public DTEWSEngine EWSEngine = null;

        #endregion

        #region Variables

        /// <summary>
        /// Shared state for every calculator. It holds name-keyed tables for last values, real-data
        /// times, update times, update and real-data indexes, objects and channels. A value of 0.0
        /// in `last_value` is treated throughout as "no current value".
        /// </summary>
        public DT.Lib2.Collect.DTHWDeviceChannelsInfo channels_info = new DTHWDeviceChannelsInfo();

        /// <summary>
        /// Beat-to-beat filters keyed by name, used for the HR computation. Dispose sets this to
        /// null.
        /// </summary>
        public DSHashtable<DTBeatToBeatFilter>filters = new DSHashtable<DTBeatToBeatFilter>();      // hr computation filters
        public DSHashtable<IDTQFilter>filters2 = new DSHashtable<IDTQFilter>();  // filters to drive raw signal

        double WHR = 0.83;

        // Last detector types
        public long last_update = 0;
        /// <summary>
        /// Cached detector results. Calculate sets them to null once the matching real-data
        /// timestamp is older than the corresponding expire time.
        /// </summary>
        public DTDOQRSResult last_ecg_qrs = null;
        public DSQueue<DTDOQRSResult> last_qrs_list = null;
        public DTDOPWVResult last_pl_pwv = null;
        public DTDOHRVResultBase last_hrv = null;

        // ECG Bits computation
        public DT.Lib1.DO.Signal.DTChannel channel_ecg_bits = null;
        /// <summary>
        /// Per-channel QRS settings paired with the ECG bits channel.
        /// </summary>
        public DT.Lib1.DO.DTQRSSettings channel_ecg_rrstate = null;

        // Photo Leth Bits calculation
        public DT.Lib1.DO.Signal.DTChannel channel_pl_bits = null;
        /// <summary>
        /// Per-channel QRS settings paired with the PL bits channel.
        /// </summary>
        public DT.Lib1.DO.DTQRSSettings channel_pl_rrstate = null;

        // Respiration computation
        long[] last_respiration_index = new long[3];
        /// <summary>
        /// Both arrays hold three entries, one slot each.
        /// </summary>
        double[] last_respiration = new double[3];


        string hr_ch = "hr";
        string respiration_flow_ch = "respiration";
        string respiration_effort_belt_ch = "respiration_effort_belt";
        string respiration_effort_belt2_ch = "respiration_effort_belt2";

        // Last computed - bits, rr		
        public long last_ecg_bit = 0;
        /// <summary>
        /// Last computed ECG bit positions.
        /// </summary>
        public long last_ecg_bit1 = 0;
        public long last_ecg_bit2 = 0;
        public long last_pl_bit = 0;
        /// <summary>
        /// Last computed PL bit positions.
        /// </summary>
        public long last_pl_bit1 = 0;
        public long last_pl_bit2 = 0;

        // boold calculation correction 
        public double bp_sys_correction_multiplicative = 1;
        /// <summary>
        /// The correction pairs default to ×1 and +0, which leave the values unchanged.
        /// </summary>
        public double bp_sys_correction_additive = 0;
        public double bp_dia_correction_multiplicative = 1;
        public double bp_dia_correction_additive = 0;

        // CoSv 
        // Input data - ICG signal 1
        public DT.Lib1.DO.Signal.DTChannel channel_icg1 = null;   // Object
        /// <summary>
        /// The second ICG input channel, alongside `channel_icg1`.
        /// </summary>
        public DT.Lib1.DO.Signal.DTChannel channel_icg2 = null;   // Second channel

        /// <summary>
        /// Running filter state for the ICG path. It starts at 0.
        /// </summary>
        double icg_hpf_moving_avarage = 0;
        double icg_hpf_moving_avarage1 = 0;
        double icg_hpf_moving_avarage_diff = 0;
        double icg_lpf_moving_avarage = 0;
        double icg_lpf_moving_avarage_diff = 0;


        /// <summary>
        /// Last ICG beat and the last ICG samples for both channels, all starting at 0.
        /// </summary>
        double icg_last_beat = 0;

        // signals
        double icg_last_icg1 = 0;
        double icg_last_icg2 = 0;

        // filters - dynamic
        IDTQFilter icg_hpf = null;
        /// <summary>
        /// ICG filters. They start as null.
        /// </summary>
        IDTQFilter icg_lpf = null;
        IDTQFilter icg_lpf2 = null;

        // PTT
        double last_ptt = 0;
        /// <summary>
        /// Running respiration-tension average, starting at 0.
        /// </summary>
        double respiration_tension_avarage = 0;

        // SleepStages
        int[] sleep_stage_buffer = null;
        #endregion

        #region QRS computation
        /// <summary>
        /// Prepares every feature before polling begins and always returns 1. Each Init_* call
        /// receives the enable flags as they are at this moment, so set the flags before calling
        /// Init.
        /// </summary>
        public virtual int Init()
        {
            // Certification mode doubles the BP expiry from its default of 120 down to a fixed 16
            // only when the helper reports a positive value.
            if (DTUtilsStatic.IsCertificationMode() > 0)
            {
                expire_time_bp = 16;
            }

            // A zero stamp makes the first call to Calculate do work straight away, because the
            // elapsed time since 0 far exceeds 0.4.
            last_update = 0;

            // The bit detectors are initialised ahead of the QRS, PWV and RR steps that Calculate
            // runs on top of them.
            Init_ECG_Bits();
            Init_PL_Bits();

            Init_ECG_QRS();
            Init_PL_PWV();
            Init_RR();

            Init_Respiration();
            Init_RespirationRate();
            Init_RespirationTension();
            Init_BloodPressure();

            Init_HRV();

            // EWS is initialised after the vital-sign features whose last values it reads.
            Init_EWS();
            Init_CoSv();

            Init_Alert();
            Init_Event();
            Init_ECGEvents();
            Init_EEGEvents();
            Init_SleepEvents();
            Init_SleepStages();

            return 1;


        }
        #endregion

        #region Public Methods & Functions

        /// <summary>
        /// Shuts down the EWS engine and drops every cached reference before the base class is
        /// disposed. Afterwards `channels_info` is null, so Calculate and Calculate_EWS must not be
        /// called again.
        /// </summary>
        public override void Dispose()
        {
            if (EWSEngine != null)
            {
                EWSEngine.UnInitialize();
                EWSEngine = null;
            }

            channels_info = null;
            last_qrs_list = null;
            last_ecg_qrs = null;
            last_pl_pwv = null;
            last_hrv = null;
            channel_ecg_bits = null;
            channel_ecg_rrstate = null;
            channel_pl_bits = null;
            channel_pl_rrstate = null;
            channel_icg1 = null;
            channel_icg2 = null;
            filters = null;
            filters2 = null;
            sleep_stage_buffer = null;

            base.Dispose();
        }

        /// <summary>
        /// Returns 1 and changes nothing here. Because it is virtual, a derived class can override
        /// it.
        /// </summary>
        public virtual int UpdateParameters(double oldDataSize, double newDataSize)
        {
            return 1;
        }


        /// <summary>
        /// Polled entry point. It returns 2 when less than 0.4 seconds have passed since the last
        /// working pass. Otherwise it does the expiry sweep and runs the due calculators, then
        /// returns 1.
        /// </summary>
        public virtual int Calculate()
        {
            DSHashtableDouble h;
            DSHashtableLong h1, h2;
            double ticks;

            // `ticks` is the current time converted with GetTimeSpanSeconds. Every age check below
            // subtracts a stored stamp, converted the same way, from this value.
            ticks = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks());
            if (ticks - DSDateTime.GetTimeSpanSeconds(last_update) > 0.4)
            {
                // Taken once, so every update stamp written during this pass carries the same
                // time.
                last_update = DSDateTime.NowTicks();
                // `h` holds the last values, `h1` the times of the last real data used for expiry,
                // and `h2` the times of the last calculator runs used for scheduling.
                h = channels_info.last_value;
                h1 = channels_info.last_realdata_time;
                h2 = channels_info.last_update_time;

                // reset expired channels
                if (h["hr"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hr"]) > expire_time_hr)
                        h["hr"] = 0.0;

                // Shares expire_time_hr with "hr".
                if (h["rr"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["rr"]) > expire_time_hr)
                        h["rr"] = 0.0;

                if (h["spo2"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["spo2"]) > expire_time_spo2)
                        h["spo2"] = 0.0;
                if (h["spo2_2"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["spo2_2"]) > expire_time_spo2)
                        h["spo2_2"] = 0.0;
                if (h["temperature"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["temperature"]) > expire_time_temperature)
                        h["temperature"] = 0.0;

                if (h["battery"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["battery"]) > expire_time_battery)
                        h["battery"] = 0.0;

                if (h["accelerometer"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["accelerometer"]) > expire_time_accelerometer)
                        h["accelerometer"] = 0.0;

                if (h["gps_longitude"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["gps_longitude"]) > expire_time_gps)
                        h["gps_longitude"] = 0.0;
                if (h["gps_latitude"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["gps_latitude"]) > expire_time_gps)
                        h["gps_latitude"] = 0.0;

                // resp rate and tension							
                if (h["respiration_rate"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["respiration_rate"]) > expire_time_respiration)
                        h["respiration_rate"] = 0.0;
                if (h["respiration_tension"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["respiration_tension"]) > expire_time_respiration)
                        h["respiration_tension"] = 0.0;
                if (h["respiration_calcimp"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["respiration_calcimp"]) > expire_time_respiration)
                        h["respiration_calcimp"] = 0.0;
                // bp
                if (h["bp_sys"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp_sys"]) > expire_time_bp)
                        h["bp_sys"] = 0.0;
                if (h["bp_dia"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp_dia"]) > expire_time_bp)
                        h["bp_dia"] = 0.0;
                if (h["bp_sys_calc"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp_sys_calc"]) > expire_time_bp)
                        h["bp_sys_calc"] = 0.0;
                if (h["bp_dia_calc"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp_dia_calc"]) > expire_time_bp)
                        h["bp_dia_calc"] = 0.0;
                if (h["bp_cuff"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp_cuff"]) > expire_time_bp_cuff)
                        h["bp_cuff"] = 0.0;
                if (h["bp2_sys"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp2_sys"]) > expire_time_bp)
                        h["bp2_sys"] = 0.0;
                if (h["bp2_dia"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp2_dia"]) > expire_time_bp)
                        h["bp2_dia"] = 0.0;

                if (h["bp2_cuff"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["bp2_cuff"]) > expire_time_bp_cuff)
                        h["bp2_cuff"] = 0.0;
                // hrv
                if (h["hrv_sdnn"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv_sdnn"]) > expire_time_hrv)
                        h["hrv_sdnn"] = 0.0;
                if (h["hrv_vlf"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv_vlf"]) > expire_time_hrv)
                        h["hrv_vlf"] = 0.0;
                if (h["hrv_lf"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv_lf"]) > expire_time_hrv)
                        h["hrv_lf"] = 0.0;
                if (h["hrv_hf"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv_hf"]) > expire_time_hrv)
                        h["hrv_hf"] = 0.0;
                if (h["hrv_tp"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv_tp"]) > expire_time_hrv)
                        h["hrv_tp"] = 0.0;
                if (h["hrv_lfhf"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv_lfhf"]) > expire_time_hrv)
                        h["hrv_lfhf"] = 0.0;
                if (h["hrv_relax"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv_relax"]) > expire_time_hrv)
                        h["hrv_relax"] = 0.0;
                // qrs													
                if (h["qrs"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["qrs"]) > expire_time_ecg_qrs)
                        h["qrs"] = 0.0;
                if (h["qrs_st_interval"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["qrs_st_interval"]) > expire_time_ecg_qrs)
                        h["qrs_st_interval"] = 0.0;
                if (h["qrs_qt_interval"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["qrs_qt_interval"]) > expire_time_ecg_qrs)
                        h["qrs_qt_interval"] = 0.0;
                if (h["qrs_st_elevation"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["qrs_st_elevation"]) > expire_time_ecg_qrs)
                        h["qrs_st_elevation"] = 0.0;
                if (h["qrs_st_delta"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["qrs_st_delta"]) > expire_time_ecg_qrs)
                        h["qrs_st_delta"] = 0.0;
                if (h["qrs_pr_interval"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["qrs_pr_interval"]) > expire_time_ecg_qrs)
                        h["qrs_pr_interval"] = 0.0;
                // The cached QRS object expires on the same "qrs" real-data timestamp and window
                // as the "qrs" value itself.
                if (last_ecg_qrs != null)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["qrs"]) > expire_time_ecg_qrs)
                        last_ecg_qrs = null;

                // pl pwv
                if (last_pl_pwv != null)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["pwv"]) > expire_time_pl_pwv)
                        last_pl_pwv = null;

                // hrv hr, sdnn
                if (last_hrv != null)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["hrv"]) > expire_time_hrv)
                        last_hrv = null;

                // events
                if (h["event"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["event"]) > expire_time_event)
                        h["event"] = 0.0;

                // Unlike the other channels, this check does not first require a non-zero value.
                // Once "ews" real data is too old, the score, the alert flag and the contributions
                // text are all cleared together.
                if (ticks - DSDateTime.GetTimeSpanSeconds(h1["ews"]) > expire_time_ews)
                {
                    h["ews"] = 0.0;
                    h["ews_alert"] = 0.0;
                    channels_info.last_object["ews_contributions"] = "";
                }
                // event unified computations
                if (h["ecg_events"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["ecg_events"]) > expire_time_ecg_events)
                        h["ecg_events"] = 0.0;
                if (h["ecg_events2"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["ecg_events2"]) > expire_time_ecg_events)
                        h["ecg_events2"] = 0.0;
                if (h["eeg_events"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["eeg_events"]) > expire_time_eeg_events)
                        h["eeg_events"] = 0.0;
                if (h["eeg_events2"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["eeg_events2"]) > expire_time_eeg_events)
                        h["eeg_events2"] = 0.0;
                if (h["sleep_events"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["sleep_events"]) > expire_time_sleep_events)
                        h["sleep_events"] = 0.0;
                if (h["sleep_events2"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["sleep_events2"]) > expire_time_sleep_events)
                        h["sleep_events2"] = 0.0;

                // sleep quality
                if (h["sleep_quality"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["sleep_quality"]) > expire_time_sleep_events)
                        h["sleep_quality"] = 0.0;
                // sleep stages
                if (h["sleep_stage"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["sleep_stage"]) > expire_time_sleep_events)
                        h["sleep_stage"] = 0.0;

                // CoSv
                if (h["cardiac_output"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["cardiac_output"]) > expire_time_CoSv)
                        h["cardiac_output"] = 0.0;
                if (h["stroke_volume"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["stroke_volume"]) > expire_time_CoSv)
                        h["stroke_volume"] = 0.0;
                if (h["TFC"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["TFC"]) > expire_time_CoSv)
                        h["TFC"] = 0.0;
                if (h["SVRI"] != 0.0)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h1["SVRI"]) > expire_time_CoSv)
                        h["SVRI"] = 0.0;

                // ECG bits run at most once a second. QRS runs only right after them, so it always
                // sees freshly computed bits, and all six "qrs*" keys get the pass stamp.
                if (Enable_ECG_Bits)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["ecg_bits"]) > 1.0)
                    {
                        Calculate_ECG_Bits();

                        // Calculate ECG QRS
                        if (Enable_ECG_QRS)
                        {
                            Calculate_ECG_QRS();

                            h2["qrs"] = last_update;
                            h2["qrs_st_interval"] = last_update;
                            h2["qrs_qt_interval"] = last_update;
                            h2["qrs_st_elevation"] = last_update;
                            h2["qrs_st_delta"] = last_update;
                            h2["qrs_pr_interval"] = last_update;
                        }

                        h2["ecg_bits"] = last_update;
                    }
                // PWV is nested here so that it follows the PL bits update it depends on.
                if (Enable_PL_Bits)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["pl_bits"]) > 1.0)
                    {
                        Calculate_PL_Bits();

                        if (Enable_PL_PWV)
                            Calculate_PL_PWV();

                        h2["pl_bits"] = last_update;
                    }

                // RR
                if (Enable_RR)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["rr"]) > 2.0)
                    {
                        Calculate_RR();

                        h2["rr"] = last_update;
                    }

                // Respiration
                if (Enable_Respiration && ticks - DSDateTime.GetTimeSpanSeconds(h2["respiration_calcimp"]) > update_time_respiration)
                {
                    Calculate_Respiration();

                    h2["respiration_calcimp"] = last_update;
                    h2["respiration_rate"] = last_update;
                }
                else if (Enable_RespirationRate && ticks - DSDateTime.GetTimeSpanSeconds(h2["respiration_rate"]) > update_time_respiration)
                {
                    // Respiration Rate Calculation
                    Calculate_RespirationRate();
                    h2["respiration_rate"] = last_update;
                }
                // Tension has its own stamp but shares update_time_respiration.
                if (Enable_RespirationTension)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["respiration_tension"]) > update_time_respiration)
                    {
                        Calculate_RespirationTension();
                        h2["respiration_tension"] = last_update;
                    }

                // BloodPressure
                if (Enable_BloodPressure)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["bp_sys_calc"]) > update_time_bp)
                    {
                        Calculate_BloodPressure();

                        h2["bp_sys_calc"] = last_update;
                        h2["bp_dia_calc"] = last_update;
                    }

                // HRV
                if (Enable_HRV)
                    if (!Enable_SleepStages)
                    {
                        if (ticks - DSDateTime.GetTimeSpanSeconds(h2["hrv"]) > update_time_hrv)
                        {
                            Calculate_HRV();

                            h2["hrv_sdnn"] = last_update;
                            h2["hrv_vlf"] = last_update;
                            h2["hrv_lf"] = last_update;
                            h2["hrv_hf"] = last_update;
                            h2["hrv_tp"] = last_update;
                            h2["hrv_lfhf"] = last_update;
                            h2["hrv_relax"] = last_update;

                            h2["hrv"] = last_update;

                            // spectogram
                            if (Enable_HRV_Spectogram)
                                h2["hrv_spect"] = last_update;
                        }
                    }

                // EWS is rescored at most every 10 seconds. It reads the last values that the
                // steps above may just have refreshed or expired.
                if (Enable_EWS)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["ews"]) > 10.0)
                    {
                        Calculate_EWS();

                        h2["ews"] = last_update;
                    }
                // Event Calculation
                if (Enable_Event)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["event"]) > 2.0)
                    {
                        Calculate_Event();

                        h2["event"] = last_update;
                    }

                // Alert 
                if (Enable_Alert)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["alert"]) > 2.0)
                    {
                        Calculate_Alert();

                        h2["alert"] = last_update;
                    }

                // ECG events
                if (Enable_ECGEvents)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["ecg_events"]) > 2.0)
                    {
                        Calculate_ECGEvents();
                        h2["ecg_events"] = last_update;
                    }

                // EEG events
                if (Enable_EEGEvents)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["eeg_events"]) > 4.0)
                    {
                        Calculate_EEGEvents();
                        h2["eeg_events"] = last_update;
                    }

                // CoSv
                if (Enable_CoSv)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["cardiac_output"]) > 4.0)
                    {
                        Calculate_CoSv();

                        h2["cardiac_output"] = last_update;
                        h2["stroke_volume"] = last_update;
                        h2["TFC"] = last_update;
                        h2["SVRI"] = last_update;
                    }

                // sleep events
                if (Enable_SleepEvents)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["sleep_events"]) > 4.0)
                    {
                        Calculate_SleepEvents();
                        h2["sleep_events"] = last_update;
                    }

                // sleep stages
                if (Enable_SleepStages)
                    if (ticks - DSDateTime.GetTimeSpanSeconds(h2["sleep_stage"]) > 4.0)
                    {
                        Calculate_SleepStages();
                        h2["sleep_stage"] = last_update;

                        // calculate HRV based on stages
                        if (Enable_HRV)
                        {
                            h2["hrv_vlf"] = last_update;
                            h2["hrv_lf"] = last_update;
                            h2["hrv_hf"] = last_update;
                            h2["hrv_tp"] = last_update;
                            h2["hrv_lfhf"] = last_update;
                            h2["hrv_relax"] = last_update;

                            h2["hrv"] = last_update;

                            // spectogram
                            if (Enable_HRV_Spectogram)
                                h2["hrv_spect"] = last_update;
                        }
                    }

                return 1;
            }

            return 2;
        }
        #endregion

        #region EWS computation
        /// <summary>
        /// Resets the EWS outputs and stamps, and creates the engine if allowed. The outputs are
        /// zeroed even when EWS is disabled, in which case it returns -1.
        /// </summary>
        public virtual int Init_EWS()
        {
            channels_info.last_value["ews"] = 0.0;
            channels_info.last_value["ews_alert"] = 0.0;
            channels_info.last_object["ews_contributions"] = "";
            if (Enable_EWS == false)
                return -1;

            // The engine is created only when the permission check returns 1 or more and no engine
            // exists yet. If permission is missing, this still returns 1, but Calculate_EWS will
            // return -1 because the engine stays null.
            if (CheckPermission("OPT_EWS") >= 1)
                if (EWSEngine == null)
                {
                    if (EWSEngine == null)
                    {
                        EWSEngine = new DTEWSEngine(DSC);
                        EWSEngine.Initialize(3);
                    }
                }

            // Zero stamps make EWS due on the first pass. Until Calculate_EWS records real data,
            // the expiry sweep in Calculate keeps clearing "ews".
            channels_info.last_update_time["ews"] = 0;
            channels_info.last_realdata_time["ews"] = 0;

            return 1;
        }

        /// <summary>
        /// Computes an early-warning score from the current last values and stores it with its
        /// alert flag and contribution text. It then extends the "ews" channel with the score. It
        /// returns -1 when disabled, when there is no engine, or when no reference channel exists;
        /// otherwise it returns 1.
        /// </summary>
        public virtual int Calculate_EWS()
        {
            if ((Enable_EWS == false) || (EWSEngine == null))
                return -1;

            try
            {
                // Any input left at 0 or outside its accepted range is handed to the engine as 0.
                double hr = 0, spo2 = 0, temp = 0, rr = 0, bp = 0;
                double qst = 0, kdk = 0;
                int events = 0, cond = 0, conc = 0;

                // HR is taken directly when it lies between 30 and 220. Otherwise it is derived
                // from an RR interval of at least 270. For example, an RR of 750 gives 60000 / 750
                // = 80.
                if (channels_info.last_value["hr"] >= 30 && channels_info.last_value["hr"] <= 220)
                    hr = channels_info.last_value["hr"];
                else if (channels_info.last_value["rr"] >= 270)
                {
                    hr = 60000.0 / channels_info.last_value["rr"];
                }
                if (channels_info.last_value["spo2"] > 40 && channels_info.last_value["spo2"] <= 100)
                    spo2 = channels_info.last_value["spo2"];
                if (channels_info.last_value["temperature"] > 20.0 && channels_info.last_value["temperature"] < 60)
                    temp = channels_info.last_value["temperature"];
                // A temperature between 33 and 40 inclusive is raised by 1 before scoring. For
                // example, 36.5 becomes 37.5. Values between 20 and 33 pass through unchanged.
                if (temp >= 33 && temp <= 40)
                    temp += 1;
                
                if (channels_info.last_value["respiration_rate"] >= 4 && channels_info.last_value["respiration_rate"] <= 40)
                    rr = channels_info.last_value["respiration_rate"];
                // A measured systolic pressure between 20 and 220 (exclusive) takes priority. The
                // calculated one is used only when the measured value is missing or out of range.
                if (channels_info.last_value["bp_sys"] > 20 && channels_info.last_value["bp_sys"] < 220)
                    bp = channels_info.last_value["bp_sys"];
                else if (channels_info.last_value["bp_sys_calc"] > 20 && channels_info.last_value["bp_sys_calc"] < 220)
                    bp = channels_info.last_value["bp_sys_calc"];
                if (channels_info.last_value["qrs_st_delta"] != 0)
                    qst = channels_info.last_value["qrs_st_delta"];
                if (channels_info.last_value["hrv_relax"] != 0)
                    kdk = channels_info.last_value["hrv_relax"];
                // The first ECG event code is preferred, with the second used only when the first
                // is not positive. The value is truncated to an int.
                if (channels_info.last_value["ecg_events"] > 0)
                    events = (int)channels_info.last_value["ecg_events"];
                else if (channels_info.last_value["ecg_events2"] > 0)
                    events = (int)channels_info.last_value["ecg_events2"];
                if (channels_info.last_value["condition"] > 0)
                    cond = (int)channels_info.last_value["condition"];

                if (channels_info.last_value["conciousness"] > 0)
                    conc = (int)channels_info.last_value["conciousness"];


                DateTime _now = DateTime.UtcNow;
                long time = 0;
                // The data time is the sample count of the first available channel times its
                // XStep, trying ecg, pl, hr, respiration_rate, respiration and then ews. For
                // example, 5000 samples at an XStep of 0.004 give 20. If none of these channels
                // exists, the current UTC time converted with GetTimeSpanSeconds is used.
                if (channels_info.channel["ecg"] != null)
                    time = (long)(GetChannelSize(channels_info.channel["ecg"]) * channels_info.channel["ecg"].XStep);
                else if (channels_info.channel["pl"] != null)
                    time = (long)(GetChannelSize(channels_info.channel["pl"]) * channels_info.channel["pl"].XStep);
                else if (channels_info.channel["hr"] != null)
                    time = (long)(GetChannelSize(channels_info.channel["hr"]) * channels_info.channel["hr"].XStep);
                else if (channels_info.channel["respiration_rate"] != null)
                {
                    time = (long)(GetChannelSize(channels_info.channel["respiration_rate"]) * channels_info.channel["respiration_rate"].XStep);
                }
                else if (channels_info.channel["respiration"] != null)
                {
                    time = (long)(GetChannelSize(channels_info.channel["respiration"]) * channels_info.channel["respiration"].XStep);
                }
                else if (channels_info.channel["ews"] != null)
                {
                    time = (long)(GetChannelSize(channels_info.channel["ews"]) * channels_info.channel["ews"].XStep);
                }
                else
                {
                    time = (long)(DSDateTime.GetTimeSpanSeconds(_now.Ticks));
                }

                double kk = EWSEngine.CalculateEWS(
                    (DSDateTime)DateTime.UtcNow, time, hr, spo2, temp, rr, bp, conc, cond, qst, kdk, events);

                // A negative score leaves the previous EWS outputs untouched.
                if (kk >= 0)
                {
                    int bb = EWSEngine.ews_alert;
                    double aa = EWSEngine.hr_contribution;
                    double ao = EWSEngine.spo2_contribution;
                    double at = EWSEngine.temperature_contribution;
                    double ar = EWSEngine.respiration_rate_contribution;
                    double ab = EWSEngine.bp_sys_contribution;

                    // set data
                    channels_info.last_value["ews"] = kk;
                    // Recording the real-data time here is what stops the expiry sweep in
                    // Calculate from clearing the score.
                    channels_info.last_realdata_time["ews"] = DSDateTime.NowTicks();
                    channels_info.last_realdata_index["ews"] = time;

                    // Only a positive engine alert sets the flag; zero or negative values both
                    // give 0.
                    if (bb > 0)
                    {
                        channels_info.last_value["ews_alert"] = 1;
                    }
                    else
                        channels_info.last_value["ews_alert"] = 0;

                    // The text is rebuilt from scratch on each successful score. A contribution is
                    // included only when it is non-negative, scaled to a rounded percent. For
                    // example, 0.256 gives "HR:26% ".
                    channels_info.last_object["ews_contributions"] = "";

                    if (aa >= 0)
                    {
                        channels_info.last_object["ews_contributions"] += "HR:" + Math.Round(aa * 100).ToString() + "% ";
                    }

                    if (ao >= 0)
                    {
                        channels_info.last_object["ews_contributions"] += "SpO2:" + Math.Round(ao * 100).ToString() + "% ";
                    }

                    if (at >= 0)
                    {
                        channels_info.last_object["ews_contributions"] += "Temp:" + Math.Round(at * 100).ToString() + "% ";
                    }

                    if (ar >= 0)
                    {
                        channels_info.last_object["ews_contributions"] += "Resp:" + Math.Round(ar * 100).ToString() + "% ";
                    }

                    if (ab >= 0)
                    {
                        channels_info.last_object["ews_contributions"] += "BP: " + Math.Round(ab * 100).ToString() + "% ";
                    }
                    
                }

            }
            catch
            {
            }

            // The channel is extended only while there is a positive score and an "ews" channel
            // exists.
            if (channels_info.last_value["ews"] > 0.0)
                if (channels_info.channel["ews"] != null)
                {
                    double x, len, r = 1;
                    DT.Lib1.DO.Signal.DTChannel c;

                    // The reference channel whose length drives the fill is the first one found
                    // among primary, ecg, pl, hr and rr.
                    c = channels_info.channel["primary"];
                    if (c == null)
                        c = channels_info.channel["ecg"];
                    if (c == null)
                        c = channels_info.channel["pl"];
                    if (c == null)
                        c = channels_info.channel["hr"];
                    if (c == null)
                        c = channels_info.channel["rr"];
                    if (c == null)
                        return -1;

                    // `r` converts reference samples into ews samples. For example, ews at 1 Hz
                    // against a reference at 250 Hz gives r = 0.004, so reference sample 500 maps
                    // to ews sample 2.
                    if (channels_info.channel["ews"] != null)
                        if (c != null)
                            if (channels_info.channel["ews"].frequency != c.frequency)
                                r = channels_info.channel["ews"].frequency / c.frequency;

                    len = GetChannelSize(c);
                    // The stored ews index is divided by `r` to convert it back into reference
                    // samples, marking where the previous fill stopped.
                    x = (double)channels_info.last_update_index["ews"] / r;

                    // If the reference has not grown since the last fill, there is nothing to
                    // write.
                    if ((long)len == (long)x)
                        return 1;

                    if (TimeMax > 0 && (len * c.XStep) > TimeMax)
                    { 
                        len = TimeMax / c.XStep;
                    }

                    if (TimeStart > 0 && (x * c.XStep) < TimeStart)
                    {
                        x = TimeStart / c.XStep;
                    }

                    // The ews channel is resized to cover the new reference length in its own
                    // sample units.
                    if (channels_info != null)
                        channels_info.channel["ews"].SetSizeC(len * r);

                    // Writes the score times 10 for each new reference sample. When r is below 1,
                    // several consecutive i values land on the same ews index and simply overwrite
                    // it.
                    for (int i = (int)x; i < len; i++)
                    {
                        if (channels_info.channel["ews"] != null)
                        {
                            // Outside continuous mode, once the ews index is further than
                            // expire_time_ews × frequency past the last real-data index, the score
                            // is set to 0. Because `last_value` itself is cleared, every later
                            // sample in this loop is also written as 0.
                            if (ContinuesMode == false)
                                if ((double)(i * r) - (double)channels_info.last_realdata_index["ews"] > expire_time_ews * channels_info.channel["ews"].frequency) // expired since last data time
                                {
                                    channels_info.last_value["ews"] = 0.0;
                                }

                            channels_info.channel["ews"][(int)(i * r)] = channels_info.last_value["ews"] * 10.0;
                        }
                    }
                    // update last indexes
                    channels_info.last_update_index["ews"] = len * r;

                }
            return 1;
        }
        #endregion
    }
}

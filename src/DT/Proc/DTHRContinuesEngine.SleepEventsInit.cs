/*
 * Sets up sleep-event detection: it creates the one-sample-per-second "sleep_events" channel if it
 * is missing, resets the progress counters for "sleep_events" and "sleep_events2", and picks which
 * recorded channels serve as airflow, effort belt and heart rate. It then puts moving-average
 * beat-to-beat filters into the shared filters table. Each filter key is the chosen channel name
 * plus a suffix such as "_rate", "_rate2", "_apnea", "_apnea2" or "_average". The chosen names are
 * stored in fields, so code that reads the table must rebuild the same keys from them. The method
 * returns -1 when the feature is disabled or there is no respiration channel, and 1 otherwise.
 */
using System;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Proc.EventEngines;
using GALRALIX.DT.Lib1.DO.Events;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils.DSMath;
using GALRALIX.DT.Lib1.DO.Trend;
using GALRALIX.DT.Lib1.DO.Summary;
using static GALRALIX.DT.Lib1.DO.DTDescriptor;

namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine : DTObjectBase
    {

        //---------------------------------------------------------- 
        public virtual int Init_SleepEvents()
        {

            // When the feature is disabled, the method returns -1 before it touches anything, so
            // the channel table, the counters and the filters all stay as they were.
            if (!Enable_SleepEvents)
                return -1;
            // A respiration channel is required, because the new event channel copies its start
            // time and date mode from it; without one, nothing else is set up.
            if (channels_info.channel["respiration"] == null)
                return -1;//no respiration then return

            //---------------------------------------------------------- 
            if (channels_info.channel["sleep_events"] == null)
            {
                // The event channel is built only when none exists yet, so an existing channel and
                // its settings are kept across repeated calls.
                var ch2 = new DT.Lib1.DO.Signal.DTChannel();
                // With frequency 1 and XStep 1 under the "s" label, the channel holds one UInt16
                // value per second of recording.
                ch2.frequency = 1;
                ch2.DataType = DSDataType.UInt16;
                SetupChannelData(ch2, data_chunk_size_sec, 300, 0, 0, 0, 0, 1, 1);
                ch2.ch_cattype = GALRALIX.DT.Lib1.DO.DTChCatType.Events;
                ch2.ch_type1 = Convert.ToInt32(DTChType.Ch_Events_Sleep);
                ch2.status = 0;
                ch2.XStart = 0;
                ch2.XStep = 1;
                ch2.VStart = 0;
                ch2.VStep = 1;
                ch2.XLabel = "s";
                ch2.VLabel = "";
                ch2.Min = 0;
                ch2.Max = 5000;
                ch2.view_type = 3;
                // The start date and date mode are copied from the respiration channel so both
                // channels sit on the same time axis.
                ch2.StartDate = channels_info.channel["respiration"].StartDate;
                ch2.datetime_mode = channels_info.channel["respiration"].datetime_mode;
                channels_info.channel["sleep_events"] = ch2;
            }
            // These counters are zeroed on every call, even when the channel already existed, so
            // the processing of sleep_events and sleep_events2 restarts at index 0 and time 0.
            channels_info.last_update_time["sleep_events"] = 0;
            channels_info.last_realdata_time["sleep_events"] = 0;
            channels_info.last_update_index["sleep_events"] = 0;

            channels_info.last_update_time["sleep_events2"] = 0;
            channels_info.last_realdata_time["sleep_events2"] = 0;
            channels_info.last_update_index["sleep_events2"] = 0;

            //------------- 
            respiration_flow_ch = "respiration";
            // The defaults are set first so each field always holds a name. When no matching
            // channel exists, that name's null check below skips the filters for it.
            respiration_effort_belt_ch = "respiration_effort_belt";
            respiration_effort_belt2_ch = "respiration_effort_belt2";

            //------------- 
            if (channels_info.channel["respiration"] != null)
                respiration_flow_ch = "respiration";
            else if (channels_info.channel["respiration_pressure"] != null)
                respiration_flow_ch = "respiration_pressure";
            else if (channels_info.channel["respiration_temp"] != null)
                respiration_flow_ch = "respiration_temp";
            else if (channels_info.channel["respiration_impedance"] != null)
                respiration_flow_ch = "respiration_impedance";
            else if (channels_info.channel["respiration_calcimp"] != null)
                respiration_flow_ch = "respiration_calcimp";

            //------------- 
            if (channels_info.channel["respiration_effort_belt"] != null)
                respiration_effort_belt_ch = "respiration_effort_belt";
            else if (channels_info.channel["respiration_effort_belt2"] != null)
                respiration_effort_belt_ch = "respiration_effort_belt2";
            else if (channels_info.channel["respiration_impedance"] != null)
                respiration_effort_belt_ch = "respiration_impedance";
            else if (channels_info.channel["respiration_calcimp"] != null)
                respiration_effort_belt_ch = "respiration_calcimp";

            //------------- 
            hr_ch = "hr";
            // hr is preferred over rr. If neither exists, hr_ch stays "hr" and the heart-rate
            // filter block below is skipped.
            if (channels_info.channel["hr"] != null)
                hr_ch = "hr";
            else if (channels_info.channel["rr"] != null)
                hr_ch = "rr";

            //---------------------------------------------------------- 
            //Filter 
            //---------------------------------------------------------- 
            if (filters == null)
            {
                // The table is created only once. Later calls keep any other entries and replace
                // only the keys written below with new filter objects, so those filters start with
                // fresh settings.
                filters = new DSHashtable<DTBeatToBeatFilter>();
            }

            //---------------------------------------------------------- 
            //(*) rate_estimation 
            //---------------------------------------------------------- 
            if (channels_info.channel[hr_ch] != null)
            {
                // Filter coefficients are in samples, that is frequency times seconds, as the
                // "//sec" notes say. At 25 Hz this gives HighPass 300 (12 s), LowPass 12.5,
                // BufferSize 25, Waves_Coeff 5, WavesMin 25 and WavesMax 500.
                var ch_name = hr_ch;
                var freq = channels_info.channel[ch_name].frequency;
                DTBeatToBeatFilterMovingAverage bbfilter_hr = new DTBeatToBeatFilterMovingAverage();
                bbfilter_hr.HighPass_Coeff = freq * 6 * 2; //sec;
                bbfilter_hr.LowPass_Coeff = freq * 0.5; //sec;
                bbfilter_hr.BufferSize = (int)(freq * 1);
                bbfilter_hr.Waves_Coeff = (int)(freq * 0.2);
                // The int cast truncates, so below 5 Hz freq*0.2 drops under one sample; at 4 Hz,
                // 0.8 becomes 0. The clamp raises it to 1.
                if (bbfilter_hr.Waves_Coeff <= 0) bbfilter_hr.Waves_Coeff = 1;
                bbfilter_hr.WavesBufferSize = 6; // heart_rate_waves_buffersize
                bbfilter_hr.WavesMin_Coeff = freq * 1;
                bbfilter_hr.WavesMax_Coeff = freq * 20;
                bbfilter_hr.WavesBiDirectional = false;
                // The key follows the chosen name, giving "hr_rate2" or "rr_rate2", so a lookup
                // must build it from hr_ch the same way.
                filters[ch_name + "_rate2"] = bbfilter_hr;
            }

            //--------------------------------------------------------- 
            //rate 
            //(*) rate_estimation 
            //---------------------------------------------------------- 
            if (channels_info.channel[respiration_flow_ch] != null)
            {
                var ch_name = respiration_flow_ch;
                var freq = channels_info.channel[ch_name].frequency;
                {
                    // The flow channel gets two rate filters with identical windows. "_rate"
                    // leaves WavesBiDirectional at the filter's default, while "_rate2" sets it to
                    // false.
                    DTBeatToBeatFilterMovingAverage bbfilter_resp = new DTBeatToBeatFilterMovingAverage();
                    bbfilter_resp.HighPass_Coeff = freq * 6 * 2; //sec;
                    bbfilter_resp.LowPass_Coeff = freq * 0.5; //sec;
                    bbfilter_resp.BufferSize = (int)(freq * 1);
                    bbfilter_resp.Waves_Coeff = (int)(freq * 0.2);
                    if (bbfilter_resp.Waves_Coeff <= 0) bbfilter_resp.Waves_Coeff = 1;
                    bbfilter_resp.WavesBufferSize = 6; // heart_rate_waves_buffersize
                    bbfilter_resp.WavesMin_Coeff = freq * 1;
                    bbfilter_resp.WavesMax_Coeff = freq * 20;
                    filters[ch_name + "_rate"] = bbfilter_resp;
                }
                {
                    // This is the second rate filter for flow, built as a separate object so the
                    // "_rate" entry keeps its own settings.
                    DTBeatToBeatFilterMovingAverage bbfilter_resp = new DTBeatToBeatFilterMovingAverage();
                    bbfilter_resp.HighPass_Coeff = freq * 6 * 2; //sec;
                    bbfilter_resp.LowPass_Coeff = freq * 0.5; //sec;
                    bbfilter_resp.BufferSize = (int)(freq * 1);
                    bbfilter_resp.Waves_Coeff = (int)(freq * 0.2);
                    if (bbfilter_resp.Waves_Coeff <= 0) bbfilter_resp.Waves_Coeff = 1;
                    bbfilter_resp.WavesBufferSize = 6; // heart_rate_waves_buffersize
                    bbfilter_resp.WavesMin_Coeff = freq * 1;
                    bbfilter_resp.WavesMax_Coeff = freq * 20;
                    bbfilter_resp.WavesBiDirectional = false;
                    filters[ch_name + "_rate2"] = bbfilter_resp;
                }
                //--------------------------------------------------------- 
            }

            // The chosen effort channel gets the same "_rate"/"_rate2" pair. Its key may carry a
            // belt name or, as a fallback, an impedance channel name.
            if (channels_info.channel[respiration_effort_belt_ch] != null)
            {
                var ch_name = respiration_effort_belt_ch;
                var freq = channels_info.channel[ch_name].frequency;
                {
                    DTBeatToBeatFilterMovingAverage bbfilter_resp = new DTBeatToBeatFilterMovingAverage();
                    bbfilter_resp.HighPass_Coeff = freq * 6 * 2; //sec;
                    bbfilter_resp.LowPass_Coeff = freq * 0.5; //sec;
                    bbfilter_resp.BufferSize = (int)(freq * 1);
                    bbfilter_resp.Waves_Coeff = (int)(freq * 0.2);
                    if (bbfilter_resp.Waves_Coeff <= 0) bbfilter_resp.Waves_Coeff = 1;
                    bbfilter_resp.WavesBufferSize = 6; // heart_rate_waves_buffersize
                    bbfilter_resp.WavesMin_Coeff = freq * 1;
                    bbfilter_resp.WavesMax_Coeff = freq * 20;
                    filters[ch_name + "_rate"] = bbfilter_resp;
                }
                {
                    DTBeatToBeatFilterMovingAverage bbfilter_resp = new DTBeatToBeatFilterMovingAverage();
                    bbfilter_resp.HighPass_Coeff = freq * 6 * 2; //sec;
                    bbfilter_resp.LowPass_Coeff = freq * 0.5; //sec;
                    bbfilter_resp.BufferSize = (int)(freq * 1);
                    bbfilter_resp.Waves_Coeff = (int)(freq * 0.2);
                    if (bbfilter_resp.Waves_Coeff <= 0) bbfilter_resp.Waves_Coeff = 1;
                    bbfilter_resp.WavesBufferSize = 6; // heart_rate_waves_buffersize
                    bbfilter_resp.WavesMin_Coeff = freq * 1;
                    bbfilter_resp.WavesMax_Coeff = freq * 20;
                    bbfilter_resp.WavesBiDirectional = false;
                    filters[ch_name + "_rate2"] = bbfilter_resp;
                }
                //--------------------------------------------------------- 
            }

            // The second belt gets only the "_rate2" filter. When the effort choice already fell
            // back to respiration_effort_belt2, this block writes that same key again with
            // identical settings.
            if (channels_info.channel[respiration_effort_belt2_ch] != null)
            {
                var ch_name = respiration_effort_belt2_ch;
                var freq = channels_info.channel[ch_name].frequency;
                {
                    //--------------------------------------------------------- 
                    DTBeatToBeatFilterMovingAverage bbfilter_resp = new DTBeatToBeatFilterMovingAverage();
                    bbfilter_resp.HighPass_Coeff = freq * 6 * 2; //sec;
                    bbfilter_resp.LowPass_Coeff = freq * 0.5; //sec;
                    bbfilter_resp.BufferSize = (int)(freq * 1);
                    bbfilter_resp.Waves_Coeff = (int)(freq * 0.2);
                    if (bbfilter_resp.Waves_Coeff <= 0) bbfilter_resp.Waves_Coeff = 1;
                    bbfilter_resp.WavesBufferSize = 6; // heart_rate_waves_buffersize
                    bbfilter_resp.WavesMin_Coeff = freq * 1;
                    bbfilter_resp.WavesMax_Coeff = freq * 20;
                    bbfilter_resp.WavesBiDirectional = false;
                    filters[ch_name + "_rate2"] = bbfilter_resp;
                }
                //--------------------------------------------------------- 
            }

            //---------------------------------------------------------- 
            if (channels_info.channel["spo2"] != null)
            {
                { // lowspo2 
                    var ch_name = "spo2";
                    var freq = channels_info.channel[ch_name].frequency;
                    // The SpO2 filter uses much slower windows. At 1 Hz this gives HighPass 60 (60
                    // s), LowPass 6, BufferSize 60 and Waves_Coeff 1, with wave lengths limited to
                    // 20 to 100 samples.
                    var bbfilter = new DTBeatToBeatFilterMovingAverage();
                    bbfilter.HighPass_Coeff = freq * 60; //sec;
                    bbfilter.LowPass_Coeff = freq * 6; //sec;
                    bbfilter.BufferSize = (int)(freq * 60);
                    bbfilter.Waves_Coeff = (int)(freq * 1);
                    if (bbfilter.Waves_Coeff <= 0) bbfilter.Waves_Coeff = 1;
                    bbfilter.WavesBufferSize = 6; // sleep_mode_parameters.heart_rate_waves_buffersize
                    bbfilter.WavesMin_Coeff = freq * 20;
                    bbfilter.WavesMax_Coeff = freq * 100;
                    bbfilter.WavesMin_Amplitude = 4; // min waves amplitude value in spo2 sample unit 
                    // Together with the minimum above, only waves whose amplitude falls between 4
                    // and 15 SpO2 units fit the configured bounds.
                    bbfilter.WavesMax_Amplitude = 15;
                    // The empty-string prefix only turns the name into a string, so the key
                    // becomes "spo2_apnea".
                    filters["" + ch_name + "_apnea"] = bbfilter;//apnea
                }
            }

            if (channels_info.channel[respiration_flow_ch] != null)
            {
                var ch_name = respiration_flow_ch;
                var freq = channels_info.channel[ch_name].frequency;
                // One variable holds both apnea filters for this channel. A new object is assigned
                // before the second is configured, so the "_apnea" entry is not changed
                // afterwards.
                var bbfilter = new DTBeatToBeatFilterMovingAverage();
                {
                    // "_apnea" uses 30 s and 3 s windows over a 60 s buffer. At 10 Hz that is
                    // HighPass 300, LowPass 30, BufferSize 600, WavesMin 200 and WavesMax 1000.
                    bbfilter.HighPass_Coeff = freq * 30; //sec;
                    bbfilter.LowPass_Coeff = freq * 3; //sec;
                    bbfilter.BufferSize = (int)(freq * 60);
                    bbfilter.Waves_Coeff = (int)(freq * 1);
                    if (bbfilter.Waves_Coeff <= 0) bbfilter.Waves_Coeff = 1;
                    bbfilter.WavesBufferSize = 6; // sleep_mode_parameters.heart_rate_waves_buffersize
                    bbfilter.WavesMin_Coeff = freq * 20;
                    bbfilter.WavesMax_Coeff = freq * 100;

                    //longap
                    bbfilter.AvarageMinMix_Coeff = freq * 300; //sec;
                    // The extra min-max averaging covers 300 s with a 20 s buffer, which is 3000
                    // and 200 samples at 10 Hz. It is left uncast, unlike BufferSize.
                    bbfilter.AvarageMinMix_BufferSize = freq * 20;

                    filters[ch_name + "_apnea"] = bbfilter; //apnea
                }
                {
                    // A fresh object keeps "_apnea" and "_apnea2" independent even though both
                    // come from the same variable.
                    bbfilter = new DTBeatToBeatFilterMovingAverage();
                    bbfilter.HighPass_Coeff = freq * 60; //sec;
                    bbfilter.LowPass_Coeff = freq * 6; //sec;
                    bbfilter.BufferSize = (int)(freq * 60);
                    bbfilter.Waves_Coeff = (int)(freq * 1);
                    if (bbfilter.Waves_Coeff <= 0) bbfilter.Waves_Coeff = 1;
                    bbfilter.WavesBufferSize = 6; // sleep_mode_parameters.heart_rate_waves_buffersize
                    bbfilter.WavesMin_Coeff = freq * 20;
                    bbfilter.WavesMax_Coeff = freq * 100;
                    bbfilter.WavesMin_Amplitude = 1; // min waves amplitude value in sample unit 
                    // Compared with "_apnea", "_apnea2" doubles the windows to 60 s and 6 s, drops
                    // the min-max averaging, and adds a minimum wave amplitude of 1 with amplitude
                    // type 2.
                    bbfilter.WavesAmplitudeType = 2;
                    filters[ch_name + "_apnea2"] = bbfilter; //apnea
                }
            }

            // The chosen effort channel gets the same "_apnea"/"_apnea2" pair as airflow, keyed by
            // respiration_effort_belt_ch, with identical per-second settings scaled by its own
            // frequency.
            if (channels_info.channel[respiration_effort_belt_ch] != null)
            {
                var ch_name = respiration_effort_belt_ch;
                var freq = channels_info.channel[ch_name].frequency;
                var bbfilter = new DTBeatToBeatFilterMovingAverage();
                {
                    bbfilter.HighPass_Coeff = freq * 30; //sec;
                    bbfilter.LowPass_Coeff = freq * 3; //sec;
                    bbfilter.BufferSize = (int)(freq * 60);
                    bbfilter.Waves_Coeff = (int)(freq * 1);
                    if (bbfilter.Waves_Coeff <= 0) bbfilter.Waves_Coeff = 1;
                    bbfilter.WavesBufferSize = 6; // sleep_mode_parameters.heart_rate_waves_buffersize
                    bbfilter.WavesMin_Coeff = freq * 20;
                    bbfilter.WavesMax_Coeff = freq * 100;

                    //longap
                    bbfilter.AvarageMinMix_Coeff = freq * 300; //sec;
                    // At 25 Hz the averaging settings come to 7500 and 500 samples. Because the
                    // values scale with frequency, belts sampled at different rates still cover
                    // the same 300 s and 20 s.
                    bbfilter.AvarageMinMix_BufferSize = freq * 20;
                    filters[ch_name + "_apnea"] = bbfilter; //apnea
                }
                {
                    // A new object is needed again so this second belt filter does not overwrite
                    // the settings stored under "_apnea".
                    bbfilter = new DTBeatToBeatFilterMovingAverage();
                    bbfilter.HighPass_Coeff = freq * 60; //sec;
                    bbfilter.LowPass_Coeff = freq * 6; //sec;
                    bbfilter.BufferSize = (int)(freq * 60);
                    bbfilter.Waves_Coeff = (int)(freq * 1);
                    if (bbfilter.Waves_Coeff <= 0) bbfilter.Waves_Coeff = 1;
                    bbfilter.WavesBufferSize = 6; // sleep_mode_parameters.heart_rate_waves_buffersize
                    bbfilter.WavesMin_Coeff = freq * 20;
                    bbfilter.WavesMax_Coeff = freq * 100;
                    bbfilter.WavesMin_Amplitude = 1; // min waves amplitude value in sample unit 
                    bbfilter.WavesAmplitudeType = 2;
                    filters[ch_name + "_apnea2"] = bbfilter; //apnea
                }
            }

            // The second belt gets the same apnea pair. If the effort choice fell back to this
            // belt, these keys replace the entries just written, with the same settings.
            if (channels_info.channel[respiration_effort_belt2_ch] != null)
            {
                var ch_name = respiration_effort_belt2_ch;
                var freq = channels_info.channel[ch_name].frequency;
                var bbfilter = new DTBeatToBeatFilterMovingAverage();
                {
                    bbfilter.HighPass_Coeff = freq * 30; //sec;
                    bbfilter.LowPass_Coeff = freq * 3; //sec;
                    bbfilter.BufferSize = (int)(freq * 60);
                    bbfilter.Waves_Coeff = (int)(freq * 1);
                    if (bbfilter.Waves_Coeff <= 0) bbfilter.Waves_Coeff = 1;
                    bbfilter.WavesBufferSize = 6; // sleep_mode_parameters.heart_rate_waves_buffersize
                    bbfilter.WavesMin_Coeff = freq * 20;
                    bbfilter.WavesMax_Coeff = freq * 100;

                    //longap
                    bbfilter.AvarageMinMix_Coeff = freq * 300; //sec;
                    bbfilter.AvarageMinMix_BufferSize = freq * 20;
                    filters[ch_name + "_apnea"] = bbfilter; //apnea
                }
                {
                    // As above, the "_apnea2" filter is a separate object from the "_apnea" one
                    // stored a few lines earlier.
                    bbfilter = new DTBeatToBeatFilterMovingAverage();
                    bbfilter.HighPass_Coeff = freq * 60; //sec;
                    bbfilter.LowPass_Coeff = freq * 6; //sec;
                    bbfilter.BufferSize = (int)(freq * 60);
                    bbfilter.Waves_Coeff = (int)(freq * 1);
                    if (bbfilter.Waves_Coeff <= 0) bbfilter.Waves_Coeff = 1;
                    bbfilter.WavesBufferSize = 6; // sleep_mode_parameters.heart_rate_waves_buffersize
                    bbfilter.WavesMin_Coeff = freq * 20;
                    bbfilter.WavesMax_Coeff = freq * 100;
                    bbfilter.WavesMin_Amplitude = 1; // min waves amplitude value in sample unit 
                    bbfilter.WavesAmplitudeType = 2;
                    filters[ch_name + "_apnea2"] = bbfilter; //apnea
                }
            }

            //---------------------------------------------------------- 
            if (channels_info.channel["sleep_snore"] != null)
            {
                {
                    // The snore channel gets one smoothing filter with no wave-detection settings:
                    // a 20 s high-pass, a 1 s low-pass and a 2 s buffer. At 50 Hz these are 1000,
                    // 50 and 100 samples, stored under "sleep_snore_average".
                    var ch_name = "sleep_snore";
                    var freq = channels_info.channel[ch_name].frequency;
                    var bbfilter = new DTBeatToBeatFilterMovingAverage();
                    bbfilter.HighPass_Coeff = freq * 20; //sec;
                    bbfilter.LowPass_Coeff = freq * 1; //sec;
                    bbfilter.BufferSize = (int)(freq * 2);
                    filters[ch_name + "_average"] = bbfilter;
                }
            }

            //---------------------------------------------------------- 

            return 1;
        }
    }
}

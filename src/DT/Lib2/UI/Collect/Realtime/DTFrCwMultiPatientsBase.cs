/*
 * Turns a multi-device collector's latest per-device readings into display values for a remote
 * multi-patient monitor, and routes start, pause, restart and reconnect requests to that
 * collector. The lifecycle methods act only when the inherited collect object is a
 * DTCollectMultiQSocket or, for start and pause, a DTCollectMultiDB. UpdateDeviceWidget reads a
 * device's channel info and decides whether the signal is lost and which alert level applies. It
 * derives a heart rate and fills a DTFrDODeviceValues item with formatted strings and matching
 * numbers, blanking any reading outside its accepted range.
 */
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.UI.Patient;
using GALRALIX.Lib.Ctrl.UI.Widgets;
using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// DTFrCwMultiPatientsBase Class is used to build multi patient Remote monitoring control
    /// </summary>
    public class DTFrCwMultiPatientsBase : DTFrCwBase
    {
        public DTFrCwMultiPatientsBase(GALRALIX.Lib.Ctrl.IDSContext context) : base(context)
        {
        }

        public DTFrCwMultiPatientsBase()
        {
        }


        /// <summary>
        /// Only a DTCollectMultiQSocket collector supports restart; with any other collector, or a
        /// null device, the call does nothing. The device must be a DTHWMultiDeviceBase, because
        /// the direct cast throws otherwise.
        /// </summary>
        protected virtual async Task Restart(DTHWCollectDevice device)
        {
            if(device == null)
            { return; }
            if( !(collect is DTCollectMultiQSocket))
            { return; }
            if (collect is DTCollectMultiQSocket)
            {
                await ((DTCollectMultiQSocket)collect).Restart((DTHWMultiDeviceBase)device);
            }
        }

        /// <summary>
        /// Uses the same gating as Restart: reconnect is forwarded only to a DTCollectMultiQSocket
        /// collector.
        /// </summary>
        protected virtual async Task Reconnect(DTHWCollectDevice device)
        {
            if (device == null)
            { return; }
            if (!(collect is DTCollectMultiQSocket))
            { return; }
            if (collect is DTCollectMultiQSocket)
            {
                await ((DTCollectMultiQSocket)collect).ReConnect((DTHWMultiDeviceBase)device);
            }
        }

        /// <summary>
        /// Unlike Restart and Reconnect, pause also reaches a DTCollectMultiDB collector; any other
        /// collector is ignored.
        /// </summary>
        protected virtual async Task Pause(DTHWCollectDevice device)
        {
            if (device == null)
            { return; }
            if (!(collect is DTCollectMultiQSocket) && !(collect is DTCollectMultiDB))
            { return; }
            if (collect is DTCollectMultiQSocket)
            {
                await ((DTCollectMultiQSocket)collect).Pause((DTHWMultiDeviceBase)device);
            }else if(collect is DTCollectMultiDB)
            {
                await ((DTCollectMultiDB)collect).Pause((DTHWMultiDeviceBase)device);
            }
        }

        /// <summary>
        /// Mirrors Pause: it starts the device on a socket or database collector and ignores any
        /// other collector.
        /// </summary>
        protected virtual async Task Start(DTHWCollectDevice device)
        {
            if (device == null)
            { return; }
            if (!(collect is DTCollectMultiQSocket) && !(collect is DTCollectMultiDB))
            { return; }
            if (collect is DTCollectMultiQSocket)
            {
                await ((DTCollectMultiQSocket)collect).Start((DTHWMultiDeviceBase)device);
            }
            else if (collect is DTCollectMultiDB)
            {
                await ((DTCollectMultiDB)collect).Start((DTHWMultiDeviceBase)device);
            }
        }


        /// <summary>
        /// Fills item in place and returns the same instance; a null item, device or device signal
        /// returns item untouched. There are two paths. When the collector keeps only RR intervals,
        /// or the first signal channel is an RR type, only the heart rate and the lost-signal flag
        /// are computed. Otherwise, for socket, database or QHW collectors, every vital is read
        /// from channels_info.last_value and range-checked.
        /// </summary>
        public static async Task<DTFrDODeviceValues> UpdateDeviceWidget(DTFrDODeviceValues item, DTHWCollectDevice device,DTCollectBase2 collect)
        {
            if (item == null || device == null || device.S == null)
            { return item; }

            DTSignal s = device.S;
            item.Code = device?.Code;
            item.Device = device;
            // These are reset before the checks below so that a lost flag or alert level from an
            // earlier call on the same item does not carry over.
            item.LostSignal = false;
            item.AlertLevel = 0;
            double hr = 0;
            if (collect.CollectOptions.chRROnly || (s != null && s.GetChannel(0) != null && (s.GetChannel(0).ch_cattype == DT.Lib1.DO.DTChCatType.RR || s.GetChannel(0).ch_cattype == DT.Lib1.DO.DTChCatType.RR1)))
            {
                if (collect is DTCollectMultiDB)
                {
                    // Both timestamps are converted to seconds, so the freshness tests compare the
                    // device's last data time with now.
                    var t1 = GALRALIX.Lib.Utils.DSDateTime.GetTimeSpanSeconds(device.DataDeviceLast);
                    var t2 = GALRALIX.Lib.Utils.DSDateTime.GetTimeSpanSeconds(GALRALIX.Lib.Utils.DSDateTime.NowTicks());
                    // A reading counts only if the device sent data within the last 30 seconds,
                    // holds at least one sample and is not flagged as lost.
                    if (device != null && t2 <= (t1 + 30) && device.DataSize >= 1 && !device.DataLost && device.channels_info.last_value["hr"] > 0)
                    {
                        hr = device.channels_info.last_value["hr"];
                    }
                    // When both exist, an RR interval in milliseconds overrides the hr value: 750
                    // ms gives 60000 / 750 = 80 beats per minute.
                    if (device != null && t2 <= (t1 + 30) && device.DataSize >= 1 && !device.DataLost && device.channels_info.last_value["rr"] > 0)
                    {
                        double v = device.channels_info.last_value["rr"];
                        if(v > 0)
                        { hr = 60000 / v; }
                    }
                    // More than 20 seconds without data marks the signal lost, even though
                    // readings up to 30 seconds old are still used above.
                    if ((t2 - t1) > 20)
                    { item.LostSignal = true; }
                }

                if (collect is DTCollectQHW)
                {
                    var t1 = GALRALIX.Lib.Utils.DSDateTime.GetTimeSpanSeconds(device.DataDeviceLast);
                    var t2 = GALRALIX.Lib.Utils.DSDateTime.GetTimeSpanSeconds(GALRALIX.Lib.Utils.DSDateTime.NowTicks());
                    // The QHW collector uses a tighter 10 second freshness window and takes heart
                    // rate from the RR channel only.
                    if (device != null && device.channels_info.channel["rr"] != null && t2 <= t1 + 10 && device.DataSize >= 1 && !device.DataLost)
                    {
                        double v = device.channels_info.last_value["rr"];
                        if (v > 0)
                        { hr = 60000 / v; }
                    }
                    if ((t2 - t1) > 20)
                    { item.LostSignal = true; }
                }
            }else if(collect is DTCollectMultiQSocket || collect is DTCollectMultiDB || collect is  DTCollectQHW)
            {
                if (device != null && device.channels_info != null)
                {
                    var t1 = GALRALIX.Lib.Utils.DSDateTime.GetTimeSpanSeconds(device.DataDeviceLast);
                    // The signal counts as lost if no data arrived for over 20 seconds or the
                    // device itself reports data loss.
                    if ((GALRALIX.Lib.Utils.DSDateTime.GetTimeSpanSeconds(GALRALIX.Lib.Utils.DSDateTime.NowTicks()) - t1) > 20 || device.DataLost)
                    { item.LostSignal = true; }

                    // An alert's severity is shown only if its last update is within 15 seconds of
                    // now, or at any age when its status is 5 or 6.
                    if (device.channels_info.last_update_date?["alert"] != null && device.channels_info.last_update_date["alert"] != GALRALIX.Lib.Utils.DSDateTime.Empty)
                    {
                        if (device.channels_info.last_object?["alert"] != null)
                        {
                            DB.DTDBAlert alert = (DB.DTDBAlert)(device.channels_info.last_object["alert"]);
                            if (Math.Abs(GALRALIX.Lib.Utils.DSDateTime.GetTimeSpanSeconds(device.channels_info.last_update_date["alert"].Ticks - GALRALIX.Lib.Utils.DSDateTime.NowTicks())) <= 15 || alert.Status == 5 || alert.Status == 6)
                            { item.AlertLevel = alert.SeverityLevel; }
                        }
                    }

                    // As on the RR path, a positive RR interval replaces the hr channel value,
                    // converted from milliseconds to beats per minute.
                    if (!device.DataLost && device.channels_info.last_value["hr"] > 0)
                    { hr = device.channels_info.last_value["hr"]; }
                    if (!device.DataLost && device.channels_info.last_value["rr"] > 0)
                    {
                        double v = device.channels_info.last_value["rr"]; 
                        if (v > 0)
                        { hr = 60000 / v; }
                    }
                    #region
                    if (item != null)
                    {
                        // Each vital below follows one pattern. When data is not lost and the
                        // value lies in its accepted range, the s field gets a rounded,
                        // unit-suffixed string and the v field gets the raw number; otherwise the
                        // string is empty and the number is 0. Heart rate is shown only strictly
                        // between 40 and 220.
                        if (!device.DataLost && hr > 40 && hr < 220)
                        {
                            item.sHR = $"{Math.Round(hr, 0)}bpm"; item.vHR = hr;
                        }
                        else
                        {
                            item.sHR = ""; item.vHR = 0;
                        }

                        // Temperature arrives in Celsius and is accepted above 20 and up to 60.
                        if (!device.DataLost && device.channels_info.last_value["temperature"] > 20
                            && device.channels_info.last_value["temperature"] <= 60)
                        {
                            // Units setting 1 converts the value to Fahrenheit: 37 C becomes 37 *
                            // 9 / 5 + 32 = 98.6F.
                            if (MivoNexContext.Global.Properties.GetUnits() == 1)
                            {
                                item.sTemperature = $"{Math.Round(device.channels_info.last_value["temperature"] * 9.0 / 5.0 + 32, 1)}F";
                                item.vTemperature = device.channels_info.last_value["temperature"] * 9.0 / 5.0 + 32;
                            }
                            else
                            {
                                item.sTemperature = $"{Math.Round(device.channels_info.last_value["temperature"], 1)}C";
                                item.vTemperature = device.channels_info.last_value["temperature"];
                            }
                        }
                        else
                        { item.sTemperature = ""; item.vTemperature = 0; }

                        // Measured systolic pressure is preferred; the calculated value is used
                        // only when the measured one falls outside the range above 40 and up to
                        // 220.
                        if (!device.DataLost && device.channels_info.last_value["bp_sys"] > 40
                            && device.channels_info.last_value["bp_sys"] <= 220)
                        { item.sBP = $"{Math.Round(device.channels_info.last_value["bp_sys"], 0)}"; item.vBP = device.channels_info.last_value["bp_sys"]; }
                        else if (!device.DataLost && device.channels_info.last_value["bp_sys_calc"] > 40
                               && device.channels_info.last_value["bp_sys_calc"] <= 220)
                        { item.sBP = $"{Math.Round(device.channels_info.last_value["bp_sys_calc"], 0)}"; item.vBP = device.channels_info.last_value["bp_sys_calc"]; }
                        else
                        { item.sBP = ""; item.vBP = 0; }

                        if (!device.DataLost && device.channels_info.last_value["spo2"] > 20
                            && device.channels_info.last_value["spo2"] <= 100)
                        { item.sSpO2 = $"{Math.Round(device.channels_info.last_value["spo2"], 0)}%"; item.vSpO2 = device.channels_info.last_value["spo2"]; }
                        else
                        { item.sSpO2 = ""; item.vSpO2 = 0; }

                        // Respiration rate accepts 4 to 40 inclusive and keeps one decimal.
                        if (!device.DataLost && device.channels_info.last_value["respiration_rate"] >= 4
                            && device.channels_info.last_value["respiration_rate"] <= 40)
                        { item.sRespirationRate = $"{Math.Round(device.channels_info.last_value["respiration_rate"], 1)}rpm"; item.vRespirationRate = device.channels_info.last_value["respiration_rate"]; }
                        else
                        { item.sRespirationRate = ""; item.vRespirationRate = 0; }

                        if (!device.DataLost && device.channels_info.last_value["ews"] > 0
                           && device.channels_info.last_value["ews"] <= 100)
                        { item.sEWS = $"{Math.Round(device.channels_info.last_value["ews"], 1)}"; item.vEWS = device.channels_info.last_value["ews"]; }
                        else
                        { item.sEWS = ""; item.vEWS = 0; }

                        if (!device.DataLost && device.channels_info.last_value["battery"] > 0 && device.channels_info.last_value["battery"] <= 100)
                        { item.sBattery = $"{Math.Round(device.channels_info.last_value["battery"], 0)}%"; item.vBattery = device.channels_info.last_value["battery"]; }
                        else
                        { item.sBattery = ""; item.vBattery = 0; }

                        if (!device.DataLost && device.channels_info.last_value["qrs_qt_interval"] > 0 && device.channels_info.last_value["qrs_qt_interval"] <= 600)
                        { item.sQTc = $"{Math.Round(device.channels_info.last_value["qrs_qt_interval"], 0)}ms"; item.vQTc = device.channels_info.last_value["qrs_qt_interval"]; }
                        else
                        { item.sQTc = ""; item.vQTc = 0; }

                        if (!device.DataLost && device.channels_info.last_value["hrv_relax"] > 0 && device.channels_info.last_value["hrv_relax"] <= 100)
                        { item.sRelax = $"{Math.Round(device.channels_info.last_value["hrv_relax"], 0)}"; item.vRelax = device.channels_info.last_value["hrv_relax"]; }
                        else
                        { item.sRelax = ""; item.vRelax = 0; }

                        if (!device.DataLost && device.channels_info.last_value["sleep_quality"] > 0 && device.channels_info.last_value["sleep_quality"] <= 100)
                        { item.sSleepQuality = $"{Math.Round(device.channels_info.last_value["sleep_quality"], 1)}"; item.vSleepQuality = device.channels_info.last_value["sleep_quality"]; }
                        else
                        { item.sSleepQuality = ""; item.vSleepQuality = 0; }

                        // The sleep stage number is truncated to int and turned into a display
                        // name by DTDefinitions.
                        if (!device.DataLost && device.channels_info.last_value["sleep_stage"] > 0 && device.channels_info.last_value["sleep_stage"] <= 100)
                        { item.sSleepStage = $"{DTDefinitions.GetSleepEventNameStatic((int)device.channels_info.last_value["sleep_stage"])}"; item.vSleepStage = device.channels_info.last_value["sleep_stage"]; }
                        else
                        { item.sSleepStage = ""; item.vSleepStage = 0; }
                    }
                    #endregion

                    
                }
            }
            // On every path past the early return, vHR ends as the derived hr, which replaces the
            // 0 set above when the rate is outside 40 to 220. On the RR-only path this is the only
            // value written besides the lost flag.
            item.vHR = hr;
            return item;
        }


    }

    #region DTFrDODeviceValues
    /// <summary>
    /// Holds one device's display record: each s field is a formatted string for the UI, and the
    /// matching v field is the number behind it, empty and 0 when no valid reading exists.
    /// </summary>
    public class DTFrDODeviceValues : IDisposable
    {
        public DTHWCollectDevice Device;
        public string Code;
        public string sHR;
        public string sTemperature;
        public string sBP;
        public string sSpO2;
        public string sRespirationRate;
        public string sEWS;
        public string sSleepQuality;
        public string sSleepStage;

        public string sBattery;
        public string sQTc;
        public string sRelax;
        
        
        
        
        public double vHR;
        public double vTemperature;
        public double vBP;
        public double vSpO2;
        public double vRespirationRate;
        public double vEWS;
        public double vSleepQuality;
        public double vSleepStage;
        
        public double vBattery;
        public double vQTc;
        public double vRelax;


        #region  Front End Values
        /// <summary>
        /// UpdateDeviceWidget does not set these presentation properties.
        /// </summary>
        public string Status { get; set; }
        public Xamarin.Forms.Color BackColor { get; set; }
        public string Text { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }

        public GALRALIX.Lib.Ctrl.DSIconFA4Icon IconFA4 { get; set; }
        #endregion

        public bool IsSelected { get; set; }
        /// <summary>
        /// UpdateDeviceWidget sets this from the alert's SeverityLevel, or leaves it 0 when no
        /// recent alert applies.
        /// </summary>
        public int AlertLevel;
        public bool LostSignal;

        /// <summary>
        /// Dispose only drops the device reference; no other field is cleared.
        /// </summary>
        public virtual void Dispose()
        {
            Device = null;
        }
    }
    #endregion
}

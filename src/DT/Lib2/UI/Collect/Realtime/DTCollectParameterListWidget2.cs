/*
 * Fills a realtime parameter list with the latest readings of one collecting device, as an
 * extension of DTCollectParameterListWidget1. PopulateParametersValues first settles the test type
 * and the RR-only flag, taking them from CDevice when it is given. It then derives an RR interval
 * from CDevice's recent heart rate, its primary RR channel, or the device's last "rr" or "hr"
 * value, and writes heart rate, VO2Max% and, in mode 1, ECG intervals from a QRS pass. Unless the
 * update is RR-only, it walks the device's channels_info.last_value readings: respiration,
 * temperature, SpO2, up to four blood pressures, battery, latency, EWS, cardiac output values,
 * HRV, sleep, and ECG, sleep and EEG event names. Each group is gated by some mix of test type,
 * device type, mode and a numeric range. In-range values go through SetItemValue2, out-of-range
 * values reset the row through SetItemValueIfExist, and InvalidateIfRequire ends every call that
 * passes the null check.
 */
using System;


using Xamarin.Forms;

using GALRALIX.DT.Lib1.API;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Comm;
using GALRALIX.Lib.Collect;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.UI.Base;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib2.DOB;
using static GALRALIX.Lib.Collect.DSCollectUtils;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Quality.DA;


namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// Adds PopulateParametersValues on top of DTCollectParameterListWidget1 and uses that base's
    /// item setters, GetText, CheckPermission, DefaultWidth and DSC. Each row is addressed by a
    /// string key such as "HeartRate", "bp2" or "sleep_stage".
    /// </summary>
    public class DTCollectParameterListWidget2 : DTCollectParameterListWidget1
    {
        /// <summary>
        /// Only the SpO2 section reads this permission flag. It starts true, the constructor
        /// replaces it, and it is not rechecked on later updates.
        /// </summary>
        protected bool isPermissionPWV = true;
        public DTCollectParameterListWidget2() : base()
        {
            // Either permission is enough. Only whether each CheckPermission result is above zero
            // matters here.
            this.isPermissionPWV = (CheckPermission("TEST_PWV", 0) > 0 || CheckPermission("TEST_VitalSign", 0) > 0);
        }
        /// <summary>
        /// mode 1 adds the ECG interval, latency and event rows. mode 2 swaps translated labels for
        /// short fixed tags, drops respiratory pressure and the second pressure, and drops the
        /// third and fourth pressures unless service mode is on. CDevice may be null; when present
        /// it overrides the test type and RR-only flag and supplies heart-rate data. device and
        /// CollectOptions are required.
        /// </summary>
        public void PopulateParametersValues(int mode, DTCDevice CDevice, DTHWCollectDevice device, DTDOCollectOptBase CollectOptions)
        {
            // With no device or options the method returns before InvalidateIfRequire, so no row
            // is touched and no refresh is requested.
            if (device==null || CollectOptions == null)
            {
                return;
            }
            // The heart-rate unit is "/min" in certification mode and "bpm" otherwise.
            string unit_hr = "bpm";
            if (DTUtilsStatic.IsCertificationMode() > 0)
                unit_hr = "/min";
            // Bounds of the accepted RR interval in milliseconds, since 60000 / rr gives beats per
            // minute below: 300 to 1400 ms is about 200 down to 43 bpm.
            int rr_min = 300;
            int rr_max = 1400;
            // Test type order of preference: CDevice.Test, then device.S.measurementinfo.test,
            // then CollectOptions.test. Every later section keys on this value.
            var test = CollectOptions.test;
            if (CDevice != null)
                test = CDevice.Test;
            else if (device?.S?.measurementinfo != null)
                test = device.S.measurementinfo.test;
            // The RR-only flag follows the same CDevice-first rule. When it is true only the
            // heart-rate, VO2Max and ECG rows are updated, because the whole remaining block sits
            // under the chRROnly check.
            bool chRROnly = CollectOptions.chRROnly;
            if (CDevice != null)
                chRROnly = CDevice.chRROnly;
            // DeviceType always comes from CollectOptions, even when CDevice is present. It gates
            // the latency, EWS, cardiac output, HRV, sleep and event rows.
            var DeviceType = CollectOptions.DeviceType;
            // These tests, or certification mode for any test, widen the RR window.
            if (test == DTTestType.ExerciseReserve ||
                (test == DTTestType.ECG ||
                 test == DTTestType.TrainingAssessment ||
                 test == DTTestType.PhysicalActivity ||
                 test == DTTestType.VitalSign ||
                 test == DTTestType.RemoteSessionTest ||
                test == DTTestType.Sleep ||
                 DTUtilsStatic.IsCertificationMode() > 0
                ))
            {
                // 270 to 2000 ms allows about 222 down to 30 bpm.
                rr_min = 270;
                rr_max = 2000;
            }


            // rr stays 0 unless one of the sources below supplies an interval. A 0 fails the final
            // range check, so the heart-rate rows show "--".
            int rr = 0;
            // First source is CDevice's last heart-rate value, used only if its timestamp is less
            // than 4 seconds old by DSDateTime tick arithmetic. The value is assigned to rr
            // directly, truncated to int.
            if (CDevice != null && CDevice.LastHeartRate > 0 && CDevice.LastHeartRateTime > 0 && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - CDevice.LastHeartRateTime) < 4)
            {
                rr = (int)CDevice.LastHeartRate;
            }
            // Set when the primary channel is an RR channel. Once set, the last_value fallback is
            // skipped even if the primary sample is out of range, so rr keeps whatever the first
            // source gave.
            bool rrFromPrimary = false;
            if (CDevice != null && CDevice.S != null && CDevice.ChPrimary != null)
            {
                if (CDevice.ChPrimary.ch_cattype == DTChCatType.RR || CDevice.ChPrimary.ch_cattype == DTChCatType.RR1)
                {
                    rrFromPrimary = true;
                    // ChPrimary's sample at LastBit must lie in [rr_min, rr_max). Only then is rr
                    // replaced, and the new value is read from ChRR at the same LastBit, not from
                    // ChPrimary.
                    if (CDevice.ChPrimary.GetValue(CDevice.LastBit) >= rr_min && CDevice.ChPrimary.GetValue(CDevice.LastBit) < rr_max)
                    {
                        rr = (int)CDevice.ChRR.GetValue(CDevice.LastBit);
                    }
                }
            }
            // The fallback runs only without an RR primary channel (including when CDevice is
            // null) and when rr is missing or sits on or beyond either bound.
            if (!rrFromPrimary && (rr <= 0 || rr >= rr_max || rr <= rr_min))
            {
                // The device's last "rr" reading is accepted with inclusive bounds. Failing that,
                // a last "hr" between 30 and 220 bpm is converted to an interval.
                if (device.channels_info.last_value["rr"] >= rr_min && device.channels_info.last_value["rr"] <= rr_max)
                {
                    rr = (int)device.channels_info.last_value["rr"];
                }
                else if (device.channels_info.last_value["hr"] >= 30 && device.channels_info.last_value["hr"] <= 220)
                {
                    // Heart rate to interval: 75 bpm gives 60000 / 75 = 800 ms. The cast
                    // truncates, so 70 bpm gives 857 ms.
                    rr = (int)(60000/ device.channels_info.last_value["hr"]);
                }
            }
            // Both bounds are exclusive here. A valid rr fills the heart-rate rows; anything else
            // takes the else branch, which resets them.
            if (rr > 0 && rr < rr_max && rr > rr_min)
            {
                // Back to beats per minute with rounding: rr 800 gives "75", and rr 857 gives
                // 70.01, shown as "70".
                string s_value = Math.Round(60000.0 / rr).ToString();
                SetItemValue2("HeartRate", 1, 1, GetText("KEY_Pulse"), s_value, unit_hr, "", 20, DTChCatType.HeartRate);
                // VO2Max% is written only for these three tests.
                if (test == DTTestType.ExerciseReserve ||
                    test == DTTestType.TrainingAssessment ||
                    test == DTTestType.PhysicalActivity
                    )
                {
                    // GetVO2MaxP gets the interval and device.S.patientinfo. device.S is not
                    // null-checked on this path, so for these tests it must be set. The result is
                    // rounded to a whole percent.
                    s_value = Math.Round(GetVO2MaxP(rr, device.S.patientinfo)).ToString();
                    SetItemValue2("VO2Max", 1, 1, "VO2Max%", s_value, "%", "", 1);
                }
                // ECG interval rows are computed only in mode 1, only for these tests, and only
                // when CDevice's primary channel is an ECG channel.
                if (mode==1)
                {
                    if (test == DTTestType.ExerciseReserve ||
                        test == DTTestType.ECG || test == DTTestType.VitalSign
                        )
                    {
                        if (CDevice!=null && CDevice.ChPrimary!=null && CDevice.ChPrimary.ch_cattype == DTChCatType.ECG)
                        {
                            // A new result object and DTCaECG analyser are built on every update,
                            // so no QRS state carries over between calls. DoBitsWave is set to 0
                            // and CDevice's QRS settings are copied in before processing.
                            DTDOQRSResult QRSResult = new DTDOQRSResult();
                            GALRALIX.DT.Proc.Ca.DTCaECG caECG = new GALRALIX.DT.Proc.Ca.DTCaECG(DSC);
                            caECG.DoBitsWave = 0;
                            caECG.QRSSettings = CDevice.QRSSettings;
                            try
                            {
                                // Intervals are written only if LastBit1 is positive, ProcessQRS
                                // returns above zero and a QRS width above zero was found.
                                // ChPrimary is passed for both signal arguments. Otherwise the
                                // earlier interval rows keep their values, because this branch has
                                // no reset.
                                if (CDevice.LastBit1 >0 && caECG.ProcessQRS(CDevice.ChPrimary, CDevice.ChPrimary, CDevice.ChBits, CDevice.LastBit1, 0, 0, QRSResult) > 0
                                    && QRSResult!=null && QRSResult.QRS > 0)
                                {
                                    // ff is passed to the PR, ST and QT rows. It is -2 unless
                                    // DefaultWidth is exactly -3 or -4, in which case that value
                                    // is copied. The QRS row is written without it.
                                    int ff = -2;
                                    if (DefaultWidth == -3)
                                    {
                                        ff = -3;
                                    }
                                    if (DefaultWidth == -4)
                                    {
                                        ff = -4;
                                    }
                                    // A kind-3 spacer row with empty text is written before the
                                    // intervals when DefaultWidth is -1 or above.
                                    if (DefaultWidth > -2)
                                    {
                                        SetItemValue2("ECG.Space", 3, 1, "", "", "", "", 5);
                                    }




                                    // Every interval follows the same rule: zero or negative shows
                                    // "--", otherwise the value is cast to int, which truncates,
                                    // so 158.7 ms shows "158".
                                    if (QRSResult.PRint <= 0)
                                    {
                                        s_value = "--";
                                        SetItemValue2("ECG.PRint", 1, 1, "PR int", s_value, "ms", "", 5, DTChCatType.ECGParam, 10045, ff);
                                    }
                                    else
                                    {
                                        s_value = ((int)QRSResult.PRint).ToString();
                                        SetItemValue2("ECG.PRint", 1, 1, "PR int", s_value, "ms", "", 5, DTChCatType.ECGParam, 10045, ff);
                                    }

                                    if (QRSResult.PRseg <= 0)
                                    {
                                        s_value = "--";
                                        SetItemValue2("ECG.PRseg", 1, 1, "PR seg", s_value, "ms", "", 5, DTChCatType.ECGParam, 10046, ff);
                                    }
                                    else
                                    {
                                        s_value = ((int)QRSResult.PRseg).ToString();
                                        SetItemValue2("ECG.PRseg", 1, 1, "PR seg", s_value, "ms", "", 5, DTChCatType.ECGParam, 10046, ff);
                                    }

                                    if (QRSResult.STseg <= 0)
                                    {
                                        s_value = "--";
                                        SetItemValue2("ECG.STseg", 1, 1, "ST seg", s_value, "ms", "", 5, DTChCatType.ECGParam, 10047, ff);
                                    }
                                    else
                                    {
                                        s_value = ((int)QRSResult.STseg).ToString();
                                        SetItemValue2("ECG.STseg", 1, 1, "ST seg", s_value, "ms", "", 5, DTChCatType.ECGParam, 10047, ff);
                                    }

                                    if (QRSResult.QT <= 0)
                                    {
                                        s_value = "--";
                                        SetItemValue2("ECG.QTint", 1, 1, "QT int", s_value, "ms", "", 5, DTChCatType.ECGParam, 11390, ff);
                                    }
                                    else
                                    {
                                        s_value = ((int)QRSResult.QT).ToString();
                                        SetItemValue2("ECG.QTint", 1, 1, "QT int", s_value, "ms", "", 5, DTChCatType.ECGParam, 11390, ff);
                                    }


                                    // The QRS row has its own last argument and no ff.
                                    if (QRSResult.QRS <= 0)
                                    {
                                        s_value = "--";
                                        SetItemValue2("ECG.QRS", 1, 1, "QRS", s_value, "ms", "", 5, DTChCatType.ECGParam, 10049);
                                    }
                                    else
                                    {
                                        s_value = ((int)QRSResult.QRS).ToString();
                                        SetItemValue2("ECG.QRS", 1, 1, "QRS", s_value, "ms", "", 5, DTChCatType.ECGParam, 10049);
                                    }

                                    QRSResult = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from the QRS pass is reported and swallowed, so the
                                // rest of this method still runs for this update.
                                DTUtilsStatic.SendExceptionError("DTFrCollectSummary.collect_DataChanged():caECG.processQRS", "", ex);
                            }
                        }
                    }
                }
            }else
            {
                // Without a usable interval, heart rate, VO2Max and all five ECG rows are set to
                // "--" through SetItemValueIfExist.
                SetItemValueIfExist("HeartRate", "--", "");
                SetItemValueIfExist("VO2Max", "--", "");

                SetItemValueIfExist("ECG.PRint", "--", "");
                SetItemValueIfExist("ECG.PRseg", "--", "");
                SetItemValueIfExist("ECG.STseg", "--", "");
                SetItemValueIfExist("ECG.QTint", "--", "");
                SetItemValueIfExist("ECG.QRS", "--", "");
            }
            // Everything from here through the mode 1 event rows is skipped for RR-only updates.
            if (chRROnly == false)
            {
                // Respiration rows cover these tests. ANS and HRVCustomTest get respiration but
                // not temperature.
                if (test == DTTestType.PhysicalActivity ||
               test == DTTestType.VitalSign ||
               test == DTTestType.RemoteSessionTest ||
               test == DTTestType.Sleep ||
                test == DTTestType.ANS ||
                test == DTTestType.HRVCustomTest
               )
                {
                    // In mode 2 the translated label is replaced by the fixed tag "Resp".
                    double dv = device.channels_info.last_value["respiration_rate"];
                    string sn = GetText("Respiration");
                    if (mode == 2)
                    {
                        sn = "Resp";
                    }
                    // Accepted rate is 4 to 40 inclusive, shown with one decimal, so 15.27 shows
                    // "15.3".
                    if (dv >= 4 && dv <= 40)
                    {
                        SetItemValue2("respiration_rate", 1, 1, sn, Math.Round(dv, 1).ToString(), "r/min", "", 8, DTChCatType.Respiration, 7);
                    }
                    else
                    {
                        SetItemValueIfExist("respiration_rate", "--", "");
                    }

                    // Respiratory pressure is never written in mode 2. Its accepted range is 1 to
                    // 100 inclusive, and it has no unit.
                    if (mode != 2)
                    {
                        double dv1 = device.channels_info.last_value["respiration_tension"];
                        if (dv1 >= 1 && dv1 <= 100)
                        {
                            SetItemValue2("respiration_tension", 1, 1, GetText("Respiratory Pressure"), Math.Round(dv1, 1).ToString(), "", "", 8, DTChCatType.Respiration, 8);
                        }
                        else
                        {
                            SetItemValueIfExist("respiration_tension", "--", "");
                        }
                    }
                }



                // Temperature covers these four tests, and only when the options enable a
                // temperature channel.
                if (test == DTTestType.PhysicalActivity ||              
                   test == DTTestType.VitalSign ||               
                   test == DTTestType.RemoteSessionTest ||
                   test == DTTestType.Sleep
                   )
                {
                    if (CollectOptions.chTemperature > 0)
                    {
                        double dv = device.channels_info.last_value["temperature"];
                        // The accepted range is above 20 and up to 60, checked on the Celsius
                        // value before any conversion.
                        if (dv > 20 && dv <= 60)
                        {
                            string ss1 = GetText("Temperature");
                            if (mode == 2)
                            {
                                ss1 = "Temp";
                            }
                            // A temperature channel whose ch_type1 is 2 gets the skin temperature
                            // label, or "SkinTemp" in mode 2. The channel lookup is null-checked
                            // before ch_type1 is read.
                            if (device.channels_info.channel["temperature"] != null && device.channels_info.channel["temperature"].ch_type1 == 2)
                            {
                                ss1 = GetText("Skin") + " " + GetText("Temperature");
                                if (mode == 2)
                                {
                                    ss1 = "SkinTemp";
                                }
                            }
                            // Units setting 1 converts to Fahrenheit: 37.0 gives 37 * 9 / 5 + 32 =
                            // 98.6. Any other setting keeps Celsius. Both paths round to one
                            // decimal.
                            if (GetAppContext().Properties.GetUnits() == 1)
                            {
                                SetItemValue2("temperature", 1, 1, ss1, Math.Round(dv * 9 / 5 + 32, 1).ToString(), "°F", "", 7, DTChCatType.Temperature, 2);
                            }
                            else
                            {
                                SetItemValue2("temperature", 1, 1, ss1, Math.Round(dv, 1).ToString(), "°C", "", 7, DTChCatType.Temperature, 2);
                            }
                        }
                        else
                        {
                            SetItemValueIfExist("temperature", "--", "");
                        }
                    }
                }







                // SpO2 rows need the permission flag from the constructor, one of these tests and
                // an enabled SpO2 channel.
                if (isPermissionPWV)
                {
                    if (test == DTTestType.HRVStressTest ||
                   test == DTTestType.PWV ||
                   test == DTTestType.ArterialVascular ||
                   test == DTTestType.DopplerVascular ||
                   test == DTTestType.VitalSign ||
                   test == DTTestType.RemoteSessionTest ||
                    test == DTTestType.ANS ||
                    test == DTTestType.HRVCustomTest ||
                   test == DTTestType.Sleep ||
                   test == DTTestType.NeuroReaction)
                    {
                        if (CollectOptions.chSPO2 > 0)
                        {
                            double dv = device.channels_info.last_value["spo2"];
                            // Saturation is accepted above 20 and up to 100, shown with one
                            // decimal.
                            if (dv > 20 && dv <= 100)
                            {
                                SetItemValue2("spo2", 1, 1, "%SpO2", Math.Round(dv, 1).ToString(), "%", "", 6, DTChCatType.SPO2, 1);
                            }
                            else
                            {
                                SetItemValueIfExist("spo2", "--", "");
                            }

                            // A second SpO2 reading is written only in service or certification
                            // mode and only when chSPO2 is above 1. It has its own key, so it is
                            // reset separately from the first.
                            if (DTUtilsStatic.IsServiceMode() > 0 || DTUtilsStatic.IsCertificationMode() > 0)
                            {
                                if (CollectOptions.chSPO2 > 1)
                                {
                                    double dv2 = device.channels_info.last_value["spo2_2"];
                                    if (dv2 > 20 && dv2 <= 100)
                                    {
                                        SetItemValue2("spo2_2", 1, 1, "%SpO2:2", Math.Round(dv2, 1).ToString(), "%", "", 6, DTChCatType.SPO2, 2);
                                    }
                                    else
                                    {
                                        SetItemValueIfExist("spo2_2", "--", "");
                                    }
                                }
                            }
                        }
                    }
                }




                // First blood pressure, for these tests. Systolic and diastolic fall back to their
                // "_calc" readings when the measured value is zero or negative.
                if (test == DTTestType.PhysicalActivity ||              
                   test == DTTestType.VitalSign ||               
                   test == DTTestType.RemoteSessionTest ||
                   test == DTTestType.Sleep ||
                   test == DTTestType.ANS ||
                   test == DTTestType.PWV ||
                   test == DTTestType.ArterialVascular ||
                   test == DTTestType.DopplerVascular ||
                    test == DTTestType.ExerciseReserve ||
                    test == DTTestType.HRVCustomTest)
                {
                    double dv = device.channels_info.last_value["bp_sys"];
                    if (dv <= 0)
                    {
                        dv = device.channels_info.last_value["bp_sys_calc"];
                    }
                    double dv1 = device.channels_info.last_value["bp_dia"];
                    if (dv1 <= 0)
                    {
                        dv1 = device.channels_info.last_value["bp_dia_calc"];
                    }
                    // Cuff, state and error are read as they are. State and error are shown only
                    // in service mode outside mode 2, joined as "state/error".
                    double dv2 = device.channels_info.last_value["bp_cuff"];
                    double c_v3 = device.channels_info.last_value["bp_state"];
                    double c_v4 = device.channels_info.last_value["bp_error"];
                    if (DTUtilsStatic.IsServiceMode() > 0 && mode!=2)
                    {
                        string ss1 = GetText("BP") + ":" + GetText("State");
                        SetItemValue2("bp_state", 1, 1, ss1, c_v3.ToString()+"/"+c_v4.ToString(), "", "", 12, DTChCatType.BloodPressure, 21);
                    }

                    // Branches are tried in order and the first match wins: a cuff above 50 shows
                    // the cuff pressure alone, even when systolic and diastolic are valid. Next
                    // come the systolic/diastolic pair, then systolic or diastolic alone, then a
                    // cuff above 20, and otherwise "--". Example: cuff 0, systolic 118.4 and
                    // diastolic 76.6 show "118/77"; a cuff of 140 with the same pair shows "140".
                    // All branches write the key "bp".
                    if (dv2 > 50 && dv2 <= 255)
                    {
                        string ss1 = GetText("BP") + ":" + GetText("Cuff");
                        if (mode == 2)
                        {
                            ss1 = "BPCuff";
                        }
                        SetItemValue2("bp", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 12, DTChCatType.BloodPressure, 6);
                    }
                    else if(dv > 20 && dv <= 255 && dv1 > 20 && dv1 <= 220)
                    {
                        string ss1 = GetText("Blood Pressure");
                        if (mode == 2)
                        {
                            ss1 = "BP";
                        }
                        // Each part is rounded on its own before the two are joined with "/".
                        SetItemValue2("bp", 1, 1, ss1, Math.Round(dv, 0).ToString()+"/"+ Math.Round(dv1, 0).ToString(), "mmHg", "", 12, DTChCatType.BloodPressure, 2);
                    }
                    else if (dv > 20 && dv <= 255)
                    {
                        string ss1 = GetText("BP") + ":" + GetText("Systolic");
                        if (mode == 2)
                        {
                            ss1 = "BPSys";
                        }
                        SetItemValue2("bp", 1, 1, ss1, Math.Round(dv, 0).ToString(), "mmHg", "", 12, DTChCatType.BloodPressure, 2);
                    }
                    else if (dv1 > 20 && dv1 <= 220)
                    {
                        string ss1 = GetText("BP") + ":" + GetText("Diastolic");
                        if (mode == 2)
                        {
                            ss1 = "BPDia";
                        }
                        SetItemValue2("bp", 1, 1, ss1, Math.Round(dv1, 0).ToString(), "mmHg", "", 12, DTChCatType.BloodPressure, 3);
                    }
                    else if (dv2 > 20 && dv2 <= 255)
                    {
                        string ss1 = GetText("BP") + ":" + GetText("Cuff");
                        if (mode == 2)
                        {
                            ss1 = "BPCuff";
                        }
                        SetItemValue2("bp", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 12, DTChCatType.BloodPressure, 6);
                    }
                    else
                    {
                        SetItemValueIfExist("bp", "--", "");
                    }
                }
                // The second blood pressure is written only outside mode 2, for ANS, PWV and the
                // two vascular tests. It repeats the first pressure's "_calc" fallback and branch
                // order under the "bp2" keys.
                if (mode != 2)
                {
                    if (test == DTTestType.ANS ||
        test == DTTestType.PWV ||
        test == DTTestType.ArterialVascular ||
        test == DTTestType.DopplerVascular)
                    {
                        double dv = device.channels_info.last_value["bp2_sys"];
                        if (dv <= 0)
                        {
                            dv = device.channels_info.last_value["bp2_sys_calc"];
                        }
                        double dv1 = device.channels_info.last_value["bp2_dia"];
                        if (dv1 <= 0)
                        {
                            dv1 = device.channels_info.last_value["bp2_dia_calc"];
                        }
                        double dv2 = device.channels_info.last_value["bp2_cuff"];
                        double c_v3 = device.channels_info.last_value["bp2_state"];
                        double c_v4 = device.channels_info.last_value["bp2_error"];
                        if (DTUtilsStatic.IsServiceMode() > 0 && mode != 2)
                        {
                            string ss1 = GetText("BP")+"2" + ":" + GetText("State");
                            SetItemValue2("bp2_state", 1, 1, ss1, c_v3.ToString() + "/" + c_v4.ToString(), "", "", 11, DTChCatType.BloodPressure, 22);
                        }

                        // Same priority as the first pressure: high cuff first, then the pair,
                        // then single values, then low cuff, then "--".
                        if (dv2 > 50 && dv2 <= 255)
                        {
                            string ss1 = GetText("BP")+"2" + ":" + GetText("Cuff");
                            if (mode == 2)
                            {
                                ss1 = "BPCuff2";
                            }
                            SetItemValue2("bp2", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 11, DTChCatType.BloodPressure, 7);
                        }
                        else if (dv > 20 && dv <= 255 && dv1 > 20 && dv1 <= 220)
                        {
                            string ss1 = GetText("Blood Pressure") +" 2";
                            if (mode == 2)
                            {
                                ss1 = "BP2";
                            }
                            SetItemValue2("bp2", 1, 1, ss1, Math.Round(dv, 0).ToString() + "/" + Math.Round(dv1, 0).ToString(), "mmHg", "", 11, DTChCatType.BloodPressure, 4);
                        }
                        else if (dv > 20 && dv <= 255)
                        {
                            string ss1 = GetText("BP") + "2" + ":" + GetText("Systolic");
                            if (mode == 2)
                            {
                                ss1 = "BPSys2";
                            }
                            SetItemValue2("bp2", 1, 1, ss1, Math.Round(dv, 0).ToString(), "mmHg", "", 11, DTChCatType.BloodPressure, 4);
                        }
                        else if (dv1 > 20 && dv1 <= 220)
                        {
                            string ss1 = GetText("BP") + "2" + ":" + GetText("Diastolic");
                            if (mode == 2)
                            {
                                ss1 = "BPDia2";
                            }
                            SetItemValue2("bp2", 1, 1, ss1, Math.Round(dv1, 0).ToString(), "mmHg", "", 11, DTChCatType.BloodPressure, 5);
                        }
                        else if (dv2 > 20 && dv2 <= 255)
                        {
                            string ss1 = GetText("BP") + "2" + ":" + GetText("Cuff");
                            if (mode == 2)
                            {
                                ss1 = "BPCuff2";
                            }
                            SetItemValue2("bp2", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 11, DTChCatType.BloodPressure, 7);
                        }
                        else
                        {
                            SetItemValueIfExist("bp2", "--", "");
                        }
                    }
                }
                // The third pressure is skipped in mode 2 unless service mode is on. It covers the
                // same four tests as the second and uses the "bp3" keys.
                if (DTUtilsStatic.IsServiceMode() > 0 || mode != 2)
                {
                    if (test == DTTestType.ANS ||
                    test == DTTestType.PWV ||
                    test == DTTestType.ArterialVascular ||
                    test == DTTestType.DopplerVascular)
                    {
                        double dv = device.channels_info.last_value["bp3_sys"];
                        if (dv <= 0)
                        {
                            dv = device.channels_info.last_value["bp3_sys_calc"];
                        }
                        double dv1 = device.channels_info.last_value["bp3_dia"];
                        if (dv1 <= 0)
                        {
                            dv1 = device.channels_info.last_value["bp3_dia_calc"];
                        }
                        double dv2 = device.channels_info.last_value["bp3_cuff"];
                        double c_v3 = device.channels_info.last_value["bp3_state"];
                        double c_v4 = device.channels_info.last_value["bp3_error"];
                        if (DTUtilsStatic.IsServiceMode() > 0 && mode != 2)
                        {
                            string ss1 = GetText("BP") + "3" + ":" + GetText("State");
                            SetItemValue2("bp3_state", 1, 1, ss1, c_v3.ToString() + "/" + c_v4.ToString(), "", "", 10, DTChCatType.BloodPressure, 23);
                        }

                        // Same branch order and ranges as the first two pressures.
                        if (dv2 > 50 && dv2 <= 255)
                        {
                            string ss1 = GetText("BP") + "3" + ":" + GetText("Cuff");
                            if (mode == 2)
                            {
                                ss1 = "BPCuff3";
                            }
                            SetItemValue2("bp3", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 12);
                        }
                        else if (dv > 20 && dv <= 255 && dv1 > 20 && dv1 <= 220)
                        {
                            string ss1 = GetText("Blood Pressure") + " 3";
                            if (mode == 2)
                            {
                                ss1 = "BP3";
                            }
                            SetItemValue2("bp3", 1, 1, ss1, Math.Round(dv, 0).ToString() + "/" + Math.Round(dv1, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 10);
                        }
                        else if (dv > 20 && dv <= 255)
                        {
                            string ss1 = GetText("BP") + "3" + ":" + GetText("Systolic");
                            if (mode == 2)
                            {
                                ss1 = "BPSys3";
                            }
                            SetItemValue2("bp3", 1, 1, ss1, Math.Round(dv, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 10);
                        }
                        else if (dv1 > 20 && dv1 <= 220)
                        {
                            string ss1 = GetText("BP") + "3" + ":" + GetText("Diastolic");
                            if (mode == 2)
                            {
                                ss1 = "BPDia3";
                            }
                            SetItemValue2("bp3", 1, 1, ss1, Math.Round(dv1, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 11);
                        }
                        else if (dv2 > 20 && dv2 <= 255)
                        {
                            string ss1 = GetText("BP") + "3" + ":" + GetText("Cuff");
                            if (mode == 2)
                            {
                                ss1 = "BPCuff3";
                            }
                            SetItemValue2("bp3", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 12);
                        }
                        else
                        {
                            SetItemValueIfExist("bp3", "--", "");
                        }
                    }
                }

                // The fourth pressure has the same mode gate as the third but leaves out ANS, so
                // it covers only PWV and the two vascular tests.
                if (DTUtilsStatic.IsServiceMode() > 0 || mode != 2)
                {
                    if (test == DTTestType.PWV ||
                   test == DTTestType.ArterialVascular ||
                   test == DTTestType.DopplerVascular)
                    {
                        double dv = device.channels_info.last_value["bp4_sys"];
                        if (dv <= 0)
                        {
                            dv = device.channels_info.last_value["bp4_sys_calc"];
                        }
                        double dv1 = device.channels_info.last_value["bp4_dia"];
                        if (dv1 <= 0)
                        {
                            dv1 = device.channels_info.last_value["bp4_dia_calc"];
                        }
                        double dv2 = device.channels_info.last_value["bp4_cuff"];
                        double c_v3 = device.channels_info.last_value["bp4_state"];
                        double c_v4 = device.channels_info.last_value["bp4_error"];
                        if (DTUtilsStatic.IsServiceMode() > 0 && mode != 2)
                        {
                            string ss1 = GetText("BP") + "4" + ":" + GetText("State");
                            SetItemValue2("bp4_state", 1, 1, ss1, c_v3.ToString() + "/" + c_v4.ToString(), "", "", 10, DTChCatType.BloodPressure,24);
                        }

                        if (dv2 > 50 && dv2 <= 255)
                        {
                            string ss1 = GetText("BP") + "4" + ":" + GetText("Cuff");
                            if (mode == 2)
                            {
                                ss1 = "BPCuff4";
                            }
                            SetItemValue2("bp4", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 16);
                        }
                        else if (dv > 20 && dv <= 255 && dv1 > 20 && dv1 <= 220)
                        {
                            string ss1 = GetText("Blood Pressure") + " 4";
                            if (mode == 2)
                            {
                                ss1 = "BP4";
                            }
                            SetItemValue2("bp4", 1, 1, ss1, Math.Round(dv, 0).ToString() + "/" + Math.Round(dv1, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 14);
                        }
                        else if (dv > 20 && dv <= 255)
                        {
                            string ss1 = GetText("BP") + "4" + ":" + GetText("Systolic");
                            if (mode == 2)
                            {
                                ss1 = "BPSys4";
                            }
                            SetItemValue2("bp4", 1, 1, ss1, Math.Round(dv, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 14);
                        }
                        else if (dv1 > 20 && dv1 <= 220)
                        {
                            string ss1 = GetText("BP") + "4" + ":" + GetText("Diastolic");
                            if (mode == 2)
                            {
                                ss1 = "BPDia4";
                            }
                            SetItemValue2("bp4", 1, 1, ss1, Math.Round(dv1, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 15);
                        }
                        else if (dv2 > 20 && dv2 <= 255)
                        {
                            string ss1 = GetText("BP") + "4" + ":" + GetText("Cuff");
                            if (mode == 2)
                            {
                                ss1 = "BPCuff4";
                            }
                            SetItemValue2("bp4", 1, 1, ss1, Math.Round(dv2, 0).ToString(), "mmHg", "", 10, DTChCatType.BloodPressure, 16);
                        }
                        else
                        {
                            SetItemValueIfExist("bp4", "--", "");
                        }
                    }
                }
                // Battery percentage covers these tests when the options enable it.
                if (test == DTTestType.PhysicalActivity ||              
                   test == DTTestType.VitalSign ||               
                   test == DTTestType.RemoteSessionTest ||
                   test == DTTestType.Sleep)
                {
                    if (CollectOptions.chBattery > 0)
                    {
                        double dv = device.channels_info.last_value["battery"];
                        // Accepted above 0 and up to 100, rounded to a whole number.
                        if (dv > 0 && dv <= 100)
                        {
                            SetItemValue2("battery", 1, 1, GetText("Battery"), Math.Round(dv, 0).ToString(), "%", "", 1, DTChCatType.Battery, 1);
                        }
                        else
                        {
                            // An out-of-range battery reading passes null value and unit instead
                            // of "--". Latency, the cardiac output values, sleep stage and the
                            // event rows use the same null form.
                            SetItemValueIfExist("battery", null, null);
                        }
                    }
                }

                // Connection latency is written only in mode 1, for these tests and the listed
                // device types. This list includes HW9N, which the EWS and cardiac output lists do
                // not.
                if (mode == 1)
                {

                    if (test == DTTestType.PhysicalActivity ||              
                   test == DTTestType.VitalSign ||   
                   test == DTTestType.ECG ||
                   test == DTTestType.RemoteSessionTest ||
                   test == DTTestType.Sleep
                   )
                    {
                        if (DeviceType == DTHWType.ServerDB ||
                            DeviceType == DTHWType.HW9A ||
                            DeviceType == DTHWType.ServerQSocket ||
                            DeviceType == DTHWType.HW9S2 ||
                            DeviceType == DTHWType.HW9E ||
                            DeviceType == DTHWType.HW9S3 ||
                            DeviceType == DTHWType.HW9N)
                        {
                            // Any positive value is accepted and shown in seconds with one
                            // decimal.
                            double dv = device.channels_info.last_value["latency"];
                            if (dv > 0)
                            {
                                SetItemValue2("latency", 1, 1, GetText("Connection Latency"), Math.Round(dv, 1).ToString(), "s", "", 1);
                            }
                            else
                            {
                                SetItemValueIfExist("latency", null, null);
                            }
                        }
                    }
                }
            


                // EWS covers these four tests and six device types.
                if (test == DTTestType.PhysicalActivity ||              
                   test == DTTestType.VitalSign ||               
                   test == DTTestType.RemoteSessionTest ||
                   test == DTTestType.Sleep
                   )
                {
                    if (DeviceType == DTHWType.HW9A ||
                           DeviceType == DTHWType.ServerQSocket ||
                           DeviceType == DTHWType.ServerDB ||
                           DeviceType == DTHWType.HW9S2 ||
                           DeviceType == DTHWType.HW9E ||
                           DeviceType == DTHWType.HW9S3)                                           
                    {
                        double dv = device.channels_info.last_value["ews"];
                        // The contributions object, if present, is turned into text and passed
                        // where most other rows pass an empty string. A missing object becomes "".
                        string s1 = device.channels_info.last_object["ews_contributions"]?.ToString() ?? "";
                        // The score is accepted above 0 and up to 100 with one decimal, so a score
                        // of exactly 0 shows "--".
                        if (dv > 0 && dv <= 100)
                        {
                            SetItemValue2("ews", 1, 1, "EWS", Math.Round(dv, 1).ToString(), "", s1, 4, DTChCatType.EWS,1);
                        }
                        else
                        {
                            SetItemValueIfExist("ews", "--", "");
                        }
                    }
                }


                           if (test == DTTestType.PhysicalActivity ||              
                               test == DTTestType.VitalSign ||               
                               test == DTTestType.RemoteSessionTest ||
                               test == DTTestType.Sleep
                               )
                           {
                               if (DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E ||
                              DeviceType == DTHWType.HW9S3)
                               {
                                   // Cardiac output, stroke volume and TFC use the same 0 to 100
                                   // exclusive-lower gate, and SVRI needs only a positive value.
                                   // Values outside the gate clear the item with null.
                                   double dv = device.channels_info.last_value["cardiac_output"];
                                   if (dv > 0 && dv <= 100)
                                   {
                                       // Rounded to whole numbers, so 5.6 l/min shows "6".
                                       SetItemValue2("cardiac_output", 1, 1, GetText("cardiac_output"), Math.Round(dv, 0).ToString(), "l/min", "", 3, DTChCatType.ICG, 2);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("cardiac_output", null, null);
                                   }
                               }
                               // Each of the four cardiac output values repeats the same
                               // device-type check. A change to the device list must be made in
                               // all four.
                               if (DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E ||
                              DeviceType == DTHWType.HW9S3)
                               {
                                   double dv = device.channels_info.last_value["stroke_volume"];
                                   if (dv > 0 && dv <= 100)
                                   {
                                       SetItemValue2("stroke_volume", 1, 1, GetText("stroke_volume"), Math.Round(dv, 0).ToString(), "ml", "", 3, DTChCatType.ICG, 4);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("stroke_volume", null, null);
                                   }
                               }
                               if (DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E ||
                              DeviceType == DTHWType.HW9S3)
                               {
                                   double dv = device.channels_info.last_value["TFC"];
                                   if (dv > 0 && dv <= 100)
                                   {
                                       SetItemValue2("TFC", 1, 1, GetText("TFC"), Math.Round(dv, 0).ToString(), "1/KOhm", "", 3, DTChCatType.ICG, 5);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("TFC", null, null);
                                   }
                               }
                               if (DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E ||
                              DeviceType == DTHWType.HW9S3)
                               {
                                   double dv = device.channels_info.last_value["SVRI"];
                                   if (dv > 0)
                                   {
                                       SetItemValue2("SVRI", 1, 1, GetText("SVRI"), Math.Round(dv, 0).ToString(), "dyn s m2/cm5", "", 3, DTChCatType.ICG, 10);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("SVRI", null, null);
                                   }
                               }
                           }










                           // Relaxation index covers three tests, not Sleep. It is accepted above
                           // 0 and up to 100 with one decimal, labelled "Relax" in mode 2.
                           if (test == DTTestType.PhysicalActivity ||              
                               test == DTTestType.VitalSign ||               
                               test == DTTestType.RemoteSessionTest
                               )
                           {
                               if (DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E ||
                              DeviceType == DTHWType.HW9S3)
                               {
                                   double dv = device.channels_info.last_value["hrv_relax"];
                                   if (dv > 0 && dv <= 100)
                                   {
                                       string ss1 = GetText("Relaxation Index");
                                       if (mode == 2)
                                       {
                                           ss1 = "Relax";
                                       }
                                       SetItemValue2("hrv_relax", 1, 1, ss1, Math.Round(dv, 1).ToString(), "", "", 2, DTChCatType.HRV, 10345);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("hrv_relax", "--", "");
                                   }
                               }
                           }
                           // Sleep quality is written only for the Sleep test, in the range above
                           // 0 up to 100. Its label text is "Sleep Stage", or "Quality" in mode 2.
                           if (test == DTTestType.Sleep)
                           {
                               if (DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E||
                              DeviceType == DTHWType.HW9S3)
                               {
                                   double dv = device.channels_info.last_value["sleep_quality"];
                                   if (dv > 0 && dv <= 100)
                                   {
                                       string ss1 = GetText("Sleep Stage");
                                       if (mode == 2)
                                       {
                                           ss1 = "Quality";
                                       }
                                       SetItemValue2("sleep_quality", 1, 1, ss1, Math.Round(dv, 1).ToString(), "", "", 2, DTChCatType.Sleep, 11475);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("sleep_quality", "--", "");
                                   }
                               }
                           }
                           if (test == DTTestType.Sleep)
                           {
                               if (DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E
                              || DeviceType == DTHWType.HW9S3)
                               {
                                   // The stage reading is truncated to int before the range test,
                                   // so 0.9 becomes 0 and resets the row. A valid code is written
                                   // as a kind-2 row with an empty label and the name from
                                   // GetSleepEventName.
                                   int iv = (int)device.channels_info.last_value["sleep_stage"];
                                   if (iv > 0 && iv <= 100)
                                   {
                                       string ss1 = "";
                                       SetItemValue2("sleep_stage", 2, 1, ss1, DTDefinitions.G(DSC).GetSleepEventName(iv), "", "", 2, DTChCatType.Stage, 4);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("sleep_stage", null, null);
                                   }
                               }
                           }
            // The three event groups that follow are all mode 1 only. ECG events need one of these
            // tests and device types, and any positive code is accepted.
            if (mode == 1)
            {

                           if (test == DTTestType.PhysicalActivity ||              
                               test == DTTestType.VitalSign ||               
                               test == DTTestType.ECG ||
                               test == DTTestType.RemoteSessionTest ||
                               test == DTTestType.Sleep
                               )
                           {
                               if (DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E ||
                              DeviceType == DTHWType.HW9S3
                                      )
                               {

                                   int iv = (int)device.channels_info.last_value["ecg_events"];
                                   if (iv > 0)
                                   {
                                       // A kind-3 spacer under the key "ecg_events_space" comes
                                       // before the event when DefaultWidth is positive. The sleep
                                       // and EEG event rows reuse that same key.
                                       if (DefaultWidth > 0)
                                       {
                                           SetItemValue2("ecg_events_space", 3, 1, "", "", "", "", 0);
                                       }
                                       // GetECGEventName on the shared DTDefinitions instance for
                                       // DSC turns the integer code into its display text.
                                       SetItemValue2("ecg_events", 2, 1, "", DTDefinitions.G(DSC).GetECGEventName(iv), "", "", 0, DTChCatType.Events,2);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("ecg_events", null, null);
                                   }
                               }
                           }
            }
            // Sleep events need mode 1, the Sleep test and the same device list as the ECG events.
            if (mode == 1 && test == DTTestType.Sleep)
            {
                               if (DeviceType == DTHWType.ServerDB ||
                              DeviceType == DTHWType.HW9A ||
                              DeviceType == DTHWType.ServerQSocket ||
                              DeviceType == DTHWType.HW9S2 ||
                              DeviceType == DTHWType.HW9E ||
                              DeviceType == DTHWType.HW9S3
                                      )
                               {
                                   int iv = (int)device.channels_info.last_value["sleep_events"];
                                   // Codes 9 and 10, like zero and negative codes, reset the row
                                   // instead of being named.
                                   if (iv > 0 && iv != 9 && iv != 10)
                                   {
                                       if (DefaultWidth > 0)
                                       {
                                           SetItemValue2("ecg_events_space", 3, 1, "", "", "", "", 0);
                                       }
                                       SetItemValue2("sleep_events", 2, 1, "", DTDefinitions.G(DSC).GetSleepEventName(iv), "", "", 0, DTChCatType.Events,3);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("sleep_events", null, null);
                                   }
                               }
                           }
            // EEG events cover the EEG or Sleep test with their own device list: ServerDB,
            // ServerQSocket, HW9S2 and HW9N, but not HW9A, HW9E or HW9S3.
            if (mode == 1)
            {

                           if (test == DTTestType.EEG ||              
                               test == DTTestType.Sleep
                               )
                           {
                               if (DeviceType == DTHWType.ServerDB ||
                             DeviceType == DTHWType.ServerQSocket ||
                             DeviceType == DTHWType.HW9S2 ||
                             DeviceType == DTHWType.HW9N
                                      )
                               {

                                   int iv = (int)device.channels_info.last_value["eeg_events"];
                                   // Codes 9 and 10 are excluded as for sleep events. Names come
                                   // from GetEEGEventName.
                                   if (iv > 0 && iv != 9 && iv != 10)
                                   {
                                       if (DefaultWidth > 0)
                                       {
                                           SetItemValue2("ecg_events_space", 3, 1, "", "", "", "", 0);
                                       }
                                       SetItemValue2("eeg_events", 2, 1, "", DTDefinitions.G(DSC).GetEEGEventName(iv), "", "", 0, DTChCatType.Events,4);
                                   }
                                   else
                                   {
                                       SetItemValueIfExist("eeg_events", null, null);
                                   }
                               }
                           }
            }
            }
            // Reached on every path that passed the null check, including RR-only updates and
            // updates where the QRS pass threw.
            InvalidateIfRequire();
        }
    }
}

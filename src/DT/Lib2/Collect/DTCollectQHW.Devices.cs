/*
 * Reconnects, refreshes and configures the QHW devices of a collection session, and rebuilds the
 * signal objects they fill. ReConnect restores a device link by connection kind, reads the device
 * state, and only when the device is not already collecting reapplies configuration and the start
 * or pause command that matches the class-level status. The per-device RefreshDevices rebuilds one
 * device's signal and counters. The parameterless-device overload clears every device, rebuilds
 * its signal, optionally sets up a beat-to-beat engine, and can merge all channels into device 0's
 * signal. DevicesConfig checks the device count first, then calls DeviceConfig for each device in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALRALIX.DS1;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DL.UPT;
using GALRALIX.DT.Lib1.DL;
using GALRALIX.DT.Lib2.Background;
using GALRALIX.DT.Proc;
using GALRALIX.Platform.UI;
using GALRALIX.Lib.Utils;
using GALRALIX.UI;
using GALRALIX.UI.Lib1;
using GALRALIX.DS1.Protocol;
using GALRALIX.Lib.Signal;
using GALRALIX.Platform.Application;
using static GALRALIX.UI.Lib1.DSUI;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {

        /// <summary>
        /// Returns -1 for a null device or any exception, the negative code of a failed reconnect,
        /// configuration or collect command, and 1 otherwise, including when the device already
        /// reports that it is collecting.
        /// </summary>
        public async Task<int> ReConnect(DTQHWDevice device)
        {
            if (device == null) return -1;
            int res = 0;
            try
            {
                // COM links are retried once with no delay; on failure the device is marked
                // Disconnected and the negative code is returned at once.
                if (device.Conn is DTHWCOMConnect)
                {
                    res = await device.Conn.ReconnectDevice(device.ConnDevice);
                    if(res < 0)
                    {
                        device.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                        return res;
                    }
                }
                else if (device.Conn is DTHWTelnetConnect || device.Conn is DTHWBluetoothRFConnect || device.Conn is DTHWWiFiHostConnect)
                {
                    // Telnet, Bluetooth RF and WiFi host links wait 2 s after a failed reconnect
                    // before returning, and 1 s after success before the state query is sent.
                    res = await device.Conn.ReconnectDevice(device.ConnDevice);
                    if(res < 0)
                    {
                        device.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                        await DTHWConnect.ThreadSleepAsync(2000);
                        return res;
                    }
                    await DTHWConnect.ThreadSleepAsync(1000);
                }
                // 0 means the state is unknown or the device is idle, 1 means it is collecting,
                // and 4 means it is collecting with poor signal quality.
                int is_in_collect = 0;
                // The state counts only when Item1 is 1; a null Item2 makes the ?[0] comparisons
                // false, so is_in_collect stays 0.
                var state = await device.QHWConn.cmGetDeviceState(device.deviceID);
                if (state.Item1 == 1 && state.Item2?[0] == 1)
                {
                    is_in_collect = 1;
                }
                else if (state.Item1 == 1 && state.Item2?[0] == 4)
                {// collecting but not enought signal quality
                    is_in_collect = 4;
                }
                // A device already collecting gets no command, and its ConnectionStatus is left as
                // it was.
                if (is_in_collect != 1)
                {
                    // State 0 reconfigures the device with fullRefresh false before the collect
                    // command; state 4 skips configuration and only resends the command.
                    if(is_in_collect != 1 && is_in_collect != 4)
                    {
                        res = await DeviceConfig(device.deviceConnIndex, device, false);
                        if (res < 0)
                        {
                            return res;
                        }
                    }
                    // The class-level status decides the command: 1 sends start (1), and any other
                    // value sends pause (0).
                    if (status == 1)
                    {// start
                        res = await device.QHWConn.cmCollect(device.deviceID, 1);
                    }
                    else
                    {// pause
                        res = await device.QHWConn.cmCollect(device.deviceID, 0);
                    }
                    // Connected is set before res is checked, so a failing collect command still
                    // leaves the device Connected while a negative code is returned.
                    device.ConnectionStatus = DTHWConnectionStatus.Connected;
                    if (res < 0)
                    {
                        return res;
                    }
                }
            }
            catch
            {
                // Any exception, including one from DeviceConfig, yields -1 and leaves
                // ConnectionStatus as it was last set.
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Contains no await, so it completes synchronously; it returns -1 if the device or any of
        /// the three option objects is null, otherwise 1 whether or not anything was rebuilt.
        /// </summary>
        public async Task<int> RefreshDevices(DTQHWDevice device, bool fullRefresh)
        {
            if (device == null || qhrvCollectOpt == null || collectOpt == null || device.CollectOpt == null) return -1;
            DTPatientInfo patientinfo = null;
            DTMeasurementInfo measurementinfo = null;

            //create signal for data collection
            if (collectOpt != null && collectOpt.param != null)
            {
                // Each value is used only when it has the expected type; otherwise it stays null
                // and is passed to SetSFC as null.
                if (collectOpt.param["patientinfo"] != null && collectOpt.param["patientinfo"] is DTPatientInfo)
                {
                    patientinfo = (DTPatientInfo)collectOpt.param["patientinfo"];
                }
                if (collectOpt.param["measurementinfo"] != null && collectOpt.param["measurementinfo"] is DTMeasurementInfo)
                {
                    measurementinfo = (DTMeasurementInfo)collectOpt.param["measurementinfo"];
                }
            }
            // The signal is built from the device's own options; the class-level collectOpt only
            // supplies param.
            DTDOCollectOptQHW CollectOpt = device.CollectOpt;

            // Without fullRefresh an existing signal and its counters are kept as they are.
            if (fullRefresh || device.S == null)
            {
                // Size counters and error counts restart, and DataLost is set before any new data
                // arrives.
                device.DataSize = 0;
                device.DataDeviceLast = 0;
                device.DataLost = true;
                device.nb_errors = 0;
                device.kksize = 0;

                // Frequency, channel count and data type are copied for four groups (unsuffixed,
                // 1, 2 and 3), plus the BP channel type.
                DTQHWChSettings chSettings = new DTQHWChSettings
                {
                    f = CollectOpt.frequency,
                    f1 = CollectOpt.frequency1,
                    f2 = CollectOpt.frequency2,
                    f3 = CollectOpt.frequency3,
                    c = CollectOpt.channels,
                    c1 = CollectOpt.channels1,
                    c2 = CollectOpt.channels2,
                    c3 = CollectOpt.channels3,
                    data_type = CollectOpt.DataType,
                    data_type1 = CollectOpt.DataType1,
                    data_type2 = CollectOpt.DataType2,
                    data_type3 = CollectOpt.DataType3,
                    c_bp = CollectOpt.chBPType,
                };
                // HW7T keeps its channel list, because the other overload points an HW7T device at
                // device 0's channels_info, so clearing it would empty that shared list.
                if(device.DeviceType != DTHWType.HW7T)
                {
                    device.channels_info.channel.Clear();
                }

                // Packet numbers of all four groups are reset to -1, as in the other overload, so
                // no numbering from before the refresh carries over.
                device.cg.pk_number = -1;
                device.cg1.pk_number = -1;
                device.cg2.pk_number = -1;
                device.cg3.pk_number = -1;
                device.cg.pk_number_first = -1;
                device.cg1.pk_number_first = -1;
                device.cg2.pk_number_first = -1;
                device.cg3.pk_number_first = -1;
                device.S = SetSFC(null, device, CollectOpt, chSettings, CollectOpt.test, CollectOpt.test1, CollectOpt.test2, CollectOpt.param, patientinfo, measurementinfo);
                device.channels_info.alerts = new DSArrayListEvent();
                if (device.cg != null)
                {
                    // Each index is three times cg's frequency, truncated by the cast; for
                    // example, 250 gives 750 and 128.5 gives 385.
                    device.channels_info.last_update_index["spo2"] = (int)(device.cg.frequency * 3);
                    device.channels_info.last_update_index["bp"] = (int)(device.cg.frequency * 3);
                    device.channels_info.last_update_index["event"] = (int)(device.cg.frequency * 3);
                }
                else
                {
                    // Without cg, all three indexes start at 0.
                    device.channels_info.last_update_index["spo2"] = 0;
                    device.channels_info.last_update_index["bp"] = 0;
                    device.channels_info.last_update_index["event"] = 0;
                }
                device.StartTime = DSDateTime.NowTicks();
            }
            return 1;
        }

        /// <summary>
        /// Refreshes every device and returns -1 only when Devices is null; it contains no await,
        /// so it completes synchronously.
        /// </summary>
        public async Task<int> RefreshDevices(bool fullRefresh)
        {
            DTPatientInfo patientinfo = null;
            DTMeasurementInfo measurementinfo = null;

            //create signal for data collection
            if (collectOpt != null && collectOpt.param != null)
            {
                if (collectOpt.param["patientinfo"] != null && collectOpt.param["patientinfo"] is DTPatientInfo)
                {
                    patientinfo = (DTPatientInfo)collectOpt.param["patientinfo"];
                }
                if (collectOpt.param["measurementinfo"] != null && collectOpt.param["measurementinfo"] is DTMeasurementInfo)
                {
                    measurementinfo = (DTMeasurementInfo)collectOpt.param["measurementinfo"];
                }
            }

            // For HW6E and HW9A the class-level options are forced to 20 channels when
            // SubDeviceType is 3, otherwise to 18; the casts throw if collectOpt is not a
            // DTDOCollectOptQHW.
            if(collectOpt.DeviceType == DTHWType.HW6E || collectOpt.DeviceType == DTHWType.HW9A)
            {
                if (((DTDOCollectOptQHW)collectOpt).SubDeviceType == 3)
                {
                    ((DTDOCollectOptQHW)collectOpt).channels = 20;
                }
                else
                {
                    ((DTDOCollectOptQHW)collectOpt).channels = 18;
                }
            }

            // The channel override above has already been applied when this returns -1.
            if (Devices == null) return -1;
            for (int i = 0; i < Devices?.Count; i++)
            {
                // Clear resets the device, so the protocol, options and filters are saved first
                // and put back afterwards so they survive the refresh.
                DTQHWDevice device = (DTQHWDevice)GetDevice(i);
                if (device != null)
                {
                    DTQHWProtocol qhw = device.QHWConn;
                    // This local collectOpt hides the class field inside the loop body only.
                    DTDOCollectOptQHW collectOpt = device.CollectOpt;
                    IList<IDTQFilter>[] qfilters = device.qfilters;

                    device.Clear();
                    device.QHWConn = qhw;
                    device.CollectOpt = collectOpt;
                    device.qfilters = qfilters;
                }
            }

            if (Devices == null) return -1;
            for (int i = 0; i < Devices?.Count; i++)
            {
                DTQHWDevice device = (DTQHWDevice)GetDevice(i);
                if (device != null && device.CollectOpt != null)
                {
                    // An HW7T device takes device 0's channels_info reference, so it shares device
                    // 0's channels, alerts and update indexes; other devices empty their own
                    // channel list.
                    if (device != null && device.DeviceType == DTHWType.HW7T)
                    {
                        device.channels_info = 
                            Devices[0]?.channels_info;
                    }
                    else
                    {
                        device.channels_info.channel.Clear();
                    }
                    DTDOCollectOptQHW CollectOpt = device.CollectOpt;
                    // For ANS and HRVCustomTest the COLLECT_BEAT_TO_BEAT setting turns on the
                    // engine with BP and respiration calculation mode 19 and respiration rate 1;
                    // otherwise these fields keep their current values.
                    if (CollectOpt.test == DTTestType.ANS || CollectOpt.test == DTTestType.HRVCustomTest)
                    {
                        if (GetPropBool("REGKEY", "", "COLLECT_BEAT_TO_BEAT", null))
                        {
                            device.chBeatToBeatEngine = 1;
                            device.chBPCalc = 19;
                            device.chRespCalc = 19;
                            device.chRespRate = 1;
                        }
                    }

                    device.nb_errors = 0;
                    device.kksize = 0;

                    device.cg.pk_number = -1;
                    device.cg1.pk_number = -1;
                    device.cg2.pk_number = -1;
                    device.cg3.pk_number = -1;
                    device.cg.pk_number_first = -1;
                    device.cg1.pk_number_first = -1;
                    device.cg2.pk_number_first = -1;
                    device.cg3.pk_number_first = -1;

                    DTQHWChSettings chSettings = new DTQHWChSettings
                    {
                        f = CollectOpt.frequency,
                        f1 = CollectOpt.frequency1,
                        f2 = CollectOpt.frequency2,
                        f3 = CollectOpt.frequency3,
                        c = CollectOpt.channels,
                        c1 = CollectOpt.channels1,
                        c2 = CollectOpt.channels2,
                        c3 = CollectOpt.channels3,
                        data_type = CollectOpt.DataType,
                        data_type1 = CollectOpt.DataType1,
                        data_type2 = CollectOpt.DataType2,
                        data_type3 = CollectOpt.DataType3,
                        c_bp = CollectOpt.chBPType,
                    };
                    device.S = SetSFC(null, device, CollectOpt, chSettings, CollectOpt.test, CollectOpt.test1, CollectOpt.test2, CollectOpt.param, patientinfo, measurementinfo);
                    device.channels_info.alerts = new DSArrayListEvent();
                    // Unlike the per-device overload, cg is read here without a null check.
                    device.channels_info.last_update_index["spo2"] = (int)(device.cg.frequency * 3);
                    device.channels_info.last_update_index["bp"] = (int)(device.cg.frequency * 3);
                    device.channels_info.last_update_index["event"] = (int)(device.cg.frequency * 3);
                    device.StartTime = DSDateTime.NowTicks();

                    // The engine is only set up for the test types listed; it is created once and
                    // then reused across refreshes, with patient info and channels_info reassigned
                    // each time.
                    if (device.chBeatToBeatEngine > 0)
                    {
                        if (CollectOpt.test == DTTestType.PhysicalActivity || CollectOpt.test == DTTestType.VitalSign || CollectOpt.test == DTTestType.ECG || CollectOpt.test == DTTestType.RemoteSessionTest || CollectOpt.test == DTTestType.Sleep || CollectOpt.test == DTTestType.ANS || CollectOpt.test == DTTestType.HRVCustomTest)
                        {
                            if (device.BeatToBeatEngine == null)
                            {
                                device.BeatToBeatEngine = new DTHRContinuesEngine(DSC);
                            }
                            device.BeatToBeatEngine.PatienInfo = device.S.patientinfo;
                            device.BeatToBeatEngine.channels_info = device.channels_info;

                            // EWS needs both a permission level of at least 1 and chEWS above 0.
                            if (CheckPermission("OPT_EWS", 0) >= 1 && device.chEWS > 0)
                            {
                                device.BeatToBeatEngine.Enable_EWS = true;
                            }
                            if (CollectOpt.test == DTTestType.ANS)
                            {
                                device.BeatToBeatEngine.update_time_respiration = 4;
                            }
                            // For the listed channel layouts (25–30, 114–117, or any subgroup at
                            // 96), respiration rate and tension are enabled only if chRespRate >
                            // 0; otherwise chRespCalc 19 enables ECG bits and respiration as well.
                            // For example, ANS with the setting on and 18 channels takes the
                            // second branch.
                            if (CollectOpt.channels == 25 || CollectOpt.channels == 26
                                || CollectOpt.channels == 27 || CollectOpt.channels == 28
                                || CollectOpt.channels == 29 || CollectOpt.channels == 30
                                || CollectOpt.channels == 114 || CollectOpt.channels == 115
                                || CollectOpt.channels == 116 || CollectOpt.channels == 117 || CollectOpt.channels1 == 96 || CollectOpt.channels2 == 96 || CollectOpt.channels3 == 96)
                            {
                                if (device.chRespRate > 0)
                                {//chRespCalc
                                    device.BeatToBeatEngine.Enable_RespirationRate = true;
                                    device.BeatToBeatEngine.Enable_RespirationTension = true;
                                }
                            }
                            else if(device.chRespCalc == 19)
                            {
                                device.BeatToBeatEngine.Enable_ECG_Bits = true;
                                device.BeatToBeatEngine.Enable_Respiration = true;
                                device.BeatToBeatEngine.Enable_RespirationRate = true;
                                device.BeatToBeatEngine.Enable_RespirationTension = true;
                            }
                            // The flags only accumulate: several features turn on ECG bits, and
                            // none is set false here.
                            if (device.chBPCalc == 19)
                            {
                                device.BeatToBeatEngine.Enable_ECG_Bits = true;
                                device.BeatToBeatEngine.Enable_PL_Bits = true;
                                device.BeatToBeatEngine.Enable_BloodPressure = true;
                            }
                            if (device.chHRCalc > 0)
                            {
                                device.BeatToBeatEngine.Enable_ECG_Bits = true;
                                device.BeatToBeatEngine.Enable_PL_Bits = true;
                                device.BeatToBeatEngine.Enable_RR = true;
                            }
                            if (device.chECGEvents > 0)
                            {
                                device.BeatToBeatEngine.Enable_ECG_Bits = true;
                                device.BeatToBeatEngine.Enable_ECGEvents = true;
                            }
                            if (device.chHRV > 0)
                            {
                                device.BeatToBeatEngine.Enable_ECG_Bits = true;
                                device.BeatToBeatEngine.Enable_RR = true;
                                device.BeatToBeatEngine.Enable_HRV = true;
                            }
                            if (device.chQRS > 0)
                            {
                                device.BeatToBeatEngine.Enable_ECG_Bits = true;
                                device.BeatToBeatEngine.Enable_ECG_QRS = true;
                            }
                            if (device.chCoSv > 0)
                            {
                                device.BeatToBeatEngine.Enable_CoSv = true;
                            }
                            // Init runs after every flag and property for this refresh has been
                            // set.
                            device.BeatToBeatEngine.Init();
                        }
                    }
                }
            }

            // In multi-device mode 2 with more than one device, one signal takes device 0's
            // patient, measurement and signal info and every device's channels in device order.
            // For example, devices with 3 and 2 channels give 5 channels, device 0's first.
            if(CollectOptions.IsMultiDeviceMode == 2)
            {
                if (Devices.Count > 1 && GetDevice(0) != null)
                {//--- create a common signal variable
                    DTSignal S = new DTSignal();
                    DTQHWDevice device0 = (DTQHWDevice)GetDevice(0);
                    S.patientinfo = device0.S.patientinfo;
                    S.measurementinfo = device0.S.measurementinfo;
                    S.signalinfo = device0.S.signalinfo;

                    for (int i = 0; i < Devices.Count; i++)
                    {
                        DTQHWDevice device = (DTQHWDevice)GetDevice(i);
                        if (device != null)
                        {
                            for (int j = 0; j < device.S.Size; j++)
                            {
                                S.AddChannel(device.S.GetChannel(j));
                            }
                        }
                    }
                    // Only device 0's signal is replaced; the other devices keep their own
                    // signals, whose channels are now also in the combined one.
                    device0.S = S;
                }
            }

            // When an active device exists, device 0 is made active again.
            if (Device != null && Devices.Count > 0)
            {
                SetActiveDevice(0);
            }

            // Only a full refresh republishes the device list and the active device.
            if (fullRefresh)
            {
                SetDevices(Devices);
                SetDevice(Device);
            }

            // The class-level DataSize restarts at 0 on every successful refresh.
            DataSize = 0;
            return 1;
        }

        public async Task<int> DevicesConfig(bool fullRefresh)
        {
            int nb_devices = 0;
            // The protocol is bound to the current connection and its default device before the
            // count query.
            qhwConn.conn = conn;
            qhwConn.device = conn?.GetDefaultDevice();
            int res = qhwConn.cmGetDeviceCount(out nb_devices);
            // Both branches return -103; only fullRefresh records Error 103, Error1 as the negated
            // result (for example, res -5 gives 5, and res 0 with no devices gives 0) and
            // processStatus 4.
            if (res < 0 || nb_devices <= 0)
            {
                if (fullRefresh)
                {
                    Error = 103;
                    Error1 = -res;
                    processStatus = 4;
                    return -Error;
                }
                else
                {
                    return -103;
                }
            }
            // res starts at 0, so a null or empty Devices list, or one holding only null entries,
            // returns 0 rather than 1.
            res = 0;
            for (int i = 0; i < Devices?.Count; i++)
            {
                DTQHWDevice device = (DTQHWDevice)GetDevice(i);
                if (device != null)
                {
                    // The list position is stored because ReConnect later passes deviceConnIndex
                    // back to DeviceConfig.
                    device.deviceConnIndex = i;
                    res = await DeviceConfig(i, device, fullRefresh);
                    // A result of 0 also stops the loop; earlier devices stay configured and later
                    // ones are not attempted.
                    if (res <= 0) break;
                }
            }
            if (res <= 0) return res;
            return 1;
        }
    }
}

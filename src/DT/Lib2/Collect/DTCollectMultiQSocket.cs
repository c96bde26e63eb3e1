/*
 * Runs a collection session over a socket-based multi-device connection. DoCollect opens the
 * session and finds devices through RefreshDevices, then loops, polling each connected device for
 * samples and alerts, while processStatus is 1 or 2. RefreshDevices matches the devices the
 * connection reports against the Devices list kept in the base class. It starts streams for new
 * devices, restarts streams that run too long, go stale or change patient, and disconnects silent
 * devices with a back-off keyed on ConnectFailures. Restart, ReConnect, Pause and Start act on a
 * single device, and the ActiveDeviceCode setter pauses and resumes devices when only the active
 * one may stream (AutoPlay 2). State shared between calls sits in base-class fields (Devices,
 * Status, processStatus, refresh tick stamps) and in per-device counters, and the connection and
 * options are cast to the QSocket types without a type check in most paths.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;

using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Socket-based variant of the multi-device collector; it adds device reconciliation,
    /// per-device restart and back-off rules, and periodic refreshes of alerts, event settings and
    /// device parameters on top of DTCollectMultiBase.
    /// </summary>
    public class DTCollectMultiQSocket : DTCollectMultiBase
    {
        /// <summary>
        /// When true, a matched device whose last heart-rate value is more than 15 minutes old is
        /// restarted in RefreshDevices, but only if the device has produced an hr value at least
        /// once (its last_realdata_time["hr"] is above zero).
        /// </summary>
        public bool CheckHeartRate = false;
        /// <summary>
        /// Tick stamp of the last SetDeviceLastParameters pass in DoCollect; the pass repeats once
        /// more than 300 seconds have gone by, and DoCollect resets the stamp to now at start and
        /// at each recording start.
        /// </summary>
        public long deviceParametersRefreshLast = 0L;

        /// <summary>
        /// Upper limit in seconds on a device's measurement length; past it, RefreshDevices
        /// disconnects and restarts the device, but only while Status is 0 or the measurement
        /// already has a positive database id.
        /// </summary>
        public int MaxDataLenght = 900;
        /// <summary>
        /// When true, DoCollect ends with Error 104 if neither of its two initial discovery
        /// attempts finds a device; when false, the loop starts even with an empty list.
        /// </summary>
        public bool CheckIfDevices = true;
        /// <summary>
        /// Only the value 1 lets RefreshDevices fill a new signal's patient data from the
        /// per-device profile stored in the app context; any other value falls back to the device
        /// name as the last name.
        /// </summary>
        public int PatientProfileType = 1;

        /// <summary>
        /// Both constructors set DataTransferType to 0 after the base constructor has run, so the
        /// base class cannot override it.
        /// </summary>
        public DTCollectMultiQSocket(IDSContext c) : base(c) { 
            DataTransferType = 0; 
        }
        public DTCollectMultiQSocket(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co)
            : base(c, conn1, co) { 
                DataTransferType = 0; 
        }


        /// <summary>
        /// Telnet connect
        /// <para>Az eszközök listájának frissítése: Connect() kapcsolat fennálló, az eszközök frissítése </para>
        /// </summary>
        /// <returns></returns>
        public virtual async Task<DTHWCollectDeviceArrayList> RefreshDevices(DTHWMultiQSocketConnect hwConn, DTHWCollectDeviceArrayList old_devices, bool fullRefresh,
            bool reconnect)
        {

            // The log tag "1:" followed by the flag, like the numbered tags further down, marks
            // how far a refresh got.
            DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "1:" + fullRefresh);

            // Without options or a connection nothing can be started; the caller gets null, the
            // same result as an empty device list.
            if (collectOpt == null || hwConn == null) {
                return null;
            }

            DTPatientInfo patientinfo = null;
            DTMeasurementInfo measurementinfo = null;
            // Patient and measurement info from collectOpt.param are picked up only in
            // single-device mode (DeviceSN set); otherwise both stay null, and StartDevice for a
            // new device gets no preset patient. The cast assumes the options are
            // DTDOCollectOptServerQSocket.
            if ((((DTDOCollectOptServerQSocket)collectOpt).DeviceSN ?? "") != "")
            {
                if (collectOpt != null && collectOpt.param != null )
                {
					if(collectOpt.param["patientinfo"] != null && collectOpt.param["patientinfo"] is DTPatientInfo)
						patientinfo = (DTPatientInfo)(collectOpt.param["patientinfo"]);
					if (collectOpt.param["measurementinfo"] != null && collectOpt.param["measurementinfo"] is DTMeasurementInfo)
						measurementinfo = (DTMeasurementInfo)(collectOpt.param["measurementinfo"]);
				}
			}

			// A full refresh with a previous list first optionally disconnects all old devices
			// (when reconnect is true) and then asks the connection to connect every device before
			// the device list is read.
			if (old_devices != null && fullRefresh)
            {
                DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "2");

                if (reconnect)
                {
                    await StopDevices(hwConn, old_devices);
                }

                await hwConn.ConnectAllDevices();
            }

            int nbDevices = 0;
            // The connection returns the devices it currently sees, filtered by the test options
            // and parameters; a null list is treated as zero devices.
            DTHWCollectDeviceArrayList new_devices = await hwConn.GetDevices(collectOpt.test, collectOpt.test1, collectOpt.test2, collectOpt.param);
            if (new_devices != null)
            {
                nbDevices = new_devices.Count;
            }

            // Only the first 200 reported devices are ever looked at; the add loop below also
            // stops once Devices reaches 64 entries.
            if (nbDevices > 200)
            {
                nbDevices = 200;
            }

            // ref1 records that Devices was replaced by a new empty list, so the end of the method
            // publishes it through SetDevices even on a partial refresh.
            int ref1 = -1;
            // Keeps the caller's previous list so that, on a full refresh without reconnect,
            // connection state and correction coefficients can be copied from it onto the matching
            // new devices.
            DTHWCollectDeviceArrayList old_devices1 = old_devices;
            // A full refresh, or a first call with no list, starts from an empty Devices list;
            // otherwise the existing entries are updated in place.
            if (fullRefresh || Devices == null)
            {
                DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "3");

                Devices = new DTHWMultiDeviceArrayList();
                ref1 = 1;
            }

            //ellenőrizzük,hogy nem hiányzik -e az eszköz

            if (Devices != null && Devices.Count > 0)
            {
                // Checks every known device against the reported list by HW.ID; a device the
                // connection no longer reports is treated as silent and may be disconnected below.
                for (int i = 0; i < Devices.Count; i++)
                {
                    if (GetDevice(i) != null && GetDevice(i) is DTHWMultiQSocketDevice)
                    {
                        DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetDevice(i);
                        int found = 0;
                        for (int j = 0; j < nbDevices; j++)
                        {
                            // Each reported entry is cast to DTHWMultiQSocketDevice, so the
                            // connection must only return that type; null entries are skipped.
                            DTHWMultiQSocketDevice device1 = (DTHWMultiQSocketDevice)new_devices[j];
                            if (device1 != null && device.HW.ID == device1.HW.ID)
                            {
                                found = 1;
                            }
                        }
                        if (found == 0)
                        {
                            // Seconds since the device last delivered data; if DataDeviceLast is
                            // still 0 this is the whole tick count turned into seconds, far above
                            // every threshold.
                            long sec = (long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.DataDeviceLast));

                            // A reconnect within the last two minutes (120 seconds) zeroes the
                            // idle time, so a device that has just been reconnected is never
                            // dropped for silence.
                            if ((long)(DSDateTime.GetTimeSpanSeconds(
                                (DSDateTime.NowTicks() - DSConvert.ToInt64(device.LastReConnect?.Ticks, 0L))
                                )) < 2 * 60L)
                            {
                                sec = 0;
                            }


                            // Back-off: the allowed silence doubles with each consecutive failure,
                            // 30, 60, 120 and 240 seconds for 0 to 3 failures, and 360 seconds in
                            // every case. For example, with ConnectFailures 1 and 90 idle seconds,
                            // 90 > 60 disconnects the device and the count becomes 2.
                            if ((sec > 30 && device.ConnectFailures == 0) ||
                              (sec > 60 && device.ConnectFailures == 1) ||
                              (sec > 120 && device.ConnectFailures == 2) ||
                              (sec > 240 && device.ConnectFailures == 3) ||
                              (sec > 360))
                            {
                                // Disconnects without the flag used for full stops, then clears
                                // the sequence counters and the last alert so that stale values
                                // are not compared against data after a reconnect.
                                await hwConn.DisconnectDevice(device, false);
                                device.DataLost = true;
                                device.DataDeviceLast2 = 0;
                                device.sequenceBrLast = 0L;
                                device.sequenceBrLast1 = 0L;

                                device.DataLost = true;
                                device.channels_info.last_object["alert"] = null;
                                device.channels_info.last_realdata_time["alert"] = 0L;
                                // The failure count goes up by one per disconnect and is reset to
                                // 0 only when a later StartDevice returns a signal.
                                device.ConnectFailures += 1;

                                // DeviceConnectionLost is raised on the 2nd, 3rd and 4th
                                // consecutive failures only, so a single dropout is not reported
                                // and a long outage stops repeating it after the fourth.
                                if (device.ConnectFailures == 2 || device.ConnectFailures == 3 || device.ConnectFailures == 4)
                                {
                                    hwConn.DeviceConnectionLost(device, device.S);
                                }

                                // For failure counts 1 through 7, an ecg_events value of 10 is
                                // stamped with the current time; from the 8th failure on, the
                                // stamp is no longer refreshed.
                                if (device.ConnectFailures > 0 && device.ConnectFailures < 8)
                                {
                                    device.channels_info.last_value["ecg_events"] = 10;
                                    device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                                }
                            }
                        }
                    }
                }
            }

            // Second pass over the reported devices: a device already in Devices is checked for
            // restart or stale data, and a device not found there (or every device on a full
            // refresh) is started and added. Each device runs inside its own try, so an exception
            // on one device is logged and the loop moves on to the next.
            for (int i = 0; i < nbDevices; i++)
            {
                try
                {
                    // Re-checked on every iteration because the awaited calls below let other code
                    // change the collector's state in between.
                    if (collectOpt == null || hwConn == null)
                    {
                        break;
                    }
                    // Caps the list at 64 devices; remaining reported devices are ignored for this
                    // refresh.
                    if (Devices == null || Devices.Count >= 64)
                    {
                        break;
                    }

                    DTHWMultiQSocketDevice new_device = (DTHWMultiQSocketDevice)new_devices[i];

                    // In single-device mode, only the device whose serial number equals DeviceSN
                    // is considered; all others are skipped.
                    if (new_device == null || ((((DTDOCollectOptServerQSocket)collectOpt).DeviceSN ?? "") != "" && new_device.HW.hw_sn != (((DTDOCollectOptServerQSocket)collectOpt).DeviceSN ?? "")))
                    {
                        continue;
                    }
                    if (new_device != null)
                    {
                        int k = -1;
                        // On a partial refresh, the device is looked up by HW.ID in the current
                        // list; k holds its index, and a match is never re-added (the continue
                        // below).
                        if (!fullRefresh)
                        {
                            for (int j = 0; j < Devices.Count; j++)
                            {
                                if (GetDevice(j) != null && GetDevice(j) is DTHWMultiQSocketDevice)
                                {
                                    DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)GetDevice(j);
                                    if (device.HW.ID == new_device.HW.ID)
                                    {
                                        k = j;
                                        if (fullRefresh)
                                        {
                                            break;
                                        }

                                        try
                                        {
                                            double tData = 0;
                                            double dataDevice1 = 999999.0;
                                            double tData2 = 0;

                                            // The checks below need durations in seconds. tData is
                                            // the signal length (sample count of channel 0 times
                                            // XStep) or the time since the measurement began,
                                            // whichever is larger. For example, 45000 samples at
                                            // 0.004 s is 180 s, but a start 200 s ago gives tData
                                            // 200. dataDevice1 is the time since the last data,
                                            // and tData2 the time since the last hr value.
                                            if (device != null && device.S != null && device.S.Size > 0 && (device.S.GetChannel(0) != null))
                                            {
                                                tData = device.S.GetChannel(0).GetSize(0) * device.S.GetChannel(0).XStep;
												long tick1 = (long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.S.measurementinfo.date.Ticks));
												if(tick1 > tData)
													tData = tick1;
												dataDevice1 = (long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.DataDeviceLast));
												tData2 = (long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.channels_info.last_realdata_time["hr"]));
												// As in the first pass, a reconnect less than two
												// minutes ago zeroes both idle times, so only the
												// length limit, a patient change or an absent signal
												// can force a restart in that window.
												if ((long)(DSDateTime.GetTimeSpanSeconds(
													(DSDateTime.NowTicks() - DSConvert.ToInt64(device.LastReConnect?.Ticks, 0L))
													)) < 2 * 60)
												{
													dataDevice1 = 0;
													tData2 = 0;
												}
											}

                                            // A restart is needed if the device has no usable
                                            // signal. It is also needed if, while idle (status 0)
                                            // or once the measurement is stored (positive DBID),
                                            // the signal is longer than MaxDataLenght, has had no
                                            // data for 30 minutes, or (with CheckHeartRate) has
                                            // had no hr for 15 minutes. A change of patient is the
                                            // last cause: the old patient ID is -1, the new device
                                            // reports a positive ID that differs, or the old
                                            // positive ID is gone or differs.
                                            if (device.S == null
                                                || device.S.Size <= 0
                                                || device.S.GetChannel(0) == null
                                                || ((
                                                    status == 0
                                                    || DSConvert.ToInt64(device.S.measurementinfo.DBID, 0L) > 0
                                                    ) 
                                                    && (
                                                    tData > MaxDataLenght
                                                    || ((device.DataDeviceLast > 0) && (dataDevice1 > (30 * 60)))
                                                    || (CheckHeartRate && (device.channels_info.last_realdata_time["hr"] > 0) && (tData2 > 15 * 60))
                                                ))

                                                || (((device.HW.patient_obj != null && device.HW.patient_obj.ID == -1)
                                                        || ((new_device.HW.patient_obj != null) && (new_device.HW.patient_obj.ID > 0)
                                                            && ((device.HW.patient_obj == null) || (device.HW.patient_obj.ID != new_device.HW.patient_obj.ID)))
                                                                || ((device.HW.patient_obj != null) && (device.HW.patient_obj.ID > 0)
                                                            && ((new_device.HW.patient_obj == null) || (new_device.HW.patient_obj.ID != device.HW.patient_obj.ID))))
                                                    )
                                                )
                                            {
                                                // The old signal's patient info is kept before the
                                                // disconnect so the restarted signal starts with the
                                                // same patient; a fresh DTMeasurementInfo gives it a
                                                // new measurement.
                                                DTPatientInfo patientinfo1 = null;
                                                DTMeasurementInfo measurementinfo1 = new DTMeasurementInfo();
                                                if (device.S != null)
                                                    patientinfo1 = device.S.patientinfo;

                                                // The true flag is the same one StopDevices passes,
                                                // in contrast to the idle-time disconnects, which
                                                // pass false.
                                                await hwConn.DisconnectDevice(device, true);

                                                // Same patient-change test as above, repeated here
                                                // so that the patient is copied over only for that
                                                // cause and not for a length or idle restart.
                                                if (((device.HW.patient_obj != null && device.HW.patient_obj.ID == -1)
                                                        || ((new_device.HW.patient_obj != null) && (new_device.HW.patient_obj.ID > 0)
                                                            && ((device.HW.patient_obj == null) || (device.HW.patient_obj.ID != new_device.HW.patient_obj.ID)))
                                                                || ((device.HW.patient_obj != null) && (device.HW.patient_obj.ID > 0)
                                                            && ((new_device.HW.patient_obj == null) || (new_device.HW.patient_obj.ID != device.HW.patient_obj.ID))))
                                                    )
                                                {

                                                    // A positive patient reference with no sex or an
                                                    // empty last name is treated as incomplete, and the
                                                    // full record is fetched; if the fetch returns null
                                                    // the partial object is kept.
                                                    if (new_device != null && new_device.HW?.patient_obj?.ID > 0)
                                                    {
                                                        if (new_device.HW.patient_obj.Sex <= 0
                                                            || new_device.HW.patient_obj.LastName == "")
                                                        {
                                                            DTDBPatient p1 = await hwConn.GetPatient(1, 1, new_device.HW.patient_obj.ID);
                                                            if (p1 != null)
                                                            {
                                                                new_device.HW.patient_obj = p1;
                                                            }
                                                        }
                                                    }
                                                    if (new_device.HW?.patient_obj != null)
                                                    {
														// A patient with neither first nor last name gets
														// the device name as last name, so the signal always
														// has some display name.
														if (new_device.HW?.patient_obj?.FirstName + new_device.HW?.patient_obj?.LastName == "")
														{
															new_device.HW.patient_obj.LastName = new_device.HW.Name ?? "";
														}
                                                    }
                                                    // The old device takes the new patient object, and
                                                    // its fields are copied into the kept patient info
                                                    // that StartDevice receives below.
                                                    device.HW.patient_obj = new_device.HW.patient_obj;

                                                    if (new_device.HW.patient_obj != null)
                                                        new_device.HW.patient_obj.DoCopyTo(patientinfo1);
                                                }

                                                // patient_settings is an "&"-separated list of
                                                // key=value pairs. A coefficient pair is applied
                                                // only if one of its two values is nonzero, so
                                                // absent keys keep the previous correction. For
                                                // example, "temp_coef_m=1.02&temp_coef_a=-0.3" sets
                                                // the multiplier to 1.02 and the offset to -0.3.
                                                if ((new_device.HW.patient_settings ?? "") != "")
                                                {
                                                    device.HW.patient_settings = new_device.HW.patient_settings;
                                                    DSHashtable h1 = DSHashtable.FromString(device.HW.patient_settings, "&", "=");

                                                    if (DSConvert.ToDouble(h1["temp_coef_m"], 0) != 0 || DSConvert.ToDouble(h1["temp_coef_a"], 0) != 0)
                                                    {
                                                        device.temperature_correction_multiplicative = DSConvert.ToDouble(h1["temp_coef_m"], 0);
                                                        device.temperature_correction_additive = DSConvert.ToDouble(h1["temp_coef_a"], 0);
                                                    }

                                                    if (DSConvert.ToDouble(h1["bp_sys_coef_m"], 0) != 0 || DSConvert.ToDouble(h1["bp_sys_coef_a"], 0) != 0)
                                                    {
                                                        device.bp_sys_correction_multiplicative = DSConvert.ToDouble(h1["bp_sys_coef_m"], 0);
                                                        device.bp_sys_correction_additive = DSConvert.ToDouble(h1["bp_sys_coef_a"], 0);
                                                    }

                                                    if (DSConvert.ToDouble(h1["bp_dia_coef_m"], 0) != 0 || DSConvert.ToDouble(h1["bp_dia_coef_a"], 0) != 0)
                                                    {
                                                        device.bp_dia_correction_multiplicative = DSConvert.ToDouble(h1["bp_dia_coef_m"], 0);
                                                        device.bp_dia_correction_additive = DSConvert.ToDouble(h1["bp_dia_coef_a"], 0);
                                                    }
                                                }

                                                if ((new_device.HW.settings ?? "") != "")
                                                {
                                                    device.HW.settings = new_device.HW.settings;
                                                    DSHashtable h1 = DSHashtable.FromString(device.HW.settings, "&", "=");
                                                }

                                                // Latitude and longitude come from the configuration
                                                // string in the same key=value format and default to
                                                // 0 when absent.
                                                if ((new_device.HW.configuration ?? "") != "")
                                                {
                                                    device.HW.configuration = new_device.HW.configuration;
                                                    DSHashtable h1 = DSHashtable.FromString(device.HW.configuration, "&", "=");

                                                    device.default_latitude = DSConvert.ToDouble(h1["latitude"], 0);
                                                    device.default_longitude = DSConvert.ToDouble(h1["longitude"], 0);
                                                }

                                                // Sequence counters and the last alert are cleared
                                                // before the new stream starts, so its first packets
                                                // are not matched against the previous stream.
                                                device.DataLost = true;
                                                device.DataDeviceLast2 = 0;
                                                device.sequenceBrLast = 0L;
                                                device.sequenceBrLast1 = 0L;
                                                device.channels_info.last_object["alert"] = null;
                                                device.channels_info.last_realdata_time["alert"] = 0L;

                                                // The stream is restarted with the kept patient info
                                                // and the new measurement info; a non-null signal
                                                // counts as success and resets the failure count.
                                                DTSignal sig = await hwConn.StartDevice(null, device, collectOpt.param, patientinfo1, measurementinfo1,
                                                   (DTDOCollectOptServerQSocket)collectOpt, true, true);

                                                if (sig != null)
                                                {
                                                    device.DataDeviceLast = DSDateTime.NowTicks();
                                                    device.ConnectFailures = 0;
                                                }
                                                else
                                                {
                                                    device.ConnectFailures += 1;
                                                }

                                                // Same failure reporting as in the first pass: a
                                                // lost-connection notice on failures 2 to 4 and the
                                                // ecg_events stamp on failures 1 to 7.
                                                if (device.ConnectFailures == 2 || device.ConnectFailures == 3 || device.ConnectFailures == 4)
                                                {
                                                    hwConn.DeviceConnectionLost(device, device.S);
                                                }

                                                if (device.ConnectFailures > 0 && device.ConnectFailures < 8)
                                                {
                                                    device.channels_info.last_value["ecg_events"] = 10;
                                                    device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                                                }

                                                // The result is stored even when it is null, and the
                                                // next refresh's "no usable signal" rule then tries
                                                // again; DataSize and StartTime restart from zero
                                                // and now.
                                                device.S = sig;
                                                device.DataSize = 0;
                                                device.StartTime = DSDateTime.NowTicks();

                                                SetDevice(Device);
                                                if (sig != null)
                                                {
                                                    patientinfo1 = device.S.patientinfo;
                                                    measurementinfo1 = device.S.measurementinfo;

													// The device's numeric id and serial number are
													// written into the measurement so stored data can be
													// traced to the hardware.
													sig.measurementinfo.devicecode = (int)device.HW.ID;
													sig.measurementinfo.hw_sn = device.HW.hw_sn;


                                                    // If a recording is running, the new measurement
                                                    // joins it at once, keyed by its database id (0 when
                                                    // it has none).
                                                    if (Status == 1)
                                                    {
                                                        long m_id = 0;
                                                        if (device.S != null && device.S.measurementinfo != null)
                                                            m_id = DSConvert.ToInt64(device.S.measurementinfo.DBID, 0L);
                                                        await hwConn.RecordingStart(device, m_id);
                                                    }
                                                }
                                                // A fresh alert list and event settings for the
                                                // current patient go with each restarted stream;
                                                // without a patient, event settings are cleared.
                                                device.channels_info.alerts = new DSArrayListEvent();

                                                if (device.BeatToBeatEngine != null)
                                                    device.BeatToBeatEngine.PatienInfo = patientinfo1;

                                                if (patientinfo1 != null)
                                                {
                                                    device.EventSettings = await hwConn.GetEventSettings(device, DSConvert.ToInt64(patientinfo1.DBID, 0L));
                                                }
                                                else
                                                {
                                                    device.EventSettings = null;
                                                }
                                                patientinfo1 = null;

                                                // Leaves the search loop; k is already set, so the
                                                // device is not added again.
                                                break;
                                            }

                                            // A device that needs no restart but has gone quiet
                                            // gets the same back-off as in the first pass: 30, 60,
                                            // 120, 240 seconds by failure count, and 360 in every
                                            // case.
                                            if ((dataDevice1 > 30 && device.ConnectFailures == 0) ||
                                                (dataDevice1 > 60 && device.ConnectFailures == 1) ||
                                                (dataDevice1 > 120 && device.ConnectFailures == 2) ||
                                                (dataDevice1 > 240 && device.ConnectFailures == 3) ||
                                                (dataDevice1 > 360))
                                            {
                                                await hwConn.DisconnectDevice(device, false);
                                                device.DataLost = true;
                                                device.channels_info.last_object["alert"] = null;
                                                device.channels_info.last_realdata_time["alert"] = 0L;

                                                // A new stream is opened only if the disconnect left
                                                // no connection object and the device is still
                                                // marked Connected (a paused device is left alone);
                                                // the existing patient and measurement info are
                                                // passed on, and the last flag is false rather than
                                                // true.
                                                if (device.Conn == null && device.ConnectionStatus == DTHWConnectionStatus.Connected)
                                                {
                                                    DTSignal sig = await hwConn.StartDevice(null, device,
                                                        collectOpt.param, device.S.patientinfo, device.S.measurementinfo,
                                                       (DTDOCollectOptServerQSocket)collectOpt, true, false);
                                                    if (sig != null)
                                                    {
                                                        device.DataDeviceLast = DSDateTime.NowTicks();
                                                        device.ConnectFailures = 0;
                                                    }
                                                    else
                                                    {
                                                        device.ConnectFailures += 1;
                                                    }

                                                    if (device.ConnectFailures == 2 || device.ConnectFailures == 3 || device.ConnectFailures == 4)
                                                    {
                                                        hwConn.DeviceConnectionLost(device, device.S);
                                                    }

                                                    if (device.ConnectFailures > 0 && device.ConnectFailures < 8)
                                                    {
                                                        device.channels_info.last_value["ecg_events"] = 10;
                                                        device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                                                    }
                                                }
                                            }
                                            // Only the first device with a matching HW.ID is
                                            // handled.
                                            break;
                                        }
                                        catch (Exception e)
                                        {
                                            // An exception while handling a matched device is
                                            // logged and ends the search; k is already set, so the
                                            // device is skipped rather than added twice.
                                            DTUtilsStatic.SendExceptionError("DTCollectMultiQSocket.RefreshDevices():3", "", e, 1);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (k >= 0)
                            {
                                continue;
                            }
                        }
                        else if(!reconnect && old_devices1 != null)
                        {
                            // On a full refresh without reconnect, state the caller already had is
                            // copied from the previous list by HW.ID: connection status, settings,
                            // correction coefficients and, if still live, the open connection.
                            for(int ii=0; ii< old_devices1.Count; ii++)
                            {
                                if (old_devices1[ii] != null && old_devices1[ii] is DTHWMultiQSocketDevice && ((DTHWMultiQSocketDevice)old_devices1[ii]).HW != null)
                                {
									DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)old_devices1[ii];
									if (device.HW.ID == new_device.HW.ID)
                                    {

										new_device.ConnectionStatus = device.ConnectionStatus;
                                        new_device.Settings = device.Settings;

										new_device.temperature_correction_multiplicative = device.temperature_correction_multiplicative;
										new_device.temperature_correction_additive = device.temperature_correction_additive;

										new_device.bp_sys_correction_multiplicative = device.bp_sys_correction_multiplicative;
										new_device.bp_sys_correction_additive = device.bp_sys_correction_additive;

										new_device.bp_dia_correction_multiplicative = device.bp_dia_correction_multiplicative;
										new_device.bp_dia_correction_additive = device.bp_dia_correction_additive;

										DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "5a:" + k + ":" + new_device.HW.ID + ":" + new_device.HW.hw_sn);

										// A telnet connection is reused only if its socket to the
										// default device answers; any other connection type is
										// reused if IsConnected reports true.
										if (old_devices1[ii].Conn != null && old_devices1[ii].Conn is DTHWTelnetConnect &&
											((DTHWTelnetConnect)old_devices1[ii].Conn).IsSocketConnected(old_devices1[ii].Conn.GetDefaultDevice(), true))
                                        {
											new_device.Conn = old_devices1[ii].Conn;
                                        }
										else if (old_devices1[ii].Conn != null && old_devices1[ii].Conn.IsConnected())
                                        {
											new_device.Conn = old_devices1[ii].Conn;
										}
										break;
                                    }
								}
							}
                        }

                        // The device is started and added when it is new to the list or on every
                        // full refresh, since a full refresh begins from an empty list.
                        if (fullRefresh || k < 0)
                        {
                            try
                            {
                                // With AutoPlay 2, only the active device streams. If this device
                                // is about to take the active slot (the active index equals the
                                // index it will get, or the list is empty with no active device),
                                // AutoPlay is set to 1 for this one start and restored right
                                // after.
                                int autoPlay = hwConn.AutoPlay;
                                if (autoPlay == 2 && fullRefresh)
                                {
                                    if (GetActiveDeviceIndex() == Devices.Count || (GetActiveDeviceIndex() == -1 && Devices.Count == 0))
                                    {
                                        hwConn.AutoPlay = 1;
                                    }
                                }

                                DTSignal sig = await hwConn.StartDevice(null, new_device, collectOpt.param, patientinfo, measurementinfo,
                                    (DTDOCollectOptServerQSocket)collectOpt, reconnect, true);

                                hwConn.AutoPlay = autoPlay;

                                if (sig != null)
                                {
                                    sig.measurementinfo.devicecode = (int)new_device.HW.ID;
                                    sig.measurementinfo.hw_sn = new_device.HW.hw_sn;
                                    DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "7:" + new_device.HW.ID);
                                    // Patient data is filled in only when the signal came back
                                    // without a last name; a name set by StartDevice is left as it
                                    // is.
                                    if (sig.patientinfo.lname == null || sig.patientinfo.lname == "")
                                    {
                                        if(new_device.HW.patient_obj == null || new_device.HW.patient_obj.ID <= 0)
                                        {

											if ((((DTDOCollectOptServerQSocket)collectOpt).DeviceSN ?? "") == "")
											{
												if (new_device.HW.patient_obj != null && new_device.HW.patient_obj.ID > 0)
												{
													if (new_device.HW.patient_obj.Sex <= 0
														|| new_device.HW.patient_obj.LastName == "")
													{
														DTDBPatient p1 = await hwConn.GetPatient(1, 1, new_device.HW.patient_obj.ID);
														if (p1 != null)
														{
															new_device.HW.patient_obj = p1;
														}
													}
													new_device.HW.patient_obj.DoCopyTo(sig.patientinfo);
												}
												else
												{
                                                    // The stored profile is read from the app context
                                                    // under "dt_data", "CollectDevices", "Device_" plus
                                                    // the device code; if profile type 1 is off or no
                                                    // last name is stored, the device name is used
                                                    // instead.
                                                    long deviceId = sig.measurementinfo.devicecode;
                                                    String name = GetAppContext().GetData("dt_data", "CollectDevices", "Device_"+deviceId, "LastName");

                                                    if (PatientProfileType != 1 || name == null || name == "")
                                                    {
														if ((((DTDOCollectOptServerQSocket)collectOpt).DeviceSN ?? "") == "")
														{
															sig.patientinfo.lname = new_device.HW.Name ?? "";
														}
													}
													else
                                                    {
                                                        sig.patientinfo.lname = name;
                                                        sig.patientinfo.DBID = GetAppContext().GetData("dt_data", "CollectDevices", "Device_"+ deviceId, "PatientCode") ?? "";
                                                        sig.patientinfo.lname = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "LastName");
                                                        sig.patientinfo.mname = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "MiddleName");
														sig.patientinfo.fname = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "FirstName");
														// Absent birth values convert to 0, which DateTime
														// rejects; the exception is swallowed and the birth
														// date is left unchanged.
														try
                                                        {
															sig.patientinfo.birhtDate = (DSDateTime)new DateTime(
                                                                DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "BirhtYear"), 0),
                                                                DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "BirhtMount"), 0),
                                                                DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "BirhtDay"), 0));
														}
                                                        catch (Exception)
                                                        {
                                                        }
														// Age is the current year minus the birth year, less
														// one if the birth month is later in the year than
														// the current month. For example, a birth year 30
														// years back with a month after the current month
														// gives 29. The result is cast to byte, so
														// out-of-range values wrap.
														sig.patientinfo.age = (byte)(DateTime.Now.Year - DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "BirhtYear"), 0));
														if (DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "BirhtMount"), 0) > DateTime.Now.Month)
														{
															sig.patientinfo.age = (byte)(sig.patientinfo.age - 1);
														}
														sig.patientinfo.sex = (byte)DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "Sex"), 0);
														sig.patientinfo.hr_rest = DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "HRRest"), 0);
														sig.patientinfo.hr_max = DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "HRMax"), 0);
														sig.patientinfo.weight = DSConvert.ToDouble(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "Weight"), 0);
														sig.patientinfo.height = DSConvert.ToDouble(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "Height"), 0);
														sig.patientinfo.traininglevel = DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "TrainingLevel"), 0);
														sig.patientinfo.vo2max = DSConvert.ToDouble(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + deviceId, "VO2MAX"), 0);
													}
												}
											}
										}
										else
                                        {
                                            // The device has a positive patient, so every patient
                                            // field of the signal comes from that patient object.
                                            sig.patientinfo.DBID = new_device.HW.patient_obj.ID + "" ?? "";
                                            sig.patientinfo.fname = new_device.HW.patient_obj.FirstName;
                                            sig.patientinfo.mname = new_device.HW.patient_obj.MiddleName;
                                            sig.patientinfo.lname = new_device.HW.patient_obj.LastName;
                                            sig.patientinfo.BirthDay = new_device.HW.patient_obj.BirthDay;
                                            sig.patientinfo.age = (byte)(new_device.HW.patient_obj.age);
                                            sig.patientinfo.weight = new_device.HW.patient_obj.weight;
                                            sig.patientinfo.height = new_device.HW.patient_obj.height;

                                            sig.patientinfo.hr_rest = new_device.HW.patient_obj.hr_rest;
                                            sig.patientinfo.hr_max = new_device.HW.patient_obj.hr_max;
                                            sig.patientinfo.hr_max_ae = new_device.HW.patient_obj.hr_max_ae;
                                            sig.patientinfo.vo2max = new_device.HW.patient_obj.vo2max;
                                            sig.patientinfo.traininglevel = new_device.HW.patient_obj.traininglevel;
                                            sig.patientinfo.sex = (byte)new_device.HW.patient_obj.Sex;
                                        }
                                    }

                                    // Event settings are loaded only if the device has none yet,
                                    // for example none copied from a previous list, and use the
                                    // patient DBID (0 when not numeric).
                                    if (new_device.EventSettings == null)
                                    {
                                        new_device.EventSettings = await hwConn.GetEventSettings(new_device, DSConvert.ToInt64(sig.patientinfo.DBID, 0L));
                                    }

                                    // The device is added with its new signal and a reset failure
                                    // count. A first-time device also gets DataDeviceLast and
                                    // StartTime set to now, so the idle checks start counting from
                                    // this moment, and it is marked DataLost until real data
                                    // arrives.
                                    DTHWMultiQSocketDevice d = new_device;
                                    d.S = sig;
                                    AddDevice(d);
                                    d.ConnectFailures = 0;
                                    if (d.DataDeviceLast == 0)
                                    {
                                        d.DataDeviceLast = DSDateTime.NowTicks();
                                        d.DataLost = true;
                                        d.StartTime = DSDateTime.NowTicks();
                                    }

                                    if (d.channels_info.alerts == null)
                                    {
                                        d.channels_info.alerts = new DSArrayListEvent();
                                    }

									if (d.BeatToBeatEngine != null)
										d.BeatToBeatEngine.PatienInfo = sig.patientinfo;

									if (Status == 1)
                                    {
                                        long m_id = 0;
                                        if (d.S != null && d.S.measurementinfo != null)
                                            m_id = DSConvert.ToInt64(d.S.measurementinfo.DBID, 0L);
                                        await hwConn.RecordingStart(d, m_id);
                                    }
                                }
                                else
                                {
                                    // A failed start is not added. On the next partial refresh the
                                    // device is not found by HW.ID, so the start is tried again
                                    // while the failure count keeps growing.
                                    new_device.ConnectFailures = new_device.ConnectFailures + 1;
                                }

                                if (new_device.ConnectFailures == 2 || new_device.ConnectFailures == 3 || new_device.ConnectFailures == 4)
                                {
                                    hwConn.DeviceConnectionLost(new_device, new_device.S);
                                }

                                if (new_device.ConnectFailures > 0 && new_device.ConnectFailures < 8)
                                {
                                    new_device.channels_info.last_value["ecg_events"] = 10;
                                    new_device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                                }
                            }
                            catch (Exception e)
                            {
                                DTUtilsStatic.SendExceptionError("DTCollectMultiQSocket.RefreshDevices():4", "", e, 1);
                            }
                        }
                    }
                    else
                    {
                        DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "3");
                    }
                }
                catch (Exception e)
                {
                    DTUtilsStatic.SendExceptionError("DTCollectMultiQSocket.RefreshDevices():2", "", e, 1);
                }

            }
            // An empty result empties the collector: Devices becomes null and callers get null,
            // the same as "no devices".
            if (Devices == null || Devices.Count <= 0)
            {
                DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "8");
                Devices = null;
                return null;
            }
            // If no device is active, the first one becomes active so there is always one to
            // display.
            if (Device == null && Devices != null && Devices.Count > 0)
            {
                SetActiveDevice(0);
            }
            // A rebuilt list is published, with the active device, through SetDevices and
            // SetDevice; partial refreshes that only changed entries in place skip this.
            if (fullRefresh || ref1 > 0)
            {
                DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "9");
                SetDevices(Devices);
                SetDevice(Device);
            }
            if (Devices != null)
            {
                DSLog.Log(1, "DTCollectMultiQSocket", "RefreshDevices", "10:" + Devices.Count);
			}

			return Devices;


        }

        /// <summary>
        /// Looks up the device that owns the signal; -1 means it is not in the list.
        /// </summary>
        public virtual async ValueTask<int> SendMessage(DTSignal sig, int msg_type, string msg)
        {
            DTHWMultiDeviceBase device1 = (DTHWMultiDeviceBase)GetDevice(sig);
            if (device1 != null)
            {
                return await SendMessage(device1, msg_type, msg);
            }
            return -1;
        }

        /// <summary>
        /// Forwards the message to the connection and returns its result; -1 for a null device.
        /// conn must be a DTHWMultiQSocketConnect.
        /// </summary>
        public virtual async ValueTask<int> SendMessage(DTHWMultiDeviceBase device1, int msg_type, string msg)
        {
            DTHWMultiQSocketConnect hwConn = (DTHWMultiQSocketConnect)conn;
            DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)device1;
            if (device != null)
            {
                return await hwConn.SendMessage(device, msg_type, msg);
            }
            return -1;
        }

        /// <summary>
        /// Starts a new measurement on one device. The device is marked Connected, and
        /// DataDeviceLast is set to now so the idle back-off does not fire right away. The hardware
        /// record is reloaded from the database while keeping the current patient. The method
        /// returns 1 whether or not the start succeeded, and -1 only when there is no connection or
        /// device.
        /// </summary>
        public override async Task<int> Restart(DTHWMultiDeviceBase device1)
        {
            if (conn == null || device1 == null)
            {
                return -1;
            }
            DTHWMultiQSocketConnect hwConn = (DTHWMultiQSocketConnect)conn;
            DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)device1;
            device.ConnectionStatus = DTHWConnectionStatus.Connected;
            device.DataDeviceLast = DSDateTime.NowTicks();


            DTSignal sig1 = null;
            DTMeasurementInfo measurementinfo1;

            if (device.HW != null && device.HW.ID > 0)
            {
                // The database copy replaces device.HW only if it has a positive ID; the patient
                // object is moved onto it first so the patient assignment survives the reload.
                DTDBDevice dev = await hwConn.GetDevice(1, 1, device.HW.ID);
                if (dev != null && dev.ID > 0)
                {
                    dev.patient_obj = device.HW.patient_obj;
                    device.HW = dev;
                }
            }

            measurementinfo1 = new DTMeasurementInfo();
            // A fresh measurement info gives a new measurement, while the previous signal's
            // patient info (null if there was no signal) is kept.
            sig1 = await hwConn.StartDevice(sig1, device, collectOpt.param, device.S?.patientinfo, measurementinfo1, (DTDOCollectOptServerQSocket)collectOpt, true, true);
            if (sig1 != null)
            {
                device.ConnectFailures = 0;
                device.S = sig1;
                device.DataDeviceLast = DSDateTime.NowTicks();

                // The same counters and alert state are reset as for a restart in RefreshDevices,
                // so the new stream starts with clean sequence tracking.
                device.DataLost = true;
                device.StartTime = DSDateTime.NowTicks();
                device.DataSize = 0;
                device.DataDeviceLast2 = 0;
                device.sequenceBrLast = 0L;
                device.sequenceBrLast1 = 0L;
                device.channels_info.last_object["alert"] = null;
                device.channels_info.last_realdata_time["alert"] = 0L;

                if (Status == 1)
                {
                    long m_id = 0;
                    if (device.S != null && device.S.measurementinfo != null)
                        m_id = DSConvert.ToInt64(device.S.measurementinfo.DBID, 0L);
                    await hwConn.RecordingStart(device, m_id);
                }
                SetDevice(device);
            }
            else
            {
                device.ConnectFailures += 1;
            }
            // Same reporting as elsewhere: a lost-connection notice on failures 2 to 4 and the
            // ecg_events stamp on failures 1 to 7.
            if (device.ConnectFailures == 2 || device.ConnectFailures == 3 || device.ConnectFailures == 4)
            {
                hwConn.DeviceConnectionLost(device, device.S);
            }

            if (device.ConnectFailures > 0 && device.ConnectFailures < 8)
            {
                device.channels_info.last_value["ecg_events"] = 10;
                device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
            }

            // Event settings are reloaded even after a failed start, using the current signal's
            // patient DBID (0 if there is no signal).
            device.EventSettings = await hwConn.GetEventSettings(device, DSConvert.ToInt64(device.S?.patientinfo?.DBID, 0L));
            return 1;
        }
        /// <summary>
        /// Resumes streaming on one device with its existing patient and measurement info and the
        /// last flag false, as in the idle-time reconnect. device.S must not be null. The signal
        /// returned is used only to update the failure count; device.S is not replaced.
        /// </summary>
        public override async Task<int> ReConnect(DTHWMultiDeviceBase device1)
        {
            DTHWMultiQSocketConnect hwConn = (DTHWMultiQSocketConnect)conn;
            DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)device1;
            if (device != null)
            {
                device.ConnectionStatus = DTHWConnectionStatus.Connected;
                device.DataDeviceLast = DSDateTime.NowTicks();

                DTSignal sig1 = await hwConn.StartDevice(null, device, collectOpt.param, device.S.patientinfo, device.S.measurementinfo,
                   (DTDOCollectOptServerQSocket)collectOpt, true, false);
                if (sig1 != null)
                {
                    device.ConnectFailures = 0;
                }
                else
                {
                    device.ConnectFailures += 1;
                }


                if (device.ConnectFailures == 2 || device.ConnectFailures == 3 || device.ConnectFailures == 4)
                {
                    hwConn.DeviceConnectionLost(device, device.S);
                }

                if (device.ConnectFailures > 0 && device.ConnectFailures < 8)
                {
                    device.channels_info.last_value["ecg_events"] = 10;
                    device.channels_info.last_realdata_time["ecg_events"] = DSDateTime.NowTicks();
                }

                device.EventSettings = await hwConn.GetEventSettings(device, DSConvert.ToInt64(device.S?.patientinfo?.DBID, 0L));

                return 1;
            }
            return -1;
        }
        /// <summary>
        /// Marks the device ConnectedAndPaused before disconnecting it. The DoCollect polling loop
        /// and the RefreshDevices reconnect both leave a paused device alone until ReConnect or
        /// Start sets it back to Connected.
        /// </summary>
        public override async Task<int> Pause(DTHWMultiDeviceBase device1)
        {
            DTHWMultiQSocketConnect hwConn = (DTHWMultiQSocketConnect)conn;
            DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)device1;
            if (device != null)
            {
                device.ConnectionStatus = DTHWConnectionStatus.ConnectedAndPaused;
                return await hwConn.DisconnectDevice(device, false);
            }
            return -1;
        }
        /// <summary>
        /// Start and ReConnect behave the same.
        /// </summary>
        public override async Task<int> Start(DTHWMultiDeviceBase device)
        {
            return await ReConnect(device);
        }
        public async ValueTask<int> UpdateEventSettings(DTSignal sig)
        {
            DTHWMultiDeviceBase device1 = (DTHWMultiDeviceBase)GetDevice(sig);
            if (device1 != null)
            {
                return await UpdateEventSettings(device1);
            }
            return -1;
        }
        /// <summary>
        /// Reloads the device's event settings for its current patient; device.S and its
        /// patientinfo must not be null.
        /// </summary>
        public async ValueTask<int> UpdateEventSettings(DTHWMultiDeviceBase device1)
        {
            DTHWMultiQSocketConnect hwConn = (DTHWMultiQSocketConnect)conn;
            DTHWMultiQSocketDevice device = (DTHWMultiQSocketDevice)device1;
            if (device != null)
            {
                device.EventSettings = await hwConn.GetEventSettings(device, DSConvert.ToInt64(device.S.patientinfo.DBID, 0L));
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Disconnects everything at connection level first, then each device in the list with the
        /// full-stop flag; a null list returns 1 without touching the connection.
        /// </summary>
        public async ValueTask<int> StopDevices(DTHWMultiQSocketConnect hwConn, DTHWCollectDeviceArrayList devices)
        {
            if (devices == null)
            {
                return 1;
            }
            await hwConn.DisconnectAllDevices();
            DTHWMultiQSocketDevice device = null;

            for (int i = 0; i < devices.Count; i++)
            {
                device = (DTHWMultiQSocketDevice)devices[i];
                if (device != null)
                {
                    await hwConn.DisconnectDevice(device, true);
                }
            }
            return 1;
        }

        /// <summary>
        /// Runs a whole session: it checks preconditions, finds devices, then polls in a loop until
        /// processStatus leaves 1 or 2. It stops all devices afterwards and, after a recording that
        /// ended with processStatus 0, returns the devices that collected data. Every exit raises
        /// OnFinishChanged and, except for the first check, calls CloseConnections.
        /// </summary>
        public override async Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            if (collectOpt == null || conn == null || !(conn is DTHWMultiQSocketConnect))
            {
                Error = 101;
                Error1 = -1;
                processStatus = 4;
                OnFinishChanged(EventArgs.Empty);
                if (Devices != null)
                    Devices.DisposeAndClear();
                Devices = null;
                return null;
            }


            DTHWMultiQSocketConnect hwConn = (DTHWMultiQSocketConnect)conn;


            // Telemonitoring tests never stop because of a bad signal: StopIfSignalIsNotGood is
            // set to 0 so the idle branch below only refreshes.
            if (DTQHWChannelTools.IsTelemonitoringTest(collectOpt.test, 0))
            {
                StopIfSignalIsNotGood = 0;
            }

            Status = 0;
            DTHWCollectDeviceArrayList foundDevices;

            int res = await OpenConnections(hwConn);
            if (res < 0)
            {
                processStatus = 4;
                OnFinishChanged(EventArgs.Empty);
                await CloseConnections(hwConn);
                if (Devices != null)
                    Devices.DisposeAndClear();
                Devices = null;
                return null;
            }

            // In multi-device mode (no DeviceSN), the session always starts from an empty list.
            if ((((DTDOCollectOptServerQSocket)collectOpt).DeviceSN ?? "") == "")
            {
                Devices = new DTHWCollectDeviceArrayList();
            }
            OnStartChanged(EventArgs.Empty);

            // Waits 4 s before the first discovery and, if nothing was found, 8 s more before a
            // second try; both are full refreshes with reconnect.
            await DSAsyncHelper.SleepAsync(4000);

            foundDevices = await RefreshDevices(hwConn, null, true, true);
            if (foundDevices == null || foundDevices.Count <= 0)
            {
                await DSAsyncHelper.SleepAsync(8000);
                foundDevices = await RefreshDevices(hwConn, null, true, true);
            }

            if (CheckIfDevices)
            {
                if (foundDevices == null || foundDevices.Count <= 0)
                {
                    Error = 104;
                    Error1 = 1;
                    processStatus = 4;
                    OnFinishChanged(EventArgs.Empty);
                    await CloseConnections(hwConn);
                    if (Devices != null)
                        Devices.DisposeAndClear();
                    Devices = null;
                    return null;
                }
            }
            foundDevices = null;

            await DSAsyncHelper.SleepAsync(2500);
            DTHWMultiQSocketDevice device = null;

            // prevStatus tracks Status between loop passes so the change to 1 (recording start) is
            // handled once.
            int prevStatus = status;
            int dataCnt = 0;
            int sleepCnt = 0;

            // Zero stamps make the alert refresh and the 120-second device refresh run on the
            // first pass, while the settings and parameter refreshes wait their full intervals
            // from now.
            devicesRefreshLast = 0;
            devicesDataRefreshLast = 0;
            DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "1");
            eventRefreshLast = 0;
            eventSettingsRefreshLast = DSDateTime.NowTicks();
            deviceParametersRefreshLast = DSDateTime.NowTicks();
            while (processStatus == 1 || processStatus == 2)
            {
                if (hwConn == null || Devices == null || collectOpt == null)
                {
                    processStatus = 4;
                    Error = 111;
                    Error1 = -res;
                    break;
                }
                // While the app runs in the background and PauseIfBackground is set, the loop only
                // sleeps 500 ms at a time and does no polling.
                if (GetAppContext().BackgroundTaskStatus && PauseIfBackground)
                {
                    await DSAsyncHelper.SleepAsync(500);
                    continue;
                }


                // On the switch to recording, the device list is refreshed in full without
                // reconnecting so existing connections are kept. Recording then starts on every
                // device and all counters and stamps are reset. Finding no devices here ends the
                // session with Error 105.
                if (prevStatus != status && status == 1)
                {
                    //record start
                    DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "2");
                    foundDevices = await RefreshDevices(hwConn, Devices, true, false);
                    if (foundDevices == null || foundDevices.Count <= 0)
                    {
                        DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "3");
                        Error = 105;
                        Error1 = 1;
                        processStatus = 4;
                        OnFinishChanged(EventArgs.Empty);
                        await CloseConnections(hwConn);
                        if (Devices != null)
                            Devices.DisposeAndClear();
                        Devices = null;
                        return null;
                    }
                    foundDevices = null;
                    if (Devices != null)
                    {
                        for (int i = 0; i < Devices?.Count; i++)
                        {
                            device = (DTHWMultiQSocketDevice)GetDevice(i);
                            if (device != null && Status == 1)
                            {
                                long m_id = 0;
                                if (device.S != null && device.S.measurementinfo != null)
                                    m_id = DSConvert.ToInt64(device.S.measurementinfo.DBID, 0L);
                                await hwConn.RecordingStart(device, m_id);
                            }
                        }
                    }

                    DataSize = 0;
                    Status = 1;
                    sleepCnt = 0;

                    devicesRefreshLast = 0;
                    devicesDataRefreshLast = 0;

                    eventRefreshLast = 0;
                    eventSettingsRefreshLast = DSDateTime.NowTicks();
                    deviceParametersRefreshLast = DSDateTime.NowTicks();
                    prevStatus = Status;
                }

                // Only processStatus 2 polls devices; processStatus 1 just sleeps 200 ms per pass
                // in the else branch below.
                if (processStatus == 2)
                {
                    // sleepCnt counts passes that got no data. Each such pass sleeps 20 ms, so
                    // 1500 of them is at least 30 s of silence across all devices. After that the
                    // session either ends (Error 107 when StopIfSignalIsNotGood is 1 or more) or
                    // runs a partial device refresh to reconnect.
                    if (sleepCnt > 1500)
                    {
                        if (StopIfSignalIsNotGood >= 1)
                        {
                            DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "4");
                            await StopDevices(hwConn, Devices);
                            Devices = new DTHWMultiDeviceArrayList();
                            Error = 107;
                            Error1 = 1;
                            processStatus = 4;
                            OnFinishChanged(EventArgs.Empty);
                            await CloseConnections(hwConn);
                            if (Devices != null)
                                Devices.DisposeAndClear();
                            Devices = null;
                            return null;
                        }
                        DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "5");

                        devicesRefreshLast = DSDateTime.NowTicks();
                        eventRefreshLast = DSDateTime.NowTicks();
                        deviceParametersRefreshLast = DSDateTime.NowTicks();
                        //try to reconnect
                        try
                        {
                            DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "7");
                            await RefreshDevices(hwConn, Devices, false, false);

                            SetDevices(Devices);
                        }
                        catch (Exception e)
                        {
                            DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect 8", e);
                        }
                        devicesRefreshLast = DSDateTime.NowTicks();
                        devicesDataRefreshLast = DSDateTime.NowTicks();
                        eventRefreshLast = DSDateTime.NowTicks();

                        sleepCnt = 0;
                    }

                    dataCnt = 0;
                    if (Devices != null)
                    {
                        for (int i = 0; i < Devices?.Count; i++)
                        {
							device = (DTHWMultiQSocketDevice)GetDevice(i);
							// Only devices that are Connected or ConnectedAndRecord, not paused,
							// have a signal and, under AutoPlay 2, are active get polled.
							if (hwConn == null || device == null
                                || (device.ConnectionStatus != DTHWConnectionStatus.Connected && device.ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord)
                                || device.S == null || device.IsPaused
                                || (hwConn.AutoPlay == 2 && GetActiveDeviceIndex() != i))
                            {
                                continue;
                            }

                            long dataholes = 0;
                            long prevDataSize1 = (long)device.DataSize;
                            // Up to five UpdateDevice reads per device per pass, so a backlog
                            // drains quickly; a result of 0 or less stops reading that device.
                            for (int j = 0; j < 5; j++)
                            {
                                res = hwConn.UpdateDevice(device, device.S, out dataholes, out prevDataSize1);

                                if (res <= 0)
                                {
                                    break;
                                }
                                // Every positive result updates the size and the last-data time
                                // used by the idle back-off. A result of 20 still counts as data
                                // but marks DataLost; any other positive result clears it and
                                // stamps last_data_time.
                                device.DataSize = prevDataSize1;
                                device.DataDeviceLast = DSDateTime.NowTicks();

                                if (res == 20)
                                {
                                    device.DataLost = true;
                                }
                                else
                                {
                                    device.S.last_data_time = DSDateTime.NowTicks();
                                    device.DataLost = false;
                                }


                                dataCnt = dataCnt + 1;
                            }
                        }
                    }

                    if (Devices != null)
                    {
                        int parameter_refresh_sec = 300;
                        int setting_refresh_sec = 600;
                        int event_refresh_sec = 10;

                        {
                            // Both stamps are turned into seconds and compared. With
                            // eventRefreshLast at 0 the first pass always fetches alerts; after
                            // that, alerts are fetched once more than 10 seconds have passed.
                            long sec = (long)(DSDateTime.GetTimeSpanSeconds(eventRefreshLast));
                            long secNow = (long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks()));
    
                            if (secNow > sec + event_refresh_sec)
                            {
                                for (int i = 0; i < Devices?.Count; i++)
                                {
                                    device = (DTHWMultiQSocketDevice)GetDevice(i);
                                    if (hwConn == null || device == null
                                        || (hwConn.AutoPlay == 2 && GetActiveDeviceIndex() != i) || device.IsPaused
                                        || (device.ConnectionStatus != DTHWConnectionStatus.Connected && device.ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord) || device.S == null)
                                    {
                                        continue;
                                    }

                                    DSDateTime lastDataTime1 = device.channels_info.last_update_date["alert"];
                                    IDTEvent event1 = (IDTEvent)device.channels_info.last_object["alert"];

                                    if (device.channels_info.alerts == null)
                                    {
                                        device.channels_info.alerts = new DSArrayListEvent();
                                    }
                                    // New alerts are read from the last update date onwards. On a
                                    // positive result the date, the last alert and its time are
                                    // stored, and OnEventChanged carries the alert, the full alert
                                    // list and the device.
                                    res = hwConn.UpdateDeviceAlert(device, device.channels_info.alerts,
                                        device.channels_info.last_update_date["alert"],
                                        out lastDataTime1, out event1);
                                    if (res > 0)
                                    {
                                        device.channels_info.last_update_date["alert"] = lastDataTime1;
                                        device.channels_info.last_object["alert"] = event1;
                                        device.channels_info.last_realdata_time["alert"] = DSDateTime.NowTicks();

                                        DTCollectEventArgs e1 = new DTCollectEventArgs();
                                        e1.alert = event1;
                                        e1.alerts = device.channels_info.alerts;
                                        e1.device = device;
                                        OnEventChanged(e1);
                                    }
                                    eventRefreshLast = DSDateTime.NowTicks();
                                }
                                eventRefreshLast = DSDateTime.NowTicks();
                            }


                            // Event settings (every 600 s) and device parameters (every 300 s) are
                            // refreshed only in passes that got data, so during silence they wait
                            // until data flows again.
                            if (dataCnt > 0)
                            {
                                sec = (long)(DSDateTime.GetTimeSpanSeconds(eventSettingsRefreshLast));
                                if (secNow > sec + setting_refresh_sec)
                                {
                                    for (int i = 0; i < Devices?.Count; i++)
                                    {
                                        device = (DTHWMultiQSocketDevice)GetDevice(i);
                                        if (hwConn == null || device == null
                                             || (hwConn.AutoPlay == 2 && GetActiveDeviceIndex() != i) || device.IsPaused
                                             || (device.ConnectionStatus != DTHWConnectionStatus.Connected && device.ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord) || device.S == null)
                                        {
                                            continue;
                                        }
                                        device.EventSettings = await hwConn.GetEventSettings(device, DSConvert.ToInt64(device.S.patientinfo.DBID, 0L));
                                        eventSettingsRefreshLast = DSDateTime.NowTicks();
                                    }
                                    eventSettingsRefreshLast = DSDateTime.NowTicks();
                                }


                                sec = (long)(DSDateTime.GetTimeSpanSeconds(deviceParametersRefreshLast));
                                if (secNow > sec + parameter_refresh_sec)
                                {
                                    for (int i = 0; i < Devices?.Count; i++)
                                    {
                                        device = (DTHWMultiQSocketDevice)GetDevice(i);
                                        if (hwConn == null || device == null
                                            || (hwConn.AutoPlay == 2 && GetActiveDeviceIndex() != i) || device.IsPaused
                                             || (device.ConnectionStatus != DTHWConnectionStatus.Connected && device.ConnectionStatus != DTHWConnectionStatus.ConnectedAndRecord) || device.S == null)
                                        {
                                            continue;
                                        }
                                        await hwConn.SetDeviceLastParameters(device);
                                        deviceParametersRefreshLast = DSDateTime.NowTicks();
                                    }
                                    deviceParametersRefreshLast = DSDateTime.NowTicks();
                                }
                            }
                        }
					
					}

                    // A pass without data sleeps 20 ms and counts toward the 1500-pass idle limit;
                    // a pass with data resets that count and adds to new_data_count.
                    if (dataCnt <= 0)
                    {
                        await DSAsyncHelper.SleepAsync(20);
                        sleepCnt++;
                    }
                    else
                    {
                        sleepCnt = 0;
                        new_data_count += dataCnt;
                        if (Device != null && Device.DataSize != DataSize)
                        {
                            // The active device's data event is throttled to one second of samples
                            // (PrimaryFrequency), or five seconds in the background. For example,
                            // at 250 Hz OnDataChanged fires after 250 new samples, or 1250 in the
                            // background. A size that shrank also fires, because the stream was
                            // restarted.
                            int delta_size = (int)((DTHWMultiDeviceBase)Device).PrimaryFrequency / 2;
                            delta_size = (int)((DTHWMultiDeviceBase)Device).PrimaryFrequency;
                            if (GetAppContext().BackgroundTaskStatus)
                            {
                                delta_size = (int)(((DTHWMultiDeviceBase)Device).PrimaryFrequency * 5);
                            }

                            if (Device.DataSize >= DataSize + delta_size || (Device.DataSize < DataSize))
                            {
                                DataSize = Device.DataSize;
                                new_data_count = 0;
                                devicesDataRefreshLast = DSDateTime.NowTicks();
                                OnDataChanged(EventArgs.Empty);
                            }

                            // OnDataShortChanged fires on every pass where the active device's
                            // size differs from the last reported DataSize, with no throttling.
                            OnDataShortChanged(EventArgs.Empty);

                        }
                    }

                    if (Devices != null)
                    {
                        // OnDevicesDataChanged, for all devices, fires at most about every 2
                        // seconds, and only if data came in since the last time.
                        if (new_data_count > 0 && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - devicesDataRefreshLast) > 2.0)
                        {
                            new_data_count = 0;
                            devicesDataRefreshLast = DSDateTime.NowTicks();
                            OnDevicesDataChanged(EventArgs.Empty);
                        }
                        // Every 120 seconds a partial refresh reconnects silent devices, restarts
                        // long or changed ones and adds new ones; with devicesRefreshLast at 0 it
                        // runs on the first polling pass.
                        if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - devicesRefreshLast) > 120.0)
                        {
                            devicesRefreshLast = DSDateTime.NowTicks();
                            //try to reconnect
                            try
                            {
                                DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "14");
                                await RefreshDevices(hwConn, Devices, false, false);

                                SetDevices(Devices);
                            }
                            catch (Exception e)
                            {
                                DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect 15", e);
                            }
                            devicesRefreshLast = DSDateTime.NowTicks();
                        }
                    }
                }
                else
                {
                    await DSAsyncHelper.SleepAsync(200);
                }
            }


            DSLog.Log(1, "DTCollectMultiQSocket", "DoCollect", "20");
            // After the loop all devices are disconnected, and if a recording was running it is
            // stopped on each device.
            await StopDevices(hwConn, Devices);

            if (status == 1 && Devices != null && hwConn != null)
            {
                for (int i = 0; i < Devices?.Count; i++)
                {
                    device = (DTHWMultiQSocketDevice)GetDevice(i);
                    await hwConn.RecordingStop(device);
                }
            }

            // A recording that ended with processStatus 0 keeps its data: devices with at least 20
            // samples are kept, and the others are dropped from the returned list.
            if (Devices != null && processStatus == 0 && status == 1)
            {
                //delete empty device channel
                int elem_cnt = 0;
                int i = 0;
                for (i = 0; i < Devices?.Count; i++)
                {
                    if (GetDevice(i) != null && GetDevice(i).DataSize >= 20)
                    {
                        device = (DTHWMultiQSocketDevice)GetDevice(i);

                        // Only a session with exactly one device processes its signal here.
                        // Several resulting signals go to device.Signals, a single one replaces
                        // device.S, and a null result clears the whole list.
                        if (Devices != null && Devices.Count == 1 && device != null && i == 0)
                        {
                            DTMeasurement m = DTCollectBase2.ProcessSignal(device, device.S, collectOpt);
                            if (m != null)
                            {
                                device.Signals = null;
                                if (m.signals != null && m.signals.Count > 1)
                                {
                                    device.Signals = m.signals;
                                }
                                else if (m.signals != null && m.signals.Count > 0)
                                {
                                    device.S = m.signals[0];
                                }
                            }
                            else
                            {
                                if (Devices != null)
                                    Devices.DisposeAndClear();
                                Devices = null;
                            }
                        }
                        elem_cnt++;
                    }
                }
                if (elem_cnt > 0)
                {
                    // The list is rebuilt with only the devices that collected 20 or more samples;
                    // if none did, it is disposed and null is returned.
                    DTHWCollectDeviceArrayList keptDevices = new DTHWCollectDeviceArrayList();
                    elem_cnt = 0;
                    for (i = 0; i < Devices?.Count; i++)
                    {
                        if (GetDevice(i) != null && GetDevice(i).DataSize >= 20)
                        {
                            keptDevices.Add(GetDevice(i));
                            elem_cnt++;
                        }
                    }

                    Devices = keptDevices;
                }
                else
                {
                    if (Devices != null)
                        Devices.DisposeAndClear();
                    Devices = null;
                }
                OnFinishChanged(EventArgs.Empty);
                await CloseConnections(hwConn);
                return Devices;
            }

            // Any other ending (no recording, or processStatus not 0) closes the session, disposes
            // all devices and returns null.
            OnFinishChanged(EventArgs.Empty);
            await CloseConnections(hwConn);

            if (Devices != null)
                Devices.DisposeAndClear();
            Devices = new DTHWMultiDeviceArrayList();
            Devices = null;
            return null;
        }
        /// <summary>
        /// Both connection hooks do nothing and return 1, so DoCollect's open-failure branch
        /// (result below 0) is never taken with this class.
        /// </summary>
        public override async Task<int> OpenConnections(DTHWMultiConnectBase2 hwConn)
        {

            return 1;
        }
        public override async Task<int> CloseConnections(DTHWMultiConnectBase2 hwConn)
        {
            return 1;
        }

        public override String ActiveDeviceCode
        {
            get
			{
				return base.ActiveDeviceCode;
			}
            // With AutoPlay 2 and a real change, the previously active device is set to
            // ConnectedAndPaused and the new one to Connected, so the polling loop switches to the
            // new device. The two zeroed stamps make the loop refresh event settings on its next
            // data pass and the device list on its next pass. The base setter then stores the
            // value in every case.
            set {
                if (conn != null && activeDeviceCode != value && ((DTHWMultiQSocketConnect)conn).AutoPlay == 2)
                {
                    if (Devices != null && Devices[activeDeviceCode] != null)
                    {
                        ((DTHWMultiQSocketDevice)Devices[activeDeviceCode]).ConnectionStatus = DTHWConnectionStatus.ConnectedAndPaused;
                    }
                    activeDeviceCode = value;
                    if (Devices != null && Devices[activeDeviceCode] != null)
                    {
                        ((DTHWMultiQSocketDevice)Devices[activeDeviceCode]).ConnectionStatus = DTHWConnectionStatus.Connected;
                    }
                    eventSettingsRefreshLast = 0;
                    devicesRefreshLast = 0;
                }

                base.ActiveDeviceCode = value;
            }
        }


    }
}

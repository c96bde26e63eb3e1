/*
 * Collects data from several devices reached through a DTHWMultiDBConnect. DoCollect runs the
 * whole session: it finds devices through RefreshDevices, then loops while the session is active.
 * Each pass of the loop polls connected devices for new data, fetches alerts, periodically
 * rebuilds the device set and raises data, event, start and finish notifications. RefreshDevices
 * starts a signal for each device not yet known and fills in its patient data, and StopDevices
 * disconnects devices. Devices, Device, Status, processStatus and the refresh timestamps are
 * shared with the inherited base, so RefreshDevices both replaces and returns Devices. After a
 * normal stop of a started session, only devices whose DataSize is at least 20 are returned.
 */
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System.Threading.Tasks;
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Diagnostics.Contracts;
using GALRALIX.DT.Lib1.DO;
using System.Collections.Concurrent;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Opening and closing connections do nothing and return 1. Starting, pausing and reconnecting
    /// a device only change its ConnectionStatus, which decides whether the DoCollect loop polls
    /// that device.
    /// </summary>
    public class DTCollectMultiDB: DTCollectMultiBase
    {
        /// <summary>
        /// Both constructors set DataTransferType to 0 after the base constructor has run.
        /// </summary>
        public DTCollectMultiDB(IDSContext c)
            : base(c)
        {
            DataTransferType = 0;
        }


        public DTCollectMultiDB(IDSContext c, DTHWConnect conn1, DT.Lib1.DO.Collect.DTDOCollectOptBase co )
            : base(c, conn1,co)
        {
            DataTransferType = 0;
        }

        /// <summary>
        /// Fetches the current device list and merges it into Devices, starting a signal only for
        /// devices that are new or that come from a full refresh. Returns Devices, or null when
        /// collectOpt or hwConn is missing or no device could be started (Devices is then disposed
        /// and cleared). For example, a partial refresh that reports ids 5 and 7, while only id 5
        /// is already held, leaves 5 running and starts 7.
        /// </summary>
        public virtual async ValueTask<DTHWCollectDeviceArrayList> RefreshDevices(DTHWMultiDBConnect hwConn, DTHWCollectDeviceArrayList old_devices, bool fullRefresh, bool reconnect )
        {
            DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "1:" + fullRefresh.ToString());
            // With no options or no connection, nothing is fetched and Devices is left as it was.
            if (collectOpt == null || hwConn == null) return null;
            // A full refresh over a previous list disconnects those devices first and then
            // reconnects all of them, so each signal below starts on a fresh connection.
            if (old_devices!=null && fullRefresh)
            {
                DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "2");
                await StopDevices(hwConn, old_devices);
                await hwConn.ConnectAllDevices();
            }
            int nbDevices = 0;
            // A null result counts as zero devices, so the loop is skipped and the method ends in
            // the empty-list branch.
            DTHWCollectDeviceArrayList new_devices = await hwConn.GetDevices(collectOpt.test,collectOpt.test1, collectOpt.test2, collectOpt.param);
            if (new_devices!=null)
            {
                nbDevices = new_devices.Count;
            }
            // At most the first 32 reported devices are looked at; the rest are ignored.
            if (nbDevices > 32) nbDevices = 32;
            int refr = -1;
            var old_devices1 = old_devices;
            // Only a full refresh, or a missing list, starts a new Devices; refr records this so
            // SetDevices is called at the end even when fullRefresh is false.
            if (fullRefresh || Devices ==null)
            {
                DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "3");
                Devices = new DTHWMultiDeviceArrayList();
                refr = 1;
            }
            for (int i = 0; i < nbDevices; i++)
            {
                // Second limit: the loop stops once Devices holds 64 entries.
                if (Devices==null || Devices.Count >= 64) break;
                // A non-null entry of another device type makes this cast throw.
                DTHWMultiDBDevice new_device = (DTHWMultiDBDevice)new_devices[i];
                if (new_device!=null)
                {
                    DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "4:" + new_device.id.ToString() +":"+ new_device.name);
                    int d_index = -1;
                    // Partial refresh: d_index becomes the position of an already held device with
                    // the same id, which keeps it from being started again.
                    if (!fullRefresh)
                    {
                        for (int j = 0; j < Devices.Count; j++)
                        {
                            if (GetDevice(j)!=null && GetDevice(j) is DTHWMultiDBDevice)
                            {
                                DTHWMultiDBDevice d = (DTHWMultiDBDevice)GetDevice(j);
                                if (d.id == new_device.id)
                                {
                                    d_index = j;
                                    DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "5:" + d_index.ToString() + ":" + new_device.id.ToString() + ":" + new_device.name);
                                    
                                    // A held device with no data for more than 120 seconds is
                                    // marked as lost, and its last alert is cleared so the next
                                    // alert fetch starts over for it.
                                    if (fullRefresh || DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - d.DataDeviceLast) > 120 )
                                    {
                                        d.DataLost = true;
                                        d.channels_info.last_object["alert"] = null;
                                        d.channels_info.last_realdata_time["alert"] = 0;
                                    }
                                    break;
                                }
                            }
                        }
                    }  else if (!reconnect && old_devices1!=null)
                    {
                        // Full refresh without reconnect: the new device takes over the connection
                        // status and settings of the old device with the same id, so a pause
                        // survives the restart.
                        for (int j = 0; j < old_devices1.Count; j++)
                        {
                            if (old_devices1[j] != null && old_devices1[j] is DTHWMultiDBDevice
                                && ((DTHWMultiDBDevice)old_devices1[j]).id == new_device.id
                                )
                            {
                                new_device.ConnectionStatus = ((DTHWMultiDBDevice)old_devices1[j]).ConnectionStatus;
                                new_device.Settings = ((DTHWMultiDBDevice)old_devices1[j]).Settings;
                                DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "5a:" + d_index.ToString() + ":" + new_device.id.ToString() + ":" + new_device.name);
                                break;
                            }
                        }
                    }
                    // Reached for every device on a full refresh, or for a device not yet held on
                    // a partial one.
                    if (fullRefresh || d_index < 0 )
                    {
                        DTSignal S=null;

                        int autop = hwConn.AutoPlay;
                        // If AutoPlay is 2 on a full refresh and this device will take the active
                        // index (the next free slot, or slot 0 of an empty list), AutoPlay is 1
                        // for this one StartDevice call; it is restored right after the call.
                        if (autop == 2 && fullRefresh)
                        {
                            
                            if (GetActiveDeviceIndex() == Devices.Count || (GetActiveDeviceIndex() == -1 && Devices.Count==0))
                            {
                                hwConn.AutoPlay = 1;
                            }
                        }

                        // When StartDevice returns null, the device is not added and is not
                        // started.
                        S = await hwConn.StartDevice(S, new_device, collectOpt.param);//сигнал создается
                        hwConn.AutoPlay = autop;

                        if (S != null)
                        {
                            // patientID is always turned into a string, so the empty-string
                            // fallback only matters if ToString itself returns null.
                            S.patientinfo.DBID = new_device.patientID.ToString() ?? "";
                            S.measurementinfo.hw_sn = new_device.deviceSN;//serial number

                            DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "7:" + new_device.id.ToString());
                            // Patient data is filled in only when the signal has no last name. It
                            // comes from the device name if there is one, otherwise from values
                            // stored under "Device_" plus the signal's device code.
                            if (S.patientinfo.lname==null || S.patientinfo.lname=="")
                            {
                                if (new_device.name == null || new_device.name == "")
                                {
                                    long dc = S.measurementinfo.devicecode;
                                    string nn = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "LastName");
                                    if (nn==null || nn=="")
                                    {
                                        // With nothing stored, a generated name is used: id 3 with
                                        // serial "A1" gives "Device_3_A1", and id 3 with no serial
                                        // gives "Device_3".
                                        S.patientinfo.lname = "Device_" + new_device.id.ToString();
                                        if ((new_device.deviceSN??"")!="")
                                        {
                                            S.patientinfo.lname += "_" + new_device.deviceSN;
                                        }
                                    }
                                    else
                                    {
                                        S.patientinfo.lname = nn;
                                        S.patientinfo.DBID = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString() , "PatientCode") ?? "";
                                        S.patientinfo.lname = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "LastName");
                                        S.patientinfo.mname = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "MiddleName");
                                        S.patientinfo.fname = GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "FirstName");
                                        // Unparsable stored parts become 0, and DateTime rejects
                                        // year, month or day 0; the birth date is then left
                                        // unchanged.
                                        try
                                        {
                                            S.patientinfo.birhtDate = (DSDateTime)new DateTime(DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "BirhtYear"), 0),
                                                DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "BirhtMount"), 0),
                                                DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "BirhtDay"), 0));
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        // Age is the current year minus the stored birth year, one
                                        // less if the stored birth month is later than the current
                                        // month. For example, born 1990-11 and checked in 2024-05
                                        // gives 2024 - 1990 - 1 = 33.
                                        S.patientinfo.age = (byte)(DateTime.Now.Year - DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "BirhtYear"), 0));
                                        if (DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "BirhtMount"), 0) > DateTime.Now.Month)
                                        {
                                            S.patientinfo.age = (byte)(S.patientinfo.age - 1);
                                        }
                                        S.patientinfo.sex = (byte)DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "Sex"), 0);
                                        S.patientinfo.hr_rest = DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "HRRest"), 0);
                                        S.patientinfo.hr_max = DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "HRMax"), 0);
                                        S.patientinfo.weight = DSConvert.ToDouble(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "Weight"), 0);
                                        S.patientinfo.height = DSConvert.ToDouble(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "Height"), 0);
                                        S.patientinfo.traininglevel = DSConvert.ToInt(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "TrainingLevel"), 0);
                                        S.patientinfo.vo2max = DSConvert.ToDouble(GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + dc.ToString(), "VO2MAX"), 0);
                                    }
                                }
                                else
                                {
                                    S.patientinfo.lname = new_device.name;
                                }
                            }

                            // The device is added only after its signal is attached, so every
                            // device added here carries a signal.
                            DTHWMultiDBDevice device = new_device;
                            device.S = S;
                            AddDevice(device);
                            // A device that has never received data gets the current time as its
                            // last data time and is marked lost until the first successful poll.
                            if (device.DataDeviceLast == 0)
                            {
                                device.DataDeviceLast = DSDateTime.NowTicks();
                                device.DataLost = true;
                            }

                            // Gives the alert fetch in DoCollect a list to fill.
                            if (device.channels_info.alerts == null)
                            {
                                device.channels_info.alerts = new DSArrayListEvent();
                            }

                            if (device.BeatToBeatEngine != null)
                            {
                                device.BeatToBeatEngine.PatienInfo = S.patientinfo;
                            }


                            // If the collector Status is already 1, recording starts on this
                            // device at once, keyed by the signal's measurement DBID converted to
                            // Int64.
                            if (Status == 1)
                            {
                                long DBID_Q = 0;
                                if (device.S!=null && device.S.measurementinfo!=null)
                                {
                                    DBID_Q = DSConvert.ToInt64(device.S.measurementinfo.DBID);
                                }
                                await hwConn.RecordingStart(device,DBID_Q);
                            }
                        }

                    }
                }
                else
                {
                    DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "3");
                }
            }


            // An empty result disposes the list, and the caller receives null.
            if (Devices == null || Devices.Count <= 0)
            {
                DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "8");
                Devices?.DisposeAndClear();

                Devices = null;
                return null;
            }
            // Makes sure there is an active device after adding devices: the first one is selected
            // when none is set.
            if (Device == null && Devices !=null && Devices.Count >0)
            {
                SetActiveDevice(0);
            }
            // Publishes the list and the active device when the list was rebuilt; a partial
            // refresh with a kept list relies on its caller to call SetDevices.
            if (fullRefresh || refr >0 )
            {
                DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "9");
                SetDevices(Devices);
                SetDevice(Device);
            }
            if (Devices != null) DSLog.Log(DSLog.LogFilter.Low, this, "RefreshDevices", "10:" + Devices.Count.ToString());
                return Devices;
        }


        /// <summary>
        /// Disconnects every device through the connection and always returns 1. A null list
        /// returns at once, without calling DisconnectAllDevices.
        /// </summary>
        public async ValueTask<int> StopDevices(DTHWMultiDBConnect hwConn, DTHWCollectDeviceArrayList devices)
        {
            if (devices == null)
            {
                return 1;
            }
            // Disconnects all devices as a group first, then disconnects each device in the list
            // one by one with the flag set to true.
            await hwConn.DisconnectAllDevices();
            DTHWMultiDBDevice device = null;

            for (int i = 0; i < devices.Count; i++)
            {
                device = (DTHWMultiDBDevice)devices[i];
                if (device != null)
                {
                    await hwConn.DisconnectDevice(device,true);
                }
            }

            return 1;
        }




        /// <summary>
        /// Runs the collection session and returns the devices holding data after a normal stop of
        /// a started session, otherwise null. Every exit raises the finish event and disposes and
        /// clears Devices, except the successful return.
        /// </summary>
        public async override Task<DTHWCollectDeviceArrayList> DoCollect()
        {

            // Setup error exit: InitError with Error1 = -1, before any connection is opened.
            if (collectOpt == null || conn == null || conn is not DTHWMultiDBConnect)
            {
                Error = (int)DTECollectError.InitError;
                Error1 = -1;
                processStatus = (int)DTEAppProcessStatus.Error;
                OnFinishChanged(EventArgs.Empty);
                Devices?.DisposeAndClear();

                Devices = null;
                return null;
            }
            var hwConn = (DTHWMultiDBConnect)conn;

            // For telemonitoring tests, the stop on signal loss at the end of the idle count below
            // is turned off.
            if (DTQHWChannelTools.IsTelemonitoringTest(collectOpt.test, 0))
            {
                StopIfSignalIsNotGood = 0;
            }

            // OpenConnections here always returns 1, so the failure branch is only reached by an
            // override that returns a negative value.
            int res = await OpenConnections(hwConn);

            if (res < 0)
            {
                processStatus = (int)DTEAppProcessStatus.Error;
                OnFinishChanged(EventArgs.Empty);
                await CloseConnections(hwConn);

                Devices?.DisposeAndClear();

                Devices = null;
                return null;
            }

            // RefreshDevices replaces this list on its full refresh; it keeps Devices non-null
            // until then.
            Devices = new DTHWCollectDeviceArrayList();

            OnStartChanged(EventArgs.Empty);

            // Initial discovery waits 4 seconds and, if no device is found, 8 more seconds before
            // one retry. If both attempts find nothing, the session ends with DeviceCodeNotValid.
            await DSAsyncHelper.SleepAsync(4000);
            DTHWCollectDeviceArrayList list = await RefreshDevices(hwConn, null, true, true);



            if (list == null || list.Count <= 0)
            {
                await DSAsyncHelper.SleepAsync(8000);
                list = await RefreshDevices(hwConn, null, true, true);
            }

            if (list == null || list.Count <= 0)
            {
                //нет устройств для мониторинга
                Error = (int)DTECollectError.DeviceCodeNotValid;
                Error1 = 1;
                processStatus = (int)DTEAppProcessStatus.Error;
                OnFinishChanged(EventArgs.Empty);
                await CloseConnections(hwConn);

                Devices?.DisposeAndClear();

                Devices=null;
                return null;
            }
            list = null;
            // The session becomes Initialized. Data collection waits for status to change to
            // Started, which the loop watches for by comparing it with prev_status.
            Status = (int)DTEAppStatus.Initialized;
            await DSAsyncHelper.SleepAsync(2500);

            int prev_status = status;

            // state_cycle counts consecutive passes with no new data from any device.
            // device_refr_time_count counts the devices that returned data in the current pass.
            int state_cycle = 0;
            int device_refr_time_count = 0;
            devicesRefreshLast = 0;
            devicesDataRefreshLast = 0;
            eventRefreshLast = 0;

            DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "1");

            // The loop runs until processStatus leaves Initialized and Started, set either by the
            // error exits inside it or from outside.
            while ((processStatus == (int)DTEAppProcessStatus.Initialized || processStatus == (int)DTEAppProcessStatus.Started))
            {
                if (hwConn == null)
                {
                    processStatus = (int)DTEAppProcessStatus.Error;
                    Error = (int)DTECollectError.HWError;
                    Error1 = -res;
                    break;
                }


                // While the app is in the background and PauseIfBackground is set, the loop only
                // sleeps for 500 ms per pass and does no polling.
                if (GetAppContext().BackgroundTaskStatus && PauseIfBackground)
                {
                    await DSAsyncHelper.SleepAsync(500);
                    continue;
                }

                // On the change to Started, devices are rebuilt with a full refresh that keeps
                // each device's connection status and settings. The old list is disposed only
                // after the new list has copied from it.
                if (prev_status != status && status == (int)DTEAppStatus.Started)
                {
                    //start
                    DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "2");
                    var prev_devices = Devices;
                    Devices = new DTHWMultiDeviceArrayList();
                    list = await RefreshDevices(hwConn, prev_devices, true, false);
                    prev_devices?.DisposeAndClear();
                    if (list == null || list.Count <= 0)
                    {
                        DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "3");
                        //нет устройств для мониторинга
                        Error = (int)DTECollectError.DevicesNotFound;
                        Error1 = 1;
                        processStatus = (int)DTEAppProcessStatus.Error;
                        OnFinishChanged(EventArgs.Empty);
                        await CloseConnections(hwConn);
                        
                        Devices?.DisposeAndClear();
                        
                        Devices = null;
                        return null;
                    }
                    list = null;
                    // Resets DataSize and the counters. Timestamps of 0 make the 5-second,
                    // 60-second and 180-second checks below due on the first pass.
                    DataSize = 0;
                    Status = (int)DTEAppStatus.Started;
                    state_cycle = 0;
                    devicesRefreshLast = 0;
                    devicesDataRefreshLast = 0;
                    eventRefreshLast = 0;
                    prev_status = Status;
                }

                if (processStatus == (int)DTEAppProcessStatus.Started)
                {

                    // More than 40 idle passes, each with a 2-second sleep, means roughly 80
                    // seconds without data from any device.
                    if ( state_cycle > 40)
                    {
                        // Stopping on bad signal ends the session with SignalLoosedError.
                        // Otherwise a partial refresh is tried, and all timestamps are reset so
                        // the periodic refresh does not run again right away.
                        if (StopIfSignalIsNotGood >= 1)
                        {
                            DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "4");
                            await StopDevices(hwConn, Devices);
                            Devices = new DTHWMultiDeviceArrayList();
                            Error = (int)DTECollectError.SignalLoosedError;
                            Error1 = 1;
                            processStatus = (int)DTEAppProcessStatus.Error;
                            OnFinishChanged(EventArgs.Empty);
                            await CloseConnections(hwConn);
                            
                            Devices?.DisposeAndClear();

                            Devices = null;
                            return null;
                        }
                        else
                        {
                            DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "5");
                            devicesRefreshLast = DSDateTime.NowTicks();
                            devicesDataRefreshLast = DSDateTime.NowTicks();
                            eventRefreshLast = DSDateTime.NowTicks();
                            try
                            {
                                DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "7");
                               
                                // Exceptions from the refresh are logged and swallowed, so a
                                // failed refresh does not end the session.
                                await RefreshDevices(hwConn, Devices, false, false);
                                SetDevices(Devices);
                            }
                            catch (Exception er)
                            {
                                DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect 8", er);
                            }
                        }
                        state_cycle = 0;
                    }

                    // Only connected, unpaused devices are polled. In AutoPlay mode only the
                    // active device is polled.
                    device_refr_time_count = 0;

                    //обработка данных для каждого устройства
                    if (Devices!=null)
                    for (int i = 0; i < Devices?.Count; i++)
                    {                        
                        DTHWMultiDBDevice device = (DTHWMultiDBDevice)GetDevice(i);
                        if (hwConn != null && device != null && device.ConnectionStatus == DTHWConnectionStatus.Connected && !device.IsPaused)
                        {
                            if (hwConn.AutoPlay == (int)DTEHWMultiAutoPlay.AutoPlay && GetActiveDeviceIndex() != i) continue;
                            var last_data_time = device.DataDeviceLast1;
                            long next_pn = device.DataDeviceLastPackageNb;
                            double dataSize = device.DataSize;
                            // Asks for data after the last received time and package number. Each
                            // value is stored only when it moves forward: a non-empty time, a
                            // positive package number, and a DataSize that only grows.
                            var res_data = await hwConn.UpdateDevice(device,device.S, last_data_time, next_pn);
                            if (res_data.status > 0)
                            {
                                last_data_time = res_data.date_last;
                                next_pn = res_data.package_nb_last;
                                dataSize = res_data.size_last;
                                if (last_data_time!=null && last_data_time!=DSDateTime.Empty) device.DataDeviceLast1 = last_data_time;
                                if (next_pn > 0) device.DataDeviceLastPackageNb = next_pn;
                                if (dataSize > device.DataSize) device.DataSize = dataSize;
                                device.S.last_data_time = DSDateTime.NowTicks();
                                device.DataDeviceLast = DSDateTime.NowTicks();
                                device.DataLost = false;
                                device_refr_time_count++;
                            }
                        }
                    }
                    // Alerts are fetched once more than 60 seconds have passed since the last
                    // fetch, with the same AutoPlay filter as data polling.
                    if (Devices != null && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - eventRefreshLast) > 60)
                    {
                        for (int i = 0; i < Devices?.Count; i++)
                        {
                            if (hwConn.AutoPlay == (int)DTEHWMultiAutoPlay.AutoPlay && GetActiveDeviceIndex() != i) continue;
                            DTHWMultiDBDevice device = (DTHWMultiDBDevice)GetDevice(i);

                            if (device!=null && !device.IsPaused)
                            {
                                var alert_last_date = device.channels_info.last_update_date["alert"];
                                var alert_last = (IDTEvent)device.channels_info.last_object["alert"];
                                
                                // Passes the device's alert list and last alert date; when status
                                // is positive, the returned date and alert replace the stored
                                // ones.
                                var res_data1 = await hwConn.UpdateDeviceAlert(device, device.channels_info.alerts, device.channels_info.last_update_date["alert"]);
                                
                                if (res_data1.status>0)
                                {
                                    alert_last_date = res_data1.alert_last_date;
                                    alert_last = res_data1.alert_last;
                                }
                                
                                if (res>0)
                                {
                                    device.channels_info.last_update_date["alert"] = alert_last_date;
                                    device.channels_info.last_object["alert"] = alert_last;
                                    device.channels_info.last_realdata_time["alert"] = DSDateTime.NowTicks();
                                    DTCollectEventArgs e = new DTCollectEventArgs();
                                    e.alert = alert_last;
                                    e.alerts = device.channels_info.alerts;
                                    e.device = device;
                                    OnEventChanged(e);
                                }
                                eventRefreshLast = DSDateTime.NowTicks();
                            }
                            
                        }
                        eventRefreshLast = DSDateTime.NowTicks();
                    }

                    // An idle pass sleeps 2 seconds and adds to state_cycle. A pass with data
                    // skips the sleep and resets the count.
                    if (device_refr_time_count <= 0 )
                    {
                        await DSAsyncHelper.SleepAsync(2000);
                        state_cycle++;
                    }
                    else
                    {
                        state_cycle = 0;
                        new_data_count += device_refr_time_count;
                        // OnDataChanged fires when the active device's DataSize has grown by at
                        // least one PrimaryFrequency, five in the background, or has shrunk. For
                        // example, with PrimaryFrequency 250 and DataSize 1000, 1200 raises
                        // nothing, while 1300 raises the event and sets DataSize to 1300.
                        if (Device!=null && Device.DataSize != DataSize)
                        {
                            int d_idf = 1;

                            d_idf = (int)Device.PrimaryFrequency;
                            if (GetAppContext().BackgroundTaskStatus)
                            {
                                d_idf = (int)(Device.PrimaryFrequency * 5);
                            }
                            if (Device.DataSize >= DataSize + d_idf ||
                                Device.DataSize < DataSize
                                )
                            {
                                DataSize = Device.DataSize;
                                new_data_count = 0;
                                devicesDataRefreshLast = DSDateTime.NowTicks();
                                OnDataChanged(EventArgs.Empty);
                            }
                        }
                    }

                    if (Devices != null)
                    {
                        // OnDevicesDataChanged fires at most once every 5 seconds, and only after
                        // some device has delivered data.
                        if (new_data_count > 0 && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - devicesDataRefreshLast) > 5)
                        {
                            new_data_count = 0;
                            devicesDataRefreshLast = DSDateTime.NowTicks();
                            OnDevicesDataChanged(EventArgs.Empty);
                        }

                        if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - devicesRefreshLast) > 180)
                        {//каждые 3 минут проверяется состояние модуля беспроводной передачи устройств

                            devicesRefreshLast = DSDateTime.NowTicks();
                            // As with the idle refresh, any exception is logged and collection
                            // continues.
                            try
                            {
                                DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "14");
                                


                                await RefreshDevices(hwConn,Devices, false, false);
                                SetDevices(Devices);
                            }
                            catch  (Exception er)
                            {
                                DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect 15", er);
                            }

                            devicesRefreshLast = DSDateTime.NowTicks();
                        }
                    }

                }
                else
                {
                    // Before the change to Started, the loop only waits in 200 ms steps.
                    await DSAsyncHelper.SleepAsync(200);

                }
            }

            //stop

            DSLog.Log(DSLog.LogFilter.Low, this, "DoCollect", "20");
            // After the loop, devices are disconnected, and recording is stopped for each device
            // if the session had started.
            await StopDevices(hwConn, Devices);
            if (status == (int)DTEAppStatus.Started && Devices != null && hwConn!=null)
            {
                for (int i = 0; i < Devices?.Count; i++)
                {
                    DTHWMultiDBDevice device = (DTHWMultiDBDevice)GetDevice(i);
                    if (hwConn != null)
                    {
                        await hwConn.RecordingStop(device);
                    }
                }
            }

            // Only a normal stop of a started session returns devices. Every other stop falls
            // through to the final exit, which returns null.
            if (Devices != null && processStatus == (int)DTEAppProcessStatus.Stopped && status == (int)DTEAppStatus.Started)
            {
                int count = 0;
                for (int i = 0; i < Devices?.Count; i++)
                {
                    // Devices with a DataSize below 20 are not counted and are not returned.
                    if (GetDevice(i) == null || GetDevice(i).DataSize < 20)
                    {
                        continue;
                    }

                    DTHWMultiDBDevice device = (DTHWMultiDBDevice)GetDevice(i);
                    // Only a session with exactly one device has its signal run through
                    // ProcessSignal. Several resulting signals go to Signals, a single one
                    // replaces S, and a null result discards the list, so the filtering below
                    // returns an empty list.
                    if (Devices != null && Devices.Count == 1 && device != null && i == 0)
                    {
                        DTMeasurement m = ProcessSignal(device, device.S, collectOpt);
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
                            Devices?.DisposeAndClear();

                            Devices = null;
                        }
                    }
                    count++;
                }

                // Builds a new list of only the devices with enough data, and this list is
                // returned.
                if (count > 0)
                {
                    DTHWCollectDeviceArrayList devices = new DTHWCollectDeviceArrayList();
                    count = 0;
                    for (int i = 0; i < Devices?.Count; i++)
                    {
                        if (GetDevice(i) == null || GetDevice(i).DataSize < 20)
                        {
                            continue;
                        }
                        devices.Add(GetDevice(i));
                        count++;
                    }
                    Devices = devices;
                }
                else
                {
                    Devices?.DisposeAndClear();

                    Devices = null;

                }

                OnFinishChanged(EventArgs.Empty);
                await CloseConnections(hwConn);
                return Devices;
            }

            OnFinishChanged(EventArgs.Empty);
            await CloseConnections(hwConn);
            Devices?.DisposeAndClear();

            Devices = null;
            return null;
        }


        /// <summary>
        /// Marks the device Connected so the polling loop reads it again, and returns 1; a device
        /// of another type makes the cast throw.
        /// </summary>
        public async override Task<int> ReConnect(DTHWMultiDeviceBase device1)
        {
            DTHWMultiDBDevice device = (DTHWMultiDBDevice)device1;
            if (device != null)
            {
                device.ConnectionStatus = DTHWConnectionStatus.Connected;
            }
            return 1;
        }
        /// <summary>
        /// ConnectedAndPaused makes the polling loop skip this device, while it stays in Devices.
        /// </summary>
        public async override Task<int> Pause(DTHWMultiDeviceBase device1)
        {
            DTHWMultiDBDevice device = (DTHWMultiDBDevice)device1;
            if (device != null)
            {
                device.ConnectionStatus = DTHWConnectionStatus.ConnectedAndPaused;
            }
            return 1;
        }
        /// <summary>
        /// Starting is the same as reconnecting: the device is marked Connected.
        /// </summary>
        public async override Task<int> Start(DTHWMultiDeviceBase device)
        {
            return await ReConnect(device);

        }

        /// <summary>
        /// Nothing to open; returning 1 means DoCollect never treats the open step as failed.
        /// </summary>
        public async override Task<int> OpenConnections(DTHWMultiConnectBase2 hwConn)
        {
            return 1;
        }

        /// <summary>
        /// Nothing to close; the result is always 1.
        /// </summary>
        public async override Task<int> CloseConnections(DTHWMultiConnectBase2 hwConn)
        {
            return 1;
        }




        /// <summary>
        /// In AutoPlay mode, changing the active device code also switches which device the polling
        /// loop reads.
        /// </summary>
        public override string ActiveDeviceCode
        {
            get
            {
                return base.ActiveDeviceCode;
            }
            set
            {
                // The switch runs only for a new value while the connection is in AutoPlay mode.
                // The connection is cast to DTHWMultiDBConnect on each set.
                if (activeDeviceCode != value && (((DTHWMultiDBConnect)conn).AutoPlay == (int)DTEHWMultiAutoPlay.AutoPlay))
                {
                    // The previously active device is paused before the code changes, so only one
                    // device stays Connected.
                    if (Devices!=null && Devices[activeDeviceCode]!=null)
                    {
                        ((DTHWMultiDBDevice)Devices[activeDeviceCode]).ConnectionStatus = DTHWConnectionStatus.ConnectedAndPaused;
                    }
                    activeDeviceCode = value;
                    if (Devices != null && Devices[activeDeviceCode] != null)
                    {
                        ((DTHWMultiDBDevice)Devices[activeDeviceCode]).ConnectionStatus = DTHWConnectionStatus.Connected;
                    }
                    // Zero timestamps make the 180-second device refresh in DoCollect due on its
                    // next pass.
                    eventSettingsRefreshLast = 0;
                    devicesRefreshLast = 0;
                }

                // The base setter always runs, whether or not the AutoPlay switch above took
                // place.
                base.ActiveDeviceCode = value;
            }
        }
    }

}

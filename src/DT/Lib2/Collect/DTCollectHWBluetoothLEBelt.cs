/*
 * Collects beat-to-beat interval data from Bluetooth LE heart-rate belts and hands the signal back
 * to the collect framework. DoCollect drives the order of calls: OpenConnections wraps the
 * inherited connection in a device entry, RefreshDevices gives each entry a fresh signal built by
 * SetSFC, DevicesConfig hooks the connection events and waits for a link, and a polling loop then
 * watches for silence and raises data events. OnDeviceUpdatedHRValue runs on connection events and
 * appends intervals to the device's signal, advancing kksize and DataSize, which the polling loop
 * reads to decide when to notify. Every exit of DoCollect goes through CloseConnections, and
 * DoCollect returns the device list only when processStatus ended as None after status had reached
 * Started.
 */
using System;
using System.Data.SqlTypes;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Data;
using GALRALIX.Lib.Utils;
using Plugin.DeviceInfo;
using Plugin.Settings;
using UXDivers.Artina.Shared;
using Xamarin.Essentials;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTCollectHWBluetoothLEBelt: DTCollectBase2
    {
        public DTCollectHWBluetoothLEBelt(IDSContext c):base(c) { DataTransferType = DTCollectDataTransferType.HWBluetooth; }
        public DTCollectHWBluetoothLEBelt(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base(c, conn1, co) { DataTransferType = DTCollectDataTransferType.HWBluetooth; }

        /// <summary>
        /// Builds a new signal for one device. Patient and measurement info come from the arguments
        /// when given, or else from fresh objects, and the measurement is stamped with the current
        /// time. The device's channel map is rebuilt to point at the new channels, so anything
        /// reading channels_info sees this signal and not the previous one.
        /// </summary>
        public DTSignal SetSFC(DTCollectHWBluetoothLEBeltDevice device, int s, int f, int c, DSDataType data_type,
                DTTestType test, int test1, int test2, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo )
        {
            var r = new DTSignal();

            if (r == null) { r = new DTSignal(); }
            if (patientinfo != null) { r.patientinfo = patientinfo; }
            if (r.patientinfo == null) { r.patientinfo = new DTPatientInfo(); }

            if (measurementinfo != null) { r.measurementinfo = measurementinfo; }
            if (r.measurementinfo == null) { r.measurementinfo = new DTMeasurementInfo(); }

            if (r.signalinfo == null) { r.signalinfo = new DTSignalInfo(); }

            r.measurementinfo.hw_sn = "";
            if (collectOpt!=null)
            { 
                r.measurementinfo.hw = collectOpt.DeviceType;
                r.measurementinfo.hw1 = collectOpt.DeviceType1;
            }
            r.measurementinfo.IsNew = true;
            r.measurementinfo.test = test;
            r.measurementinfo.test1 = test1;
            r.measurementinfo.test2 = test2;

            r.test = test;
            r.test1 = test1;
            r.test2 = test2;

            // Signal and measurement share one timestamp, so both describe the same start moment.
            r.signalinfo.date = DateTime.Now;
            r.signalinfo.datetime_mode = 1;

            r.measurementinfo.date = r.signalinfo.date;
            r.measurementinfo.datetime_mode = 1;

            if (param != null)
            {
                // A key that is missing, null or renders as an empty string leaves the field at
                // whatever the passed measurementinfo already held.
                if ((param["patientcondition"]?.ToString() ?? "") != "") { r.measurementinfo.patientcondition = param["patientcondition"]?.ToString() ?? ""; }
                if ((param["patientcondition1"]?.ToString() ?? "") != "") { r.measurementinfo.patientcondition1 = param["patientcondition1"]?.ToString() ?? ""; }
                if ((param["whenisdone"]?.ToString() ?? "") != "") { r.measurementinfo.whenisdone = param["whenisdone"]?.ToString() ?? ""; }
                if ((param["medicaments"]?.ToString() ?? "") != "") { r.measurementinfo.medicaments = param["medicaments"]?.ToString() ?? ""; }
                if ((param["symptoms"]?.ToString() ?? "") != "") { r.measurementinfo.symptoms = param["symptoms"]?.ToString() ?? ""; }
                if ((param["collectoptions"]?.ToString() ?? "") != "") { r.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? ""; }
                if ((param["testprocedure"]?.ToString() ?? "") != "") { r.measurementinfo.testprocedure = param["testprocedure"]?.ToString() ?? ""; }
            }

            if (device != null)
            {
                // The old channel map is emptied before new entries are added, so no reference to
                // the previous signal's channels survives a refresh. PrimaryFrequency keeps the
                // caller's f, which RefreshDevices passes as 1.
                device.channels_info.Clear();
                device.PrimaryFrequency = f;
            }

            // Channel counts 3 and 32 both select the single RR channel layout; other counts leave
            // the signal without channels at this point.
            if (c == 3 || c == 32)
            {
                r.InitChannels(1);
                r.GetChannel(0).initDataWithBuffer(f * 300, 0);
            }

            // From here on, f and data_type are overridden: the RR channel is indexed per beat and
            // not per time unit, so it gets one value per step and a 300-value starting buffer.
            // The data object is replaced below, so the buffer made above with the caller's f does
            // not carry over.
            f = 1;
            data_type = DSDataType.UInt16;

            if (c == 3 || c == 32)//RR
            {
                // Intervals are stored as 32-bit integers in ms within 0 to 5000, and the X axis
                // counts beats.
                r.GetChannel(0).data = new DTChannelData1DInt32();
                r.GetChannel(0).initDataWithBuffer(f * 300, 0);
                r.GetChannel(0).frequency = f;
                r.GetChannel(0).XStart = 0;
                r.GetChannel(0).VStart = 0;
                r.GetChannel(0).ch_cattype = DTChCatType.RR;
                r.GetChannel(0).ch_type1 = 1;
                r.GetChannel(0).VStep = 1;
                r.GetChannel(0).XStep = 1;
                r.GetChannel(0).Min = 0;
                r.GetChannel(0).Max = 5000;
                r.GetChannel(0).XLabel = "nb";
                r.GetChannel(0).VLabel = "ms";
                r.GetChannel(0).DataType = data_type;
                if (device!=null)
                { 
                    // Registering the channel under "rr" lets readers of channels_info reach the
                    // same channel that the HR handler writes through device.S.GetChannel(0).
                    device.channels_info.channel["rr"] = r.GetChannel(0);
                }
            }

            if (device != null)
            {
                // The "event" key is set to null first, so it exists even when no event channel is
                // created below.
                device.channels_info.channel["event"] = null;
            }

            // An event channel is added only for vital-sign and physical-activity tests, and only
            // when multi-device mode is not 2. It copies its X axis from channel 0, so it relies
            // on the RR channel created above. Its buffer uses the overridden f of 1, which gives
            // 300 byte slots.
            if (test == DTTestType.VitalSign || test == DTTestType.PhysicalActivity)
            {
                if (CollectOptions.IsMultiDeviceMode != 2) 
                { 
                    var ev1 = new DTChannel();
                    ev1.data = new DTChannelData1DByte();
                    ev1.initDataWithBuffer(f * 300, 0);
                    ev1.frequency = r.GetChannel(0).frequency;
                    ev1.group = 10;
                    ev1.hwremote_level = 3;
                    ev1.XStart = r.GetChannel(0).XStart;
                    ev1.XStep = r.GetChannel(0).XStep;
                    ev1.XLabel = r.GetChannel(0).XLabel;
                    ev1.ch_cattype = DTChCatType.Events;
                    ev1.ch_type1 = 1;
                    ev1.DataType = DSDataType.Byte;

                    ev1.VStart = 0;
                    ev1.VStep = 1;
                    ev1.VLabel = "";
                    ev1.Min = 0;
                    ev1.Max = 255;
                    ev1.view_type = 3;

                    r.AddChannel(ev1, false);
                    if (device != null)
                    { 
                        device.channels_info.channel["event"] = ev1;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Runs a whole collection session. The order matters: devices must exist before
        /// RefreshDevices builds their signals, and signals must exist before DevicesConfig
        /// subscribes the handlers that write into them.
        /// </summary>
        public override async System.Threading.Tasks.Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            var tt = await OpenConnections(true);
            
            // For these tests StopIfSignalIsNotGood is 0, so both silence checks in the loop that
            // end the session with Error 107 are disabled.
            if (collectOpt.test == DTTestType.PhysicalActivity||collectOpt.test == DTTestType.VitalSign
                 || collectOpt.test == DTTestType.RemoteSessionTest)
            {
                StopIfSignalIsNotGood = 0;
            }
            await RefreshDevices(true);

            Status = 0;

            await DSAsyncHelper.SleepAsync(1000);

            OnStartChanged(new EventArgs());

            // A non-positive result means a device did not report a connection within
            // DeviceConfig's wait, or the list was empty. The session then ends with Error 104 and
            // processStatus 4, and nothing is returned.
            var res = await DevicesConfig(true);
            if (res <= 0)
            {
                Error = 104;
                processStatus = 4;
                OnFinishChanged(new EventArgs());
                await CloseConnections();
                if (Devices != null) { Devices.DisposeAndClear(); }
                Devices = null;
                return null;
            }

            

            var ddd = new DTHWData();
            ddd.size = 8;
            ddd.data = new byte[ddd.size];

            // rrr is the data count that DataSize has to exceed before the next OnDataChanged is
            // raised. prevStatus detects the moment status switches to Started.
            var rrr = 0;
            var prevStatus = status;

            // The loop ends once processStatus leaves 1 and 2. Inside the loop only the error
            // paths change processStatus, and they return directly.
            while (processStatus == 1 || processStatus == 2)
            {

                // On the switch to Started the devices get fresh signals, dropping anything
                // collected before. RefreshDevices sets DataSize to 0, so rrr becomes -1 and the
                // next data check raises OnDataChanged even before any beat has arrived.
                if (prevStatus!=status && status==DTStatus.Started)
                {
                    await RefreshDevices(true);
                    
                    Status = DTStatus.Started;

                    rrr = (int)DataSize-1;
                    prevStatus = Status;
                }

                // Status 2 is the active phase, in which each device is checked for silence about
                // every half second. In any other state the loop only idles 200 ms per pass.
                if (processStatus == 2)
                {
                    for (var k = 0; k < Devices.Count; k++)
                    {
                        var d = GetDevice(k);

                        // A device that never delivered a value is stamped with the current time
                        // and marked lost. This makes the 5 s and 15 s silence timers below count
                        // from the first check and not from tick zero.
                        if (d.DataDeviceLast <= 0) { d.DataLost = true; d.DataDeviceLast = DSDateTime.NowTicks(); }
                        // More than 5 s without a value marks the device lost. The HR handler
                        // clears the flag when it stores the next value.
                        if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - d.DataDeviceLast) > 5) { d.DataLost = true; }
                        // Silence longer than 15 s ends the session with Error 107, but only when
                        // StopIfSignalIsNotGood is set and status is Started.
                        if (StopIfSignalIsNotGood>=1 && status==DTStatus.Started && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - d.DataDeviceLast) > 15)
                        {
                            DSLog.Log(DSLog.LogType.Warning, "DTCollectHWBluetoothLEBelt", "DoCollect()", "7:3");
                            
                            Error = 107;
                            Error1 = -res;
                            processStatus = CollectStatus.Error;
                            OnFinishChanged(new EventArgs());
                            await CloseConnections();
                            if (Devices != null) { Devices.DisposeAndClear(); }
                            Devices = null;
                            return null;
                        }

                        // A lost device that still reports a connection is left to recover on its
                        // own. Only a dropped link leads to an abort or a rescan.
                        if (d.DataLost)
                        {
                            // A ConnDevice of another type makes the cast throw. A null ConnDevice
                            // counts as not connected, because null is not equal to true.
                            if (((DTHWBluetoothLEDevice)d.ConnDevice)?.IsConnected() != true)
                            {
                                d.DataLost = true;

                                if (StopIfSignalIsNotGood >= 1 && status == DTStatus.Started) 
                                { 
                                    DSLog.Log(DSLog.LogType.Warning, "DTCollectHWBluetoothLEBelt", "DoCollect()", "7:4");
                                    
                                    Error = 107;
                                    Error1 = -res;
                                    processStatus = CollectStatus.Error;
                                    OnFinishChanged(new EventArgs());
                                    await CloseConnections();
                                    if (Devices != null) { Devices.DisposeAndClear(); }
                                    Devices = null;
                                    return null;
                                }

                                // Rescans for one device are spaced at least 15 s apart. With
                                // DataTryToReConnectLast at 0, the first rescan starts at once.
                                // The continue skips this device's half-second pause.
                                if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - d.DataTryToReConnectLast) > 15)
                                {
                                    d.DataTryToReConnectLast= DSDateTime.NowTicks();

                                    ((DTHWBluetoothLEConnect)d.Conn).StartScan(((DTDOCollectOptHWBluetoothLEBelt)CollectOptions).sServiceUUID, true);

                                    DSLog.Log(DSLog.LogType.Warning, "DTCollectHWBluetoothLEBelt", "DoCollect()", "7:2");

                                    continue;
                                }
                            }
                        }

                        await DSAsyncHelper.SleepAsync(1000/2);
                    }

                    // DataSize follows only the active device, so with several devices the
                    // progress of the others does not trigger data events.
                    if (Device.DataSize!=DataSize)
                    {
                        DataSize = Device.DataSize;
                    }
                    
                    // Data events are throttled: rrr moves to the new count, plus 5 while the app
                    // runs as a background task. For example, with DataSize 10 in the background
                    // rrr becomes 15, so the next event fires only once DataSize reaches 16.
                    if (rrr < DataSize)
                    {
                        var plus = 0;
                        if ( GetAppContext().BackgroundTaskStatus) { plus = 5; }
                        rrr = (int)(DataSize + plus);
                        if (processStatus == CollectStatus.Collect|| processStatus == CollectStatus.Collect2)
                        {
                            OnDataChanged(new EventArgs());
                        }
                    }
                }
                else
                {
                    await DSAsyncHelper.SleepAsync(1000/5);
                }

            }
            ;
            DSLog.Log(DSLog.LogType.Warning, "DTCollectHWBluetoothLEBelt", "DoCollect()", "9");

            // Only a run that ended with processStatus None after status reached Started yields a
            // result. With exactly one device, its signal is processed into Signals. If processing
            // returns null, the list is cleared here, so the method returns null and the second
            // CloseConnections finds no devices.
            if (processStatus == CollectStatus.None && status==DTStatus.Started)
            {
                if (Devices!=null && Devices.Count==1 && GetDevice(0)!=null)
                {
                    var ms = ProcessSignal(GetDevice(0), GetDevice(0).S,collectOpt);
                    if (ms != null) { GetDevice(0).Signals = ms.signals; }
                    else { await CloseConnections(); if (Devices != null) { Devices.DisposeAndClear(); } Devices = null; }
                }
                OnFinishChanged(new EventArgs());
                await CloseConnections();
                return Devices;
            }
            else
            {
                // Any other ending, including a stop before Started, discards the devices and
                // returns null.
                OnFinishChanged(new EventArgs());
                await CloseConnections();
                if (Devices != null) { Devices.DisposeAndClear(); }
                Devices = null;
                return null;
            }
        }

        /// <summary>
        /// Replaces Devices with a fresh list whose first entry wraps the inherited conn and its
        /// default device. A null conn still yields an entry, with a null Conn, which DeviceConfig
        /// later rejects with -1.
        /// </summary>
        public async System.Threading.Tasks.Task<int> OpenConnections(bool fullRefresh)
        {
            DTHWBluetoothLEConnect conn1 = null;
            DTHWBluetoothLEConnect conn2 = null;
            DTHWBluetoothLEConnect conn3 = null;
            DTHWBluetoothLEConnect conn4 = null;
            DTHWBluetoothLEConnect conn5 = null;

            DTHWCollectDeviceArrayList Devices1 = new DTHWCollectDeviceArrayList();

            var d = new DTCollectHWBluetoothLEBeltDevice();
            d.Conn = conn;
            d.ConnDevice = conn?.GetDefaultDevice();
            Devices1.Add(d);

            if (conn1 != null)
            {
                d = new DTCollectHWBluetoothLEBeltDevice();
                d.Conn = conn1;
                d.ConnDevice = conn1?.GetDefaultDevice();
                Devices1.Add(d);
            }

            if (conn2 != null)
            {
                d = new DTCollectHWBluetoothLEBeltDevice();
                d.Conn = conn2;
                d.ConnDevice = conn2?.GetDefaultDevice();
                Devices1.Add(d);
            }

            if (conn3 != null)
            {
                d = new DTCollectHWBluetoothLEBeltDevice();
                d.Conn = conn3;
                d.ConnDevice = conn3?.GetDefaultDevice();
                Devices1.Add(d);
            }

            if (conn4 != null)
            {
                d = new DTCollectHWBluetoothLEBeltDevice();
                d.Conn = conn4;
                d.ConnDevice = conn4?.GetDefaultDevice();
                Devices1.Add(d);
            }

            if (conn5 != null)
            {
                d = new DTCollectHWBluetoothLEBeltDevice();
                d.Conn = conn5;
                d.ConnDevice = conn5?.GetDefaultDevice();
                Devices1.Add(d);
            }
            Devices = Devices1;
            return await System.Threading.Tasks.Task.FromResult(1);
        }

        /// <summary>
        /// Disconnect errors are swallowed so that every device is still released and marked
        /// disconnected.
        /// </summary>
        public async System.Threading.Tasks.Task<int> CloseConnections()
        {
            // Devices is checked again on each pass, and a null list makes the loop do nothing.
            for (int k = 0; Devices != null && k < Devices.Count; k++)
            {
                var d = GetDevice(k);
                if (GetDevice(k) != null && GetDevice(k).Conn!=null)
                {
                    try 
                    {
                        await GetDevice(k).Conn.Disconnect();
                        await GetDevice(k).Conn.UnInitialize();
                    } 
                    catch 
                    {
                    }
                    // Conn and ConnDevice are set to null even when disconnecting threw, so a
                    // second call skips the disconnect for this device.
                    GetDevice(k).Conn = null;
                    GetDevice(k).ConnDevice = null;
                }
                d.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            }
            return await System.Threading.Tasks.Task.FromResult(1);
        }


        /// <summary>
        /// Opens a standalone connection to the device named in the given options. Initialize must
        /// return a positive value and Connect must return non-null; otherwise the partly opened
        /// connection is torn down and null is returned. An exception in any step counts as a
        /// failure.
        /// </summary>
        public async System.Threading.Tasks.Task<DTHWConnect> OpenConnection(DTHWBluetoothLEDevice collectOptions)
        {
            DTHWConnect cc = null;
            if (collectOptions == null) { return null; }
            var res = 0;
            try
            {
                cc = new DTHWBluetoothLEConnect();
                try { res = await ((DTHWBluetoothLEConnect)cc).Initialize(); } catch { res = -1; }
                if (res > 0) { if (((DTHWBluetoothLEConnect)cc).Connect(collectOptions.sServiceUUID, collectOptions.sDeviceName) == null) { res = -1; } }
            }
            catch
            {
                res = -1;
            }

            if (res <= 0)
            {
                if (cc != null)
                {
                    try
                    {
                        await cc.Disconnect();
                        await cc.UnInitialize();
                    }
                    catch { }
                    cc = null;
                }
            }

            if (res <= 0)
            {
                return null;
            }
            else
            {
                return cc;
            }
        }

        /// <summary>
        /// Gives each device a fresh signal. Patient and measurement info are taken from
        /// collectOpt.param only when the stored objects have the expected types. All devices are
        /// cleared first, which resets kksize to 0, and then each gets the three-channel setup from
        /// SetSFC, which yields the RR channel.
        /// </summary>
        public async System.Threading.Tasks.Task<int> RefreshDevices(bool fullRefresh)
        {
            var pi = (DTPatientInfo)null;
            var mi = (DTMeasurementInfo)null;
            if (collectOpt != null && collectOpt.param!=null)
            {
                if (collectOpt.param["patientinfo"] != null && collectOpt.param["patientinfo"] is DTPatientInfo) { pi = (DTPatientInfo)collectOpt.param["patientinfo"]; }
                if (collectOpt.param["measurementinfo"] != null && collectOpt.param["measurementinfo"] is DTMeasurementInfo) { mi = (DTMeasurementInfo)collectOpt.param["measurementinfo"]; }
            }
            var channels = 3;
            for (int k = 0; k < Devices.Count; k++)
            {
                var dev = GetDevice(k);
                if (dev != null)
                {
                    dev.Clear();
                    dev.channels = channels;
                }
            }

            for (int k = 0; k < Devices.Count; k++)
            {
                var dev = GetDevice(k);
                if (dev != null)
                {
                    // StartTime marks when this device's new buffer began filling.
                    dev.S = SetSFC(dev, 0, 1, channels , DSDataType.UInt16, collectOpt.test, collectOpt.test1, collectOpt.test2, collectOpt.param, pi , mi );
                    dev.StartTime = DSDateTime.NowTicks();
                }
            }

            

            var mm = CollectOptions.IsMultiDeviceMode;
            
            // The first device becomes active when none is, so that DoCollect's Device.DataSize
            // check has a target. With fullRefresh, the list and the active device are then passed
            // to the base.
            if (Device==null && Devices.Count>0)
            {
                SetActiveDevice(0);
            }

            if (fullRefresh)
            {
                SetDevices(Devices);
                SetDevice(Device);
            }

            // DataSize restarts at 0 to match the emptied buffers. DoCollect relies on this when
            // it resets rrr.
            DataSize = 0;

            return await System.Threading.Tasks.Task.FromResult(1);
        }


        /// <summary>
        /// Configures the devices in order and stops at the first failure, returning its
        /// non-positive value. An empty list leaves res at 0, which DoCollect treats as a failure.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DevicesConfig(bool fullRefresh)
        {
            var res = 0;
            for (var k = 0; k < Devices.Count; k++)
            {
                res = await DeviceConfig((int)k, GetDevice((int)k), fullRefresh);
                if (res <= 0) { break; }
            }
            if (res <= 0) { return res; }

            return await System.Threading.Tasks.Task.FromResult(1);
        }


        /// <summary>
        /// Subscribes this collector's handlers to the device's connection, then polls IsConnected
        /// every 200 ms, up to 50 times, which gives about 10 s. On timeout it returns the negated
        /// iError of the connection, so a positive iError becomes a negative result and an iError
        /// of 0 gives 0; both count as failure. ConnectionStatus is set to Connected before the
        /// wait and is not reverted on timeout.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DeviceConfig(int deviceIndex, DTCollectHWBluetoothLEBeltDevice device, bool fullRefresh)
        {
            if (device == null || device.Conn == null ) { return -1; }

            ((DTHWBluetoothLEConnect)device.Conn).onStatusChange += OnConnectStatusChange;
            ((DTHWBluetoothLEConnect)device.Conn).onConnectChange += OnDeviceConnected;
            ((DTHWBluetoothLEConnect)device.Conn).onDisconnectChange += OnDeviceDisconnected;
            ((DTHWBluetoothLEConnect)device.Conn).onDataChange += OnDeviceUpdatedCharacterteristicValue;
            ((DTHWBluetoothLEConnect)device.Conn).onUpdatedHRValue += OnDeviceUpdatedHRValue;

            device.ConnectionStatus = DTHWConnectionStatus.Connected;

            var ok = 0;
            for (var i = 0; i < 50; i++)
            {
                if (((DTHWBluetoothLEConnect)device.Conn).IsConnected())
                {
                    ok = 1;
                    break;
                }
                await DSAsyncHelper.SleepAsync(1000 / 5);
            }
            if (ok == 0) { return -((DTHWBluetoothLEConnect)device.Conn).iError; }
            
            return await System.Threading.Tasks.Task.FromResult(1);
        }

        public void OnConnectStatusChange(object sender, EventArgs e)
        {
            
        }

        public void OnDeviceDisconnected(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Finds the collect device that an event belongs to and fills in its ConnDevice when it is
        /// missing. A DTHWBluetoothLEDevice sender is matched first by ConnDevice and otherwise
        /// through its connection; a connection sender is matched by Conn. When several entries
        /// match, the last one wins.
        /// </summary>
        public void OnDeviceConnected(object sender, EventArgs e)
        {
            if (sender == null) { return; }
            DTCollectHWBluetoothLEBeltDevice device = null;
            DTHWBluetoothLEDevice device1 = null;
            DTHWBluetoothLEConnect conn = null;

            if (sender is DTCollectHWBluetoothLEBeltDevice) { device = (DTCollectHWBluetoothLEBeltDevice)sender; }
            else if (sender is DTHWBluetoothLEDevice) { device1 = (DTHWBluetoothLEDevice)sender; }
            else if (sender is DTHWBluetoothLEConnect) { conn = (DTHWBluetoothLEConnect)sender; }
            else { return; }
            if (Devices != null)
            {
                for (int k = 0; k < Devices.Count; k++)
                {
                    if (GetDevice(k)?.ConnDevice == device1 && device1 != null) { device = GetDevice(k); }
                }
            }
            if (device == null)
            { 
                if (device1 != null && conn == null) { conn = (DTHWBluetoothLEConnect)device1.Conn; }
                if (Devices != null)
                {
                    for (int k = 0; k < Devices.Count; k++)
                    {
                        // The nested test keeps an entry when its ConnDevice equals a non-null
                        // device1 or, failing that, when its Conn equals a non-null conn.
                        if (GetDevice(k)?.ConnDevice != device1 || device1 == null)
                        {
                            if (GetDevice(k)?.Conn != conn || conn == null)
                            {
                                continue;
                            }
                        }
                        device = GetDevice(k);
                    }
                }

                // ConnDevice is filled only when it is empty, so an existing link to a device
                // object is never overwritten.
                if (device != null && device.ConnDevice == null)
                {
                    device.ConnDevice = device1;
                }
            }
        }

        public void OnDeviceUpdatedCharacterteristicValue(object sender, EventArgs e)
        {
            

        }

        /// <summary>
        /// Turns one heart-rate notification into stored RR intervals. The event's o holds the raw
        /// notification bytes, and its i is treated as a rate per minute. The sender must be a belt
        /// device or a DTHWBluetoothLEDevice that is the ConnDevice of some entry; any other sender
        /// returns without effect.
        /// </summary>
        public void OnDeviceUpdatedHRValue(object sender, EventArgs e)
        {
            if (sender == null || e == null || !(e is DSEventArgs)) { return; }
            DTCollectHWBluetoothLEBeltDevice device = null;
            DTHWBluetoothLEDevice device1 = null;
            DTHWBluetoothLEConnect conn = null;

            if (sender is DTCollectHWBluetoothLEBeltDevice) { device = (DTCollectHWBluetoothLEBeltDevice)sender; }
            else if (sender is DTHWBluetoothLEDevice) { device1 = (DTHWBluetoothLEDevice)sender; }
            else if (sender is DTHWBluetoothLEConnect) { conn = (DTHWBluetoothLEConnect)sender; }
            else { return; }
            if (Devices != null)
            {
                for (int k = 0; k < Devices.Count; k++)
                {
                    if (GetDevice(k)?.ConnDevice == device1 && device1 != null) { device = GetDevice(k); }
                }
            }
            if (device == null) { return; }

            var hr1 = ((DSEventArgs)e).i;
            var v = (byte[])((DSEventArgs)e).o;

            if (v == null || v.Length == 0) { return; }

            // q is the offset of the first RR pair: one flag byte plus a one-byte value, with one
            // byte more when bit 0 marks a two-byte value. Bit 4 sets value_format8, which selects
            // reading RR pairs from the bytes instead of using i. For example, flags 0x10 give q 2
            // and flags 0x19 give q 5.
            var value_format8 = false;
            var q = 2;
            if ((v[0] & 1) == 1) { q = q + 1; }

            // Bit 3 marks an Energy Expended field of two bytes, which the RR values follow.
            if ((v[0] & 8) == 8) { q = q + 2; }
            if ((v[0] & 16) == 16) { value_format8 = true; }
            

            // The bytes are used only if at least one full pair follows q. When bit 4 is set but
            // no full pair follows, nothing is stored, because the other branch requires
            // value_format8 to be false.
            if (value_format8 && v != null && v.Length>q + 1)
            {
                for (int k = q; k+1 < v.Length ; k = k + 2)
                {
                    // The value comes in 1/1024 s and is stored in ms. Example: bytes
                    // 0x20,0x03 give 32 + 3*256 = 800, that is 781 ms.
                    long hr = (long)Math.Round(((int)v[k] + (int)(v[k + 1])*256) * 1000.0 / 1024);
                    
                    // A zero interval is dropped without advancing kksize.
                    if ( hr > 0)
                    {
                        // After a gap, or for an interval above 10 s, the first pair of the packet
                        // is replaced by the real time since the last stored value when that time
                        // exceeds 2 s. For example, with DataLost set and the last value 3.5 s
                        // ago, 3500 ms is stored instead of the reported interval; later pairs in
                        // the same packet keep their own values.
                        if (hr > 10000 || device.DataLost)
                        {
                            if (device.DataDeviceLast > 0 && k == q)
                            {
                                var a_hr = (long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.DataDeviceLast) * 1000);
                                if (a_hr > 2000)
                                {
                                    hr = a_hr;
                                }
                            }
                        }

                        // The channel grows by one slot and the value goes to index kksize, so
                        // kksize is both the count and the next write position.
                        device.S.GetChannel(0).SetSizeC(device.kksize + 1);
                        device.S.GetChannel(0)[device.kksize] = hr;
                        

                        if (hr > 0)
                        {
                            // last_value["hr"] is the rate implied by the interval, using
                            // whole-number division: 781 ms gives 60000 / 781 = 76.
                            device.channels_info.last_value["hr"] = 60000 / hr;
                            device.channels_info.last_realdata_time["hr"] = DSDateTime.NowTicks();

                            device.channels_info.last_value["rr"] = hr;
                            device.channels_info.last_realdata_time["rr"] = DSDateTime.NowTicks();
                        }

                        // Storing a value clears DataLost and restarts the silence timers that
                        // DoCollect checks.
                        device.DataLost = false;
                        device.DataDeviceLast = DSDateTime.NowTicks();
                        device.S.last_data_time = DSDateTime.NowTicks();

                        device.kksize++;
                    }
                } 
            }
            else if (!value_format8 && hr1 > 0)
            {
                // Without RR pairs, the rate from i becomes one interval per notification: 75
                // gives 800 ms. The same gap rule then applies, without the first-pair
                // restriction. A rate so high that the division yields 0 stores nothing.
                var hr = (long)(60000 / hr1);
                if (hr > 0)
                {
                    if (hr > 10000 || device.DataLost)
                    {
                        if (device.DataDeviceLast > 0)
                        {
                            var a_hr = (long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - device.DataDeviceLast) * 1000);
                            if (a_hr > 2000)
                            {
                                hr = a_hr;
                            }
                        }
                    }

                    if (hr > 0)
                    {
                        device.channels_info.last_value["hr"] = 60000 / hr;
                        device.channels_info.last_realdata_time["hr"] = DSDateTime.NowTicks();

                        device.channels_info.last_value["rr"] = hr;
                        device.channels_info.last_realdata_time["rr"] = DSDateTime.NowTicks();
                    }

                    device.S.GetChannel(0).SetSizeC(device.kksize + 1);
                    device.S.GetChannel(0)[device.kksize] = hr;
                    device.DataLost = false;
                    device.DataDeviceLast = DSDateTime.NowTicks();

                    device.kksize++;
                }
            }

            

            // DataSize is published after every notification, even one that stored nothing.
            // DoCollect reads it from the active device to decide when to raise OnDataChanged.
            device.DataSize = device.kksize;
        }

        /// <summary>
        /// An entry that is not a belt device makes the cast throw, so Devices has to hold only
        /// DTCollectHWBluetoothLEBeltDevice objects.
        /// </summary>
        private DTCollectHWBluetoothLEBeltDevice GetDevice(int k)
        {
            return (DTCollectHWBluetoothLEBeltDevice)Devices[k];
        }

        
    }

    /// <summary>
    /// Per-device state shared between DoCollect's watch loop and the notification handlers.
    /// </summary>
    public class DTCollectHWBluetoothLEBeltDevice:DTHWCollectDevice
    {
        public DTCollectHWBluetoothLEBeltDevice() { }

        /// <summary>
        /// Ticks of the last rescan started for this device. At 0, the first rescan runs at once.
        /// </summary>
        public long DataTryToReConnectLast = 0;
        /// <summary>
        /// Number of intervals stored in the current signal, and the index of the next slot.
        /// </summary>
        public int kksize = 0;
        /// <summary>
        /// Default channel count. RefreshDevices sets it to 3 before building the signal.
        /// </summary>
        public int channels = 5;
        /// <summary>
        /// Resetting kksize makes the new signal from RefreshDevices fill from index 0.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            kksize = 0;
        }
    }
}

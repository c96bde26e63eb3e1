/*
 * Runs one collection session against QHW devices and returns the collected device list, or null
 * when the session fails or does not end normally. DoCollect opens or reconnects the link,
 * configures the devices, sends a start command to each, and then loops while processStatus is 1
 * or 2. When processStatus is 2, each pass polls every channel group of every device, decodes
 * packets into the device signal, filters only the newly added samples, and raises data events. It
 * shares state with the base collector: processStatus, status, Devices, DataSize, Error and
 * Error1. On exit it sends a stop command to each device. If the run stopped with processStatus 0
 * while status was 1, it flushes filters, merges devices, runs ProcessSignal and returns Devices;
 * every other exit disposes the devices and returns null.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Transfer;
using GALRALIX.DT.Proc;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

#pragma warning disable RECS0017 // Possible compare of value type with 'null'

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTCollectQHW : DTCollectBase2
    {

        /// <summary>
        /// Options read by DoCollect when it computes the interval between data events (test type,
        /// device type and channel count), so this must be assigned before collection produces
        /// data. Dispose clears it.
        /// </summary>
        public DTDOCollectOptQHW qhrvCollectOpt;
        /// <summary>
        /// Shared protocol link. DoCollect aborts setup if this is null after configuration, and
        /// ends the loop with Error 111 if it becomes null later. Per-device commands go through
        /// each device's own QHWConn rather than through this field.
        /// </summary>
        public DTQHWProtocol qhwConn;
        public bool BPAutoMeasure = false;
        public int bpDoMeasuerType = 0;
        public int bpDoMeasuerCuffType = 0;

        /// <summary>
        /// Pending sensor-command state. DoCollect resets all four of these fields just before its
        /// polling loop starts, so nothing set earlier carries into a new session.
        /// </summary>
        public uint set_sensor_id = 0;
        public uint set_sensor_cmd = 0;
        public IList<byte> set_sensor_data = null;
        public DTQHWDevice set_sensor_device = null;

        /// <summary>
        /// Expiry values default to 15. DoCollect raises the blood-pressure and SpO2 values to 60 *
        /// 5 = 300 for the ANS, ArterialVascular and PWV tests; the params value is not changed
        /// here.
        /// </summary>
        public double expire_time_bp = 15;
        public double expire_time_spo2 = 15;
        public double expire_time_params = 15;

        /// <summary>
        /// Builds the collector from the context alone and sets DataTransferType to 0.
        /// </summary>
        public DTCollectQHW(IDSContext c) : base(c)
        {
            DataTransferType = 0;
        }

        /// <summary>
        /// Passes the hardware connection and collection options to the base collector, then sets
        /// DataTransferType to 0 as the other constructor does.
        /// </summary>
        public DTCollectQHW(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base(c, conn1, co)
        {
            DataTransferType = 0;
        }

        /// <summary>
        /// Drops the QHW option and protocol references first, then lets the base class release the
        /// rest.
        /// </summary>
        public override void Dispose()
        {
            qhrvCollectOpt = null;
            qhwConn = null;
            base.Dispose();
        }

        /// <summary>
        /// Returns Devices only when the loop ends with processStatus 0 and status 1. Every failure
        /// path sets processStatus to 4, raises OnFinishChanged, disposes Devices and returns null.
        /// Error codes used: 103 open failed, 106 start failed, 108 restart failed, 107 read
        /// failure, 111 lost state. Error1 holds the negated device result.
        /// </summary>
        public override async Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            // Over Bluetooth RF, opening the default device is tried twice. If both attempts give
            // a negative result, the session ends with Error 103 before any connection is opened.
            // For example, a result of -5 gives Error1 = 5.
            if (conn is DTHWBluetoothRFConnect)
            {
                var connDevice = conn.GetDefaultDevice();
                var res1 = await ((DTHWBluetoothRFConnect)conn).OpenDevice(connDevice);
                if (res1 < 0)
                {
                    res1 = await ((DTHWBluetoothRFConnect)conn).OpenDevice(connDevice);
                    if (res1 < 0)
                    {
                        Error = 103;
                        Error1 = -res1;
                        processStatus = 4;
                        OnFinishChanged(new EventArgs());
                        Devices?.DisposeAndClear();
                        Devices = null;
                        return null;
                    }
                    
                }
            }
            // A WiFi host device that is not connected is reconnected before the connections are
            // opened.
            if (conn is DTHWWiFiHostConnect)
            {
                var connDevice = conn.GetDefaultDevice();
                if (!connDevice.IsConnected())
                    await conn.ReconnectDevice(connDevice, true);
            }
            await OpenConnections(true);
            // Waits one second after opening the connections before raising the start event and
            // configuring the devices.
            await DTHWConnect.ThreadSleepAsync(1000);
            OnStartChanged(new EventArgs());
            int res3 = await DevicesConfig(true);
            var res = res3;
            // DevicesConfig must return a positive count and all key references must exist.
            // Otherwise the session ends without setting an Error code.
            if (collectOpt == null || conn == null || res <= 0 || Devices == null || qhwConn == null)
            {
                processStatus = 4;
                OnFinishChanged(new EventArgs());
                await CloseConnections();
                Devices?.DisposeAndClear();
                Devices = null;
                return null;
            }

            // StopIfSignalIsNotGood decides how read errors are handled later in the loop. At 0,
            // transient codes are retried up to 40 times. At 1, any failed read while status is 1
            // aborts. At 2, a failed reconnect aborts. These tests select 0 and NeuroReaction
            // selects 2.
            DTTestType test_type = collectOpt.test;
            switch (test_type)
            {
                case DTTestType.PhysicalActivity:
                case DTTestType.HRVCustomTest:
                case DTTestType.VitalSign:
                case DTTestType.RemoteSessionTest:
                case DTTestType.Sleep:
                case DTTestType.EEG:
                case DTTestType.NeuroFeedback:
                    StopIfSignalIsNotGood = 0;
                    break;
            }
            if (test_type == DTTestType.NeuroReaction)
            {
                StopIfSignalIsNotGood = 2;
            }
            switch (test_type)
            {
                case DTTestType.ANS:
                case DTTestType.ArterialVascular:
                case DTTestType.PWV:
                    expire_time_bp = 60.0f * 5;
                    expire_time_spo2 = 60.0f * 5;
                    break;
            }
            // With CorrectIfMissedPckNumber off, gaps in packet ids no longer advance kksize, so
            // samples after a gap are stored directly after the previous ones.
            switch (test_type)
            {
                case DTTestType.ANS:
                case DTTestType.ArterialVascular:
                case DTTestType.PWV:
                case DTTestType.HRVStressTest:
                case DTTestType.HRVHealthRisk:
                case DTTestType.VitalityTest:
                case DTTestType.TrainingAssessment:
                case DTTestType.BioImpedance:
                    CorrectIfMissedPckNumber = false;
                    break;
            }
            // Certification mode is checked after the test-specific settings, so it forces mode 2
            // whatever the test chose.
            if (DTUtilsStatic.IsCertificationMode() > 0)
            {
                StopIfSignalIsNotGood = 2;
            }

            await DTHWConnect.ThreadSleepAsync(2000);

            // Starts at -20 so that, if no device has a QHWConn, no start command is sent and the
            // session fails with Error 106 and Error1 20.
            res = -20;
            {
                int pi1 = 0;
                // Sends start command mode 0 to each device in turn and stops at the first
                // negative result. Devices later in the list are then never started.
                while (Devices != null && pi1 < Devices.Count)
                {
                    var device = GetDevice(pi1);
                    if (device != null && device.QHWConn != null)
                    {
                        device.ConnectionStatus = DTHWConnectionStatus.Connected;
                        res = await device.QHWConn.cmCollect(device.deviceID, (byte)0, (byte)0);
                        if (res < 0)
                            break;
                    }
                    pi1++;
                }
            }
            
            if (res < 0)
            {
                Error = 106;
                Error1 = -res;
                processStatus = 4;
                OnFinishChanged(new EventArgs());
                await CloseConnections();
                Devices?.DisposeAndClear();
                Devices = null;
                return null;
            }
            set_sensor_device = null;
            set_sensor_cmd = 0;
            set_sensor_id = 0;
            set_sensor_data = null;
            await DTHWConnect.ThreadSleepAsync(200);
            // Placeholder buffer; each read replaces it with the packet bytes returned by the
            // protocol.
            IList<byte> data = new byte[256];
            // Sample count that DataSize must exceed before the next OnDataChanged is raised.
            int rrr = 0;
            // Remembers the last status seen so that the status-1 setup below runs once per
            // transition, not on every pass.
            int prevStatus = status;
            while (processStatus == 1 || processStatus == 2)
            {
                // Error1 here reuses whatever res the last command or read left.
                if (qhwConn == null || collectOpt == null || Devices == null)
                {
                    processStatus = 4;
                    Error = 111;
                    Error1 = -res;
                    break;
                }
                // When status changes to 1, HW5 and HW6A devices are sent collect mode 1. The
                // first failure ends the session with Error 108.
                if (prevStatus != status && status == 1)
                {
                    if (collectOpt.DeviceType == DTHWType.HW5 || collectOpt.DeviceType == DTHWType.HW6A)
                    {
                        int pi1 = 0;
                        while (Devices != null && pi1 < Devices.Count)
                        {
                            var device = GetDevice(pi1);
                            if (device != null && device.QHWConn != null)
                            {
                                device.ConnectionStatus = DTHWConnectionStatus.Connected;
                                res = await device.QHWConn.cmCollect(device.deviceID, (byte)1, (byte)0);
                                if (res < 0)
                                    break;
                            }
                            pi1++;
                        }
                        if (res < 0)
                        {
                            Error = 108;
                            Error1 = -res;
                            processStatus = 4;
                            OnFinishChanged(new EventArgs());
                            await CloseConnections();
                            Devices?.DisposeAndClear();
                            Devices = null;
                            return null;
                        }
                    }
                    // For HW9N sessions running NeuroReaction, or EEG in certification mode,
                    // system setting 29 is set to 0 on every device whose own type is HW9N.
                    if (collectOpt.DeviceType == DTHWType.HW9N)
                    {
                        if (collectOpt.test == DTTestType.NeuroReaction || ( collectOpt.test == DTTestType.EEG && DTUtilsStatic.IsCertificationMode() > 0 ) )
                        {
                            int pi1 = 0;
                            while (Devices != null && pi1 < Devices.Count)
                            {
                                var device = GetDevice(pi1);
                                if (device != null && device.QHWConn != null && device.DeviceType == DTHWType.HW9N)
                                {
                                    res = await device.QHWConn.cmSetSystemSettings(device.deviceID, 29, new byte[1] { 0 });
                                }
                                pi1++;
                            }
                           
                        }
                    }

                    // After refreshing the devices, rrr is set to DataSize - 1, so the next pass
                    // with a primary device raises OnDataChanged straight away.
                    await RefreshDevices(true);
                    Status = 1;
                    rrr = (int)DataSize - 1;
                    prevStatus = Status;
                }
                // Only processStatus 2 reads data; with processStatus 1 the loop just sleeps 200
                // ms per pass.
                if (processStatus == 2)
                {
                    // Counts packets received across all devices in this pass; when it stays 0,
                    // the pass ends with a 100 ms sleep.
                    int nb_new_packages_acquired = 0;
                    for (int di = 0; (collectOpt != null && Devices != null && di < Devices.Count); di++)
                    {
                        var device = GetDevice(di);
                        // A device is read only when it is not paused and has its connection,
                        // protocol, signal and channel info.
                        if (device != null && device.Conn != null && device.QHWConn != null && device.S != null && device.channels_info != null && !device.IsPaused)
                        {
                            // A device may have up to four channel groups (cg, cg1, cg2, cg3).
                            // Each group is read repeatedly while the device reports more data;
                            // index counts the reads.
                            for (int channelgroup_index = 0; channelgroup_index < device.nb_cg; channelgroup_index++)
                            {
                                bool has_more_data = true;
                                var index = 0;
                                while (has_more_data == true)
                                {
                                    index++;
                                    has_more_data = false;
                                    // Any group index above 3 falls back to cg.
                                    var cg = device.cg;
                                    if (channelgroup_index == 0)
                                        cg = device.cg;
                                    if (channelgroup_index == 1)
                                        cg = device.cg1;
                                    if (channelgroup_index == 2)
                                        cg = device.cg2;
                                    if (channelgroup_index == 3)
                                        cg = device.cg3;
                                    if (!cg.IsPaused)
                                    {
                                        // The acknowledge flag comes from the group but is always
                                        // 0 when more than one device is collecting.
                                        byte force_response_off = cg.acknowledge_awaiting;
                                        if (Devices.Count > 1)
                                            force_response_off = 0;
                                        DTQHWProtocol.DTQHWProtocol_CollectDataTake dtr;
                                        // For streamed groups, the first read requests
                                        // nb_streamed_packages with the group delay, and later
                                        // reads use the read-only call with half that delay. A
                                        // single-package group that has had errors asks for 1
                                        // package with no delay.
                                        if (cg.nb_streamed_packages > 1)
                                        { 
                                            if (index <= 1)
                                                dtr = await device.QHWConn.cmCollectDataTake(device.deviceID, (byte)cg.channelgroup_id, (byte)cg.nb_streamed_packages, 0, (int)cg.delay, force_response_off);
                                            else
                                                dtr = await device.QHWConn.cmCollectDataTakeRead(device.deviceID, (byte)cg.channelgroup_id, (byte)cg.nb_streamed_packages, 0, (int)cg.delay / 2, force_response_off);
                                        }
                                        else
                                        {
                                            if (device.nb_errors == 0)
                                                dtr = await device.QHWConn.cmCollectDataTake(device.deviceID, (byte)cg.channelgroup_id, 0, 0, (int)cg.delay, force_response_off);
                                            else
                                                dtr = await device.QHWConn.cmCollectDataTake(device.deviceID, (byte)cg.channelgroup_id, 1, 0, 0, force_response_off);
                                        }
                                        res = dtr.status;
                                        long pck_id = dtr.pck_id;
                                        data = dtr.pck_data;
                                        // An empty reply with id 0 takes the group's last packet
                                        // number, so it counts as no progress.
                                        if (!(data?.Count > 0) && pck_id == 0 && cg.pk_number > 0) {
                                            pck_id = cg.pk_number;
                                        }

                                        // The listed codes are retried by skipping the packet.
                                        // Because has_more_data was already set false, continue
                                        // ends the reads for this group and moves on to the next
                                        // one. In mode 0, up to 40 consecutive hits are skipped;
                                        // in the other modes the limit is 22.
                                        if (StopIfSignalIsNotGood <= 0 && device.nb_errors < 40)
                                        {
                                            if (res == -201
                                                || res == -214
                                                || res == -6201
                                                || res == -6214
                                                || res == -205
                                                || res == -206)
                                            {
                                                device.nb_errors++;
                                                continue;
                                            }
                                        }
                                        if (device.nb_errors < 22)
                                        {
                                            if (res == -201
                                                || res == -214
                                                || res == -6201
                                                || res == -6214
                                                || res == -205
                                                || res == -206)
                                            {
                                                device.nb_errors++;
                                                continue;
                                            }
                                        }
                                        // Once the error count passes its threshold, or on any
                                        // other negative code, mode 1 aborts at once while status
                                        // is 1. In every other case the device is reconnected.
                                        if (res < 0)
                                        {
                                            if (StopIfSignalIsNotGood == 1 && status == 1)
                                            {
                                                Error = 107;
                                                Error1 = -res;
                                                processStatus = 4;
                                                OnFinishChanged(new EventArgs());
                                                await CloseConnections();
                                                Devices?.DisposeAndClear();
                                                Devices = null;
                                                return null;
                                            }
                                            res = await ReConnect(device);
                                            if (res <= 0)
                                            {
                                                // Setting the count to 14 leaves 8 more retries of
                                                // the transient codes, from 14 through 21, below the
                                                // 22 limit before the next reconnect.
                                                device.nb_errors = 14;
                                                if (StopIfSignalIsNotGood == 2)
                                                {
                                                    var FINISH = 0;

                                                    // For NeuroReaction in mode 2, a failed reconnect
                                                    // ends the reads normally, instead of with an error,
                                                    // once channel 0 extends past 360. For example,
                                                    // XStart 0 plus 92160 samples times XStep 1/256
                                                    // gives 360, which is not past it.
                                                    if (collectOpt.test == DTTestType.NeuroReaction && status == 1)
                                                    {
                                                        double x = 0;
                                                        if (device?.S?[0] != null)
                                                            x = (int)(device?.S?.GetChannel(0)?.XStart + device?.S?.GetChannel(0)?.SizeC * device?.S?.GetChannel(0)?.XStep);

                                                        if (x > 360)
                                                            FINISH = 1;
                                                    }

                                                    if (FINISH == 1)
                                                    {
                                                        // break leaves only the read loop of this channel
                                                        // group; the outer loops continue.
                                                        OnStopChanged(new EventArgs());
                                                        break;
                                                    }
                                                    Error = 107;
                                                    Error1 = -res;
                                                    processStatus = 4;
                                                    OnFinishChanged(new EventArgs());
                                                    await CloseConnections();
                                                    Devices?.DisposeAndClear();
                                                    Devices = null;
                                                    return null;
                                                }
                                            }
                                            else
                                                device.nb_errors = 0;
                                        }
                                        else
                                        {
                                            // A good read clears the error count. A packet id of
                                            // 0xFFFFFFFF raises OnStopChanged and ends the reads
                                            // for this group.
                                            device.nb_errors = 0;
                                            if (pck_id == 0xFFFFFFFF)
                                            {
                                                OnStopChanged(new EventArgs());
                                                break;
                                            }
                                            if (data != null && data.Count > 0)
                                            {
                                                // pk_number_first stays -1 until the first packet
                                                // with data arrives.
                                                if (cg.pk_number_first == -1)
                                                    cg.pk_number_first = pck_id;
                                                // Only channel group 0 moves the device's sample
                                                // position forward. The other groups decode at the
                                                // same position and then restore kksize, so all
                                                // groups share one timeline.
                                                long save_kksize = device.kksize;
                                                // When packets were skipped, kksize is advanced by
                                                // the missing records so later samples land at their
                                                // true positions; e.g. last id 10, new id 13, 8
                                                // records per package gives kksize += 16.
                                                if (CorrectIfMissedPckNumber && cg.pk_number > 0 && pck_id - cg.pk_number > 1)
                                                {
                                                    long mis = pck_id - cg.pk_number - 1;
                                                    device.kksize = device.kksize + mis * cg.records_per_package;
                                                }
                                                // DecodePackade writes the samples into device.S
                                                // starting at kksize and advances kksize through the
                                                // ref parameter.
                                                DecodePackade(data, device, device.S, ref device.kksize, (byte)channelgroup_index, cg, pck_id, force_response_off);
                                                if (channelgroup_index!=0 )
                                                    device.kksize = save_kksize;
                                                cg.pk_number = pck_id;
                                                // The raw packet bytes are forwarded to the
                                                // transmitter, when present, after decoding.
                                                if (device.qhwTransmitter != null)
                                                {
                                                    await device.qhwTransmitter.SendData(device.deviceID, pck_id, data, cg.channelgroup_id);
                                                }
                                            }
                                            if (data != null && data.Count > 0)
                                            {
                                                nb_new_packages_acquired++;
                                                // A non-acknowledged group is re-read while the
                                                // device reports more data, for at most 4 reads. A
                                                // streamed group is re-read up to
                                                // nb_streamed_packages times.
                                                if (force_response_off == 0 && data.Count > 0 && dtr.has_more_data && index <= 3)
                                                    has_more_data = true;
                                                if (cg.nb_streamed_packages > 1 && data.Count > 0 && dtr.has_more_data && index < cg.nb_streamed_packages)
                                                    has_more_data = true;
                                            }
                                        }
                                    }
                                }

                            }
                            #region qfilters
                            {
                                // Per-channel filter chains are applied only to the new samples
                                // from DataSize up to kksize, and only for the waveform categories
                                // listed below. Each filter reports how many samples its output
                                // lags. The largest lag moves the write position back, and it is
                                // clamped at 0; for example, at xp 5 with a lag of 8 the value is
                                // written to sample 0.
                                if (device.qfilters != null)
                                {
                                    for (int ch = 0; ch < device?.S?.Size; ch++)
                                    {
                                        if (device.qfilters[ch] != null && device.qfilters[ch].Count > 0)
                                        {
                                            var q_ch = device?.S?.GetChannel(ch);
                                            if (q_ch != null)
                                            {
                                                DTChCatType cat = q_ch.ch_cattype;
                                                switch (cat)
                                                {
                                                    case DTChCatType.ECG:
                                                    case DTChCatType.PL:
                                                    case DTChCatType.EEG:
                                                    case DTChCatType.EEGraw:
                                                    case DTChCatType.EMG:
                                                    case DTChCatType.EOG:
                                                    case DTChCatType.DopplerWave:
                                                        var qq = device.qfilters[ch];
                                                        int n_shift = 0;
                                                        double YY = 0;
                                                        int ne = qq.Count;
                                                        for (long xp = (long)device.DataSize; xp < device.kksize; xp++)
                                                        {
                                                            YY = q_ch[xp, 0, 0, 0];
                                                            n_shift = 0;
                                                            for (int ii = 0; ii < ne; ii++)
                                                            {
                                                                int apply_for = 0;
                                                                YY = qq[ii].Calculate(YY, xp, out apply_for);
                                                                if (apply_for > n_shift)
                                                                    n_shift = apply_for;
                                                            }

                                                            if (n_shift > xp)
                                                                n_shift = (int)xp;
                                                            q_ch[xp - n_shift, 0, 0, 0] = (YY);
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Multi-channel filters process the same new range. Its length is
                                // kksize - DataSize samples, starting at DataSize.
                                if (device.mfilters != null)
                                {
                                    for (int i = 0; i < device.mfilters.Count; i++)
                                    {
                                        if (device.mfilters[i] != null && device.mfilters[i] is DTQMFilter)
                                        {
                                            DTQMFilter f = (DTQMFilter)device.mfilters[i];
                                            f.CalculateN(f.default_input, (long)device.DataSize, (long)(device.kksize - device.DataSize), 0, f.default_output, 0, null);
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region Ecg Channels
                            // The per-index ECG step runs only when all three limb leads I, II and
                            // III exist.
                            if (device.channels_info.channel["ecg_I"] != null
                                && device.channels_info.channel["ecg_II"] != null
                                && device.channels_info.channel["ecg_III"] != null)
                            {
                                for (long ch = (int)device.DataSize; ch < device.kksize; ch++)
                                {
                                    DoCollectCyclePerIndex(device, device.S, device.kksize, ch);
                                }
                            }
                            #endregion


                            // Both cycle steps take DataSize as the start of the unprocessed
                            // range. DataSize must therefore be moved to kksize only after them,
                            // or the next pass would skip or repeat samples.
                            await DoCollectCycle(device, di, device.S, device.DataSize, device.kksize);
                            DoCollectCycle1(device, device.S, device.DataSize, device.kksize);

                            device.DataSize = device.kksize;
                        }
                    }
                    if (nb_new_packages_acquired == 0)
                    {
                        await DTHWConnect.ThreadSleepAsync(100);
                    }

                    // The collector's DataSize follows the primary device, and any change raises
                    // OnDataShortChanged.
                    if (Device != null)
                    {
                        if (((DTQHWDevice)Device).DataSize != DataSize)
                        {
                            DataSize = ((DTQHWDevice)Device).DataSize;
                            OnDataShortChanged(new EventArgs());
                        }

                        // d3 is the number of samples between data events. At 500 Hz it is 250, or
                        // 125 for NeuroFeedback, or 2500 while the app runs in the background.
                        // HW4, HW4T and HW10T override these with 333. A 32-channel session uses
                        // 0, which raises an event every pass, or 5 in the background.
                        if (rrr < DataSize)
                        {
                            int d3 = (int)(((DTQHWDevice)Device).cg.frequency / 2.0);
                            if (qhrvCollectOpt.test == DTTestType.NeuroFeedback)
                                d3 = d3 / 2;
                            
                            if (GetAppContext().BackgroundTaskStatus)
                                d3 = (int)(((DTQHWDevice)Device).cg.frequency * 5.0);

                            if (d3 < 1)
                                d3 = 1;
                            if (qhrvCollectOpt.DeviceType == DTHWType.HW4 || qhrvCollectOpt.DeviceType == DTHWType.HW4T || qhrvCollectOpt.DeviceType == DTHWType.HW10T)
                                d3 = (int)(((DTQHWDevice)Device).cg.frequency * 2.0 / 3.0);
                            if (qhrvCollectOpt.channels == 32)
                            {
                                d3 = 0;
                                if (GetAppContext().BackgroundTaskStatus)
                                    d3 = 5;
                            }

                            rrr = (int)(DataSize + d3);

                            // The event is skipped if the collection was stopped or failed during
                            // this pass.
                            if (processStatus == 1 || processStatus == 2)
                            {
                                OnDataChanged(new EventArgs());
                            }
                        }
                    }
                }
                else
                {
                    await DTHWConnect.ThreadSleepAsync(200);

                }
            }

            #region Disconnect
            // Each device is sent stop mode 2 after a normal end (processStatus 0) and mode 3
            // otherwise, and is then marked disconnected.
            if (Devices != null)
            {
                for (int di = 0; di < Devices.Count; di++)
                {
                    var device = GetDevice(di);
                    if (device != null && device.QHWConn != null)
                    {
                        if (processStatus == 0)
                            res = await device.QHWConn.cmCollect(device.deviceID, (byte)2, (byte)0);
                        else
                            res = await device.QHWConn.cmCollect(device.deviceID, (byte)3, (byte)0);
                        device.ConnectionStatus = DTHWConnectionStatus.Disconnected;
                    }
                }
            }
            #endregion
            // The result is finalised only when the run ended with processStatus 0 after status
            // reached 1. Filter flushing here covers devices from index 1 onward and writes their
            // remaining output at DataSize.
            if (Devices != null && processStatus == 0 && status == 1)
            {
                for (int i = 1; i < Devices.Count; i++)
                {
                    var device = GetDevice(i);
                    if (device?.S != null)
                    {
                        #region qfilters
                        if (device.qfilters != null)
                        {
                            for (int ch = 0; ch < device?.S?.Size; ch++)
                            {
                                if (device.qfilters[ch] != null && device.qfilters[ch].Count > 0)
                                {
                                    var q_ch = device?.S?.GetChannel(ch);
                                    if (q_ch != null)
                                    {
                                        var qq = device.qfilters[ch];
                                        int ne = qq.Count;
                                        for (int ii = 0; ii < ne; ii++)
                                        {
                                            qq[ii].Flush((long)device.DataSize, 0, q_ch, 0);
                                        }
                                    }
                                }
                            }
                        }
                        if (device.mfilters != null)
                        {
                            for (int ii = 0; ii < device.mfilters.Count; ii++)
                            {
                                if (device.mfilters[ii] != null && device.mfilters[ii] is DTQMFilter)
                                {
                                    DTQMFilter f = (DTQMFilter)device.mfilters[ii];
                                    f.FlushN(f.default_output, (long)device.DataSize, 0, 0);
                                }
                            }
                        }
                        #endregion
                    }

                }

                // Unless multi-device mode is 1, the channels and events of devices 1 and later
                // are appended to device 0. Their own signal, signals and events are then cleared,
                // so device 0 holds the merged recording.
                if (collectOpt.IsMultiDeviceMode != 1)
                {
                    for (int i = 1; i < Devices.Count; i++)
                    {
                        var device = GetDevice(i);
                        var device_f = GetDevice(0);
                        if (device_f?.S != null)
                        {
                            if (device?.S != null && device != null)
                            {
                                if (device.S?.Channels?.Count > 0)
                                {
                                    for (int ii = 0; ii < device.S?.Channels?.Count; ii++)
                                        device_f.S.AddChannel(device.S.Channels[ii], false);
                                    for (int ii = 0; ii < device.Events?.Count; ii++)
                                    {
                                        if (device_f.Events == null)
                                            device_f.Events = new DSArrayListEvent();
                                        device_f.Events.Add(device.Events[ii]);
                                    }

                                    device.S = null;
                                    device.Signals = null;
                                    device.Events = null;
                                }
                            }
                        }
                    }
                }

                // ProcessSignal results replace the raw data. More than one signal goes to
                // Signals; exactly one replaces S. With no signals, Signals is left null and S is
                // kept.
                for (int i = 0; i < Devices.Count; i++)
                {
                    var device = GetDevice(i);
                    if (device?.S != null)
                    {
                        var measurement = ProcessSignal(device, device.S, collectOpt);
                        if (measurement != null)
                        {
                            device.Signals = null;
                            if (measurement.signals != null && measurement.signals.Count > 1)
                                device.Signals = measurement.signals;
                            else if (measurement.signals != null && measurement.signals.Count > 0)
                                device.S = measurement.signals[0];
                        }
                    }
                }

                // The finish event is raised before the 200 ms wait and the closing of
                // connections. The returned Devices are not disposed.
                OnFinishChanged(new EventArgs());

                await DTHWConnect.ThreadSleepAsync(200);

                await CloseConnections();
                return Devices;
            }
            else
            {
                // Every other way of leaving the loop raises the finish event, then disposes all
                // devices and returns null.
                OnFinishChanged(new EventArgs());

                await DTHWConnect.ThreadSleepAsync(200);

                await CloseConnections();
                Devices?.DisposeAndClear();
                return null;
            }
        }
    }
}

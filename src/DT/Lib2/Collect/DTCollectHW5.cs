/*
 * Runs one acquisition session with a device over DTHW5Protocol and unpacks the streamed samples
 * into channels of a DTSignal. DoCollect opens the link and tests it, settles the sample format
 * and reads three hardware info strings. It then sends a file-property block, starts collection
 * and loops, reading packets into the signal. SetSFC builds the signal layout from the channel
 * code in the options, and DoCollect calls it again when status changes to COLLECT. DataSize,
 * Device, collectOpt, processStatus and status are shared with the base class and steer the loop;
 * SetRecordDataInfo writes patient details back to the device afterwards.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Most failure paths in DoCollect do the same things: store Error and Error1, set
    /// processStatus to ERROR, raise the finish event, clear Devices and return null.
    /// </summary>
    public class DTCollectHW5 : DTCollectBase2
    {
        /// <summary>
        /// Refers to the events channel that SetSFC adds for vital-sign and physical-activity
        /// tests. DoCollect fills events channels with 0 through the signal's channel list, not
        /// through this field.
        /// </summary>
        DTChannel channel_event = null;
        /// <summary>
        /// When collectOpt.chSPO2 is 2, DoCollect writes a reading into this channel about every
        /// ten seconds of samples. This channel is read from sensor 1 and the next field from
        /// sensor 2.
        /// </summary>
        DTChannel channel_SpO2 = null;
        DTChannel channel_SpO2_2 = null;

        public DTCollectHW5(GALRALIX.Lib.Ctrl.IDSContext c) : base(c)
        {
            DataTransferType = 0;
        }

        public DTCollectHW5(GALRALIX.Lib.Ctrl.IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base(c, conn1, co)
        {
            DataTransferType = 0;
        }

        /// <summary>
        /// Drops the channel references before the base class disposes the rest of the session
        /// state.
        /// </summary>
        public override void Dispose()
        {
            channel_event = null;
            channel_SpO2 = null;
            channel_SpO2_2 = null;

            base.Dispose();
        }

        /// <summary>
        /// Builds a fresh DTSignal for one session. Patient and measurement info are copied or
        /// created empty, then device identity, test codes, the current time and selected param
        /// strings are stamped on. DataSize is reset to 0 and channels are laid out by code c: 4
        /// gives ECG plus one PL channel, 6 gives ECG plus two PL channels, and 32 gives one RR
        /// interval channel at 1 Hz. Any other code gives one ECG channel, which becomes PL when c
        /// is 2.
        /// </summary>
        public DTSignal SetSFC(int s, double f, int c, DSDataType data_type, DTTestType test, int test1, int test2, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            DTSignal sig = null;
            if (sig == null) sig = new DTSignal();
            if (patientinfo != null) sig.patientinfo = patientinfo;

            if (patientinfo != null) sig.patientinfo = patientinfo;
            // Makes sure patientinfo, measurementinfo and signalinfo exist, so the assignments
            // below never dereference null.
            if (sig.patientinfo == null) sig.patientinfo = new DTPatientInfo();

            if (measurementinfo != null) sig.measurementinfo = measurementinfo;
            if (sig.measurementinfo == null) sig.measurementinfo = new DTMeasurementInfo();
            if (sig.signalinfo == null) sig.signalinfo = new DTSignalInfo();

            // hw_sn stays empty when there are no options. With options, the cast requires a
            // DTDOCollectOptQHW, and the serial is the string that DoCollect built from hardware
            // info 3.
            sig.measurementinfo.hw_sn = "";
            if (collectOpt != null) {
                sig.measurementinfo.hw = collectOpt.DeviceType;
                sig.measurementinfo.hw1 = collectOpt.DeviceType1;
                sig.measurementinfo.hw_sn = ((DTDOCollectOptQHW)collectOpt).hwSN;
            }
            // The test codes are stored both on the measurement info and on the signal itself.
            sig.measurementinfo.IsNew = true;
            sig.measurementinfo.test = test;
            sig.measurementinfo.test1 = test1;
            sig.measurementinfo.test2 = test2;
            sig.test = test;
            sig.test1 = test1;
            sig.test2 = test2;

            // Signal and measurement share this one timestamp. DoCollect later sends its year,
            // month, day, hour and minute to the device.
            sig.signalinfo.date = (DSDateTime)DateTime.Now;
            sig.signalinfo.datetime_mode = 1;
            sig.measurementinfo.date = sig.signalinfo.date;
            sig.measurementinfo.datetime_mode = 1;
            
            // Each param key is copied only when its string form is non-empty, so a missing or
            // empty key keeps the value that came in with measurementinfo.
            if (param != null) {
                if ((param["patientcondition"]?.ToString() ?? "") != "") sig.measurementinfo.patientcondition = param["patientcondition"]?.ToString() ?? "";
                if ((param["patientcondition1"]?.ToString() ?? "") != "") sig.measurementinfo.patientcondition1 = param["patientcondition1"]?.ToString() ?? "";
                if ((param["whenisdone"]?.ToString() ?? "") != "") sig.measurementinfo.whenisdone= param["whenisdone"]?.ToString() ?? "";
                if ((param["medicaments"]?.ToString() ?? "") != "") sig.measurementinfo.medicaments = param["medicaments"]?.ToString() ?? "";
                if ((param["symptoms"]?.ToString() ?? "") != "") sig.measurementinfo.symptoms = param["symptoms"]?.ToString() ?? "";
                if ((param["collectoptions"]?.ToString() ?? "") != "") sig.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? "";
                if ((param["testprocedure"]?.ToString() ?? "") != "") sig.measurementinfo.testprocedure = param["testprocedure"]?.ToString() ?? "";
            }
            
            // Resetting DataSize makes the rebuilt signal start at sample 0. DoCollect derives its
            // notification threshold rrr from this value after each rebuild.
            DataSize = 0;

            // Buffers are preallocated for 30 seconds at rate f; for example, f = 250 gives 7500
            // samples per channel. The channels then grow one frame at a time through SetSizeC in
            // DoCollect.
            if (c == 4) // HW6
            {
                sig.InitChannels(2);
                sig.GetChannel(0).initDataWithBuffer(f * 30, 0);
                sig.GetChannel(1).initDataWithBuffer(f * 30, 0);
                sig.GetChannel(0).StartDate = sig.measurementinfo.date;
                sig.GetChannel(0).datetime_mode = sig.measurementinfo.datetime_mode;
                sig.GetChannel(1).StartDate = sig.measurementinfo.date;
                sig.GetChannel(1).datetime_mode = sig.measurementinfo.datetime_mode;

            }
            else if (c == 6) // HW6
            {
                sig.InitChannels(3);
                sig.GetChannel(0).initDataWithBuffer(f * 30, 0);
                sig.GetChannel(1).initDataWithBuffer(f * 30, 0);
                sig.GetChannel(2).initDataWithBuffer(f * 30, 0);
                sig.GetChannel(0).StartDate = sig.measurementinfo.date;
                sig.GetChannel(0).datetime_mode = sig.measurementinfo.datetime_mode;
                sig.GetChannel(1).StartDate = sig.measurementinfo.date;
                sig.GetChannel(1).datetime_mode = sig.measurementinfo.datetime_mode;
                sig.GetChannel(2).StartDate = sig.measurementinfo.date;
                sig.GetChannel(2).datetime_mode = sig.measurementinfo.datetime_mode;
            }
            else
            {
                sig.InitChannels(1);
                sig.GetChannel(0).initDataWithBuffer(f * 30, 0);
                sig.GetChannel(0).StartDate = sig.measurementinfo.date;
                sig.GetChannel(0).datetime_mode = sig.measurementinfo.datetime_mode;
            }

            // RR mode forces f to 1 and the type to UInt16 and swaps channel 0's storage for
            // 32-bit integer data sized 300. Each entry is one interval in milliseconds, shown
            // within Min 0 and Max 5000, with XStep 1 per entry.
            if (c == 32) // HW10
            {
                f = 1;
                data_type = DSDataType.UInt16;

                sig.GetChannel(0).data = new DTChannelData1DInt32();
                sig.GetChannel(0).initDataWithBuffer(f * 60 * 5, 0);

                sig.GetChannel(0).frequency = f;
                sig.GetChannel(0).XStart = 0;
                sig.GetChannel(0).VStart = 0;
                sig.GetChannel(0).ch_cattype = DTChCatType.RR;
                sig.GetChannel(0).VStep = 1;
                sig.GetChannel(0).XStep = 1;
                sig.GetChannel(0).Min = 0;
                sig.GetChannel(0).Max = 5000;
                sig.GetChannel(0).XLabel = "nb";
                sig.GetChannel(0).VLabel = "ms";
                sig.GetChannel(0).DataType = data_type;
            }
            else
            {
                // ECG scaling depends on the sample width. UInt12 and UInt10 channels are stored
                // with type UInt16, while UInt16 and every other width keep the type passed in.
                sig.GetChannel(0).frequency = f;
                sig.GetChannel(0).XStart = 0;
                sig.GetChannel(0).VStart = -5;
                sig.GetChannel(0).ch_cattype = DTChCatType.ECG;
                // ch_type1 comes from the options' ecg_type; this cast also requires collectOpt to
                // be a DTDOCollectOptQHW.
                sig.GetChannel(0).ch_type1 = ((DTDOCollectOptQHW)collectOpt).ecg_type;
                if (data_type == DSDataType.UInt16) {
                    sig.GetChannel(0).VStep = 0.00015625;
                    sig.GetChannel(0).Min = -5;
                    sig.GetChannel(0).Max = 5;
                    sig.GetChannel(0).DataType = data_type;
                    }
                else if (data_type == DSDataType.UInt12) {
                    sig.GetChannel(0).VStep = 0.0025;
                    sig.GetChannel(0).Min = -5;
                    sig.GetChannel(0).Max = 5;
                    sig.GetChannel(0).DataType = DSDataType.UInt16;
                }
                else if (data_type == DSDataType.UInt10) {
                    sig.GetChannel(0).VStep = 0.01;
                    sig.GetChannel(0).Min = -5;
                    sig.GetChannel(0).Max = 5;
                    sig.GetChannel(0).DataType = DSDataType.UInt16;
                }
                else {
                    sig.GetChannel(0).VStep = 0.04;
                    sig.GetChannel(0).Min = -5;
                    sig.GetChannel(0).Max = 5;
                    sig.GetChannel(0).DataType = data_type;
                }
                sig.GetChannel(0).XLabel = "s";
                sig.GetChannel(0).VLabel = "mv";

                // PL scaling uses VStep equal to 1024 divided by the raw range, so the raw range
                // times VStep equals the Max of 1024 for each width. For example, 4096 times 0.25
                // gives 1024 for UInt12.
                if (c == 2) // HW2
                {
                    sig.GetChannel(0).ch_cattype = DTChCatType.PL;
                    sig.GetChannel(0).ch_type1 = 1;
                    sig.GetChannel(0).XLabel = "s";
                    sig.GetChannel(0).VLabel = "";
                    if (data_type == DSDataType.UInt16) {
                        sig.GetChannel(0).VStep = 1024.0 / 65536.0;
                        sig.GetChannel(0).Min = 0;
                        sig.GetChannel(0).Max = 1024;
                        sig.GetChannel(0).DataType = data_type;
                    }
                    else if (data_type == DSDataType.UInt12) {
                        sig.GetChannel(0).VStep = 1024.0 / 4096.0;
                        sig.GetChannel(0).Min = 0;
                        sig.GetChannel(0).Max = 1024;
                        sig.GetChannel(0).DataType = DSDataType.UInt16;
                    }
                    else if (data_type == DSDataType.UInt10) {
                        sig.GetChannel(0).VStep = 1024.0 / 1024.0;
                        sig.GetChannel(0).Min = 0;
                        sig.GetChannel(0).Max = 1024;
                        sig.GetChannel(0).DataType = DSDataType.UInt16;
                    }
                    else {
                        sig.GetChannel(0).VStep = 1024.0 / 256.0;
                        sig.GetChannel(0).Min = 0;
                        sig.GetChannel(0).Max = 1024;
                        sig.GetChannel(0).DataType = data_type;
                    }
                    sig.GetChannel(0).VStart = 0;
                }
                // The time step is the sample period; for example, a rate of 250 gives 0.004 s per
                // sample.
                sig.GetChannel(0).XStep = 1.0 / sig.GetChannel(0).frequency;
            }

            // The second channel is a PL channel sharing channel 0's rate and time axis, with the
            // same width-dependent scaling as the c == 2 case. ch_type1 is 1 here and 2 on the
            // third channel.
            if (c==4 || c==6) // HW6
            {
                sig.GetChannel(1).frequency = sig.GetChannel(0).frequency;
                sig.GetChannel(1).XStart = 0;
                sig.GetChannel(1).ch_cattype = DTChCatType.PL;
                sig.GetChannel(1).ch_type1 = 1;
                if (data_type == DSDataType.UInt16) {
                    sig.GetChannel(1).VStep = 1024.0 / 65536.0;
                    sig.GetChannel(1).Min = 0;
                    sig.GetChannel(1).Max = 1024;
                    sig.GetChannel(1).DataType = data_type;
                    }
                else if (data_type == DSDataType.UInt12) {
                    sig.GetChannel(1).VStep = 1024.0 / 4096.0;
                    sig.GetChannel(1).Min = 0;
                    sig.GetChannel(1).Max = 1024;
                    sig.GetChannel(1).DataType = DSDataType.UInt16;
                }
                else if (data_type == DSDataType.UInt10) {
                    sig.GetChannel(1).VStep = 1024.0 / 1024.0;
                    sig.GetChannel(1).Min = 0;
                    sig.GetChannel(1).Max = 1024;
                    sig.GetChannel(1).DataType = DSDataType.UInt16;
                }
                else {
                    sig.GetChannel(1).VStep = 1024.0 / 256.0;
                    sig.GetChannel(1).Min = 0;
                    sig.GetChannel(1).Max = 1024;
                    sig.GetChannel(1).DataType = data_type;
                }
                sig.GetChannel(1).VStart = 0;
                sig.GetChannel(1).XStep = 1.0 / sig.GetChannel(0).frequency;
                sig.GetChannel(1).XLabel = "s";
                sig.GetChannel(1).VLabel = "";
            }

            if (c==6) // HW6
            {
                sig.GetChannel(2).frequency = sig.GetChannel(0).frequency;
                sig.GetChannel(2).XStart = 0;
                sig.GetChannel(2).ch_cattype = DTChCatType.PL;
                sig.GetChannel(2).ch_type1 = 2;
                if (data_type == DSDataType.UInt16) {
                    sig.GetChannel(2).VStep = 1024.0 / 65536.0;
                    sig.GetChannel(2).Min = 0;
                    sig.GetChannel(2).Max = 1024;
                    sig.GetChannel(2).DataType = data_type;
                    }
                else if (data_type == DSDataType.UInt12) {
                    sig.GetChannel(2).VStep = 1024.0 / 4096.0;
                    sig.GetChannel(2).Min = 0;
                    sig.GetChannel(2).Max = 1024;
                    sig.GetChannel(2).DataType = DSDataType.UInt16;
                }
                else if (data_type == DSDataType.UInt10) {
                    sig.GetChannel(2).VStep = 1024.0 / 1024.0;
                    sig.GetChannel(2).Min = 0;
                    sig.GetChannel(2).Max = 1024;
                    sig.GetChannel(2).DataType = DSDataType.UInt16;
                }
                else {
                    sig.GetChannel(2).VStep = 1024.0 / 256.0;
                    sig.GetChannel(2).Min = 0;
                    sig.GetChannel(2).Max = 1024;
                    sig.GetChannel(2).DataType = data_type;
                }
                sig.GetChannel(2).VStart = 0;
                sig.GetChannel(2).XStep = 1.0 / sig.GetChannel(0).frequency;
                sig.GetChannel(2).XLabel = "s";
                sig.GetChannel(2).VLabel = "";
            }

            // The events channel holds one byte per frame, buffered for five minutes at f (f * 60
            // * 5, e.g. 75000 at 250 Hz). It copies channel 0's rate and time axis, so event marks
            // line up with the samples.
            if (test == DTTestType.VitalSign || test == DTTestType.PhysicalActivity) // VitalSign or PhysicalActivity
            {
                DTChannel cev = new DTChannel();

                cev.data = new DTChannelData1DByte();
                cev.initDataWithBuffer(f * 60 * 5, 0);
                cev.frequency = sig.GetChannel(0).frequency;
                cev.XStart = sig.GetChannel(0).XStart;
                cev.XStep = sig.GetChannel(0).XStep;
                cev.XLabel = sig.GetChannel(0).XLabel;

                cev.ch_cattype = DTChCatType.Events;
                cev.ch_type1 = 1;
                cev.DataType = DSDataType.Byte;
                cev.VStart = 0;
                cev.VStep = 1;
                cev.VLabel = "";
                cev.Min = 0;
                cev.Max = 255;
                cev.view_type = 3;
                
                sig.AddChannel(cev, false);
                channel_event = cev;
            }

            return sig;
        }


        /// <summary>
        /// Returns the device list only when the loop ends with processStatus OK while status is
        /// COLLECT. Every other exit raises the finish event and returns null.
        /// </summary>
        public override async Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            Double vvum = 0;

            int res = 0;
            // Bluetooth RF links are opened here with one retry. A second failure stores error
            // 103, with the negated result as a positive reason code in Error1.
            if (conn is DTHWBluetoothRFConnect) {
                IDTHWDevice connDevice = conn.GetDefaultDevice();
                res = await ((DTHWBluetoothRFConnect)conn).OpenDevice(connDevice);
                if (res < 0) {
                    res = await ((DTHWBluetoothRFConnect)conn).OpenDevice(connDevice);
                    if (res < 0) {
                        Error = 103;
                        Error1 = -res;

                        processStatus = DataCollectStatus.ERROR;
                        OnFinishChanged(EventArgs.Empty);
                        Devices = null;
                        return null;
                    }
                }
            }

            DTHW5Protocol hw5Conn = new DTHW5Protocol(conn);
            DTPatientInfo patientinfo = null;
            DTMeasurementInfo measurementinfo = null;

            try
            {
                await DSAsyncHelper.SleepAsync(1000);

                OnStartChanged(EventArgs.Empty);

                // A negative link test result, missing options or a missing connection all end the
                // session with error 104.
                res = await hw5Conn.cmTestCommunication();

                if (collectOpt == null || conn == null || res < 0) {
                    Error = 104;
                    Error1 = -res;

                    processStatus = DataCollectStatus.ERROR;
                    OnFinishChanged(EventArgs.Empty);
                    Devices = null;
                    return null;
                }

                // For these long-running test types, StopIfSignalIsNotGood is set to 0. A failed
                // read in the loop then leads to a reconnect instead of an abort.
                if (collectOpt.test == DTTestType.PhysicalActivity ||
                    collectOpt.test == DTTestType.VitalSign ||
                    collectOpt.test == DTTestType.RemoteSessionTest) StopIfSignalIsNotGood = 0;

                byte[] da = new byte[16];
                // Settles the sample format. An unset type becomes Byte. A UInt10 request stays
                // UInt10 only for HW6C, HW6D, HW6E and HW10 options and becomes UInt16 for the
                // rest, falling back to Byte when hardware info 1 cannot be read. Any other
                // request becomes Byte, so afterwards the type is UInt10, UInt16 or Byte.
                if ((int)((DTDOCollectOptQHW)collectOpt).DataType == 0) ((DTDOCollectOptQHW)collectOpt).DataType = DSDataType.Byte;

                res = await hw5Conn.cmGetHWInfo(1, da);
                if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt10) {
                    if (!(collectOpt is DTDOCollectOptHW6C) && !(collectOpt is DTDOCollectOptHW6D) && !(collectOpt is DTDOCollectOptHW6E) && !(collectOpt is DTDOCollectOptHW10))
                        ((DTDOCollectOptQHW)collectOpt).DataType = DSDataType.UInt16;
                    if (res < 0) ((DTDOCollectOptQHW)collectOpt).DataType = DSDataType.Byte;
                }
                else
                    ((DTDOCollectOptQHW)collectOpt).DataType = DSDataType.Byte;

                // Info items 1, 2 and 3 fill hwSW, hwHW and hwSN, and each is kept only when the
                // read returns a positive result. Each string joins the decimal text of the bytes
                // up to the first zero byte, so bytes 1, 12, 0 give "112".
                res = await hw5Conn.cmGetHWInfo(1, da);
                if (res > 0)
                {
                    string s = "";
                    for (int i = 0; i < 16; i++)
                    {
                        if (da[i] <= 0) break;
                        s += da[i].ToString();
                    }
                    ((DTDOCollectOptQHW)collectOpt).hwSW = s;
                }

                res = await hw5Conn.cmGetHWInfo(2, da);
                if (res > 0)
                {
                    string s = "";
                    for (int i = 0; i < 16; i++)
                    {
                        if (da[i] <= 0) break;
                        s += da[i].ToString();
                    }
                    ((DTDOCollectOptQHW)collectOpt).hwHW = s;
                }

                res = await hw5Conn.cmGetHWInfo(3, da); // get Serial Nb
                if (res > 0)
                {
                    string s = "";
                    for (int i = 0; i < 16; i++)
                    {
                        if (da[i] <= 0) break;
                        s += da[i].ToString();
                    }
                    ((DTDOCollectOptQHW)collectOpt).hwSN = s;
                }

                // Patient and measurement info objects are taken from param only when they have
                // the expected type; otherwise SetSFC creates empty ones.
                if (collectOpt != null && collectOpt.param != null)
                {
                    if (collectOpt.param["patientinfo"] != null && collectOpt.param["patientinfo"] is DTPatientInfo)
                        patientinfo = (DTPatientInfo)collectOpt.param["patientinfo"];
                    if (collectOpt.param["measurementinfo"] != null && collectOpt.param["measurementinfo"] is DTMeasurementInfo)
                        measurementinfo = (DTMeasurementInfo)collectOpt.param["measurementinfo"];
                }


                // Builds the first signal, with status NONE, from the channel code in
                // options.channels. The loop replaces this signal with a fresh one when status
                // turns to COLLECT.
                SetDevice(new DTHWCollectDevice(SetSFC(0, ((DTDOCollectOptQHW)collectOpt).frequency, ((DTDOCollectOptQHW)collectOpt).channels,
                    ((DTDOCollectOptQHW)collectOpt).DataType, collectOpt.test, collectOpt.test1, collectOpt.test2, collectOpt.param, patientinfo, measurementinfo)));

                Status = (int)DTHWCollectDeviceStatus.NONE;
            }
            catch (Exception ex)            
            {
                // Both setup exception handlers report under the same tag; Error1 of -1 or -2
                // tells them apart.
                DTUtilsStatic.SendExceptionError("DTCollectHW5.DoCollect():1", "", ex, 1);
                Error = 102;
                Error1 = -1;

                processStatus = DataCollectStatus.ERROR;
                OnFinishChanged(EventArgs.Empty);
                Devices = null;
                return null;
            }
            
            // set file props
            int lBuf = 1;
            // PowerFilter 2 is handled as 1. Filter 1 keeps a ring of lBuf = f * 3 / 60
            // interpolated points per channel, so f = 500 gives 25 and f = 250 gives 12 after
            // truncation. Filter 3 keeps lBuf = f / 50 raw samples, so f = 500 gives 10. With
            // filter 0, lBuf stays 1.
            int PowerFilter = ((DTDOCollectOptQHW)collectOpt).PowerFilter;

            if (PowerFilter == 2) PowerFilter = 1;

            if (PowerFilter == 1) lBuf = (int)(Device.S.GetChannel(0).frequency * 3 / 60);
            if (PowerFilter == 3) lBuf = (int)(Device.S.GetChannel(0).frequency * 1 / 50);

            // iBuf holds each channel's write position and fBuf its ring, both sized by the
            // channel count of the signal built above.
            int[] iBuf = new int[Device.S.Size];
            Double[,] fBuf = new Double[Device.S.Size, lBuf];
            try
            {
                // File-property block 254/1 holds the measurement time in bytes 3 to 7 (year minus
                // 1900, then month, day, hour and minute). Byte 11 is a rate code, 12 the test, 13
                // a channel layout code and 14 a combined filter and width code; all other bytes
                // stay 0.
                byte[] da = new byte[16];
                da[1] = (byte)(0);
                da[2] = (byte)(0);
                da[3] = (byte)(Device.S.measurementinfo.date.Year - 1900);
                da[4] = (byte)(Device.S.measurementinfo.date.Month);
                da[5] = (byte)(Device.S.measurementinfo.date.Day);
                da[6] = (byte)(Device.S.measurementinfo.date.Hour);
                da[7] = (byte)(Device.S.measurementinfo.date.Minute);
                da[8] = (byte)(0);
                da[9] = (byte)(0);
                da[10] = (byte)(0);
                // Rate code: up to 100 gives 0, up to 200 gives 1, up to 400 gives 2 and up to 800
                // gives 3. For example, a rate of 250 sends 2.
                if(((DTDOCollectOptQHW)collectOpt).frequency <= 100) da[11] = (byte)(0);
                else if (((DTDOCollectOptQHW)collectOpt).frequency <= 200) da[11] = (byte)(1);
                else if (((DTDOCollectOptQHW)collectOpt).frequency <= 400) da[11] = (byte)(2);
                else if (((DTDOCollectOptQHW)collectOpt).frequency <= 800) da[11] = (byte)(3);
                else da[11] = (byte)(1);
                da[12] = (byte)(collectOpt.test);
                // Channel code: 1 becomes 0, 4 becomes 1, 2 stays 2, 32 becomes 3 and 6 becomes 4.
                // Any other count is sent as its own byte value.
                da[13] = (byte)(((DTDOCollectOptQHW)collectOpt).channels);
                if ((byte)(((DTDOCollectOptQHW)collectOpt).channels) == 1) da[13] = (byte)(0);
                if ((byte)(((DTDOCollectOptQHW)collectOpt).channels) == 4) da[13] = (byte)(1);
                if ((byte)(((DTDOCollectOptQHW)collectOpt).channels) == 2) da[13] = (byte)(2);
                if ((byte)(((DTDOCollectOptQHW)collectOpt).channels) == 32) da[13] = (byte)(3); // HW10
                if ((byte)(((DTDOCollectOptQHW)collectOpt).channels) == 6) da[13] = (byte)(4);

                // Width code without filtering: UInt16 sends 3, UInt10 sends 1 and Byte sends 0.
                // Filters 1 and 3 reach the final branch, which adds 4 to each code, giving 7, 5
                // and 4.
                if (PowerFilter == 0) {
                    if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt16) da[14] = (byte)3;
                    else if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt12) da[14] = (byte)2;
                    else if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt10) da[14] = (byte)1;
                    else da[14] = (byte)0;
                }
                else if (PowerFilter == 2) {
                    if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt16) da[14] = (byte)11;
                    else if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt12) da[14] = (byte)10;
                    else if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt10) da[14] = (byte)9;
                    else da[14] = (byte)8;
                }
                else {
                    if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt16) da[14] = (byte)7;
                    else if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt12) da[14] = (byte)6;
                    else if (((DTDOCollectOptQHW)collectOpt).DataType == DSDataType.UInt10) da[14] = (byte)5;
                    else da[14] = (byte)4;
                }

                // A failed property write ends with error 105, and a failed start command with
                // error 106.
                res = await hw5Conn.cmSetFileProperty(254, 1, da);
                if (res < 0)
                {
                    Error = 105;
                    Error1 = -res;

                    processStatus = DataCollectStatus.ERROR;
                    OnFinishChanged(EventArgs.Empty);
                    Devices = null;
                    return null;
                }


                // start measurement
                res = await hw5Conn.cmCollect(0); 
                if (res < 0)
                {
                    Error = 106;
                    Error1 = -res;

                    processStatus = DataCollectStatus.ERROR;
                    OnFinishChanged(EventArgs.Empty);
                    Devices = null;
                    return null;
                }
            }
            catch (Exception ex)
            {
                DTUtilsStatic.SendExceptionError("DTCollectHW5.DoCollect():1", "", ex, 1);
                Error = 102;
                Error1 = -2;

                processStatus = DataCollectStatus.ERROR;
                OnFinishChanged(EventArgs.Empty);
                Devices = null;
                return null;
            }

            // Waits two and a half seconds after the start command before the first packet read.
            await DSAsyncHelper.SleepAsync(2500);

            // Loop state: data receives one packet and errcnt counts consecutive failed reads. pk
            // is passed into and returned by each read, and 0xffff ends the session. kksize counts
            // stored frames and rrr is the size past which the next data event fires. rrr_spo2 is
            // the size past which SpO2 is next polled, starting ten seconds of samples ahead.
            byte[] data = new byte[256];
            int errcnt = 0;
            int rrr = 0;
            UInt32 pk = 0;
            int kksize = 0;
            int rrr_spo2 = (int)(Device.S.GetChannel(0).frequency * 10);
            // Records the current status so the rebuild block below runs only on a later change to
            // COLLECT.
            int prevStatus = status;

            while (processStatus == DataCollectStatus.INIT || processStatus == DataCollectStatus.COLLECT)
            {
                // Any missing piece ends the loop with error 111, and the cleanup after the loop
                // then sends the abort command.
                if (hw5Conn == null || collectOpt == null ||  Devices == null || Device == null || Device.S == null) {
                    processStatus = DataCollectStatus.ERROR;
                    Error = 111;
                    Error1 = -res;
                    break;
                }
                // When status changes to COLLECT, HW5 and HW6A devices get the restart command,
                // the signal is rebuilt and the counters are reset. Because SetSFC sets DataSize
                // to 0, rrr becomes -1, which forces a data event on the first stored frame.
                if (prevStatus != status && status == (int)DTHWCollectDeviceStatus.COLLECT)
                {
                    if (collectOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW5 || collectOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6A) {
                        // re-start measurement
                        res = await hw5Conn.cmCollect(1);
                        if (res < 0)
                        {
                            Error = 108;
                            Error1 = -res;

                            processStatus = DataCollectStatus.ERROR;
                            OnFinishChanged(EventArgs.Empty);
                            Devices = null;
                            return null;
                        }
                    }

                    errcnt = 0;
                    pk = 0;
                    SetDevice(new DTHWCollectDevice(SetSFC(0, ((DTDOCollectOptQHW)collectOpt).frequency, ((DTDOCollectOptQHW)collectOpt).channels, 
                        ((DTDOCollectOptQHW)collectOpt).DataType, collectOpt.test, collectOpt.test1, collectOpt.test2, collectOpt.param, patientinfo, measurementinfo)));
                    Status = (int)DTHWCollectDeviceStatus.COLLECT;
                    kksize = 0;
                    rrr = (int)DataSize - 1;
                    rrr_spo2 = rrr + (int)(Device.S.GetChannel(0).frequency * 10);
                    prevStatus = Status;
                }

                if (processStatus == DataCollectStatus.COLLECT)
                {
                    // The first read after a success passes mode 0 and a read after a failure
                    // passes mode 1; the 32-channel RR mode uses cmDataTake1.
                    if (errcnt == 0) {
                        if (((DTDOCollectOptQHW)collectOpt).channels == 32) // HW10
                            (res, pk) = await hw5Conn.cmDataTake1(0, data, pk);
                        else
                            (res, pk) = await hw5Conn.cmDataTake(0, data, pk);
                    }
                    else {
                        if (((DTDOCollectOptQHW)collectOpt).channels == 32) // HW10
                            (res, pk) = await hw5Conn.cmDataTake1(1, data, pk);
                        else
                            (res, pk) = await hw5Conn.cmDataTake(1, data, pk);
                    }
                        
                    // Up to four consecutive -201 results are retried at once. A fifth, or any
                    // other negative result, falls through to the handling below.
                    if (errcnt < 4 && res == -201) {
                        errcnt++;
                        continue;
                    }

                    if (res < 0)
                    {
                        // With StopIfSignalIsNotGood at 1 or more, a failed read ends the session
                        // with error 107. Otherwise a still-connected Bluetooth RF device is
                        // reopened, and the next pass reads in mode 1.
                        if (StopIfSignalIsNotGood >= 1)
                        {
                            Error = 107;
                            Error1 = -res;

                            processStatus = DataCollectStatus.ERROR;
                            OnFinishChanged(EventArgs.Empty);
                            Devices = null;
                            return null;
                        }
                        if (hw5Conn.conn is DTHWBluetoothRFConnect) {
                            IDTHWDevice connDevice = hw5Conn.conn.GetDefaultDevice();
                            if (((DTHWBTDevice)connDevice).IsConnected()) await ((DTHWBluetoothRFConnect)hw5Conn.conn).OpenDevice(connDevice);
                        }
                        errcnt = 1;
                        continue;
                    }
                    
                    // A successful read clears the failure count, so the next read passes mode 0
                    // again.
                    errcnt = 0;
                    
                    // A pk of 0xffff raises the stop event and leaves the loop. The cleanup then
                    // sends stop or abort depending on processStatus.
                    if (pk == 0xffff) {
                        OnStopChanged(EventArgs.Empty);
                        break;
                    }

                    int ix = 0;
                    // In RR mode, the first two bytes of the packet form one interval in
                    // milliseconds. A zero value stores nothing and waits 200 ms before the next
                    // read.
                    if (((DTDOCollectOptQHW)collectOpt).channels == 32) // HW10
                    {
                        vvum = BitConverter.ToUInt16(data, 0); // time in msec
                        if (vvum > 0) {
                            Device.S.GetChannel(0).SetSizeC(kksize + 1);
                            Device.S.GetChannel(0)[kksize] = vvum;
                            kksize++;
                        } else
                            await DSAsyncHelper.SleepAsync(200);
                    }
                    else
                    {
                        // The packet holds interleaved frames, one value per data channel in
                        // channel order: two bytes for UInt16 channels and one byte otherwise.
                        // Events channels take no bytes and get 0. The usable length is 256 bytes,
                        // 255 with six channels, or 252 with six channels and UInt16 samples, so
                        // three UInt16 channels use 6 bytes per frame and fit 42 frames.
                        int ixsize = 256;
                        if (((DTDOCollectOptQHW)collectOpt).channels == 6) ixsize = 255;
                        if (((DTDOCollectOptQHW)collectOpt).channels == 6 && Device.S.GetChannel(0).data_type == DSDataType.UInt16) ixsize = 252; // HW6F

                        while (ix < ixsize)
                        {
                            for (int i = 0; i < Device.S.Size; i++)
                            {
                                if (Device.S.GetChannel(i) != null)
                                {
                                    // Stops partway through a frame once the packet's usable bytes
                                    // are used up.
                                    if (ix >= ixsize) break;
                                    if (Device.S.GetChannel(i).ch_cattype == DTChCatType.Events)
                                    {
                                        Device.S.GetChannel(i).SetSizeC(kksize + 1);
                                        Device.S.GetChannel(i)[kksize] = 0;
                                    }
                                    else
                                    {
                                        if (Device.S.GetChannel(i).data_type == DSDataType.UInt16) {
                                            vvum = (UInt16)BitConverter.ToUInt16(data, ix);
                                            ix += 2;
                                        }
                                        else
                                        {
                                            vvum = (byte)data[ix];
                                            ix++;
                                        }

                                        // PL values are inverted against the raw range. For
                                        // example, a byte value of 55 becomes 200, and a UInt16
                                        // value of 1000 becomes 64536.
                                        if ((Device.S.GetChannel(i)).ch_cattype == DTChCatType.PL)
                                        {
                                            if (Device.S.GetChannel(i).data_type == DSDataType.UInt16) vvum = (65536 - vvum);
                                            else if (Device.S.GetChannel(i).data_type == DSDataType.UInt12) vvum = (4096 - vvum);
                                            else if (Device.S.GetChannel(i).data_type == DSDataType.UInt10) vvum = (1024 - vvum);
                                            else vvum = (255 - vvum);
                                        }

                                        // temporaly filter 
                                        if (PowerFilter == 1 && (Device.S.GetChannel(i)).ch_cattype == DTChCatType.ECG)
                                        {
                                            // Filter 1 writes three ring slots per sample: the
                                            // sample itself at iBuf, plus points one third and two
                                            // thirds of the way back toward the previous sample,
                                            // read from three slots behind. Once more than lBuf +
                                            // 3 frames are stored, the mean of the whole ring
                                            // replaces the sample. That is a moving average over
                                            // lBuf / (3f) seconds, e.g. 25 / 1500 = 1/60 s at f =
                                            // 500; before that, the raw sample is stored.
                                            Double vv = fBuf[i, (iBuf[i] + lBuf - 3) % lBuf];

                                            fBuf[i, (iBuf[i] + 0) % lBuf] = vvum;
                                            fBuf[i, (iBuf[i] + lBuf - 1) % lBuf] = vvum + (vv - vvum) / 3.0;
                                            fBuf[i, (iBuf[i] + lBuf - 2) % lBuf] = vvum + (vv - vvum) * 2.0 / 3.0;
                                            iBuf[i] += 3;

                                            if (kksize > (lBuf + 3))
                                            {
                                                Double vvt = 0;
                                                for (int kk = 0; kk < lBuf; kk++) vvt += fBuf[i, kk];
                                                vvum = vvt / lBuf;
                                            }
                                        }
                                        // Filter 3 keeps the last lBuf raw samples in the ring.
                                        // After more than lBuf + 1 frames, their mean replaces the
                                        // sample, averaging over about 1/50 s of data.
                                        if (PowerFilter == 3 && (Device.S.GetChannel(i)).ch_cattype == DTChCatType.ECG)
                                        {
                                            fBuf[i, (iBuf[i] + 0) % lBuf] = vvum;
                                            iBuf[i]++;

                                            if (kksize > (lBuf + 1))
                                            {
                                                Double vvt = 0;
                                                for (int kk = 0; kk < lBuf; kk++) vvt += fBuf[i, kk];
                                                vvum = vvt / lBuf;
                                            }
                                        }

                                        // Each channel is grown to kksize + 1 entries before the
                                        // value at index kksize is written.
                                        Device.S.GetChannel(i).SetSizeC(kksize + 1);
                                        Device.S.GetChannel(i)[kksize] = vvum;
                                    }
                                }
                            }
                            kksize++;
                        }
                    }
                    // When stored frames pass rrr_spo2, each set SpO2 channel gets one positive
                    // single-byte sensor reading at the last stored frame. The next poll then
                    // moves f * 10 samples ahead, e.g. 2500 at 250 Hz.
                    if (collectOpt.chSPO2 == 2) {
                        if (channel_SpO2 != null || channel_SpO2_2 != null) {
                            if (rrr_spo2 < DataSize && kksize > 0) {
                                if (channel_SpO2 != null) {
                                    byte[] ddv = null;
                                    res = hw5Conn.cmGetSensorValue(1, 1, out ddv);
                                    if (res > 0 && ddv != null && ddv.Length == 1 && ddv[0] > 0)
                                        channel_SpO2[kksize - 1] = (double)ddv[0];
                                }
                                if (channel_SpO2_2 != null) {
                                    byte[] ddv = null;
                                    res = hw5Conn.cmGetSensorValue(1, 2, out ddv);
                                    if (res > 0 && ddv != null && ddv.Length == 1 && ddv[0] > 0)
                                        channel_SpO2_2[kksize - 1] = (double)ddv[0];
                                }

                                int ddv1 = (int)(Device.S.GetChannel(0).frequency * 10);
                                rrr_spo2 = (int)(DataSize + ddv1);
                            }
                        }
                    }

                    // Data events are throttled: the next event fires only after more than ddv
                    // further frames. ddv is half a second of samples, or five seconds while the
                    // app runs in the background, and never below 180; so 250 Hz gives 125, raised
                    // to 180. RR mode fires on every new entry, or after more than five in the
                    // background.
                    DataSize = kksize;
                    if (rrr < DataSize)
                    {
                        if (Device?.S?.GetChannel(0) != null) {
                            int ddv = (int)(Device.S.GetChannel(0).frequency / 2);
                            if (this.GetAppContext().BackgroundTaskStatus) ddv = (int)(Device.S.GetChannel(0).frequency * 5);
                            if (ddv < 180) ddv = 180;
                            if (((DTDOCollectOptQHW)collectOpt).channels == 32)
                            {
                                ddv = 0;
                                if (this.GetAppContext().BackgroundTaskStatus) ddv = 5;
                            }
                            rrr = (int)(DataSize + ddv);
                            if (processStatus == DataCollectStatus.INIT || processStatus == DataCollectStatus.COLLECT)
                                OnDataChanged(EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    await DSAsyncHelper.SleepAsync(200);
                }
            }

            try
            {
                // The device gets a stop or abort command whatever ended the loop, before any
                // post-processing.
                if (hw5Conn != null) {
                    if (processStatus == DataCollectStatus.OK) res = await hw5Conn.cmCollect(2); // cmd stop
                    else res = await hw5Conn.cmCollect(3); // cmd abort
                }

                // ProcessSignal runs only when exactly one device is present. Its signals replace
                // the device's, and a null result clears Devices, so null is returned.
                if (Devices != null && processStatus == DataCollectStatus.OK && status == (int)DTHWCollectDeviceStatus.COLLECT)
                {
                    if (Devices != null && Devices.Count == 1 && Device != null) {
                        DTMeasurement m = ProcessSignal(Device, Device.S, collectOpt);
                        if (m != null)
                            Device.Signals = m.signals;
                        else Devices = null;
                    }
                    OnFinishChanged(EventArgs.Empty);

                    return Devices;
                }
            }
            catch (Exception ex)
            {
                // An exception here is reported and falls through to the shared null return below.
                DTUtilsStatic.SendExceptionError("DTCollectHW5.DoCollect():2", "", ex, 1);
            }
            OnFinishChanged(EventArgs.Empty);
            Devices = null;
            return null;
        }

        /// <summary>
        /// Writes patient and measurement details to the device through three property writes on
        /// record 253: subfield 1 is the info block, 0 the first name and 2 the last name. Returns
        /// -1 when the measurement or its patient info is null, the negative result of the first
        /// failing write, or 1 when all three succeed.
        /// </summary>
        public override async Task<int> SetRecordDataInfo(GALRALIX.DT.Lib1.DO.Signal.DTMeasurement measurement)
        {
            if (measurement == null || measurement.patientinfo == null) return -1;

            DTHW5Protocol hw5Conn = new DTHW5Protocol(conn);

            byte[] da = new byte[16];
            // The info block carries age and sex in bytes 1 and 2 and the time in bytes 3 to 7, as
            // in DoCollect. Byte 11 holds the rate code from the current options, byte 12 the
            // test, byte 13 a layout code and byte 14 is 0.
            da[1] = (byte)(measurement.patientinfo.age);
            da[2] = (byte)(measurement.patientinfo.sex);
            da[3] = (byte)(measurement.measurementinfo.date.Year - 1900);
            da[4] = (byte)(measurement.measurementinfo.date.Month);
            da[5] = (byte)(measurement.measurementinfo.date.Day);
            da[6] = (byte)(measurement.measurementinfo.date.Hour);
            da[7] = (byte)(measurement.measurementinfo.date.Minute);
            da[8] = (byte)(0);
            da[9] = (byte)(0);
            da[10] = (byte)(0);
            if (((DTDOCollectOptQHW)collectOpt).frequency <= 100) da[11] = (byte)(0);
            else if (((DTDOCollectOptQHW)collectOpt).frequency <= 200) da[11] = (byte)(1);
            else if (((DTDOCollectOptQHW)collectOpt).frequency <= 400) da[11] = (byte)(2);
            else if (((DTDOCollectOptQHW)collectOpt).frequency <= 800) da[11] = (byte)(3);
            else da[11] = (byte)(1);
            da[12] = (byte)(measurement.measurementinfo.test);
            // Layout code: the first signal's channel count minus one, e.g. 3 channels give 2. An
            // RR or RR1 first channel sends 3 and a PL first channel sends 2; with no signal, 0 is
            // sent.
            da[13] = (byte)(0);
            if (measurement.GetSize() > 0 && measurement[0] != null) {
                da[13] = (byte)(measurement[0].Size - 1);
                if (measurement[0].GetChannel(0).ch_cattype == DTChCatType.RR ||
                    measurement[0].GetChannel(0).ch_cattype == DTChCatType.RR1) da[13] = (byte)(3);
                if (measurement[0].GetChannel(0).ch_cattype == DTChCatType.PL) da[13] = (byte)(2);
            }
            da[14] = (byte)(0);
            int res = await hw5Conn.cmSetFileProperty(253, 1, da);
            if (res < 0) return res;

            // The first 14 characters of the name go into bytes 1 to 14, each character cast to a
            // byte, and shorter names are padded with zeros.
            string ss = measurement.patientinfo.fname;
            for (int i = 0; i < 14; i++)
            {
                byte bb = (byte)0;
                if (i < ss.Length) bb = (byte)ss[i];
                else bb = (byte)0;
                da[i + 1] = bb;
            }
            res = await hw5Conn.cmSetFileProperty(253, 0, da); // patient first name
            if (res < 0) return res;
            
            ss = measurement.patientinfo.lname;
            for (int i = 0; i < 14; i++)
            {
                byte bb = (byte)0;
                if (i < ss.Length) bb = (byte)ss[i];
                else bb = (byte)0;
                da[i + 1] = bb;
            }
            res = await hw5Conn.cmSetFileProperty(253, 2, da); // patient last name
            if (res < 0) return res;

            return 1;
        }
    }
}

/*
 * Collects ECG samples from one serial or Bluetooth device, stores them in channel buffers and
 * hands the finished recording to signal processing. DoCollect drives everything: it opens a
 * Bluetooth link when there is one, builds the device list with OpenConnections, builds each
 * device's signal and channels through RefreshDevices and SetSFC, runs DevicesConfig, then reads
 * 8-byte frames through Receive while processStatus is 1 or 2. Decoded samples go into the
 * device's signal at index kksize, DataSize follows the active device, and OnDataChanged is raised
 * in batches. Every return raises OnFinishChanged, and all but the failed Bluetooth open also call
 * CloseConnections.
 */
using GALRALIX.Lib.Utils;
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Ch;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Event;
using GALRALIX.DT.Lib2.SignalProcessing;
using GALRALIX.DT.Lib2.FileTransfer;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTCollectHWMegaECG : DTCollectBase2
    {
        /// <summary>
        /// Number of received frames folded into one stored sample. It is set to 5, or to 10 for
        /// PhysicalActivity, only on a Bluetooth connection, and otherwise keeps its current value.
        /// </summary>
        private int frequencyRatio = 1;
        /// <summary>
        /// Sampling rate in Hz given to the channels. DoCollect recomputes it as 1000 /
        /// frequencyRatio, which gives 1000, 200 or 100.
        /// </summary>
        private int frequency = 1000;

        public DTCollectHWMegaECG(IDSContext c)
            : base(c)
        {
            DataTransferType = DTHWDataType.COM;
        }
        public DTCollectHWMegaECG(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co)
            : base(c, conn1, co)
        {
            DataTransferType = DTHWDataType.COM;
        }

        /// <summary>
        /// Builds a new signal for one device: copies patient and measurement data, stamps the test
        /// codes and the current time, then lays out channels from c and data_type and registers
        /// them in the device's channel table. A c of 5 gives four channels (ECG plus three
        /// direction channels), and a c of 3 or 32 turns channel 0 into a 1 Hz RR channel. Any
        /// other c, such as the 0 passed by RefreshDevices, gives a single ECG channel. f is the
        /// sampling rate used for time steps and buffer sizes.
        /// </summary>
        public DTSignal SetSFC(DTCollectHWMegaECGDevice device, int s, int f, int c, DSDataType data_type, DTTestType test, int test1, int test2, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            DTSignal Signal1;
            Signal1 = null;
            if (Signal1 == null)
            {
                Signal1 = new DTSignal();
            }
            if (patientinfo != null)
            {
                Signal1.patientinfo = patientinfo;
            }
            // Falls back to empty objects so that the fields written below never hit null.
            if (Signal1.patientinfo == null)
            {
                Signal1.patientinfo = new DTPatientInfo();
            }
            if (measurementinfo != null)
            {
                Signal1.measurementinfo = measurementinfo;
            }
            if (Signal1.measurementinfo == null)
            {
                Signal1.measurementinfo = new DTMeasurementInfo();
            }
            if (Signal1.signalinfo == null)
            {
                Signal1.signalinfo = new DTSignalInfo();
            }
            // hw_sn is cleared on every build, and hw and hw1 come from the collect options when
            // these exist.
            Signal1.measurementinfo.hw_sn = "";
            if (collectOpt != null)
            {
                Signal1.measurementinfo.hw = collectOpt.DeviceType;
                Signal1.measurementinfo.hw1 = collectOpt.DeviceType1;
            }
            Signal1.measurementinfo.IsNew = true;
            Signal1.measurementinfo.test = test;
            Signal1.measurementinfo.test1 = test1;
            Signal1.measurementinfo.test2 = test2;
            Signal1.test = test;
            Signal1.test1 = test1;
            Signal1.test2 = test2;
            // A single timestamp is taken here and shared by signalinfo and measurementinfo, so
            // both carry the same start time.
            Signal1.signalinfo.date = (DSDateTime)DateTime.Now;
            Signal1.signalinfo.datetime_mode = 1;
            Signal1.measurementinfo.date = Signal1.signalinfo.date;
            Signal1.measurementinfo.datetime_mode = 1;
            // Only non-empty param strings overwrite measurementinfo fields. Missing keys and
            // empty values keep what the given measurementinfo already held.
            if (param != null)
            {
                if ((param["patientcondition"]?.ToString() ?? "") != "")
                {
                    Signal1.measurementinfo.patientcondition = param["patientcondition"]?.ToString() ?? "";
                }
                if ((param["patientcondition1"]?.ToString() ?? "") != "")
                {
                    Signal1.measurementinfo.patientcondition1 = param["patientcondition1"]?.ToString() ?? "";
                }
                if ((param["whenisdone"]?.ToString() ?? "") != "")
                {
                    Signal1.measurementinfo.whenisdone = param["whenisdone"]?.ToString() ?? "";
                }
                if ((param["medicaments"]?.ToString() ?? "") != "")
                {
                    Signal1.measurementinfo.medicaments = param["medicaments"]?.ToString() ?? "";
                }
                if ((param["symptoms"]?.ToString() ?? "") != "")
                {
                    Signal1.measurementinfo.symptoms = param["symptoms"]?.ToString() ?? "";
                }
                if ((param["collectoptions"]?.ToString() ?? "") != "")
                {
                    Signal1.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? "";
                }
                if ((param["testprocedure"]?.ToString() ?? "") != "")
                {
                    Signal1.measurementinfo.testprocedure = param["testprocedure"]?.ToString() ?? "";
                }
            }

            // Initial buffers hold 30 seconds at rate f, for example 6000 samples at 200 Hz.
            // Integer sample types later replace them with 300-second buffers.
            if (c == 5)
            {
                Signal1.InitChannels(4);
                Signal1.GetChannel(0).initDataWithBuffer(f * 30, 0);
                Signal1.GetChannel(1).initDataWithBuffer(f * 30, 0);
                Signal1.GetChannel(2).initDataWithBuffer(f * 30, 0);
                Signal1.GetChannel(3).initDataWithBuffer(f * 30, 0);
            }
            else
            {
                Signal1.InitChannels(1);
                Signal1.GetChannel(0).initDataWithBuffer(f * 30, 0);
            }

            // All three keys point at channel 0, so code that reads primary, ecg or ecg_I sees the
            // same buffer.
            if (device != null)
            {
                device.channels_info.channel["primary"] = Signal1.GetChannel(0);
            }
            if (device != null)
            {
                device.channels_info.channel["ecg"] = Signal1.GetChannel(0);
            }
            if (device != null)
            {
                device.channels_info.channel["ecg_I"] = Signal1.GetChannel(0);
            }

            // On the RR path f is forced to 1 for the rest of the method, so channel 0 and the
            // event channel built below use 1 Hz and 300-entry buffers. Values are UInt16
            // milliseconds between 0 and 5000.
            if (c == 3 || c == 32)//Heart rate (RR)
            {
                f = 1;
                data_type = DSDataType.UInt16;
                Signal1.GetChannel(0).initDataWithBuffer(f * 300, 0);
                Signal1.GetChannel(0).frequency = f;
                Signal1.GetChannel(0).XStart = 0;
                Signal1.GetChannel(0).VStart = 0;
                Signal1.GetChannel(0).ch_cattype = DTChCatType.RR;
                Signal1.GetChannel(0).VStep = 1;
                Signal1.GetChannel(0).XStep = 1;
                Signal1.GetChannel(0).Min = 0;
                Signal1.GetChannel(0).Max = 5000;
                Signal1.GetChannel(0).XLabel = "nb";
                Signal1.GetChannel(0).VLabel = "ms";
                Signal1.GetChannel(0).DataType = data_type;
            }
            else
            {
                // For integer sample types, channel 0 gets an Int32 data store sized for 300
                // seconds, for example 60000 entries at 200 Hz.
                if (data_type == DSDataType.UInt16 ||
                    data_type == DSDataType.UInt12 ||
                    data_type == DSDataType.UInt10 ||
                    data_type == DSDataType.Byte)
                {
                    Signal1.GetChannel(0).data = new DTChannelData1DInt32();
                    Signal1.GetChannel(0).initDataWithBuffer(f * 300, 0);
                }

                Signal1.GetChannel(0).frequency = f;
                Signal1.GetChannel(0).XStart = 0;
                Signal1.GetChannel(0).VStart = -5.0;
                Signal1.GetChannel(0).ch_cattype = DTChCatType.ECG;
                Signal1.GetChannel(0).ch_type1 = 1;

                // VStep spreads each type's code range over about 10.24 mV: 65536 × 0.00015625,
                // 4096 × 0.0025, 1024 × 0.01 and 256 × 0.04 all equal 10.24, which fits the -5 to
                // +5 mV bounds. 12-bit and 10-bit samples are stored as UInt16.
                if (data_type == DSDataType.UInt16)
                {
                    Signal1.GetChannel(0).VStep = 0.00015625;
                    Signal1.GetChannel(0).Min = -5.0;
                    Signal1.GetChannel(0).Max = +5.0;
                    Signal1.GetChannel(0).DataType = data_type;
                }
                else if (data_type == DSDataType.UInt12)
                {
                    Signal1.GetChannel(0).VStep = 0.0025;
                    Signal1.GetChannel(0).Min = -5.0;
                    Signal1.GetChannel(0).Max = +5.0;
                    Signal1.GetChannel(0).DataType = DSDataType.UInt16;
                }
                else if (data_type == DSDataType.UInt10)
                {
                    Signal1.GetChannel(0).VStep = 0.01;
                    Signal1.GetChannel(0).Min = -5.0;
                    Signal1.GetChannel(0).Max = +5.0;
                    Signal1.GetChannel(0).DataType = DSDataType.UInt16;
                }
                else
                {
                    Signal1.GetChannel(0).VStep = 0.04;
                    Signal1.GetChannel(0).Min = -5.0;
                    Signal1.GetChannel(0).Max = +5.0;
                    Signal1.GetChannel(0).DataType = data_type;
                }
                Signal1.GetChannel(0).XLabel = "s";
                Signal1.GetChannel(0).VLabel = "mv";
                // XStep is the sample period, for example 0.005 s at 200 Hz.
                Signal1.GetChannel(0).XStep = 1.0 / Signal1.GetChannel(0).frequency;
            }
            // With a c of 5, channels 1 to 3 copy channel 0's rate and time step and hold byte
            // values from 0 to 256. ch_type1 values 1, 2 and 3 tell them apart.
            if (c == 5)
            {
                if (data_type == DSDataType.UInt16 ||
                    data_type == DSDataType.UInt12 ||
                    data_type == DSDataType.UInt10 ||
                    data_type == DSDataType.Byte)
                {
                    Signal1.GetChannel(1).data = new DTChannelData1DInt32();
                    Signal1.GetChannel(1).initDataWithBuffer(f * 300, 0);
                };

                Signal1.GetChannel(1).frequency = Signal1.GetChannel(0).frequency;
                Signal1.GetChannel(1).hwremote_level = 3;
                Signal1.GetChannel(1).XStart = 0;
                Signal1.GetChannel(1).XStep = 1.0 / Signal1.GetChannel(0).frequency;
                Signal1.GetChannel(1).ch_cattype = DTChCatType.Direction;
                Signal1.GetChannel(1).ch_type1 = 1;

                Signal1.GetChannel(1).VStart = 0;
                Signal1.GetChannel(1).VStep = 1.0;
                Signal1.GetChannel(1).Min = 0;
                Signal1.GetChannel(1).Max = 256;

                Signal1.GetChannel(1).DataType = DSDataType.Byte;
                Signal1.GetChannel(1).XLabel = "s";
                Signal1.GetChannel(1).VLabel = "";
                Signal1.GetChannel(1).view_type = DTDSChannelViewType.Value;

                if (data_type == DSDataType.UInt16 ||
                    data_type == DSDataType.UInt12 ||
                    data_type == DSDataType.UInt10 ||
                    data_type == DSDataType.Byte)
                {
                    Signal1.GetChannel(2).data = new DTChannelData1DInt32();
                    Signal1.GetChannel(2).initDataWithBuffer(f * 300, 0);
                };

                Signal1.GetChannel(2).frequency = Signal1.GetChannel(0).frequency;
                Signal1.GetChannel(2).hwremote_level = 3;
                Signal1.GetChannel(2).XStart = 0;
                Signal1.GetChannel(2).XStep = 1.0 / Signal1.GetChannel(0).frequency;
                Signal1.GetChannel(2).ch_cattype = DTChCatType.Direction;
                Signal1.GetChannel(2).ch_type1 = 2;

                Signal1.GetChannel(2).VStart = 0;
                Signal1.GetChannel(2).VStep = 1.0;
                Signal1.GetChannel(2).Min = 0;
                Signal1.GetChannel(2).Max = 256;

                Signal1.GetChannel(2).DataType = DSDataType.Byte;
                Signal1.GetChannel(2).XLabel = "s";
                Signal1.GetChannel(2).VLabel = "";
                Signal1.GetChannel(2).view_type = DTDSChannelViewType.Value;

                if (data_type == DSDataType.UInt16 ||
                    data_type == DSDataType.UInt12 ||
                    data_type == DSDataType.UInt10 ||
                    data_type == DSDataType.Byte)
                {
                    Signal1.GetChannel(3).data = new DTChannelData1DInt32();
                    Signal1.GetChannel(3).initDataWithBuffer(f * 300, 0);
                };

                Signal1.GetChannel(3).frequency = Signal1.GetChannel(0).frequency;
                Signal1.GetChannel(3).hwremote_level = 3;
                Signal1.GetChannel(3).XStart = 0;
                Signal1.GetChannel(3).XStep = 1.0 / Signal1.GetChannel(0).frequency;
                Signal1.GetChannel(3).ch_cattype = DTChCatType.Direction;
                Signal1.GetChannel(3).ch_type1 = 3;

                Signal1.GetChannel(3).VStart = 0;
                Signal1.GetChannel(3).VStep = 1.0;
                Signal1.GetChannel(3).Min = 0;
                Signal1.GetChannel(3).Max = 256;

                Signal1.GetChannel(3).DataType = DSDataType.Byte;
                Signal1.GetChannel(3).XLabel = "s";
                Signal1.GetChannel(3).VLabel = "";
                Signal1.GetChannel(3).view_type = DTDSChannelViewType.Value;
            }

            // The event key is reset first, so it stays null unless an event channel is built.
            // Building one needs a device, collect options, a VitalSign or PhysicalActivity test
            // and an IsMultiDeviceMode other than 2.
            if (device != null)
            {
                if (device != null)
                {
                    device.channels_info.channel["event"] = null;
                }
                if (collectOpt != null)
                {
                    if (test == DTTestType.VitalSign ||
                        test == DTTestType.PhysicalActivity)
                    {
                        if (collectOpt.IsMultiDeviceMode != 2)
                        {
                            // The event channel shares channel 0's rate and X axis, so its entries
                            // line up with the ECG samples. DoCollect writes 0 into it for each
                            // stored sample without taking any frame bytes.
                            DTChannel channelEvent = new DTChannel();
                            channelEvent.data = new DTChannelData1DByte();
                            channelEvent.frequency = Signal1.GetChannel(0).frequency;
                            channelEvent.initDataWithBuffer(f * 300, 0);
                            channelEvent.group = 10;
                            channelEvent.hwremote_level = 3;
                            channelEvent.XStart = Signal1.GetChannel(0).XStart;
                            channelEvent.XStep = Signal1.GetChannel(0).XStep; ;
                            channelEvent.XLabel = Signal1.GetChannel(0).XLabel; ;
                            channelEvent.ch_cattype = DTChCatType.Events;
                            channelEvent.ch_type1 = 1;
                            channelEvent.DataType = DSDataType.Byte;
                            channelEvent.VStart = 0;
                            channelEvent.VStep = 1.0;
                            channelEvent.VLabel = "";
                            channelEvent.Min = 0;
                            channelEvent.Max = 0xFF;
                            channelEvent.view_type = DTDSChannelViewType.Value;
                            // Appended after the data channels, so the decode loop in DoCollect
                            // visits it last.
                            Signal1.AddChannel(channelEvent, false);

                            if (device != null)
                            {
                                device.channels_info.channel["event"] = channelEvent;
                            }
                        }
                    }
                }
            }
            return Signal1;
        }

        /// <summary>
        /// Runs one recording and returns the device list on a normal finish, or null on any
        /// failure or abort. Order matters: connections and devices must exist before
        /// RefreshDevices builds signals, and DevicesConfig must succeed before the read loop
        /// starts. A processStatus of 2 reads frames, 1 idles in 200 ms steps, and any other value
        /// ends the loop.
        /// </summary>
        public async override Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            int res;
            int timeout = 100;

            double t;
            var datasignal = new DTHWData();
            int rr;
            int prevstatus;

            // The Bluetooth link is opened up to twice. If both attempts return a negative code,
            // the run ends with ConnectError, Error1 holds the code made positive, and Devices is
            // cleared without CloseConnections.
            if (conn is DTHWBluetoothRFConnect)
            {
                var connDevice = conn.GetDefaultDevice();
                res = await ((DTHWBluetoothRFConnect)conn).OpenDevice(connDevice);
                if (res < 0)
                {
                    res = await ((DTHWBluetoothRFConnect)conn).OpenDevice(connDevice);
                    if (res < 0)
                    {
                        Error = (int)DTCollectError.ConnectError;
                        Error1 = -res;
                        processStatus = 4;
                        OnFinishChanged(EventArgs.Empty);
                        Devices = null;
                        return null;
                    }
                }
                frequencyRatio = 5;
                if (collectOpt.test == DTTestType.PhysicalActivity)
                {
                    frequencyRatio = 10;
                }
            }

            await OpenConnections(true);
            // For these tests StopIfSignalIsNotGood is forced to Never before the lost-connection
            // check inside the loop reads it.
            if (
                    collectOpt.test == DTTestType.PhysicalActivity ||
                    collectOpt.test == DTTestType.VitalSign ||
                    collectOpt.test == DTTestType.RemoteSessionTest
                )
            {
                StopIfSignalIsNotGood = (int)DTDSChannelHwRemoteReceiveOption.Never;
            }
            // Example: Bluetooth with PhysicalActivity gives 1000 / 10 = 100 Hz, and a ratio of 1
            // gives 1000 Hz.
            frequency = 1000 / frequencyRatio;

            timeout = 100;
            await RefreshDevices(true);
            Status = 0;
            // Status is reset to 0, and the code waits one second before it raises OnStartChanged
            // and configures the devices.
            await DTHWConnect.ThreadSleepAsync(1000);

            OnStartChanged(EventArgs.Empty);
            // DevicesConfig must return a positive value. Zero, as with an empty device list, or a
            // negative code ends the run and returns null.
            res = await DevicesConfig(true);
            if (res <= 0)
            {
                processStatus = 4;
                OnFinishChanged(EventArgs.Empty);
                await CloseConnections();
                Devices = null;
                return null;
            }

            // A single reusable 8-byte buffer receives every frame, and Receive realigns it in
            // place.
            datasignal.size = 8;
            datasignal.data = new byte[datasignal.size];

            // rr is the DataSize threshold at which the next OnDataChanged is raised. prevstatus
            // lets the loop detect a change of status.
            rr = 0;
            prevstatus = status;

            t = 0.0;

            while (processStatus == 1 ||
                   processStatus == 2)
            {
                // Losing the options or the device list ends the loop as Aborted. Error1 takes
                // -res from the last receive or config result.
                if (collectOpt == null || Devices == null)//FullStop
                {
                    processStatus = 4;
                    Error = (int)DTCollectError.Aborted;
                    Error1 = -res;
                    break;
                }
                // When status changes to 1, the devices are cleared and their signals rebuilt,
                // DataSize drops to 0 and rr becomes -1, so the next pass raises OnDataChanged at
                // once.
                if (prevstatus != status && status == 1)
                {
                    await RefreshDevices(true);
                    Status = 1;
                    rr = (int)DataSize - 1;
                    prevstatus = Status;
                }

                if (processStatus == 2)
                {
                    for (int k = 0; k < Devices.Count; k++)
                    {
                        var device = GetDevice(k);
                        if (device != null && device.Conn != null && device.S != null)
                        {
                            res = Receive(device.Conn, datasignal, timeout);
                            // The first 20 failed reads on a device are only counted in m. After
                            // that, a negative result either ends the run with LostConnection,
                            // when StopIfSignalIsNotGood is at least Now and status is 1, or
                            // reopens the Bluetooth device while it still reports connected. m
                            // then drops to 1, so the next 19 failures are only counted again
                            // before the next reaction.
                            if (device.m < 20 && res < 8)
                            {
                                device.m++;
                            }
                            else if (res < 0)
                            {
                                if (StopIfSignalIsNotGood >= (int)DTDSChannelHwRemoteReceiveOption.Now && status == 1)
                                {
                                    Error = (int)DTCollectError.LostConnection;
                                    Error1 = -res;
                                    processStatus = 4;
                                    OnFinishChanged(EventArgs.Empty);
                                    await CloseConnections();
                                    Devices = null;
                                    return null;
                                }
                                if (device.Conn as DTHWBluetoothRFConnect != null)
                                {
                                    if (((DTHWBTDevice)device.ConnDevice)?.IsConnected() == true)
                                    {
                                        await ((DTHWBluetoothRFConnect)device.Conn).OpenDevice(device.ConnDevice);
                                    }
                                }
                                device.m = 1;
                            }
                            else
                            {
                                // A good frame resets the failure counter m.
                                device.m = 0;
                                int i1 = 0;
                                if ((datasignal.data[1] & 0xF0) == 0x50)
                                {
                                    // Each non-event channel takes two bytes, so an 8-byte frame
                                    // fills at most four channels. The i1 + 1 < size guard skips
                                    // any channel beyond that, and event channels take no bytes.
                                    for (int i = 0; i < device.S.Size; i++)
                                    {
                                        if (i1 + 1 < datasignal.size)
                                        {
                                            // When the write index runs more than 100000 samples
                                            // past a channel's offset, the offset is moved to 2000
                                            // behind the write index. offset_enable is cleared
                                            // when the resulting offset is not positive, which
                                            // stops this check for that channel.
                                            if (
                                                device.kksize - device.S.GetChannel(i).data.offset > 100000 &&
                                                device.S.GetChannel(i).data.offset_enable > 0)
                                            {
                                                device.S.GetChannel(i).data.SetOffset(device.kksize - 2000);
                                                if (device.S.GetChannel(i).data.offset <= 0)
                                                {
                                                    device.S.GetChannel(i).data.offset_enable = 0;
                                                }
                                            }
                                            if (device.S.GetChannel(i).ch_cattype == DTChCatType.Events)
                                            {
                                                device.S.GetChannel(i).SetSizeC(device.kksize + 1);
                                                device.S.GetChannel(i)[device.kksize] = 0;
                                            }
                                            else
                                            {
                                                // A 12-bit sample: the low nibble of the second byte
                                                // is the high part. Example: bytes 0x34 and 0x52
                                                // give 2 × 256 + 52 = 564.
                                                t = ((datasignal.data[i1 + 1] & 0x0F) * 256) + datasignal.data[i1];
                                                i1 += 2;
                                                device.S.GetChannel(i).SetSizeC(device.kksize + 1);
                                                device.S.GetChannel(i)[device.kksize] = t;
                                            }
                                        }
                                    }
                                    // kksize advances only once every frequencyRatio frames. With
                                    // a ratio of 5, frames 0 to 4 all write index 0, so the stored
                                    // value is the last frame of each group of five.
                                    device.kksize1++;
                                    device.kksize = device.kksize1 / frequencyRatio;
                                }
                                // DataSize is refreshed after every good frame, even when no new
                                // index was reached.
                                device.DataSize = device.kksize;
                            }
                        }
                    }

                    // The collector's DataSize follows only the active device. The other devices
                    // keep their sizes on themselves.
                    if (Device != null)
                    {
                        if (Device?.S?.GetChannel(0) != null)
                        {
                            if (Device.DataSize != DataSize)
                            {
                                DataSize = Device.DataSize;
                            }
                            if (rr < DataSize)
                            {
                                // Notifications are batched: rr moves i2 samples beyond DataSize.
                                // i2 is half the rate, or five times the rate while the app runs
                                // in the background, and never below 180. At 200 Hz, 100 is raised
                                // to 180; at 1000 Hz it is 500, or 5000 in the background.
                                int i2 = (int)(Device.S.GetChannel(0).frequency / 2);
                                if (GetAppContext().BackgroundTaskStatus)
                                {
                                    i2 = (int)(Device.S.GetChannel(0).frequency * 5);
                                }
                                if (i2 < 180)
                                {
                                    i2 = 180;
                                }
                                rr = (int)(DataSize + i2);

                                if (processStatus == 1 ||
                                   processStatus == 2)
                                {
                                    OnDataChanged(EventArgs.Empty);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A processStatus of 1 waits here without reading, so frames arrive only in
                    // state 2.
                    await DTHWConnect.ThreadSleepAsync(200);
                }
            }

            // Only a stop that sets processStatus to 0 while status is 1 yields data.
            // ProcessSignal runs only when there is exactly one device, and a null result closes
            // the connections and clears Devices, so null is returned.
            if (processStatus == 0 &&
                status == 1)
            {
                if (Devices != null && Devices.Count == 1 && GetDevice(0) != null)
                {
                    DTMeasurement meas = ProcessSignal(GetDevice(0), GetDevice(0).S, collectOpt);
                    if (meas != null)
                    {
                        GetDevice(0).Signals = meas.signals;
                    }
                    else
                    {
                        await CloseConnections();
                        Devices = null;
                    }
                }

                OnFinishChanged(EventArgs.Empty);
                await CloseConnections();
                return Devices;
            }
            // Every other loop exit, such as an abort or a stop while status is not 1, returns
            // null.
            OnFinishChanged(EventArgs.Empty);
            await CloseConnections();
            Devices = null;
            return null;
        }

        /// <summary>
        /// Reads one 8-byte frame, then realigns it until byte 1 has a high nibble of 5 and bytes
        /// 3, 5 and 7 have a high nibble of zero. On a misaligned frame it shifts the buffer left
        /// by one byte and appends one new byte, up to 17 times. Returns 8 on success, -1 when the
        /// first read gives fewer than 8 bytes, -2 when a single-byte read fails, -3 when the frame
        /// is still misaligned after the shifts, and -4 on any exception.
        /// </summary>
        public int Receive(DTHWConnect conn, DTHWData data, int timeout)
        {
            try
            {
                var res = conn.Receive(data, timeout, -1);
                if (res < 8)
                {
                    return -1;
                }
                var data2 = new DTHWData();
                data2.size = 1;
                data2.data = new byte[data2.size];
                int count = 0;
                while (
                    (
                        (data.data[1] & 0xF0) != 0x50 ||
                        (data.data[3] & 0xF0) != 0x00 ||
                        (data.data[5] & 0xF0) != 0x00 ||
                        (data.data[7] & 0xF0) != 0x00
                    )
                    &&
                    count <= 16
                    )
                {
                    res = conn.Receive(data2, timeout, -1);
                    if (res < 1)
                    {
                        return -2;
                    }
                    // The shift drops the oldest byte so that the newly read byte lands in the
                    // last slot.
                    for (uint i = 0; i < data.size - 1; i++)
                    {
                        data.data[i] = data.data[i + 1];
                    }
                    data.data[(int)data.size - 1] = data2.data[0];
                    count++;
                }
                if (
                    (data.data[1] & 0xF0) != 0x50 ||
                    (data.data[3] & 0xF0) != 0x00 ||
                    (data.data[5] & 0xF0) != 0x00 ||
                    (data.data[7] & 0xF0) != 0x00
                    )
                {
                    return -3;
                }
                return 8;
            }
            catch
            {
                return -4;
            }
        }

        /// <summary>
        /// Replaces Devices with a new list whose first device is bound to conn and its default
        /// device. Further devices are appended only for non-null connections among conn1 to conn5.
        /// If conn is null, that device has a null Conn, and the read loop in DoCollect skips it.
        /// </summary>
        public async Task<int> OpenConnections(bool fullRefresh)
        {
            DTHWConnect conn1 = null;
            DTHWConnect conn2 = null;
            DTHWConnect conn3 = null;
            DTHWConnect conn4 = null;
            DTHWConnect conn5 = null;
            DTHWCollectDeviceArrayList devs;
            DTCollectHWMegaECGDevice device;

            devs = new DTHWCollectDeviceArrayList();

            device = new DTCollectHWMegaECGDevice();
            device.Conn = conn;
            device.ConnDevice = conn?.GetDefaultDevice();
            devs.Add(device);

            if (conn1 != null)
            {
                device = new DTCollectHWMegaECGDevice();
                device.Conn = conn1;
                device.ConnDevice = conn1?.GetDefaultDevice();
                devs.Add(device);
            }
            if (conn2 != null)
            {
                device = new DTCollectHWMegaECGDevice();
                device.Conn = conn2;
                device.ConnDevice = conn2?.GetDefaultDevice();
                devs.Add(device);
            }
            if (conn3 != null)
            {
                device = new DTCollectHWMegaECGDevice();
                device.Conn = conn3;
                device.ConnDevice = conn3?.GetDefaultDevice();
                devs.Add(device);
            }
            if (conn4 != null)
            {
                device = new DTCollectHWMegaECGDevice();
                device.Conn = conn4;
                device.ConnDevice = conn4?.GetDefaultDevice();
                devs.Add(device);
            }
            if (conn5 != null)
            {
                device = new DTCollectHWMegaECGDevice();
                device.Conn = conn5;
                device.ConnDevice = conn5?.GetDefaultDevice();
                devs.Add(device);
            }

            Devices = devs;
            return 1;
        }

        /// <summary>
        /// Disconnects and uninitializes each device connection and ignores errors, so one failure
        /// does not stop the rest. It then clears Conn and ConnDevice so that a repeated call skips
        /// them; a null Devices is allowed.
        /// </summary>
        public async Task<int> CloseConnections()
        {
            for (int i = 0; Devices != null && i < Devices.Count; i++)
            {
                if (GetDevice(i) != null && GetDevice(i).Conn != null)
                {
                    try
                    {
                        await GetDevice(i).Conn.Disconnect();
                        await GetDevice(i).Conn.UnInitialize();
                    }
                    catch { }
                    GetDevice(i).Conn = null;
                    GetDevice(i).ConnDevice = null;
                }
            }
            return 1;
        }

        /// <summary>
        /// Opens a serial port with 8 data bits and 1 stop bit, at the baudRate from
        /// DTDOCollectOptHWMegaECG options, which replaces the 9600 default. Returns null for a
        /// port of 0 or below, an Initialize result of 0 or less, a null Connect result or any
        /// exception, including a cast of options of another type. On failure the connection is
        /// disconnected and uninitialized first.
        /// </summary>
        public async Task<DTHWConnect> OpenConnection(int commPort)
        {
            DTHWCOMConnect cc;
            cc = null;
            if (commPort <= 0)
            {
                return null;
            }
            var res = 0;
            try
            {
                cc = new DTHWCOMConnect();
                try
                {
                    res = await cc.Initialize();
                }
                catch
                {
                    res = -1;
                }
                int nBaudRate = 9600;
                int newTimeOut = 0;
                int bytesize = 8;
                int stopbits = 1;
                nBaudRate = ((DTDOCollectOptHWMegaECG)collectOpt).baudRate;
                if (res > 0)
                {
                    if (await cc.Connect(commPort, nBaudRate, newTimeOut, bytesize, stopbits, 0, 0) == null)
                    {
                        res = -1;
                    }
                }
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
            return cc;
        }

        /// <summary>
        /// Rebuilds every device's signal from the current options. Patient and measurement info
        /// are taken from collectOpt.param when they have the right types, all devices are cleared
        /// before any is rebuilt, null slots get new devices, and each device gets a fresh signal
        /// and start time. Needs non-null Devices and collectOpt. A channel count of 0 is passed,
        /// so SetSFC builds one ECG channel with UInt12 scaling at the current frequency, which
        /// matches the 12-bit decode in DoCollect.
        /// </summary>
        public async Task<int> RefreshDevices(bool fullRefresh)
        {
            DTPatientInfo patientinfo = null;
            DTMeasurementInfo measurementinfo = null;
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
            int channels = 5;
            channels = 0;
            for (int i = 0; i < Devices.Count; i++)
            {
                var device1 = GetDevice(i);
                if (device1 != null)
                {
                    device1.Clear();
                }
            }
            for (int i = 0; i < Devices.Count; i++)
            {
                var device1 = GetDevice(i);
                if (device1 == null)
                {
                    device1 = new DTCollectHWMegaECGDevice();
                    Devices[i] = device1;
                }
                device1.channels = channels;
                device1.S = SetSFC(device1, 0, frequency, channels, DSDataType.UInt12, collectOpt.test, collectOpt.test1, collectOpt.test2, collectOpt.param, patientinfo, measurementinfo);
                device1.StartTime = DSDateTime.NowTicks();
            }
            var mode = CollectOptions.IsMultiDeviceMode;
            // The first device becomes active if none is. With fullRefresh, the list and the
            // active device are also published through SetDevices and SetDevice.
            if (Device == null && Devices.Count > 0)
            {
                SetActiveDevice(0);
            }
            if (fullRefresh)
            {
                SetDevices(Devices);
                SetDevice(Device);
            }
            // DataSize starts again at 0 for the new signals.
            DataSize = 0;
            return 1;
        }

        /// <summary>
        /// Configures the devices in order and stops at the first result of 0 or below, which it
        /// returns. An empty list returns 0, which DoCollect treats as failure.
        /// </summary>
        public async Task<int> DevicesConfig(bool fullRefresh)
        {
            int res;
            res = 0;
            for (int i = 0; i < Devices.Count; i++)
            {
                res = await DeviceConfig(i, GetDevice(i), fullRefresh);
                if (res <= 0) break;
            }
            if (res <= 0)
            {
                return res;
            }
            return 1;
        }
        /// <summary>
        /// Needs no per-device setup and reports success for each device.
        /// </summary>
        public async Task<int> DeviceConfig(int deviceIndex, DTCollectHWMegaECGDevice device, bool fullRefresh)
        {
            return 1;
        }
        /// <summary>
        /// Hides the base GetDevice with a cast to this collector's device type. An entry of
        /// another type throws InvalidCastException.
        /// </summary>
        private new DTCollectHWMegaECGDevice GetDevice(int k)
        {
            return (DTCollectHWMegaECGDevice)Devices[k];
        }
    }
}

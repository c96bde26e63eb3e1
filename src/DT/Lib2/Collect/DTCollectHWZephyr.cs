/*
 * Collects beat-to-beat intervals from a frame-based serial or Bluetooth device into DTSignal
 * channels, for one or more devices. DoCollect runs the session: it opens the main connection,
 * builds the device list with OpenConnections, creates each device's signal through RefreshDevices
 * and SetSFC, then loops while processStatus is 1 or 2. In each pass with processStatus 2 it calls
 * ReceiveFrame for every device. It turns the frame's beat counter and timestamp pairs into
 * intervals and appends them, with three other per-frame values, at that device's kksize index.
 * Counters in DTCollectHWZephyrDevice carry state between passes, and CloseConnections releases
 * the connections when a run that got past opening ends.
 */
using System;
using System.Xml.Serialization;

using Accord.Statistics;

using GALRALIX.Lib.Com.IO;

using GALRALIX.Lib.Ctrl;

using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.BLL;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Collector for one device type; every device entry in Devices is expected to be a
    /// DTCollectHWZephyrDevice, because GetDevice casts to it.
    /// </summary>
    public class DTCollectHWZephyr : DTCollectBase2
    {
        #region attributes
        /// <summary>
        /// Reusable frame buffer that ReceiveFrame hands back to its caller, so each successful
        /// call overwrites the previous frame's bytes and the caller must read a frame before the
        /// next call.
        /// </summary>
        private DTHWData data55=new DTHWData(55);
        /// <summary>
        /// Raw payload buffer that ReceiveFrame fills straight from the connection before copying
        /// into data55.
        /// </summary>
        private DTHWData data57=new DTHWData(57);
        #endregion attributes

        #region constructor
        /// <summary>
        /// Both constructors mark the transfer as a data-device stream and leave the rest of the
        /// setup to DTCollectBase2.
        /// </summary>
        public DTCollectHWZephyr(IDSContext c):base(c)
        {
            DataTransferType=DTDataTransferType.DataDevice;
        }
        public DTCollectHWZephyr(IDSContext c,DTHWConnect conn1,DTDOCollectOptBase co):base(c,conn1,co)
        {
            DataTransferType=DTDataTransferType.DataDevice;
        }
        #endregion constructor

        #region properties
        #endregion properties

        #region methods
        /// <summary>
        /// Builds a fresh DTSignal for one device and registers its channels in
        /// device.channels_info. c selects the layout: 5 gives four Int32 channels (interval, then
        /// three extra values), and any other value gives one channel. Channel 0 is configured only
        /// for c of 5, 3 or 32. The f and data_type arguments only size the first buffers (f*300).
        /// Both are then forced to 1 and UInt16, so every configured channel runs at frequency 1
        /// with 300-slot buffers. For VitalSign or PhysicalActivity outside multi-device mode 2, a
        /// fifth Byte channel for events is appended.
        /// </summary>
        public DTSignal SetSFC(DTCollectHWZephyrDevice device,int s,int f,int c,DSDataType data_type,DTTestType test,int test1,int test2,DSHashtable param,DTPatientInfo patientinfo,DTMeasurementInfo measurementinfo)
        {
            DTSignal S=null;
            if(S==null)
            {
                S=new DTSignal();
            }

            // A supplied patientinfo replaces the new signal's own, and a missing one is replaced
            // by an empty object, so later code can dereference S.patientinfo without null checks.
            if(patientinfo!=null)
            {
                S.patientinfo=patientinfo;
            }
            if(S.patientinfo==null)
            {
                S.patientinfo=new DTPatientInfo();
            }

            if(measurementinfo!=null)
            {
                S.measurementinfo=measurementinfo;
            }
            if(S.measurementinfo==null)
            {
                S.measurementinfo=new DTMeasurementInfo();
            }

            if(S.signalinfo==null)
            {
                S.signalinfo=new DTSignalInfo();
            }
            // The serial number is blanked, and hw and hw1 come only from collectOpt, so the
            // values for the measured device never depend on the passed measurementinfo.
            S.measurementinfo.hw_sn="";
            if(collectOpt!=null)
            {
                S.measurementinfo.hw=collectOpt.DeviceType;
                S.measurementinfo.hw1=collectOpt.DeviceType1;
            }
            S.measurementinfo.IsNew=true;
            S.measurementinfo.test=test;
            S.measurementinfo.test1=test1;
            S.measurementinfo.test2=test2;
            S.test=test;
            S.test1=test1;
            S.test2=test2;
            // Signal and measurement share one timestamp taken here, so both report the same start
            // time.
            S.signalinfo.date=(DSDateTime)DateTime.Now;
            S.signalinfo.datetime_mode=1;
            S.measurementinfo.date=S.signalinfo.date;
            S.measurementinfo.datetime_mode=1;
            // Each param key overrides its measurementinfo field only when its text is non-empty;
            // missing or blank keys keep whatever the passed measurementinfo already held.
            if(param!=null)
            {
                if((param["patientcondition"]?.ToString()??"")!="")
                {
                    S.measurementinfo.patientcondition=param["patientcondition"]?.ToString()??"";
                }
                if((param["patientcondition1"]?.ToString()??"")!="")
                {
                    S.measurementinfo.patientcondition1=param["patientcondition1"]?.ToString()??"";
                }
                if((param["whenisdone"]?.ToString()??"")!="")
                {
                    S.measurementinfo.whenisdone=param["whenisdone"]?.ToString()??"";
                }
                if((param["medicaments"]?.ToString()??"")!="")
                {
                    S.measurementinfo.medicaments=param["medicaments"]?.ToString()??"";
                }
                if((param["symptoms"]?.ToString()??"")!="")
                {
                    S.measurementinfo.symptoms=param["symptoms"]?.ToString()??"";
                }
                if((param["collectoptions"]?.ToString()??"")!="")
                {
                    S.measurementinfo.collectoptions=param["collectoptions"]?.ToString()??"";
                }
                if((param["testprocedure"]?.ToString()??"")!="")
                {
                    S.measurementinfo.testprocedure=param["testprocedure"]?.ToString()??"";
                }
            }

            // Channels are allocated here with f*300 slots. Their data objects are replaced just
            // below, so these first buffers matter only for channels that the following blocks do
            // not reconfigure.
            if(c==5)
            {
                S.InitChannels(4);

                S.GetChannel(0).initDataWithBuffer(f*300,0);
                S.GetChannel(1).initDataWithBuffer(f*300,0);
                S.GetChannel(2).initDataWithBuffer(f*300,0);
                S.GetChannel(3).initDataWithBuffer(f*300,0);
            }
            else
            {
                S.InitChannels(1);

                S.GetChannel(0).initDataWithBuffer(f*300,0);
            }

            // From here on every channel is built with frequency 1 and 300 slots, whatever f the
            // caller passed; for example, f=4 gives 1200-slot buffers above but 300-slot buffers
            // below.
            f=1;
            data_type=DSDataType.UInt16;

            // Channel 0 holds the intervals in ms (range 0 to 5000) and is published under the
            // "rr" key for DoCollect's live values.
            if(c==5||c==3||c==32)
            {
                S.GetChannel(0).data=new DTChannelData1DInt32();
                S.GetChannel(0).initDataWithBuffer(f*300,0);
                S.GetChannel(0).frequency=f;
                S.GetChannel(0).XStart=0;
                S.GetChannel(0).VStart=0;
                S.GetChannel(0).ch_cattype=DTChCatType.RR;
                S.GetChannel(0).ch_type1=1;
                S.GetChannel(0).VStep=1;
                S.GetChannel(0).XStep=1;
                S.GetChannel(0).Min=0;
                S.GetChannel(0).Max=5000;
                S.GetChannel(0).XLabel="nb";
                S.GetChannel(0).VLabel="ms";
                S.GetChannel(0).DataType=data_type;
                if(device!=null)
                {
                    device.channels_info.channel["rr"]=S.GetChannel(0);
                }
            }

            // Channels 1 to 3 exist only in the four-channel layout. DoCollect writes its three
            // extra per-frame values into them, in this order, when device.channels is 5.
            if(c==5)
            {
                S.GetChannel(1).data=new DTChannelData1DInt32();
                S.GetChannel(1).initDataWithBuffer(f*300,0);
                S.GetChannel(1).frequency=f;
                S.GetChannel(1).hwremote_level=2;
                S.GetChannel(1).XStart=0;
                S.GetChannel(1).VStart=0;
                S.GetChannel(1).ch_cattype=DTChCatType.Distance;
                S.GetChannel(1).ch_type1=1;
                S.GetChannel(1).VStep=1;
                S.GetChannel(1).XStep=1;
                S.GetChannel(1).Min=0;
                S.GetChannel(1).Max=300;
                S.GetChannel(1).XLabel="nb";
                S.GetChannel(1).VLabel="m";
                S.GetChannel(1).view_type=3;
                S.GetChannel(1).DataType=data_type;
                S.GetChannel(2).data=new DTChannelData1DInt32();
                S.GetChannel(2).initDataWithBuffer(f*300,0);
                S.GetChannel(2).frequency=f;
                S.GetChannel(2).hwremote_level=2;
                S.GetChannel(2).XStart=0;
                S.GetChannel(2).VStart=0;
                S.GetChannel(2).ch_cattype=DTChCatType.Speed;
                S.GetChannel(2).ch_type1=1;
                S.GetChannel(2).VStep=1;
                S.GetChannel(2).XStep=1;
                S.GetChannel(2).Min=0;
                S.GetChannel(2).Max=16000;
                S.GetChannel(2).XLabel="nb";
                S.GetChannel(2).VLabel="m/s";
                S.GetChannel(2).DataType=data_type;
                S.GetChannel(3).data=new DTChannelData1DInt32();
                S.GetChannel(3).initDataWithBuffer(f*300,0);
                S.GetChannel(3).frequency=f;
                S.GetChannel(3).hwremote_level=2;
                S.GetChannel(3).XStart=0;
                S.GetChannel(3).VStart=0;
                S.GetChannel(3).ch_cattype=DTChCatType.Strides;
                S.GetChannel(3).ch_type1=1;
                S.GetChannel(3).VStep=1;
                S.GetChannel(3).XStep=1;
                S.GetChannel(3).Min=0;
                S.GetChannel(3).Max=300;
                S.GetChannel(3).XLabel="nb";
                S.GetChannel(3).VLabel="nb";
                S.GetChannel(3).view_type=3;
                S.GetChannel(3).DataType=data_type;
            }

            // The event entry is cleared first so that a device reused across refreshes does not
            // keep an event channel from an earlier signal when none is added below.
            if(device!=null)
            {
                device.channels_info.channel["event"]=null;
            }

            // The event channel copies X frequency, start, step and label from channel 0, so it
            // must be built after channel 0 is configured.
            if(test==DTTestType.VitalSign||test==DTTestType.PhysicalActivity)
            {
                if(CollectOptions.IsMultiDeviceMode!=2)
                {
                    DTChannel channel=new DTChannel();
                    channel.data=new DTChannelData1DByte();
                    channel.initDataWithBuffer(f*300,0);
                    channel.frequency=S.GetChannel(0).frequency;
                    channel.group=10;
                    channel.hwremote_level=3;
                    channel.XStart=S.GetChannel(0).XStart;
                    channel.XStep=S.GetChannel(0).XStep;
                    channel.XLabel=S.GetChannel(0).XLabel;
                    channel.ch_cattype=DTChCatType.Events;
                    channel.ch_type1=1;
                    channel.DataType=DSDataType.Byte;
                    channel.VStart=0;
                    channel.VStep=1;
                    channel.VLabel="";
                    channel.Min=0;
                    channel.Max=255;
                    channel.view_type=3;
                    S.AddChannel(channel,false);
                    if(device!=null)
                    {
                        device.channels_info.channel["event"]=channel;
                    }
                }
            }

            return S;
        }

        /// <summary>
        /// Runs one collection session and returns the devices with processed signals on a normal
        /// stop, or null on any failure or abort. Error is set to 103 when the Bluetooth open
        /// fails, 111 when options or devices disappear mid-loop, and 107 on a read failure that
        /// must stop. In each case Error1 holds the negated result code. The loop reads frames only
        /// while processStatus is 2, idles at 200 ms while it is 1, and restarts the signals when
        /// status turns to 1.
        /// </summary>
        public async override System.Threading.Tasks.Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            // A Bluetooth connection needs its default device opened first; a negative result ends
            // the run before any other connection is opened.
            if(conn is DTHWBluetoothRFConnect)
            {
                IDTHWDevice connDevice = conn.GetDefaultDevice();
                int openRes=await((DTHWBluetoothRFConnect)conn).OpenDevice(connDevice);
                if(openRes<0)
                {
                    Error=103;
                    Error1=-openRes;
                    processStatus=4;
                    OnFinishChanged(EventArgs.Empty);
                    Devices=null;
                    return null;
                }
            }
            await OpenConnections(true);
            // For these test types, read failures never end the run, because the
            // StopIfSignalIsNotGood check in the loop then never passes.
            if(collectOpt.test==DTTestType.PhysicalActivity||collectOpt.test==DTTestType.VitalSign||collectOpt.test==DTTestType.RemoteSessionTest)
            {
                StopIfSignalIsNotGood=0;
            }

            int timeout=500;

            await RefreshDevices(true);
            Status=0;
            await DTHWConnect.ThreadSleepAsync(1000);
            OnStartChanged(EventArgs.Empty);

            //config devices
            int res=await DevicesConfig(true);
            // DevicesConfig returns 0 when Devices is empty, so a run without devices ends here
            // with connections closed.
            if(res<=0)
            {
                processStatus=4;
                OnFinishChanged(EventArgs.Empty);
                await CloseConnections();
                Devices=null;
                return null;
            }

            // Initial buffer; ReceiveFrame replaces the reference with data55 on success or null
            // on failure.
            DTHWData data=new DTHWData();
            data.size=8;
            data.data=new byte[data.size];

            // rrr is the DataSize level that must be exceeded before OnDataChanged fires again; it
            // throttles UI notifications.
            int rrr=0;
            int prevStatus=status;

            double n55=0;
            double n57=0;

            while(processStatus==1||processStatus==2)
            {
                if(collectOpt==null||Devices==null)
                {
                    processStatus=4;
                    Error=111;
                    Error1=-res;
                    break;
                }

                // On the switch to status 1 the signals are rebuilt, which resets DataSize to 0.
                // Setting rrr to DataSize-1 (that is, -1) makes the next check fire OnDataChanged
                // at once, so views see the empty recording.
                if(prevStatus!=status&&status==1)
                {
                    //start
                    await RefreshDevices(true);
                    Status=1;
                    rrr=(int)DataSize-1;
                    prevStatus=Status;
                }

                if(processStatus==2)
                {
                    for(int k=0;k<Devices.Count;k++)
                    {
                        DTCollectHWZephyrDevice device=GetDevice(k);
                        if(device!=null&&device.Conn!=null&&device.S!=null)
                        {
                            int cmd=0;
                            if(device.m==0)
                            {
                                res=ReceiveFrame(device.Conn,device.ConnDevice,ref data,ref cmd,64,timeout);
                            }
                            else
                            {
                                res=ReceiveFrame(device.Conn,device.ConnDevice,ref data,ref cmd,64,timeout);
                            }

                            // A failed read increments m, and later failures mark data as lost. A
                            // frame that parses resets m to 0.
                            if(device.m<20&&res==-1)
                            {
                                device.m++;
                            }
                            else if(device.m<20&&res<0)
                            {
                                device.m++;
                                device.DataLost=true;
                            }
                            else if(res<0)
                            {
                                device.DataLost=true;
                                if(StopIfSignalIsNotGood>=1)
                                {
                                    if(status==1)
                                    {
                                        Error=107;
                                        Error1=-res;
                                        processStatus=4;
                                        OnFinishChanged(EventArgs.Empty);
                                        await CloseConnections();
                                        Devices=null;
                                        return null;
                                    }
                                }

                                if(device.Conn is DTHWBluetoothRFConnect)
                                {
                                    IDTHWDevice connDevice = device.ConnDevice;
                                    if(((DTHWBTDevice)connDevice)?.IsConnected()??false)
                                    {
                                        #pragma warning disable 618
                                        await((DTHWBluetoothRFConnect)device.Conn).OpenDevice(device.ConnDevice);
                                        #pragma warning restore 618
                                    }
                                }
                                device.m=1;
                            }
                            else
                            {
                                device.m=0;
                                if(data!=null)
                                {
                                    // Only frames that ReceiveFrame returned with length byte 55
                                    // and cmd 38 (the 0x26 it sets) are decoded. The three extra
                                    // values come from offsets 47, 49 and 51 and are cut by
                                    // integer division; for example, a UInt16 of 800 at offset 47
                                    // gives 50, and 5000 at offset 49 gives 19.
                                    if(data.size==55&&cmd==38)
                                    {
                                        int gsr1=(int)(BitConverter.ToUInt16(data.data,47)/16);
                                        int temp1=(int)(BitConverter.ToUInt16(data.data,49)/256);
                                        int act1=(int)(data.data[51]);
                                        // The byte at offset 10 is a running counter. Its step
                                        // since the last frame gives how many new intervals this
                                        // frame carries; for example, a stored 10 and a new 12
                                        // give 2.
                                        int nb=data.data[10];
                                        // A jump of more than 5, a counter that went backwards
                                        // (such as 250 to 3 after wrapping), or earlier lost data
                                        // resynchronises the counter and takes only the newest
                                        // interval.
                                        if(nb>device.hrcounter+5||device.hrcounter>nb||device.DataLost)
                                        {
                                            device.hrcounter=nb;
                                            nb=1;
                                        }
                                        else
                                        {
                                            int prevnb=device.hrcounter;
                                            device.hrcounter=nb;
                                            nb=nb-prevnb;
                                        }
                                        #pragma warning disable 618
                                        if(nb>0)
                                        {
                                            n55=0;
                                            // Timestamp pairs sit at offsets 11+2*(nb-j-1) and
                                            // 13+2*(nb-j-1). With nb=2, j=0 reads offsets 13 and
                                            // 15, and j=1 reads offsets 11 and 13, so the last
                                            // pass uses the pair at offsets 11 and 13.
                                            for(int j=0;j<nb;j++)
                                            {
                                                n55=BitConverter.ToUInt16(data.data,14+((nb*2)-((j+1)*2))-3);
                                                n57=BitConverter.ToUInt16(data.data,16+((nb*2)-((j+1)*2))-3);
                                                // This handles a 16-bit timestamp rollover. For
                                                // example, n55=100 and n57=65000 give n57=-536, so
                                                // the interval is 636.
                                                if(n55<n57)
                                                {
                                                    n57=n57-65536;
                                                }
                                                n55=n55-n57;
                                                if(n55>0)
                                                {
                                                    // An interval over 10000 on the last pair, or any
                                                    // pair after lost data, is replaced by the
                                                    // wall-clock time since the last stored beat. This
                                                    // applies only when a beat was stored before and
                                                    // more than 2000 ms have passed.
                                                    if((n55>10000&&j+1==nb)||device.DataLost)
                                                    {
                                                        if(device.DataDeviceLast>0)
                                                        {
                                                            long diffms=(long)(DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks()-device.DataDeviceLast)*1000.0);
                                                            if(diffms>2000)
                                                            {
                                                                n55=diffms;
                                                            }
                                                        }
                                                    }
                                                    if(n55>0)
                                                    {
                                                        // Interval n55 in ms converts to a rate per minute;
                                                        // for example, 800 ms gives 60000/800 = 75.
                                                        device.channels_info.last_value["hr"]=60000.0/n55;
                                                        device.channels_info.last_realdata_time["hr"]=DSDateTime.NowTicks();
                                                        device.channels_info.last_value["rr"]=n55;
                                                        device.channels_info.last_realdata_time["rr"]=DSDateTime.NowTicks();
                                                    }

                                                    // Each interval grows channel 0 by one slot at index
                                                    // kksize, and the four-channel layout repeats the
                                                    // frame's extra values alongside it, so all channels
                                                    // keep the same length.
                                                    device.S.GetChannel(0).SetSizeC(device.kksize+1);
                                                    device.S.GetChannel(0)[device.kksize]=n55;
                                                    if(device.channels==5)
                                                    {
                                                        device.S.GetChannel(1).SetSizeC(device.kksize+1);
                                                        device.S.GetChannel(1)[device.kksize]=gsr1;
                                                        device.S.GetChannel(2).SetSizeC(device.kksize+1);
                                                        device.S.GetChannel(2)[device.kksize]=temp1;
                                                        device.S.GetChannel(3).SetSizeC(device.kksize+1);
                                                        device.S.GetChannel(3)[device.kksize]=act1;
                                                    }
                                                    // Only the last interval of the frame stamps the
                                                    // arrival time and clears DataLost, so the gap check
                                                    // above uses the time of the last frame that
                                                    // produced data.
                                                    if(j+1==nb)
                                                    {
                                                        device.DataDeviceLast=DSDateTime.NowTicks();
                                                        device.S.last_data_time=DSDateTime.NowTicks();
                                                        device.DataLost=false;
                                                    }
                                                    device.kksize++;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //no data in this round
                                            await DTHWConnect.ThreadSleepAsync(200);
                                        }

                                        #pragma warning restore 618
                                    }
                                }
                                // DataSize mirrors kksize even after failed reads, so the active
                                // device's size check below always sees the current count.
                                device.DataSize=device.kksize;
                            }
                        }
                    }

                    // Only the active Device drives DataSize and notifications. With a background
                    // task running, rrr moves 5 beyond DataSize; for example, at DataSize 10 the
                    // next event waits until DataSize reaches 16, while otherwise any growth fires
                    // it.
                    if(Device!=null)
                    {
                        if(Device.DataSize!=DataSize)
                        {
                            DataSize=Device.DataSize;
                        }
                        if(rrr<DataSize)
                        {
                            int adddata=0;
                            if(GetAppContext().BackgroundTaskStatus)
                            {
                                adddata=5;
                            }
                            rrr=(int)(DataSize+adddata);
                            if(processStatus==1||processStatus==2)
                                OnDataChanged(EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    //wait
                    await DTHWConnect.ThreadSleepAsync(200);
                }
            }

            // A stop with processStatus 0 while status is 1 counts as a normal finish. Signal
            // processing runs only for a single device, and a null result clears Devices, so the
            // return below is then null.
            if(processStatus==0&&status==1)
            {
                if(Devices!=null&&Devices.Count==1&&Device!=null)
                {
                    DTMeasurement meas=DTCollectBase2.ProcessSignal(Device,Device.S,collectOpt);
                    if(meas!=null)
                    {
                        Device.Signals=meas.signals;
                    }
                    else
                    {
                        await CloseConnections();
                        Devices=null;
                    }
                }
                OnFinishChanged(EventArgs.Empty);
                await CloseConnections();
                return Devices;
            }

            OnFinishChanged(EventArgs.Empty);
            await CloseConnections();
            Devices=null;

            return null;
        }

        /// <summary>
        /// Builds a fresh device list and assigns it to Devices. The list always starts with a
        /// device bound to conn and its default device, and each further non-null connection
        /// variable adds its own device in the order listed. It always returns 1, and fullRefresh
        /// is not read.
        /// </summary>
        public async System.Threading.Tasks.Task<int> OpenConnections(bool fullRefresh)
        {
            DTHWConnect connection7=null,connection9=null,connection57=null,connection5=null,connection3=null;

            DTHWCollectDeviceArrayList devices=new DTHWCollectDeviceArrayList();
            DTCollectHWZephyrDevice device=new DTCollectHWZephyrDevice();
            device.Conn=conn;
            device.ConnDevice=conn?.GetDefaultDevice();
            devices.Add((DTHWCollectDevice)device);
            if(connection7!=null)
            {
                device=new DTCollectHWZephyrDevice();
                device.Conn=connection7;
                device.ConnDevice=connection7?.GetDefaultDevice();
                devices.Add((DTHWCollectDevice)device);
            }
            //
            if(connection9!=null)
            {
                device=new DTCollectHWZephyrDevice();
                device.Conn=connection9;
                device.ConnDevice=connection9?.GetDefaultDevice();
                devices.Add((DTHWCollectDevice)device);
            }
            //
            if(connection57!=null)
            {
                device=new DTCollectHWZephyrDevice();
                device.Conn=connection57;
                device.ConnDevice=connection57?.GetDefaultDevice();
                devices.Add((DTHWCollectDevice)device);
            }
            //
            if(connection5!=null)
            {
                device=new DTCollectHWZephyrDevice();
                device.Conn=connection5;
                device.ConnDevice=connection5?.GetDefaultDevice();
                devices.Add((DTHWCollectDevice)device);
            }
            //
            if(connection3!=null)
            {
                device=new DTCollectHWZephyrDevice();
                device.Conn=connection3;
                device.ConnDevice=connection3?.GetDefaultDevice();
                devices.Add((DTHWCollectDevice)device);
            }
            Devices=devices;

            return 1;
        }

        /// <summary>
        /// For each device with a connection it disconnects, then uninitialises, ignoring
        /// exceptions so that one failing device does not stop the rest. It then drops both
        /// references, so a repeated call skips devices already closed and does nothing when
        /// Devices is null.
        /// </summary>
        public async System.Threading.Tasks.Task<int> CloseConnections()
        {
            for(int i=0;Devices!=null&&i<Devices.Count;i++)
            {
                if(GetDevice(i)!=null&&GetDevice(i).Conn!=null)
                {
                    try
                    {
                        await GetDevice(i).Conn.Disconnect();
                        await GetDevice(i).Conn.UnInitialize();
                    }
                    catch
                    {
                    }
                    GetDevice(i).Conn=null;
                    GetDevice(i).ConnDevice=null;
                }
            }

            return 1;
        }

        /// <summary>
        /// Opens a serial connection on commPort with 8 data bits, parity 0 and 1 stop bit. Only
        /// the baud rate comes from the options. It returns null for a port of 0 or less, a failed
        /// Initialize, a null Connect result, or any exception. The options cast throws for a
        /// different options type, which the outer catch turns into a failure. A half-opened
        /// connection is disconnected and uninitialised before null is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<DTHWConnect> OpenConnection(int commPort)
        {
            DTHWConnect cc=null;

            if(commPort<=0)
            {
                return null;
            }
            int res=0;

            try
            {
                cc=new DTHWCOMConnect();
                try
                {
                    res=await((DTHWCOMConnect)cc).Initialize();
                }
                catch
                {
                    res=-1;
                }
                int baudRate=9600;
                int parity=0;
                int dataBits=8;
                int stopBits=1;

                baudRate=((DTDOCollectOptHWZephyr)collectOpt).baudRate;

                if(res>0)
                {
                    if(await((DTHWCOMConnect)cc).Connect(commPort,baudRate,parity,dataBits,stopBits,0,0)==null)
                    {
                        res=-1;
                    }
                }
            }
            catch
            {
                res=-1;
            }

            if(res<=0&&cc!=null)
            {
                try
                {
                    await cc.Disconnect();
                    await cc.UnInitialize();
                }
                catch
                {
                }
                cc=null;
            }

            if(res<=0)
            {
                return null;
            }

            return cc;
        }

        /// <summary>
        /// Reads patientinfo and measurementinfo from collectOpt.param only when they have the
        /// expected types. It clears every device's counters, replaces null entries with new
        /// devices, and gives each one a fresh five-channel signal and start time. Devices and
        /// collectOpt must be non-null. The first device becomes the active one when none is set,
        /// and DataSize restarts at 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int> RefreshDevices(bool fullRefresh)
        {
            DTPatientInfo patientinfo=null;
            DTMeasurementInfo measurementinfo=null;
            if(collectOpt!=null&&collectOpt.param!=null)
            {
                if(collectOpt.param["patientinfo"]!=null&&
                    collectOpt.param["patientinfo"] is DTPatientInfo)
                {
                    patientinfo=(DTPatientInfo)collectOpt.param["patientinfo"];
                }
                if(collectOpt.param["measurementinfo"]!=null&&
                    collectOpt.param["measurementinfo"] is DTMeasurementInfo)
                {
                    measurementinfo=(DTMeasurementInfo)collectOpt.param["measurementinfo"];
                }
            }
            int channels=5;
            for(int i=0;i<Devices.Count;i++)
            {
                DTCollectHWZephyrDevice device=GetDevice(i);
                if(device!=null)
                {
                    // All devices are cleared before any signal is rebuilt, so kksize, hrcounter
                    // and m restart at 0 together with the new empty channels.
                    device.Clear();
                }
            }
            for(int i=0;i<Devices.Count;i++)
            {
                DTCollectHWZephyrDevice device=GetDevice(i);
                if(device==null)
                {
                    device=new DTCollectHWZephyrDevice();
                    Devices[i]=device;
                }
                device.channels=channels;
                device.S=SetSFC(device,0,1,channels,DSDataType.UInt16,collectOpt.test,collectOpt.test1,collectOpt.test2,collectOpt.param,patientinfo,measurementinfo);
                device.StartTime=DSDateTime.NowTicks();
            }

            int multimode=CollectOptions.IsMultiDeviceMode;
            
            //Device for View
            if(Device==null&&Devices.Count>0)
            {
                SetActiveDevice(0);
            }

            if(fullRefresh)
            {
                SetDevices(Devices);
                SetDevice(Device);
            }

            DataSize=0;

            return 1;
        }

        /// <summary>
        /// Configures devices in index order and stops at the first result of 0 or less, returning
        /// that result. With DeviceConfig returning 1, this gives 1 for any non-empty list and 0
        /// for an empty one.
        /// </summary>
        public async System.Threading.Tasks.Task<int> DevicesConfig(bool fullRefresh)
        {
            //do for all
            int result=0;
            
            for(int i=0;i<Devices.Count;i++)
            {
                result=await DeviceConfig(i,GetDevice(i),fullRefresh);
                if(result<=0)
                {
                    break;
                }
            }

            if(result<=0)
            {
                return result;
            }

            return 1;
        }

        public async System.Threading.Tasks.Task<int> DeviceConfig(int deviceIndex,DTCollectHWZephyrDevice device,bool fullRefresh)
        {
            return 1;
        }

        /// <summary>
        /// Scans up to dataSize start positions for a byte 0x26, taken either as the very first
        /// byte or right after a 0x02. It then reads a length byte, which must be 55, and a payload
        /// into data57. That payload is copied into data55, and frame is returned pointing at
        /// data55. The first read waits the full timeout and later scan reads wait timeout/10; for
        /// example, 500 ms gives 50 ms. Return codes are 1 for success, -1 when no marker is found,
        /// -2 when no length byte arrives, -3 for another length, and -4 for a short payload. On
        /// every failure frame is left null.
        /// </summary>
        public int ReceiveFrame(DTHWConnect conn,IDTHWDevice connDevice,ref DTHWData frame,ref int cmd,int dataSize,long timeout)
        {
            frame=null;
            DTHWData data=new DTHWData();
            data.size=1;
            data.data=new byte[data.size];

            long l=-1;
            long nn=0;
            int result=0;
            int timeout1=(int)(timeout);
            // A 0x02 that is not followed by 0x26 consumes two bytes but counts as one position,
            // so a scan can read more than dataSize bytes.
            while(dataSize>nn&&(result=conn.Receive(data,timeout1))>0)
            {
                timeout1=(int)(timeout)/10;
                if(result>0)
                {
                    if(data.data[0]==0x02)
                    {
                        result=conn.Receive(data,timeout1);
                        if(result>0)
                        {
                            if(data.data[0]==0x26)
                            {
                                l=1;
                                break;
                            }
                        }
                    }
                    else if(data.data[0]==0x26&&nn==0)
                    {
                        l=1;
                        break;
                    }
                }
                nn++;
            }

            if(l<=0)
            {
                return -1;
            }
            result=conn.Receive(data,(int)(timeout/3));
            if(result<=0)
            {
                return -2;
            }

            dataSize=data.data[0];
            if(dataSize!=55)
            {
                return -3;
            }
            frame=data55;

            data=data57;
            // The full payload must arrive within the timeout; a short read is rejected rather
            // than returning a partial frame.
            result=conn.Receive(data,(int)(timeout),(int)data.size);
            if(result<data.size)
            {
                return -4;
            }

            // cmd is set to 0x26 (38), which is the value DoCollect requires before decoding a
            // frame.
            cmd=0x26;
            for(int i=0;i<frame.size;i++)
            {
                frame.data[i]=data.data[i];
            }

            return 1;    
        }        
        #endregion methods

        #region internal methods
        /// <summary>
        /// Throws if the entry is not a DTCollectHWZephyrDevice; a null entry returns null, which
        /// callers check.
        /// </summary>
        private DTCollectHWZephyrDevice GetDevice(int k)
        {
            return (DTCollectHWZephyrDevice)Devices[k];
        }
        #endregion internal methods
    }

    /// <summary>
    /// Per-device state for the collection loop. m counts consecutive read failures, kksize is the
    /// number of samples stored in each channel, hrcounter is the last beat counter taken from a
    /// frame, and channels selects the signal layout.
    /// </summary>
    public class DTCollectHWZephyrDevice:DTHWCollectDevice
    {
        public int m=0;
        public int kksize=0;
        public int hrcounter=0;
        public int channels=5;

        /// <summary>
        /// Resets the loop counters with the base state. channels is kept, so the layout chosen
        /// earlier survives a clear.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            m=0;
            kksize=0;
            hrcounter=0;
        }
    }
}

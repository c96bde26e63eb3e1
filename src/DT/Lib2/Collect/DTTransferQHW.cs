/*
 * Downloads stored recordings from a device over the QHW protocol and lists each one as a
 * transfer-file device. DoCollect opens a Bluetooth RF link when that is the connection type,
 * finds the device ID and reads its info strings into the collect options. It then checks the
 * family against the options' class, sets the device clock and calls GetFileRecord for each file.
 * GetFileRecord reads one file packet by packet and parses it, while the shared processStatus
 * field pauses or stops the transfer and dataSize counts bytes across files. Failures set Error,
 * Error1 and processStatus 4, raise the finish event and return null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.BLL;
using GALRALIX.DT.Lib2.Measure;
using GALRALIX.DT.Lib2.IO.BMF;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Transfer class for QHW-protocol devices; both constructors only pass their arguments to
    /// DTTransferBase.
    /// </summary>
    public class DTTransferQHW : DTTransferBase
    {
        public DTTransferQHW(GALRALIX.Lib.Ctrl.IDSContext c)
            : base(c)
        {
        }
        public DTTransferQHW(GALRALIX.Lib.Ctrl.IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co)
            : base(c, conn1, co)
        {
        }

        public override async Task<GALRALIX.DT.Lib2.Collect.DTHWCollectDeviceArrayList> DoCollect()
        {
            // Only a Bluetooth RF connection is opened here; other connection types are used as
            // given. A failed open gives Error 103, with the negated open result in Error1.
            if (this.conn is GALRALIX.DT.Lib2.Collect.DTHWBluetoothRFConnect)
            {
                DTHWBluetoothRFConnect bt_conn = (GALRALIX.DT.Lib2.Collect.DTHWBluetoothRFConnect)this.conn;

                IDTHWDevice defaultDevice = this.conn.GetDefaultDevice();
                int nRet1 = await bt_conn.OpenDevice(defaultDevice);

                if (nRet1 < 0)
                {
                    this.Error = 103;
                    this.Error1 = -nRet1;
                    this.processStatus = 4;
                    this.OnFinishChanged(EventArgs.Empty);

                    this.Devices = null;
                    return null;
                }
            }

            GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptQHW co = (GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptQHW)this.collectOpt;

            // Every command below goes through this protocol wrapper, and every exit path from
            // here on closes it.
            GALRALIX.DT.Lib2.Collect.DTQHWProtocol conn1 = new GALRALIX.DT.Lib2.Collect.DTQHWProtocol(this.conn, "");

            this.Devices = new GALRALIX.DT.Lib2.Collect.DTHWCollectDeviceArrayList();
            OnStartChanged(EventArgs.Empty);

            // Waits one second after the start event before sending the first command.
            await GALRALIX.Lib.Utils.DSAsyncHelper.SleepAsync(1000);

            int nRet, n;
            nRet = 0;

            // The count goes into nRet, and only the ID of device index 0 is used. A failed call,
            // a count of zero or an ID of 0 aborts with Error 104.
            n = conn1.cmGetDeviceCount(out nRet);
            byte deviceID = 0;
            n = conn1.cmGetDeviceID(0, out deviceID);

            if (n < 0 || nRet <= 0 || deviceID <= 0)
            {
                this.Error = 104;
                this.Error1 = -n;
                this.processStatus = 4;
                this.OnFinishChanged(EventArgs.Empty);

                conn1.Close();
                return null;
            }

            string strVersion = "";

            (n, strVersion) = await conn1.cmTestCommunication(deviceID);

            // A failed communication test aborts with Error 104. On success, the returned version
            // string is kept on the protocol object.
            if (n < 0)
            {
                this.Error = 104;
                this.Error1 = -n;
                this.processStatus = 4;
                this.OnFinishChanged(EventArgs.Empty);

                conn1.Close();
                return null;
            }

            conn1.ProtocolVersion = strVersion;

            // Device info indices 3, 2, 1 and 0 give the software, hardware, serial and family
            // strings. Each reply is cut at its first zero byte; for example, bytes 'H','W','6',0
            // give "HW6". A failed or empty reply leaves that option field unchanged.
            IList<byte> data = null;
            (n, data) = await conn1.cmGetDeviceInfo(deviceID, 3);

            if (n > 0 && data != null)
            {
                int ll = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i] <= 0)
                        break;
                    ll = ll + 1;
                }

                co.hwSW = DTQHWProtocol.GetASCIIString(data, 0, ll);
            }

            (n, data) = await conn1.cmGetDeviceInfo(deviceID, 2);

            if (n > 0 && data != null)
            {
                int ll = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i] <= 0)
                        break;
                    ll = ll + 1;
                }

                co.hwHW = DTQHWProtocol.GetASCIIString(data, 0, ll);
            }

            (n, data) = await conn1.cmGetDeviceInfo(deviceID, 1);

            if (n > 0 && data != null)
            {
                int ll = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i] <= 0)
                        break;
                    ll = ll + 1;
                }

                co.hwSN = DTQHWProtocol.GetASCIIString(data, 0, ll);
            }

            (n, data) = await conn1.cmGetDeviceInfo(deviceID, 0);

            if (n > 0 && data != null)
            {
                int ll = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i] <= 0)
                        break;
                    ll = ll + 1;
                }

                co.hwFamily = DTQHWProtocol.GetASCIIString(data, 0, ll);
            }

            // The reported family must match the class of the collect options, otherwise n becomes
            // -1. HW6T also accepts the HW6D options and HW4T the HW4 options, while HW10D and
            // HW10V use the HW10C options. A family not listed passes.
            n = 1;

            if (co.hwFamily == "HW6" || co.hwFamily == "HW6A")
            {
                if (!(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6A))
                    n = -1;
            }

            if (co.hwFamily == "HW6C" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6C))
                n = -1;

            if (co.hwFamily == "HW6D" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6D))
                n = -1;

            if (co.hwFamily == "HW6T" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6T) && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6D))
                n = -1;

            if (co.hwFamily == "HW6E" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6E))
                n = -1;

            if (co.hwFamily == "HW10C" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C))
                n = -1;

            if (co.hwFamily == "HW10D" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C))
                n = -1;

            if (co.hwFamily == "HW10V" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C))
                n = -1;

            if (co.hwFamily == "HW10T" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10T))
                n = -1;

            if (co.hwFamily == "HW10" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10))
                n = -1;

            if (co.hwFamily == "HW5" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5))
                n = -1;

            if (co.hwFamily == "HW8" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8))
                n = -1;

            if (co.hwFamily == "HW7" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7))
                n = -1;

            if (co.hwFamily == "HW7T" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T))
                n = -1;

            if (co.hwFamily == "HW3" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3))
                n = -1;

            if (co.hwFamily == "HW4" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4))
                n = -1;

            if (co.hwFamily == "HW4T" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4T) && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4))
                n = -1;

            if ((co.hwFamily == "HW9A" || co.hwFamily == "HW9"))
            {
                if (!(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9A))
                    n = -1;
            }

            if ((co.hwFamily == "HW9S2" || co.hwFamily == "HW9S"))
            {
                if (!(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2))
                    n = -1;
            }

            if (co.hwFamily == "HW9E" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E))
                n = -1;

            if (co.hwFamily == "HW9S3" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3))
                n = -1;

            if (co.hwFamily == "HW9N" && !(co is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N))
                n = -1;

            // A family mismatch aborts with Error 104 and Error1 = 1, and clears the device list
            // created above.
            if (n < 0)
            {
                this.Error = 104;
                this.Error1 = -n;
                this.processStatus = 4;
                this.OnFinishChanged(EventArgs.Empty);

                conn1.Close();
                if (Devices != null)
                {
                    Devices.DisposeAndClear();
                }
                this.Devices = null;
                return null;
            }

            // Reads settings block 1 and replaces its first six bytes with the local time: the
            // year as an offset from 1900 so it fits a byte, then month, day, hour, minute and
            // second. The block is then written back. The transfer continues whatever the write
            // returns, and a failed read skips the update.
            data = null;
            (n, data) = await conn1.cmGetSystemSettings(deviceID, 1);

            if (n > 0 && data != null)
            {
                data[0] = (byte)(DateTime.Now.Year - 1900);
                data[1] = (byte)DateTime.Now.Month;
                data[2] = (byte)DateTime.Now.Day;
                data[3] = (byte)DateTime.Now.Hour;
                data[4] = (byte)DateTime.Now.Minute;
                data[5] = (byte)DateTime.Now.Second;

                n = await conn1.cmSetSystemSettings(deviceID, 1, data);
            }

            // A failed file-count request aborts with Error 105.
            int nbFileRecords = 0;
            (n, nbFileRecords) = await conn1.cmGetFileCount(deviceID);

            if (n < 0)
            {
                this.Error = 105;
                this.Error1 = -n;
                this.processStatus = 4;
                this.OnFinishChanged(EventArgs.Empty);

                conn1.Close();
                return null;
            }

            // A status of 0 from the count request, as opposed to a count of 0, aborts with Error
            // 106 and Error1 = -1.
            if (n == 0)
            {
                this.Error = 106;
                this.Error1 = -1;
                this.processStatus = 4;
                this.OnFinishChanged(EventArgs.Empty);

                conn1.Close();
                return null;
            }

            DSArrayList<DTSignal> arrSignal = new DSArrayList<DTSignal>();

            // dataSize is reset once here and accumulates across all files read in the loop.
            this.dataSize = 0;
            for (int i = 0; i < nbFileRecords; i++)
            {
                DTSignal signal = null;

                // Files are addressed by index 0 to count-1, passed as a byte. Any null record
                // aborts the whole transfer with Error 107 and discards the records already read.
                signal = await GetFileRecord(deviceID, (byte)i, conn1);

                if (signal == null)
                {
                    this.Error = 107;
                    this.Error1 = 1;
                    this.processStatus = 4;
                    this.OnFinishChanged(EventArgs.Empty);

                    conn1.Close();
                    return null;
                }

                arrSignal.Add(signal);

                // Leaves the loop once processStatus is neither 1 nor 2, so a stop request ends
                // the transfer after the current file.
                if (this.processStatus != 1 && this.processStatus != 2)
                {
                    break;
                }
            }

            // Statuses 0, 1 and 2 count as a completed transfer. The stop event fires, and each
            // collected signal is wrapped in a DTHWDeviceTransferFile and registered through
            // AddDevice and SetDevices.
            if (this.processStatus == 0 || this.processStatus == 1 || this.processStatus == 2)
            {
                this.OnStopChanged(EventArgs.Empty);

                this.Devices = new GALRALIX.DT.Lib2.Collect.DTHWCollectDeviceArrayList();

                for (int i = 0; i < nbFileRecords; i++)
                {
                    if (arrSignal[i] == null)
                        continue;

                    this.AddDevice(new DTHWDeviceTransferFile(arrSignal[i]));
                }

                this.SetDevices(this.Devices);

                this.OnFinishChanged(EventArgs.Empty);

                conn1.Close();
                return this.Devices;
            }
            else
            {
                // Any other status returns null after the finish event, without setting an error.
                this.OnFinishChanged(EventArgs.Empty);
                conn1.Close();

                return null;
            }
        }

        /// <summary>
        /// Reads one file fully into memory and parses it. It returns null on a failed request, an
        /// incomplete read, a stop request or a file type other than 0 or 1, and DoCollect treats
        /// that null as Error 107.
        /// </summary>
        public virtual async Task<GALRALIX.DT.Lib1.DO.Signal.DTSignal> GetFileRecord(byte deviceID, byte fileID,
            GALRALIX.DT.Lib2.Collect.DTQHWProtocol conn1)
        {
            GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptQHW co = (GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptQHW)this.collectOpt;

            DTSignal signal = new DTSignal();
            signal.measurementinfo = new DTMeasurementInfo();
            signal.patientinfo = new DTPatientInfo();
            signal.signalinfo = new DTSignalInfo();

            var strRet = await conn1.cmGetFileInfo(deviceID, fileID);
            if (strRet.status <= 0 || strRet.file_size <= 0)
            {
                return null;
            }

            // Each packet request is capped at 512 bytes.
            if (strRet.pck_size > 512)
                strRet.pck_size = 512;

            int p = await conn1.cmFileOpen(deviceID, fileID, 0);

            if (p <= 0)
            {
                return null;
            }

            // The buffer is sized from the reported file size; any bytes in a packet past that
            // size are dropped.
            byte[] data = new byte[strRet.file_size];
            int rrr = 0;

            int offset = 0;

            // The first packet is requested before the loop. The loop continues while packets
            // arrive, the file is incomplete and processStatus is 1 or 2.
            var strRet2 = await conn1.cmFileRead(deviceID, offset, strRet.pck_size);

            IList<byte> data0 = strRet2.retB;

            while (data0 != null && data0.Count > 0 && offset < strRet.file_size &&
                (this.processStatus == 1 || this.processStatus == 2))
            {

                // Only status 2 reads. Status 1 idles in 100 ms steps until the status changes, so
                // the transfer can be paused and resumed.
                if (this.processStatus == 2)
                {
                    for (int j = 0; j < data0.Count; j++)
                    {
                        if (offset + j >= data.Length)
                            break;
                        data[offset + j] = data0[j];
                    }

                    offset = offset + data0.Count;

                    // OnDataChanged fires only when dataSize passes rrr, and rrr then moves 512
                    // bytes beyond it. With 512-byte packets, the event fires at 512 (rrr becomes
                    // 1024), skips 1024, and fires at 1536 (rrr becomes 2048), so it comes about
                    // every other packet. rrr restarts at 0 for each file, so each file's first
                    // packet fires the event.
                    this.dataSize = this.dataSize + data0.Count;
                    if (rrr < this.dataSize)
                    {
                        rrr = (int)this.dataSize + 512;
                        this.OnDataChanged(EventArgs.Empty);
                    }

                    var strRet1 = await conn1.cmFileRead(deviceID, offset, strRet.pck_size);

                    data0 = strRet1.retB;
                }
                else
                {
                    await DSAsyncHelper.SleepAsync(100);
                }
            }

            // The file is closed before the checks below, whether or not the read finished.
            await conn1.cmFileClose(deviceID, fileID);

            // A short read, whether from packets running out or a stop, yields null.
            if (offset < strRet.file_size)
            {
                return null;
            }

            if (this.processStatus != 1 && this.processStatus != 2)
            {
                return null;
            }

            DTMeasurement measurement = null;

            // Only file types 0 and 1 are parsed. For any other type, measurement stays null and
            // the check below returns null.
            if (strRet.file_type == 0 ||
                strRet.file_type == 1)
            {
                measurement = await DTFileRead.MeasurementFromQHW(this.DSC, data);
                if (measurement == null)
                {
                    return null;
                }
            }

            if (measurement == null || measurement.GetSize() <= 0 || measurement[0] == null || measurement[0].Size == 0)
            {
                return null;
            }

            // The first signal of the parsed measurement replaces the empty signal made at the
            // top.
            signal = measurement[0];

            // The file info's timestamp overrides the signal dates only when year, month and day
            // are all positive.
            if (strRet.year > 0 && strRet.month > 0 && strRet.day > 0)
            {
                signal.measurementinfo.date = (GALRALIX.Lib.Utils.DSDateTime)new DateTime(strRet.year, strRet.month, strRet.day, strRet.hour, strRet.min, strRet.sec);
                signal.signalinfo.date = signal.measurementinfo.date;
            }

            return signal;
        }

        /// <summary>
        /// Deletes every file using the fixed device ID 1. Returns the negative result when
        /// deletion fails, 1 when it succeeds and 0 when there is no connection.
        /// </summary>
        public virtual async Task<int> EraceAllRecords()
        {
            byte deviceID = 1;

            if (conn != null)
            {
                string strVersion = "";

                GALRALIX.DT.Lib2.Collect.DTQHWProtocol conn1 = new GALRALIX.DT.Lib2.Collect.DTQHWProtocol(conn, "");

                int n;
                (n, strVersion) = await conn1.cmTestCommunication(deviceID);

                // The version is stored only when the test succeeds; deletion is attempted either
                // way.
                if (n > 0)
                {
                    conn1.ProtocolVersion = strVersion;
                }

                n = await conn1.cmFileDeleteAll(deviceID);

                conn1.Close();

                if (n < 0)
                {
                    return n;
                }

                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}

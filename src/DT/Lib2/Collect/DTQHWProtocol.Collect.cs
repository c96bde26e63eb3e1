/*
 * Sends command frames to the device over `conn` and reads back and unpacks the replies used for
 * device discovery, collection control and data packets. `cmSendReceiveFrame` runs one exchange:
 * it optionally drains the input buffer, sends, waits, receives, and then checks the reply's frame
 * type and command. It folds every failure into one negative status code. The command methods
 * build a `DTQHWDataFrame` with a command code (0, 1, 2, 3, 10 or 39) and a byte payload. They
 * parse the reply at fixed offsets whose widths depend on the shared `cmV12`, `cmV14` and
 * `cmCollectDataTakeFrameType` settings. Logging goes to `ifs` only when `do_log` is positive.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.IO;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTQHWProtocol
    {
        /// <summary>
        /// Runs one request/reply exchange and returns `(1, reply)` on success. Failures map to
        /// bands: a send failure s becomes -100+s (for example -1 gives -101), and a receive
        /// failure r becomes -200+r. A null reply gives -1, a wrong reply frame type gives -2, and
        /// a command mismatch gives -3. A device error reply gives -300 minus its first data byte,
        /// and any exception gives -4. A null `inFrame` skips the buffer drain, the send and every
        /// reply check, so the next incoming frame is simply read.
        /// </summary>
        public (int status, DTQHWDataFrame outFrame) cmSendReceiveFrame(DTQHWDataFrame inFrame, int delay)
        {
            try
            {
                int status = 0;
                if (inFrame != null)
                {
                    // Bytes already waiting are read away before the new request goes out so they
                    // are not taken as its reply. This happens only when more than one byte is
                    // waiting and the count reaches `DEVICE_MAXERROR_DATASIZE`; smaller leftovers
                    // stay in the buffer.
                    if (do_clear_buffer)
                    {
                        var av = conn.GetAvailableBytesToRead(device);
                        if (av > 1 && av >= DEVICE_MAXERROR_DATASIZE)
                        {
                            var incoming_data2 = new DTHWData();
                            incoming_data2.size = (uint)av;
                            incoming_data2.data = new byte[incoming_data2.size];
                            conn.Receive(device, incoming_data2, 1);
                        }
                    }
                    status = cmSendFrame(inFrame);
                    // The send status is kept inside the -100 band, so callers can tell a send
                    // failure from a receive failure.
                    if (status < 0)
                        return (-100 + status, null);
                }
                // The pause runs only for a positive delay. It comes between the send and the
                // read, whether or not a frame was sent.
                if (delay > 0)
                    DSAsyncHelper.Sleep(delay);
                // Only a negative receive status counts as a failure here. A zero status falls
                // through to the null-frame check below.
                var in_data = cmReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
                if (in_data.status < 0)
                {
                    if (do_log > 0 && ifs != null)
                    {
                        // The log entry records the current millisecond, a tick count and the
                        // receive error, all as ASCII text.
                        byte[] bs = System.Text.Encoding.ASCII.GetBytes("{R[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + ",ERROR=" + in_data.status.ToString() + "]}\n");
                        ifs.Write(bs, 0, bs.Length);
                    }
                    return (-200 + in_data.status, null);
                }
                var frame = in_data.outFrame;
                if (frame == null)
                {
                    if (do_log > 0 && ifs != null)
                    {
                        byte[] bs = System.Text.Encoding.ASCII.GetBytes("{R[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + ",ERROR Frame==null]}\n");
                        ifs.Write(bs, 0, bs.Length);
                    }
                    // A reply that was received without a frame is reported as the plain -1 code,
                    // outside the -200 band.
                    return (-1, null);
                }
                if (do_log > 0 && frame != null && ifs != null)
                {
                    // Each received frame is logged as a text header with its address, command,
                    // size and type fields, followed by raw payload bytes.
                    byte[] bs = System.Text.Encoding.ASCII.GetBytes("{R[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + "," + frame.Count.ToString() + "]" +
                        "[dID=" + frame.dID + ",deviceAddr=" + frame.deviceAddr + ",clientAddr=" + frame.clientAddr + ",cmd=" + frame.cmd.ToString() + ",dataSize=" + frame.dataSize.ToString() + ",frameType=" + frame.frameType.ToString() + "][");
                    ifs.Write(bs, 0, bs.Length);
                    // Only the first 40 payload bytes are written, so a 300-byte frame logs 40
                    // bytes and a 12-byte frame logs all 12.
                    int ket_size = frame.Count;
                    if (ket_size > 40)
                        ket_size = 40;
                    ifs.Write(GetByteArray(frame.data), 0, ket_size);
                    bs = System.Text.Encoding.ASCII.GetBytes("]}\n");
                    ifs.Write(bs, 0, bs.Length);
                }
                // Each request frame type must get its paired reply type: 0 to 129, 128 to 1, 3 to
                // 193, 192 to 4, 131 to 196 and 195 to 132. Any other request type is not checked.
                if (inFrame != null)
                {
                    if (inFrame.frameType == 0)
                    {
                        if (frame.frameType != 129)
                            return (-2, null);
                    }
                    if (inFrame.frameType == 128)
                    {
                        if (frame.frameType != 1)
                            return (-2, null);
                    }
                    if (inFrame.frameType == 3)
                    {
                        if (frame.frameType != 193)
                            return (-2, null);
                    }
                    if (inFrame.frameType == 192)
                    {
                        if (frame.frameType != 4)
                            return (-2, null);
                    }
                    if (inFrame.frameType == 131)
                    {
                        if (frame.frameType != 196)
                            return (-2, null);
                    }
                    if (inFrame.frameType == 195)
                    {
                        if (frame.frameType != 132)
                            return (-2, null);
                    }
                    // Command 128 in the reply carries an error code in data byte 0. An error byte
                    // of 5 returns -305, and this check runs before the command-echo check.
                    if (frame.cmd == 128)
                        return (-300 - frame[0], null);
                    // Apart from the error case, the reply must echo the request's command code.
                    if (frame.cmd != inFrame.cmd)
                        return (-3, null);
                }
                return (1, frame);
            }
            catch (Exception e)
            {
                // Every exception, from the connection or from reading the frame, collapses to -4
                // and loses its details.
                return (-4, null);
            }
        }

        /// <summary>
        /// Returns the number of bytes that were waiting, whether or not they were read away, or -1
        /// on any exception. The buffer is drained only under the same condition used before a
        /// send: more than one byte and at least `DEVICE_MAXERROR_DATASIZE`.
        /// </summary>
        public async ValueTask<int> ClearInputBufferAsync()
        {
            try
            {
                var av = conn.GetAvailableBytesToRead(device);
                if (av > 1 && av >= DEVICE_MAXERROR_DATASIZE)
                {
                    var incoming_data2 = new DTHWData();
                    incoming_data2.size = (uint)av;
                    incoming_data2.data = new byte[incoming_data2.size];
                    await conn.ReceiveAsync(device, incoming_data2, 1);
                }
                return av;
            }
            catch (Exception e)
            {
                return -1;
            }
        }
        /// <summary>
        /// Blocking counterpart of `ClearInputBufferAsync`, with the same drain rule and the same
        /// return values.
        /// </summary>
        public int ClearInputBuffer()
        {
            try
            {
                var av = conn.GetAvailableBytesToRead(device);
                if (av > 1 && av >= DEVICE_MAXERROR_DATASIZE)
                {
                    var incoming_data2 = new DTHWData();
                    incoming_data2.size = (uint)av;
                    incoming_data2.data = new byte[incoming_data2.size];
                    conn.Receive(device, incoming_data2, 1);
                }
                return av;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Always reports a single device with status 1; the connection is not queried.
        /// </summary>
        public int cmGetDeviceCount(out int count)
        {
            count = 1;
            return 1;
        }

        /// <summary>
        /// Always answers device ID 1 with status 1, whatever index is passed.
        /// </summary>
        public int cmGetDeviceID(byte deviceConnIndex, out byte dID)
        {
            dID = 1;
            return 1;
        }

        /// <summary>
        /// Sends command 0 with an empty payload and decodes the reply payload as UTF-8. The
        /// decoded string is stored in `ProtocolVersion` and also returned. Any non-positive
        /// exchange status is passed back with a null string.
        /// </summary>
        public async ValueTask<(int status, string protocol_version)> cmTestCommunication(byte dID)
        {
            // Waits 100 ms before the first exchange, then waits 50 ms between send and read.
            await DTHWConnect.ThreadSleepAsync(100);
            IList<byte> bdata = new byte[0];
            // A device ID of 0 is replaced by 1 here and in the discovery methods below.
            if (dID == 0)
                dID = 1;
            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                0, bdata.Count, bdata);

            var in_data = await cmSendReceiveFrameAsync(outFrame, 50);
            if (in_data.status <= 0)
                return (in_data.status, null);
            var frame = in_data.outFrame;
            if (in_data.outFrame == null)
                return (-1, null);
            var reply = DSConvert.GetUTF8String(GetByteArray(frame.data), 0, frame.Count);
            ProtocolVersion = reply;
            return (1, reply);
        }
        /// <summary>
        /// Sends command 39, with an optional search string as payload, and parses the list of
        /// devices in the reply. The result is `(1, count, list)`. `count` is reply byte 0 as
        /// reported by the device. The list is null when the reply holds no whole 33-byte record.
        /// Any failed or empty reply gives -1.
        /// </summary>
        public async ValueTask<(int status, int count, IList<(int index, byte dID, string deviceType, string deviceSN)> devices)> cmFindDeviceID(byte dID = 1, string search = null)
        {
            if (dID == 0)
                dID = 1;
            IList<byte> bdata = new byte[0];
            if (search != null)
            {
                // Each character is cast straight to one byte, which keeps only its low 8 bits. A
                // terminating zero byte follows, so "AB" is sent as three bytes.
                bdata = new byte[search.Length + 1];
                for (int i = 0; i < search.Length; i++)
                    bdata[i] = (byte)search[i];
                bdata[search.Length] = (byte)0;
            }
            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                39, bdata.Count, bdata);

            var in_data = await cmSendReceiveFrameAsync(outFrame, 10);
            if (in_data.status <= 0 || in_data.outFrame == null || in_data.outFrame.Count <= 0)
                return (-1, 0, null);
            // The device-reported count is kept separately from the number of records that are
            // actually parsed below.
            var count = (int)(ulong)in_data.outFrame[0];
            // Records are 33 bytes each and start after the count byte. A 67-byte reply gives 2
            // records, at offsets 1 and 34; a 20-byte reply gives none.
            var records = in_data.outFrame.Count / 33;
            if (records > 0)
            {
                var devices = new DSArrayList<(int index, byte dID, string deviceType, string deviceSN)>();
                var index = 1;
                var bs = GetByteArray(in_data.outFrame.data);
                (int, byte, string, string) data = default;
                for (int i = 0; i < records; i++)
                {
                    // The record index is zero-based, taken from the loop position.
                    data.Item1 = i;
                    data.Item2 = in_data.outFrame[index];
                    // Each record holds a 1-byte device ID, then a 16-byte ASCII type string at
                    // offset +1, then a 16-byte ASCII serial string at offset +17.
                    data.Item3 = DSConvert.GetASCIIString(bs, index + 1, 16, true);
                    data.Item4 = DSConvert.GetASCIIString(bs, index + 1 + 16, 16, true);
                    devices.Add(data);
                    index += 33;
                }
                return (1, count, devices);
            }
            return (1, count, null);
        }
        /// <summary>
        /// Picks the `device_index`-th discovered device (counting from zero) that matches the
        /// wanted type and subtype, and returns its ID. The second element is the device-reported
        /// count. On success the third element is the number of matching devices. When no type and
        /// no index are requested, no discovery is sent and the call answers `(1, 1, 1, dID)`.
        /// </summary>
        public async ValueTask<(int status, int count, int selected, byte dID)> cmFindDeviceID1(byte dID = 1, DT.Lib1.DO.Collect.DTHWType deviceType = DT.Lib1.DO.Collect.DTHWType.Unknown, int deviceType1 = 0, int device_index = 0)
        {
            if (dID == 0)
                dID = 1;
            if (deviceType == DT.Lib1.DO.Collect.DTHWType.Unknown && device_index == 0)
                return (1, 1, 1, dID);
            var status = await cmFindDeviceID(dID, null);
            // If discovery fails or reports no devices, a plain request for index 0 still succeeds
            // with the given ID. Asking for a later index returns -1 with ID 0.
            if (status.status <= 0 || status.count <= 0)
            {
                if (device_index > 0)
                    return (-1, 1, 1, 0);
                return (1, 1, 1, dID);
            }
            // A positive reported count with no parsed records gives -2.
            if (status.devices == null || status.devices.Count <= 0)
                return (-2, status.count, 0, 0);
            int count = 0;
            int selected = -1;
            for (int i = 0; i < status.devices.Count; i++)
            {
                var device = status.devices[i];
                DT.Lib1.DO.Collect.DTHWType dtype = DT.Lib1.DO.Collect.DTHWType.Unknown;
                int dtype1 = 0;
                // The type string is matched by substring in this order, and the first match wins.
                // For example, "HW7T" and "HW7" both become HW7, and any string containing "HW3"
                // becomes HW3 before later tests run. `dtype1` is set only for the HW4T and HW10T
                // families, with 4 or 3; other types keep 0.
                if (device.deviceType?.IndexOf("HW3") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW3;
                else if (device.deviceType?.IndexOf("HW7T") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW7;
                else if (device.deviceType?.IndexOf("HW7") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW7;
                else if (device.deviceType?.IndexOf("HW8") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW8;
                else if (device.deviceType?.IndexOf("HW4") >= 0 && device.deviceSN?.IndexOf("04U") >= 0)
                {
                    // Serial-number tests come before the type-suffix tests. A type "HW10T" whose
                    // serial contains "10U" therefore gets subtype 4, not 3.
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW4T;
                    dtype1 = 4;
                }
                else if (device.deviceType?.IndexOf("HW4") >= 0 && device.deviceSN?.IndexOf("04T") >= 0)
                {
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW4T;
                    dtype1 = 3;
                }
                else if (device.deviceType?.IndexOf("HW4U") >= 0)
                {
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW4T;
                    dtype1 = 4;
                }
                else if (device.deviceType?.IndexOf("HW4T") >= 0)
                {
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW4T;
                    dtype1 = 3;
                }
                else if (device.deviceType?.IndexOf("HW4") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW4;
                else if (device.deviceType?.IndexOf("HW10") >= 0 && device.deviceSN?.IndexOf("10U") >= 0)
                {
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10T;
                    dtype1 = 4;
                }
                else if (device.deviceType?.IndexOf("HW10") >= 0 && device.deviceSN?.IndexOf("10T") >= 0)
                {
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10T;
                    dtype1 = 3;
                }
                else if (device.deviceType?.IndexOf("HW10U") >= 0)
                {
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10T;
                    dtype1 = 4;
                }
                else if (device.deviceType?.IndexOf("HW10T") >= 0)
                {
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10T;
                    dtype1 = 3;
                }
                else if (device.deviceType?.IndexOf("HW6D") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW6D;
                else if (device.deviceType?.IndexOf("HW6T") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW6D;
                else if (device.deviceType?.IndexOf("HW6C") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW6C;
                else if (device.deviceType?.IndexOf("HW6E") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW6E;
                else if (device.deviceType?.IndexOf("HW10C") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10C;
                else if (device.deviceType?.IndexOf("HW10D") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10C;
                else if (device.deviceType?.IndexOf("HW10V") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10C;
                else if (device.deviceType?.IndexOf("HW10A") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10A;
                else if (device.deviceType?.IndexOf("HW10") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW10A;
                else if (device.deviceType?.IndexOf("HW9S3") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW9S3;
                else if (device.deviceType?.IndexOf("HW9S2") >= 0 || device.deviceType?.IndexOf("HW9S") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW9S2;
                else if (device.deviceType?.IndexOf("HW9E") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW9E;
                else if (device.deviceType?.IndexOf("HW9N") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW9N;
                else if (device.deviceType?.IndexOf("HW9A") >= 0 || device.deviceType?.IndexOf("HW9") >= 0)
                    dtype = DT.Lib1.DO.Collect.DTHWType.HW9A;
                // An Unknown request accepts every device, and a request for HW10T also accepts
                // devices classed as HW4T. Any other request needs an exact type match.
                if (deviceType == DT.Lib1.DO.Collect.DTHWType.Unknown || (deviceType == DT.Lib1.DO.Collect.DTHWType.HW10T && (dtype == DT.Lib1.DO.Collect.DTHWType.HW10T || dtype == DT.Lib1.DO.Collect.DTHWType.HW4T)) || deviceType == dtype)
                {
                    // The subtype filter applies only to HW10T requests. There `deviceType1` 0 or
                    // 2 accepts either subtype, and 3 or 4 must equal `dtype1`.
                    if (deviceType != DT.Lib1.DO.Collect.DTHWType.HW10T || deviceType1 == 0 || deviceType1 == 2 || deviceType1 == dtype1)
                    {
                        // `count` is the ordinal among matching devices only. With matches at list
                        // positions 0 and 1 and `device_index` 1, `selected` becomes 1.
                        if (count == device_index)
                            selected = i;
                        count++;
                    }
                }
            }
            // No match at the requested ordinal gives -3, together with the number of devices that
            // did match.
            if (selected < 0)
                return (-3, status.count, count, 0);
            return (1, status.count, count, status.devices[selected].dID);
        }

        /// <summary>
        /// Sends command 1 with the collection mode, plus `param` when `cmV14` is set. On success
        /// it returns reply data byte 0 as a value from 0 to 255, or 1 if the reply has no data. A
        /// failed exchange returns its status unchanged.
        /// </summary>
        public async ValueTask<int> cmCollect(byte dID, byte mode, byte param = 0)
        {
            IList<byte> bdata = new byte[1];
            // Later protocol levels take a two-byte payload [mode, param]; earlier ones take only
            // [mode].
            if (cmV14 >= 1)
            {
                bdata = new byte[2];
                bdata[0] = mode;
                bdata[1] = param;
            }
            else
                bdata[0] = mode;

            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                1, bdata.Count, bdata);

            var in_data = await cmSendReceiveFrameAsync(outFrame, 10);
            if (in_data.status <= 0)
                return in_data.status;
            var frame = in_data.outFrame;
            // This reads the reply payload directly; `frame` is not checked for null here.
            if (frame.data?.Count > 0)
                return (int)(ulong)frame.data[0];
            return 1;
        }

        /// <summary>
        /// Blocking request for one data packet (command 2). It unpacks the packet ID, the
        /// more-data flag and the payload into a `DTQHWProtocol_CollectDataTake`, whose `status` is
        /// 1 on success. Otherwise `status` holds the exchange status or -1.
        /// </summary>
        public DTQHWProtocol_CollectDataTake csCollectDataTake(byte dID, byte channelGroupID, byte pck, int pck_size, int delay, int acknowledge_awaiting)
        {
            var collectionStatus = new DTQHWProtocol_CollectDataTake();
            collectionStatus.pck_id = 0;
            collectionStatus.has_more_data = false;
            collectionStatus.pck_data = null;

            IList<byte> bdata = null;
            // An `acknowledge_awaiting` of 0 adds a fifth payload byte of 2. Any other value sends
            // only the four bytes [group, packet, size low/high].
            if (acknowledge_awaiting == 0)
            {
                bdata = new byte[5];
                bdata[0] = channelGroupID;
                bdata[1] = pck;
                // The packet size is cut to 16 bits, so 70000 is sent as 4464. It is split with
                // `BitConverter`, so the byte order follows the host's.
                var data = BitConverter.GetBytes((ushort)pck_size);
                bdata[2] = data[0];
                bdata[3] = data[1];
                if (acknowledge_awaiting == 0)
                    bdata[4] = 2;
                if (acknowledge_awaiting == 1)
                    bdata[4] = 1;
            }
            else
            {
                bdata = new byte[4];
                bdata[0] = channelGroupID;
                bdata[1] = pck;
                var data = BitConverter.GetBytes((ushort)pck_size);
                bdata[2] = data[0];
                bdata[3] = data[1];
            }

            // The wait between send and read is at least 5 ms in this blocking form.
            if (delay < 5)
                delay = 5;
            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                2, bdata.Count, bdata);
            var in_data = cmSendReceiveFrame(outFrame, delay);
            if (in_data.status <= 0)
            {
                collectionStatus.status = in_data.status;
                return collectionStatus;
            }
            var frame = in_data.outFrame;
            if (frame == null)
            {
                collectionStatus.status = -1;
                return collectionStatus;
            }
            // The reply begins with the packet ID: 4 bytes when `cmV14` is set, otherwise 2.
            int offset = 0;
            if (cmV14 >= 1)
            {
                collectionStatus.pck_id = ToUInt32(frame.data, 0);
                offset += 4;
            }
            else
            {
                collectionStatus.pck_id = ToUInt16(frame.data, 0);
                offset += 2;
            }
            // With `cmCollectDataTakeFrameType` 1, a 2-byte status follows, and values 1 or 3 in
            // its first byte mean more data is waiting. In every other case `has_more_data` stays
            // false.
            if (cmCollectDataTakeFrameType == 1)
            {
                collectionStatus.has_more_data = (frame.data[offset] == 1 || frame.data[offset] == 3) ? true : false;
                offset += 2;
            }
            else
                collectionStatus.has_more_data = false;
            // The rest of the frame is copied out as the packet. With `cmV14` set and frame type
            // 1, a 106-byte reply leaves 6 header bytes and a 100-byte packet.
            collectionStatus.pck_data = new byte[frame.Count - offset];
            for (int i = 0; i < frame.Count - offset; i++)
                collectionStatus.pck_data[i] = frame[i + offset];
            if (do_log > 0 && ifs != null)
            {
                byte[] bs = Encoding.ASCII.GetBytes("{DataTake[" + pck + "," + pck_size + "," + collectionStatus.pck_id + "," +
                    collectionStatus.pck_data.Count.ToString() + "]}\n");
                ifs.Write(bs, 0, bs.Length);
            }
            //Frame can be Disposed Now.
            frame.data = null;

            // The frame's data was cleared just above, so only the copied `pck_data` stays alive
            // after this point.
            collectionStatus.status = 1;
            return collectionStatus;
        }
        /// <summary>
        /// Asynchronous form of `csCollectDataTake` with the same payload layout and reply parsing.
        /// It also returns -1 when the reply carries no data.
        /// </summary>
        public async ValueTask<DTQHWProtocol_CollectDataTake> cmCollectDataTake(byte dID, byte channelGroupID, byte pck, int pck_size, int delay, int acknowledge_awaiting)
        {
            var collectionStatus = new DTQHWProtocol_CollectDataTake();
            collectionStatus.pck_id = 0;
            collectionStatus.has_more_data = false;
            collectionStatus.pck_data = null;

            IList<byte> bdata = null;
            if (acknowledge_awaiting == 0)
            {
                bdata = new byte[5];
                bdata[0] = channelGroupID;
                bdata[1] = pck;
                var bytes = BitConverter.GetBytes((ushort)pck_size);
                bdata[2] = bytes[0];
                bdata[3] = bytes[1];
                if (acknowledge_awaiting == 0)
                    bdata[4] = 2;
                if (acknowledge_awaiting == 1)
                    bdata[4] = 1;
            }
            else
            {
                bdata = new byte[4];
                bdata[0] = channelGroupID;
                bdata[1] = pck;
                var bytes = BitConverter.GetBytes((ushort)pck_size);
                bdata[2] = bytes[0];
                bdata[3] = bytes[1];
            }

            // The minimum wait here is 3 ms, lower than the 5 ms floor of the blocking form.
            if (delay < 3)
                delay = 3;
            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                2, bdata.Count, bdata);
            var in_data = await cmSendReceiveFrameAsync(outFrame, delay);
            if (in_data.status <= 0)
            {
                collectionStatus.status = in_data.status;
                return collectionStatus;
            }
            var frame = in_data.outFrame;
            if (frame == null)
            {
                collectionStatus.status = -1;
                return collectionStatus;
            }
            // This guard stops the header reads below from indexing an empty payload.
            if (frame.data == null || frame.data.Count <= 0)
            {
                collectionStatus.status = -1;
                return collectionStatus;
            }
            int offset = 0;
            if (cmV14 >= 1)
            {
                collectionStatus.pck_id = ToUInt32(frame.data, 0);
                offset += 4;
            }
            else
            {
                collectionStatus.pck_id = ToUInt16(frame.data, 0);
                offset += 2;
            }
            if (cmCollectDataTakeFrameType == 1)
            {
                collectionStatus.has_more_data = (frame.data[offset] == 1 || frame.data[offset] == 3) ? true : false;
                offset += 2;
            }
            else
                collectionStatus.has_more_data = false;
            collectionStatus.pck_data = new byte[frame.Count - offset];
            for (int i = 0; i < frame.Count - offset; i++)
                collectionStatus.pck_data[i] = frame[i + offset];
            if (do_log > 0 && ifs != null)
            {
                byte[] bs = Encoding.ASCII.GetBytes("{DataTake[" + pck + "," + pck_size + "," + collectionStatus.pck_id + "," +
                    collectionStatus.pck_data.Count.ToString() + "]}\n");
                ifs.Write(bs, 0, bs.Length);
            }
            //Frame can be Disposed Now.
            frame.data = null;

            collectionStatus.status = 1;
            return collectionStatus;
        }
        /// <summary>
        /// Reads one more data packet reply without building a request, and parses it exactly as
        /// `cmCollectDataTake` does. `pck` and `pck_size` appear only in the log line.
        /// </summary>
        public async ValueTask<DTQHWProtocol_CollectDataTake> cmCollectDataTakeRead(byte dID, byte channelGroupID, byte pck, int pck_size, int delay, int acknowledge_awaiting)
        {
            var collectionStatus = new DTQHWProtocol_CollectDataTake();
            collectionStatus.pck_id = 0;
            collectionStatus.has_more_data = false;
            collectionStatus.pck_data = null;

            // A null request means no frame is sent and no reply-type check is made before the
            // packet is read.
            var in_data = await cmSendReceiveFrameAsync(null, delay);
            if (in_data.status <= 0)
            {
                collectionStatus.status = in_data.status;
                return collectionStatus;
            }
            var frame = in_data.outFrame;
            if (frame == null)
            {
                collectionStatus.status = -1;
                return collectionStatus;
            }
            if (frame.data == null || frame.data.Count <= 0)
            {
                collectionStatus.status = -1;
                return collectionStatus;
            }
            int offset = 0;
            if (cmV14 >= 1)
            {
                collectionStatus.pck_id = ToUInt32(frame.data, 0);
                offset += 4;
            }
            else
            {
                collectionStatus.pck_id = ToUInt16(frame.data, 0);
                offset += 2;
            }
            if (cmCollectDataTakeFrameType == 1)
            {
                collectionStatus.has_more_data = (frame.data[offset] == 1 || frame.data[offset] == 3) ? true : false;
                offset += 2;
            }
            else
                collectionStatus.has_more_data = false;
            collectionStatus.pck_data = new byte[frame.Count - offset];
            for (int i = 0; i < frame.Count - offset; i++)
                collectionStatus.pck_data[i] = frame[i + offset];
            if (do_log > 0 && ifs != null)
            {
                byte[] bs = Encoding.ASCII.GetBytes("{DataTake[" + pck + "," + pck_size + "," + collectionStatus.pck_id + "," +
                    collectionStatus.pck_data.Count.ToString() + "]}\n");
                ifs.Write(bs, 0, bs.Length);
            }
            //Frame can be Disposed Now.
            frame.data = null;

            collectionStatus.status = 1;
            return collectionStatus;
        }

        /// <summary>
        /// Blocking read of one unsolicited frame, with a null request and no delay. The frame is
        /// accepted only if its command is 9 and is then handed to the frame parser. A non-positive
        /// read status is passed back unchanged in `status`.
        /// </summary>
        public DTQHWProtocol_CollectAutoDataTake csCollectAutoDataTake(byte dID)
        {
            var in_data = cmSendReceiveFrame(null, 0);
            if (in_data.status <= 0 || in_data.outFrame == null)
                return new DTQHWProtocol_CollectAutoDataTake() { status = in_data.status };
            if (in_data.outFrame == null || in_data.outFrame.cmd != 9)
                return new DTQHWProtocol_CollectAutoDataTake() { status = -1 };
            return cmCollectAutoDataTake(in_data.outFrame);
        }
        /// <summary>
        /// Asynchronous form of `csCollectAutoDataTake`, with the same command-9 filter.
        /// </summary>
        public async ValueTask<DTQHWProtocol_CollectAutoDataTake> cmCollectAutoDataTake(byte dID)
        {
            var in_data = await cmSendReceiveFrameAsync(null, 0);
            if (in_data.status <= 0 || in_data.outFrame == null)
                return new DTQHWProtocol_CollectAutoDataTake() { status = in_data.status };
            if (in_data.outFrame == null || in_data.outFrame.cmd != 9)
                return new DTQHWProtocol_CollectAutoDataTake() { status = -1 };
            return cmCollectAutoDataTake(in_data.outFrame);
        }

        /// <summary>
        /// Unpacks an automatically pushed data frame (command 9) into a
        /// `DTQHWProtocol_CollectAutoDataTake`. All fields are first reset to neutral defaults, so
        /// a rejected frame returns them with `status` -1.
        /// </summary>
        public DTQHWProtocol_CollectAutoDataTake cmCollectAutoDataTake(DTQHWDataFrame outFrame)
        {
            var collectionStatus = new DTQHWProtocol_CollectAutoDataTake();
            collectionStatus.channelGroupID = 0;
            collectionStatus.channelGroupType = 0;
            collectionStatus.pck_type = 0;
            collectionStatus.frequencyType = DTQHWFrequencyType.Uncnown;
            collectionStatus.bitsType = DTQHWBitsType.Unknown;
            collectionStatus.pck_size = -1;
            collectionStatus.timestamp = 0;
            collectionStatus.pck_id = 0;
            collectionStatus.pck_data = null;

            if (outFrame == null || outFrame.cmd != 9)
            {
                collectionStatus.status = -1;
                return collectionStatus;
            }
            // Frames of 9 bytes or fewer are rejected; both protocol levels use the same bound
            // here.
            if (outFrame.Count <= (cmV12 >= 1 ? 9 : 9))
            {
                collectionStatus.status = -1;
                return collectionStatus;
            }
            int offset = 0;
            // The header is read with a running offset: 1 byte group ID, then the group type (2
            // bytes at level 12 or 14, otherwise 1), then one byte each for packet type, frequency
            // type and bit type.
            collectionStatus.channelGroupID = outFrame[offset++];
            if (cmV14 >= 1)
            {
                collectionStatus.channelGroupType = ToUInt16(outFrame.data, offset);
                offset += 2;

                // `pck_size` is the frame length minus the whole header. At level 14 that is
                // 1+2+3+4+4+2 = 16 bytes, at level 12 it is 1+2+3+4+2 = 12, and earlier it is
                // 1+1+3+4+2 = 11.
                collectionStatus.pck_size = outFrame.Count - 16;
            }
            else if (cmV12 >= 1)
            {
                collectionStatus.channelGroupType = ToUInt16(outFrame.data, offset);
                offset += 2;

                collectionStatus.pck_size = outFrame.Count - 12;
            }
            else
            {
                collectionStatus.channelGroupType = outFrame[offset++];

                collectionStatus.pck_size = outFrame.Count - 11;
            }
            // The frequency and bit type bytes are cast straight to their enums without range
            // checks.
            collectionStatus.pck_type = outFrame[offset++];
            collectionStatus.frequencyType = (DTQHWFrequencyType)outFrame[offset++];
            collectionStatus.bitsType = (DTQHWBitsType)outFrame[offset++];

            // A 4-byte timestamp follows the type bytes at every protocol level.
            collectionStatus.timestamp = ToUInt32(outFrame.data, offset);
            offset += 4;
            // Level 14 adds a 4-byte packet ID and a 2-byte packet status. Earlier levels carry
            // only a 2-byte ID, and `pck_status` is left unset.
            if (cmV14 >= 1)
            {
                collectionStatus.pck_id = ToUInt32(outFrame.data, offset);
                offset += 4;
                collectionStatus.pck_status = ToUInt16(outFrame.data, offset);
                offset += 2;
            }
            else
            {
                collectionStatus.pck_id = ToUInt16(outFrame.data, offset);
                offset += 2;
            }

            // The payload is everything after the header. For example, an 111-byte frame at the
            // earliest level gives offset 11 and 100 payload bytes, matching `pck_size`.
            collectionStatus.pck_data = new byte[outFrame.Count - offset];
            for (int i = 0; i < outFrame.Count - offset; i++)
                collectionStatus.pck_data[i] = outFrame[i + offset];

            if (do_log > 0 && ifs != null)
            {
                byte[] bs = Encoding.ASCII.GetBytes("{AutoDataTake[" + collectionStatus.channelGroupID + "," + collectionStatus.channelGroupType + "," +
                    collectionStatus.pck_type + "," + collectionStatus.frequencyType + "," + collectionStatus.bitsType + "," + collectionStatus.pck_size + "," +
                    collectionStatus.timestamp + "," + collectionStatus.pck_id + "," + collectionStatus.pck_data.Count.ToString() + "]}\n");
                ifs.Write(bs, 0, bs.Length);
            }
            //Frame can be Disposed Now.
            outFrame.data = null;

            // Success is set only after the frame's data has been released, so `pck_data` is the
            // only copy left.
            collectionStatus.status = 1;
            return collectionStatus;
        }

        /// <summary>
        /// Sends command 10 with a single mode byte and returns the send status. No reply is read.
        /// </summary>
        public int csKeepAlive(byte dID, byte mode)
        {
            IList<byte> bdata = new byte[1];
            bdata[0] = mode;
            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                10, bdata.Count, bdata);
            if (outFrame != null)
                return cmSendFrame(outFrame);
            else
                return 1;
        }
        /// <summary>
        /// Asynchronous keep-alive. Like the blocking form, it only sends and never waits for a
        /// reply.
        /// </summary>
        public async ValueTask<int> cmKeepAlive(byte dID, byte mode)
        {
            IList<byte> bdata = new byte[1];
            bdata[0] = mode;
            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                10, bdata.Count, bdata);
            if (outFrame != null)
                return await cmSendFrameAsync(outFrame);
            else
                return 1;
        }

        /// <summary>
        /// Sends command 3 with a header of group and level followed by property bytes, waiting 30
        /// ms before the read. It returns 1 on success or the failing exchange status; the reply
        /// content is not used.
        /// </summary>
        public async ValueTask<int> cmSetCollectProperties(byte dID, byte channelGroupID, byte mode, byte level, IList<byte> bdata)
        {
            // Payloads of 14 and 30 bytes grow by two, to 16 and 32, so every property byte fits
            // after the two header bytes. At any other length the frame keeps the input length,
            // and the last two input bytes are not copied.
            var blength = bdata.Count;
            if (blength == 14)
                blength = 16;
            else if (blength == 30)
                blength = 32;
            IList<byte> zdata = new byte[blength];
            zdata[0] = channelGroupID;
            // The mode goes in the high nibble of byte 0. Group 2 with mode 3 gives 50, and the
            // byte cast drops any bits of mode above 15.
            if (mode > 0)
                zdata[0] |= (byte)(mode << 4);
            zdata[1] = level;
            // Property bytes are shifted two places right, so input byte 0 lands at payload byte
            // 2.
            for (int i = 2; i < zdata.Count; i++)
                zdata[i] = bdata[i - 2];
            var outFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,
                3, zdata.Count, zdata);
            var in_data = await cmSendReceiveFrameAsync(outFrame, 30);
            if (in_data.status <= 0)
                return in_data.status;
            return 1;
        }
    }
}

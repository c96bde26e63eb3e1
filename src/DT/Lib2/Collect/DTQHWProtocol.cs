/*
 * Frames commands to and from a hardware device over a DTHWConnect and checks the replies.
 * ProtocolVersion and the constructor decide the wire handling: a DTQHWDataFrameConnect is given
 * frame objects directly, EncodingType 2 or 3 sends through the B64 helpers, and any other
 * connection gets raw bytes. cmSendReceiveFrameAsync ties it together: it can drain stale input,
 * sends one frame, waits, receives one frame and checks that the reply's frame type and cmd match
 * the request. Results are signed status codes, and each layer adds its own offset to the failure
 * codes beneath it. When logging is on, every sent and received frame is also appended to a shared
 * log stream.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib2.Collect.Model;
using GALRALIX.Lib.Utils;
using System.Text;
using GALRALIX.DT.Lib2.Base;
using System.IO;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTQHWProtocol
    {
        /// <summary>
        /// Not read by the send or receive paths below; each frame carries its own frameType.
        /// </summary>
        public byte frameType = 0;	//1-2B

        /// <summary>
        /// Only the value 1 makes Close and SetLog close the log stream, while any value above 0
        /// makes the send and receive paths write records.
        /// </summary>
        public int do_log = 0;
        /// <summary>
        /// Sequence number written into each send record, incremented once per logged frame.
        /// </summary>
        public int do_log_command_count = 0;

        /// <summary>
        /// Log stream; when it is null, no record is written even if do_log is set.
        /// </summary>
        Stream ifs = null;
        /// <summary>
        /// Its runtime type picks the send and receive path, so it must be set before any cm call.
        /// </summary>
        public DTHWConnect conn = null;	//DTQHWDataFrameConnect
        public IDTHWDevice device = null;

        /// <summary>
        /// Closes the log stream only when do_log is 1 and ignores errors while closing; after
        /// this, conn and device are null, so further sends or receives cannot reach a device.
        /// </summary>
        public void Close()
        {
            if (do_log == 1)
            {
                try
                {
                    if (ifs != null)
                    {
                        ifs.Close();
                    }
                }
                catch
                {
                }
                ifs = null;
            }
            conn = null;
            device = null;
        }
        public string SecurityKey
        {
            get
            {
                return security_key;
            }
            set
            {
                security_key = value;
                // Blank strings of 6, 4, 2 or 0 spaces become null, so the decoder is given null
                // rather than a padded blank key.
                if (security_key == "      " || security_key == "    " || security_key == "  " || security_key == "")
                {
                    security_key = null;
                }
            }
        }
        string security_key = ""; //security_key

        string protocolVersion = ""; //protocol_version
        public string ProtocolVersion
        {
            get
            {
                return protocolVersion;
            }
            set
            {
                protocolVersion = value;
                // Only a 6-character version can change EncodingType, from its fifth character:
                // "Q150B1" gives 2 and "Q150C1" gives 3. Any other letter or length leaves the
                // earlier value, for example one taken from a WiFi host device.
                if (protocolVersion != null && protocolVersion.Length == 6)
                {
                    if (protocolVersion[4] == 'B')
                    {
                        EncodingType = 2;
                    }
                    if (protocolVersion[4] == 'C')
                    {
                        EncodingType = 3;
                    }
                }
                // Versions at or before 1.0, plus the "Q100" and "09" prefixes, keep frame type 0;
                // everything else, including 1.1, gets 1.
                if (protocolVersion == null || protocolVersion == "" || protocolVersion == "1.0" || protocolVersion.IndexOf("1.0.") == 0 || protocolVersion.IndexOf("Q100") == 0 || protocolVersion.IndexOf("09") == 0) //DTQMobileGather1
                {
                    cmCollectDataTakeFrameType = 0;
                }
                else
                {
                    cmCollectDataTakeFrameType = 1;
                }
                // Sets the three capability flags as a group: 1.4 to 1.6 turn on all three, 1.3
                // turns on V13 and V12, 1.2 turns on only V12, and anything else clears them. For
                // example, "Q150B1" takes the 1.5 branch and sets all three. The null check must
                // come first, because the later branches call IndexOf on the string.
                if (protocolVersion == null || protocolVersion == "" || protocolVersion.IndexOf("1.0.") == 0 || protocolVersion.IndexOf("1.1.") == 0 || protocolVersion.IndexOf("Q100") == 0 || protocolVersion.IndexOf("09") == 0) //DTQMobileGather1
                {
                    cmV14 = 0;
                    cmV13 = 0;
                    cmV12 = 0;
                }
                else if (protocolVersion == "1.6" || protocolVersion.IndexOf("1.6.") == 0 || protocolVersion.IndexOf("Q160") == 0)
                {
                    cmV14 = 1;
                    cmV13 = 1;
                    cmV12 = 1;
                }
                else if (protocolVersion == "1.5" || protocolVersion.IndexOf("1.5.") == 0 || protocolVersion.IndexOf("Q150") == 0)
                {
                    cmV14 = 1;
                    cmV13 = 1;
                    cmV12 = 1;
                }
                else if (protocolVersion == "1.4" || protocolVersion.IndexOf("1.4.") == 0 || protocolVersion.IndexOf("Q140") == 0)
                {
                    cmV14 = 1;
                    cmV13 = 1;
                    cmV12 = 1;
                }
                else if (protocolVersion == "1.3" || protocolVersion.IndexOf("1.3.") == 0 || protocolVersion.IndexOf("Q130") == 0)
                {
                    cmV14 = 0;
                    cmV13 = 1;
                    cmV12 = 1;
                }
                else if (protocolVersion == "1.2" || protocolVersion.IndexOf("1.2.") == 0 || protocolVersion.IndexOf("Q120") == 0)
                {
                    cmV12 = 1;
                    cmV13 = 0;
                    cmV14 = 0;
                }
                else
                {
                    cmV12 = 0;
                    cmV13 = 0;
                    cmV14 = 0;
                }
            }
        }
        /// <summary>
        /// Source addresses for the cmSendFrame overload that builds its own frame; the constructor
        /// sets them from dAddr and cAddr.
        /// </summary>
        public string deviceAddr = "";
        public string clientAddr = "";
        /// <summary>
        /// 1 sends raw bytes; 2 or 3 send and receive through the B64 helpers and are passed to
        /// B64DecodePackage.
        /// </summary>
        public int EncodingType = 1;
        public DTQHWProtocol()
        {
        }
        /// <summary>
        /// Uses the connection's default device, or a null device when the connection is null.
        /// </summary>
        public DTQHWProtocol(DTHWConnect c, string protocolVersion)
            : this(c, c == null ? null : c.GetDefaultDevice(), protocolVersion, "", "", true)
        {
        }
        public DTQHWProtocol(DTHWConnect c, IDTHWDevice d, string protocolVersion)
            : this(c, d, protocolVersion, "", "", true)
        {
        }
        /// <summary>
        /// The order matters: EncodingType and SecurityKey are first copied from a WiFi host
        /// device, and then ProtocolVersion is set, which can override EncodingType from the
        /// version's fifth character. Input-buffer clearing stays on only for connection types not
        /// listed here, and it is always turned off when logging is on.
        /// </summary>
        public DTQHWProtocol(DTHWConnect c, IDTHWDevice d, string protocolVersion, string dAddr, string cAddr, bool autoLog = true)
        {
            conn = c;
            device = d;

            deviceAddr = dAddr;
            clientAddr = cAddr;

            if (d is DTHWWiFiHostDevice)
            {
                EncodingType = ((DTHWWiFiHostDevice)d).EncodingType;
                SecurityKey = ((DTHWWiFiHostDevice)d).SecurityKey;

            }
            ProtocolVersion = protocolVersion; //1.1

            if (c != null)
            {
                // File connections, stream connections that are not COM, and frame connections
                // skip the drain before each send.
                if (c is DTHWFileConnect || (c is DTHWStreamConnect && !(c is DTHWCOMConnect)) || c is DTQHWDataFrameConnect)
                {
                    do_clear_buffer = false;
                }
            }
            if (c != null && c is DTHWBluetoothRFConnect)
            {
                do_clear_buffer = false;
            }

            // Logging comes from the global OPT_LOG setting and can be switched off by passing
            // autoLog false.
            if (autoLog && MivoNexContext.Global.GetDTPropDataInt("OPT_LOG") >= 1L)
            {
                do_log = 1;
                do_clear_buffer = false;
            }
            ifs = null;
            if (do_log == 1)
            {
                try
                {
                    // Opens DTQHW.bin in the application data folder; if this fails, ifs stays
                    // null and all log writes are skipped while do_log remains 1.
                    ifs = DSStorageUtils.OpenFileSync(DSStorageUtils.GetApplicationDataFilePath("DTQHW.bin"), FileAccess.Write, 1);
                }
                catch
                {
                    ifs = null;
                }
            }
        }
        /// <summary>
        /// Runs Close at finalization, so a log stream opened here is closed even if Close is never
        /// called.
        /// </summary>
        ~DTQHWProtocol()
        {
            Close();
        }
        /// <summary>
        /// The old stream is closed only when the previous do_log was 1. The new stream is then
        /// kept, and Close will close it later if do_log1 is 1.
        /// </summary>
        public void SetLog(int do_log1, Stream ifs1)
        {
            if (do_log == 1)
            {
                try
                {
                    if (ifs != null)
                    {
                        ifs.Close();
                    }
                }
                catch
                {
                }
                ifs = null;
            }
            do_log = do_log1;
            ifs = ifs1;
        }
        /// <summary>
        /// Set by the ProtocolVersion setter.
        /// </summary>
        int cmCollectDataTakeFrameType = 0; //0:yesno,1:autosetsize
        /// <summary>
        /// These three flags are set together by the ProtocolVersion setter.
        /// </summary>
        public int cmV12 = 0;//DTQMobileGather
        public int cmV13 = 0;//EarZ
        public int cmV14 = 0;//MobileDAQManaged Abnormal5
        /// <summary>
        /// Returns -1 for a null frame; on the raw path, a GetFrame result of 0 or less is passed
        /// back unchanged.
        /// </summary>
        public int cmSendFrame(DTQHWDataFrame inFrame)
        {
            if (inFrame == null)
            {
                return -1;
            }
            int ret = -1;
            if (conn is DTQHWDataFrameConnect)
            {
                // Frame connections receive the frame object itself, so no encoding and no log
                // record happen on this path.
                ret = (int)((DTQHWDataFrameConnect)conn).Send(device, inFrame);
            }
            else
            {

                IList<byte> data = null;

                ret = inFrame.GetFrame(out data);

                if (ret <= 0)
                {
                    return ret;
                }
                if (data == null)
                {
                    return -1;
                }
                // The B64 path sends the serialized bytes through B64SendFrame; the plain path
                // converts them with GetHWData and sends them on the connection.
                if (EncodingType == 2 || EncodingType == 3)
                {
                    ret = B64SendFrame(data, 1);
                }
                else
                {
                    ret = conn.Send(device, GetHWData(data));
                }
                // A record is written whether or not the send succeeded:
                // "{S[ms,ticks,count,len,len][header fields][raw frame bytes]}" followed by a
                // newline.
                if (do_log > 0 && data.Count > 0 && ifs != null)
                {
                    Encoding enc = Encoding.ASCII;
                    byte[] fdata = enc.GetBytes("{S[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + "," + (do_log_command_count++).ToString() + "," + data.Count.ToString() + "," + data.Count.ToString() + "][dID=" + inFrame.dID.ToString() + ",deviceAddr=" + inFrame.deviceAddr + ",clientAddr=" + inFrame.clientAddr + ",cmd=" + inFrame.cmd.ToString() + ",dataSize=" + inFrame.dataSize.ToString() + ",frameType=" + inFrame.frameType.ToString() + "][");
                    ifs.Write(fdata, 0, fdata.Length);
                    ifs.Write(GetByteArray(data), 0, data.Count);
                    fdata = Encoding.ASCII.GetBytes("]}\n");
                    ifs.Write(fdata, 0, fdata.Length);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same steps as cmSendFrame, with sends awaited; the B64 path first copies the frame into
        /// a byte array.
        /// </summary>
        public async ValueTask<int> cmSendFrameAsync(DTQHWDataFrame inFrame)
        {
            if (inFrame == null)
            {
                return -1;
            }
            int ret = -1;
            if (conn is DTQHWDataFrameConnect)
            {
                ret = (int)await ((DTQHWDataFrameConnect)conn).SendAsync(device, inFrame);
            }
            else
            {

                IList<byte> data = null;

                ret = inFrame.GetFrame(out data);

                if (ret <= 0)
                {
                    return ret;
                }
                if (data == null)
                {
                    return -1;
                }
                if (EncodingType == 2 || EncodingType == 3)
                {
                    byte[] bdata = GetByteArray(data);
                    ret = await B64SendFrameAsync(bdata, 1);
                }
                else
                {
                    ret = await conn.SendAsync(device, GetHWData(data));
                }
                if (do_log > 0 && data.Count > 0 && ifs != null)
                {
                    Encoding enc = Encoding.ASCII;
                    byte[] fdata = enc.GetBytes("{S[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + "," + (do_log_command_count++).ToString() + "," + data.Count.ToString() + "," + data.Count.ToString() + "][dID=" + inFrame.dID.ToString() + ",deviceAddr=" + inFrame.deviceAddr + ",clientAddr=" + inFrame.clientAddr + ",cmd=" + inFrame.cmd.ToString() + ",dataSize=" + inFrame.dataSize.ToString() + ",frameType=" + inFrame.frameType.ToString() + "][");
                    ifs.Write(fdata, 0, fdata.Length);
                    ifs.Write(GetByteArray(data), 0, data.Count);
                    fdata = Encoding.ASCII.GetBytes("]}\n");
                    ifs.Write(fdata, 0, fdata.Length);
                }
            }
            return ret;
        }
        /// <summary>
        /// Builds the frame with this instance's deviceAddr and clientAddr, then sends it through
        /// the blocking path.
        /// </summary>
        public int cmSendFrame(byte dID, byte frameType, byte cmd, int dataSize, IList<byte> data)
        {
            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, cmd, dataSize, data);
            return cmSendFrame(inFrame);
        }
        /// <summary>
        /// When true, cmSendReceiveFrameAsync reads away pending input before sending.
        /// </summary>
        public bool do_clear_buffer = true;//输出命令之前情况输入缓冲区
        /// <summary>
        /// Returns (1, frame) on success or a negative status with a null frame.
        /// </summary>
        public (int status, DTQHWDataFrame outFrame) cmReceiveFrame(long timeout_datasize, long timeout)
        {
            if (conn is DTQHWDataFrameConnect)
            {
                // The timeout is narrowed to int here.
                DTQHWDataFrame ret_frame = ((DTQHWDataFrameConnect)conn).Receive(device, (int)timeout, 100);
                if (ret_frame == null)
                {
                    return (-1, null);
                }

                return (1, ret_frame);
            }
            else if (EncodingType == 2 || EncodingType == 3)
            {
                DTQHWDataFrame ret_frame = null;
                (int ret, IList<byte> input_bytes) = B64ReceiveFrame(timeout_datasize, timeout);
                // Status codes on the B64 path: a receive failure of -1 becomes -6001; a decode
                // status of 3 becomes -5003; a null decode result with status 0 becomes -5000; and
                // a parse failure such as a checksum error of -6 becomes -4006.
                if (ret > 0)
                {
                    IList<byte> package_bytes = input_bytes;
                    int ret_fs = 0;
                    if (package_bytes != null)
                    {
                        // The decoder takes the encoding type and key, and reports failure through
                        // a positive ret_fs.
                        package_bytes = B64DecodePackage(package_bytes, 0, package_bytes.Count, out ret_fs, EncodingType, SecurityKey);
                    }
                    if (package_bytes != null && ret_fs <= 0)
                    {
                        (int ret11, DTQHWDataFrame ret_frame11) = cmReceiveFrame1(package_bytes);
                        ret = ret11;
                        if (ret > 0)
                        {
                            ret_frame = ret_frame11;
                        }
                        else
                        {
                            ret = -4000 + ret;
                        }
                    }
                    else
                    {
                        ret = -5000 - ret_fs;
                    }
                }
                else
                {
                    ret = -6000 + ret;
                }
                return (ret, ret_frame);
            }
            else
            {
                return cmReceiveFrame1(timeout_datasize, timeout);
            }
        }
        /// <summary>
        /// Same branching as cmReceiveFrame. Only the frame-connection and raw paths are awaited;
        /// the B64 branch calls the same blocking B64ReceiveFrame and in-memory parser.
        /// </summary>
        public async ValueTask<(int ret, DTQHWDataFrame ret_frame)> cmReceiveFrameAsync(long timeout_datasize, long timeout)
        {
            if (conn is DTQHWDataFrameConnect)
            {
                DTQHWDataFrame ret_frame = await ((DTQHWDataFrameConnect)conn).ReceiveAsync(device, (int)timeout, 100);

                if (ret_frame == null)
                {
                    return (-1, null);
                }

                return (1, ret_frame);
            }
            else if (EncodingType == 2 || EncodingType == 3)
            {
                DTQHWDataFrame ret_frame = null;
                (int ret, IList<byte> input_bytes) = B64ReceiveFrame(timeout_datasize, timeout);
                if (ret > 0)
                {
                    IList<byte> package_bytes = input_bytes;
                    int ret_fs = 0;
                    if (package_bytes != null)
                    {
                        package_bytes = B64DecodePackage(package_bytes, 0, package_bytes.Count, out ret_fs, EncodingType, SecurityKey);
                    }
                    if (package_bytes != null && ret_fs <= 0)
                    {
                        (int ret11, DTQHWDataFrame ret_frame11) = cmReceiveFrame1(package_bytes);
                        ret = ret11;
                        if (ret > 0)
                        {
                            ret_frame = ret_frame11;
                        }
                        else
                        {
                            ret = -4000 + ret;
                        }
                    }
                    else
                    {
                        ret = -5000 - ret_fs;
                    }
                }
                else
                {
                    ret = -6000 + ret;
                }
                return (ret, ret_frame);
            }
            else
            {
                return await cmReceiveFrame1Async(timeout_datasize, timeout);
            }
        }
        #region
        /// <summary>
        /// 接收到数据以后，再接受数据的同时，直接按照协议判断数据的正误
        /// </summary>
        public (int ret, DTQHWDataFrame ret_frame) cmReceiveFrame1(long timeout_datasize, long timeout)
        {
            #region 接收开始的5个字节 并检测
            // Reads the 5-byte header: two start bytes, a two-byte payload size and a device ID.
            DTHWData data = new DTHWData();
            data.size = 5;
            data.data = new byte[data.size];
            long n1 = -1;
            long i1 = 0;
            int hasRead = 0;
            // timeout_datasize counts header reads, not bytes or time. Each read that lacks the
            // start bytes is discarded and counted. The loop ends on a match, on a read of 0 or
            // less, or when the count runs out. If it never runs, or the first read fails, the
            // result is -1; if it ended after a mismatch, the result is -14.
            while (timeout_datasize > i1 && (hasRead = conn.Receive(device, data, (int)timeout, data.Count)) > 0)
            {
                if (data[0] == DTQHWDataFrame.FrameStartByte0 && data[1] == DTQHWDataFrame.FrameStartByte1)
                {
                    n1 = 1;
                    break;
                }
                n1 = -3;
                i1++;
            }
            if (n1 == -3)
            {
                return (-14, null);
            }
            if (n1 <= 0)
            {
                return (-1, null);
            }
            byte[] baDataSize = new byte[2];
            baDataSize[0] = data[2];
            baDataSize[1] = data[3];
            int deviceID = data[4];
            // The size is decoded in the platform byte order by BitConverter, which is the low
            // byte first on little-endian hardware.
            int dataSize = BitConverter.ToUInt16(baDataSize, 0);
            if (dataSize < 0)
            {
                return (-4, null);
            }
            byte data_offset = 0;
            // Device ID 0x81 means 16 extra bytes follow the cmd: a 12-byte device address and a
            // 4-byte client address.
            if (deviceID == 0x81) data_offset = 16; else data_offset = 0;
            #endregion
            #region 接收后面的的字节
            data = new DTHWData();
            // The body is frameType, cmd, any address bytes, the payload and one checksum byte.
            // For example, a payload of 4 gives 7 bytes, or 23 bytes with device ID 0x81.
            data.size = (uint)(dataSize + 3 + data_offset);
            data.data = new byte[data.size];
            // Bodies of 20 bytes or fewer are read with a third of the timeout.
            if (data.Count > 20)
            {
                hasRead = conn.Receive(device, data, (int)timeout, data.Count);
            }
            else
            {
                hasRead = conn.Receive(device, data, (int)timeout / 3, data.Count);
            }
            if (hasRead <= 0)
            {
                data.data = null;
                return (-5, null);
            }
            #endregion
            #region 拷贝数据
            DTQHWDataFrame outFrame = new DTQHWDataFrame();
            outFrame.dID = (byte)deviceID;
            outFrame.frameType = data[0];
            outFrame.cmd = data[1];
            outFrame.dataSize = dataSize;
            outFrame.data = new byte[dataSize];
            if (deviceID == 0x81)
            {
                outFrame.deviceAddr = DSConvert.GetASCIIString(data.data, 2, 12, true);
                outFrame.clientAddr = DSConvert.GetASCIIString(data.data, 2 + 12, 4, true);
            }
            int o1 = 0;
            for (int i = 0; i < dataSize; i++)
            {
                // The payload starts after frameType and cmd, plus 16 when address bytes are
                // present.
                outFrame[i] = data[2 + o1 + data_offset];
                o1++;
            }
            #endregion
            #region 验证和是否正确
            // The checksum is the low byte of the sum of every frame byte before it, including the
            // 5 header bytes that were read separately. For example, a total of 0x1F3 must match a
            // last byte of 0xF3.
            int chksum1 = 0;
            for (int i = 0; i < data.Count - 1; i++)
            {
                chksum1 += data[i];
            }
            chksum1 += DTQHWDataFrame.FrameStartByte0 + DTQHWDataFrame.FrameStartByte1 + baDataSize[0] + baDataSize[1] + deviceID;
            // This index equals data.Count - 1, the checksum byte.
            if (data[2 + o1 + data_offset] != (byte)(chksum1 % 256))
            {
                data.data = null;
                outFrame = null;
                return (-6, null);
            }
            #endregion
            data.data = null;
            return (1, outFrame);
        }
        /// <summary>
        /// 接收到数据以后，再接受数据的同时，直接按照协议判断数据的正误
        /// </summary>
        public async ValueTask<(int ret, DTQHWDataFrame ret_frame)> cmReceiveFrame1Async(long timeout_datasize, long timeout)
        {
            #region 接收开始的5个字节 并检测
            // Mirror of the blocking cmReceiveFrame1 with awaited reads; the same return codes and
            // frame layout apply.
            DTHWData data = new DTHWData();
            data.size = 5;
            data.data = new byte[data.size];
            long n1 = -1;
            long i1 = 0;
            int hasRead = 0;
            // Header reads are counted by timeout_datasize; a trailing mismatch gives -14, and no
            // read at all gives -1.
            while (timeout_datasize > i1 && ((hasRead = await conn.ReceiveAsync(device, data, (int)timeout, data.Count)) > 0))
            {
                if (data[0] == DTQHWDataFrame.FrameStartByte0 && data[1] == DTQHWDataFrame.FrameStartByte1)
                {
                    n1 = 1;
                    break;
                }
                n1 = -3;
                i1++;
            }
            if (n1 == -3)
            {
                return (-14, null);
            }
            if (n1 <= 0)
            {
                return (-1, null);
            }
            byte[] baDataSize = new byte[2];
            baDataSize[0] = data[2];
            baDataSize[1] = data[3];
            int deviceID = data[4];
            int dataSize = BitConverter.ToUInt16(baDataSize, 0);
            if (dataSize < 0)
            {
                return (-4, null);
            }
            byte data_offset = 0;
            if (deviceID == 0x81) data_offset = 16; else data_offset = 0;
            #endregion
            #region 接收后面的的字节
            data = new DTHWData();
            // Body length is payload size + frameType + cmd + checksum, plus 16 address bytes for
            // device ID 0x81.
            data.size = (uint)(dataSize + 3 + data_offset);
            data.data = new byte[data.size];
            if (data.Count > 20)
            {
                hasRead = await conn.ReceiveAsync(device, data, (int)timeout, data.Count);
            }
            else
            {
                hasRead = await conn.ReceiveAsync(device, data, (int)timeout / 3, data.Count);
            }
            if (hasRead <= 0)
            {
                data.data = null;
                return (-5, null);
            }
            #endregion
            #region 拷贝数据
            DTQHWDataFrame outFrame = new DTQHWDataFrame();
            outFrame.dID = (byte)deviceID;
            outFrame.frameType = data[0];
            outFrame.cmd = data[1];
            outFrame.dataSize = dataSize;
            outFrame.data = new byte[dataSize];
            if (deviceID == 0x81)
            {
                outFrame.deviceAddr = DSConvert.GetASCIIString(data.data, 2, 12, true);
                outFrame.clientAddr = DSConvert.GetASCIIString(data.data, 2 + 12, 4, true);
            }
            int o1 = 0;
            for (int i = 0; i < dataSize; i++)
            {
                outFrame[i] = data[2 + o1 + data_offset];
                o1++;
            }
            #endregion
            #region 验证和是否正确
            // Sums the body and then adds the separately read header bytes, so the checksum covers
            // the whole frame.
            int chksum1 = 0;
            for (int i = 0; i < data.Count - 1; i++)
            {
                chksum1 += data[i];
            }
            chksum1 += DTQHWDataFrame.FrameStartByte0 + DTQHWDataFrame.FrameStartByte1 + baDataSize[0] + baDataSize[1] + deviceID;
            if (data[2 + o1 + data_offset] != (byte)(chksum1 % 256))
            {
                data.data = null;
                outFrame = null;
                return (-6, null);
            }
            #endregion
            data.data = null;
            return (1, outFrame);
        }
        #endregion
        #region
        /// <summary>
        /// 接收到数据以后统一判断数据正误
        /// </summary>
        public (int ret, DTQHWDataFrame ret_frame) cmReceiveFrame1(IList<byte> input_bytes)
        {
            // The whole frame is already in memory here; 8 bytes is the shortest frame, with a
            // 5-byte header, frameType, cmd, no payload and the checksum.
            if (input_bytes == null || input_bytes.Count < 8)
            {
                return (-2, null);
            }
            if (input_bytes[0] != DTQHWDataFrame.FrameStartByte0 || input_bytes[1] != DTQHWDataFrame.FrameStartByte1)
            {
                return (-1, null);
            }
            int dataSize = BitConverter.ToUInt16(new byte[] { input_bytes[2], input_bytes[3] }, 0);
            if (dataSize < 0)
            {
                return (-4, null);
            }
            byte data_offset = 0;
            if (input_bytes[4] == 0x81) data_offset = 16; else data_offset = 0;



            // The frame must be at least 8 bytes plus any address bytes plus the payload. For
            // example, device ID 0x05 with a payload of 2 needs 10 bytes, with the payload at 7
            // and 8 and the checksum at 9.
            if (input_bytes == null || input_bytes.Count < 8 + data_offset + dataSize)
            {
                return (-5, null);
            }
            DTQHWDataFrame outFrame = new DTQHWDataFrame();
            outFrame.dataSize = dataSize;
            outFrame.dID = (byte)input_bytes[4];
            outFrame.frameType = (byte)input_bytes[5];
            outFrame.cmd = (byte)input_bytes[6];
            outFrame.data = new byte[dataSize];
            if (input_bytes[4] == 0x81)
            {
                // The address bytes start right after cmd, at offsets 7 and 19.
                outFrame.deviceAddr = GetASCIIString(input_bytes, 7, 12);
                outFrame.clientAddr = GetASCIIString(input_bytes, 7 + 12, 4);
            }
            int o1 = 0;
            for (int i = 0; i < dataSize; i++)
            {
                outFrame[i] = input_bytes[7 + (int)data_offset + o1];
                o1++;
            }
            #region 验证和是否正确
            // The checksum is checked against the list's last byte over everything before it, so
            // any bytes beyond the declared length are counted as well.
            int chksum1 = 0;
            for (int i = 0; i < input_bytes.Count - 1; i++)
            {
                chksum1 += input_bytes[i];
            }
            if (input_bytes[input_bytes.Count - 1] != (byte)(chksum1 % 256))
            {
                outFrame = null;
                return (-6, null);
            }
            #endregion
            return (1, outFrame);
        }
        #endregion
        /// <param name="inFrame">发送一帧数据</param>
        public async ValueTask<(int status, DTQHWDataFrame outFrame)> cmSendReceiveFrameAsync(DTQHWDataFrame inFrame, int delay)
        {
            // Any exception during the exchange becomes (-4, null).
            try
            {
                int ret = 0;
                // A null inFrame skips the drain and the send, so the call only receives, and the
                // reply checks further down are skipped.
                if (inFrame != null)
                {
                    // The drain runs only when more than one byte, and at least
                    // DEVICE_MAXERROR_DATASIZE bytes, are waiting; smaller leftovers stay in the
                    // buffer.
                    if (do_clear_buffer)
                    {
                        int has_read = conn.GetAvailableBytesToRead(device); //ClearInputBuffer
                        if (has_read > 1 && has_read >= DEVICE_MAXERROR_DATASIZE)
                        {
                            DTHWData data = new DTHWData();
                            data.size = (uint)has_read;
                            data.data = new byte[data.size];
                            await conn.ReceiveAsync(device, data, 1, -1);
                        }
                    }
                    ret = await cmSendFrameAsync(inFrame);
                    if (ret < 0)
                    {
                        // A send failure is shifted by -100; for example, -1 becomes -101.
                        return (-100 + ret, null);
                    }
                }
                if (delay > 0)
                {
                    // Delays of 20 or more are awaited; shorter ones block the thread through
                    // ThreadSleep.
                    if (delay >= 20)
                    {
                        await DTHWConnect.ThreadSleepAsync(delay); //MobileDaq
                    }
                    else
                    {
                        DTHWConnect.ThreadSleep(delay); //EarZ
                    }
                }
                (int ret1, DTQHWDataFrame ret_frame1) = await cmReceiveFrameAsync(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
                ret = ret1;
                if (ret < 0)
                {
                    if (do_log > 0 && ifs != null)
                    {
                        byte[] fdata = Encoding.ASCII.GetBytes("{R[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + ",ERROR=" + ret.ToString() + "]}\n");
                        ifs.Write(fdata, 0, fdata.Length);
                    }
                    // A receive failure is shifted by -200; for example, -14 becomes -214, and a
                    // B64 checksum failure of -4006 becomes -4206.
                    return (-200 + ret, null);
                }
                DTQHWDataFrame ret_frame = ret_frame1;
                if (ret_frame == null)
                {
                    if (do_log > 0 && ifs != null)
                    {
                        byte[] fdata = Encoding.ASCII.GetBytes("{R[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + ",ERROR Frame==null]}\n");
                        ifs.Write(fdata, 0, fdata.Length);
                    }
                    return (-1, null);
                }
                else
                {
                    if (do_log > 0 && ret_frame != null && ifs != null)
                    {
                        // The receive record holds the header fields and at most the first 40
                        // payload bytes.
                        byte[] fdata = Encoding.ASCII.GetBytes("{R[" + DateTime.Now.Millisecond.ToString() + "," + DSDateTime.NowTicks().ToString() + "," + ret_frame.Count.ToString() + "][dID=" + ret_frame.dID.ToString() + ",deviceAddr=" + ret_frame.deviceAddr + ",clientAddr=" + ret_frame.clientAddr + ",cmd=" + ret_frame.cmd.ToString() + ",dataSize=" + ret_frame.dataSize.ToString() + ",frameType=" + ret_frame.frameType.ToString() + "][");
                        ifs.Write(fdata, 0, fdata.Length);
                        int len = ret_frame.Count;
                        if (len > 40) len = 40;
                        ifs.Write(GetByteArray(ret_frame.data), 0, len);
                        fdata = Encoding.ASCII.GetBytes("]}\n");
                        ifs.Write(fdata, 0, fdata.Length);
                    }
                }
                if (inFrame != null)
                {
                    // Each checked request type needs one reply type: 0x00 to 0x81, 0x80 to 0x01,
                    // 0x03 to 0xC1, 0xC0 to 0x04, 0x83 to 0xC4, and 0xC3 to 0x84. Other request
                    // types pass without this check.
                    if (inFrame.frameType == 0x00 && ret_frame.frameType != 0x81)
                    { //c8H
                        return (-2, null);
                    }
                    if (inFrame.frameType == 0x80 && ret_frame.frameType != 0x01)
                    { //c8H
                        return (-2, null);
                    }
                    if (inFrame.frameType == 0x03 && ret_frame.frameType != 0xC1)
                    { //c8H
                        return (-2, null);
                    }
                    if (inFrame.frameType == 0xC0 && ret_frame.frameType != 0x04)
                    { //c8H
                        return (-2, null);
                    }
                    if (inFrame.frameType == 0x83 && ret_frame.frameType != 0xC4)
                    { //c8H
                        return (-2, null);
                    }
                    if (inFrame.frameType == 0xC3 && ret_frame.frameType != 0x84)
                    { //c8H
                        return (-2, null);
                    }
                    // A reply cmd of 0x80 is checked before the cmd match and turns its first
                    // payload byte into the status; for example, 2 gives -302.
                    if (ret_frame.cmd == 0x80)
                    {//Device.ERR_result_Error
                        return (-300 - ret_frame[0], null);
                    }
                    // Any other reply must carry the request's cmd, or the result is -3.
                    if (ret_frame.cmd != inFrame.cmd)
                    {
                        return (-3, null);
                    }
                }
                return (1, ret_frame);
            }
            catch (System.Exception)
            {
                return (-4, null);
            }
        }
    }
}

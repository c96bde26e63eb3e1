/*
 * Runs a request/reply binary protocol with a device over a DTHWConnect. Each cm* command can
 * first drain stale input, then packs a 16-byte request into a type-1 frame through SendFrame1, or
 * a 256-byte block through SendFrame2. SendFrame serialises and sends it, the command pauses, and
 * ReceiveFrame reads one reply that is mapped to an int status or a (status, packet number) pair.
 * On the wire a frame is 0xff, 0x00, type minus 1, cmd, payload and a one-byte sum of the payload.
 * Replies echo the request command with 0x80 added, and 0xc0 carries a device error code. All
 * commands share the single conn, and each takes the next frame read as its own reply.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Net.WebSockets;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.File;
using GALRALIX.Lib.Data;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Collect {

    //=============================================================================
    public partial class DTHW5Protocol {
        /// <summary>
        /// Timeout handed to ReceiveFrame by every cm* command. ReceiveFrame waits this long for
        /// the first byte, a tenth of it for later marker bytes, a third for the type byte and the
        /// full value again for the body, so 3000 gives 3000, 300, 1000 and 3000.
        /// </summary>
        public static int DEVICE_TIMEOUT_FRAMEDATA = 3000;
        public static int DEVICE_TIMEOUT_FRAMEDATA1 = 1000;
        /// <summary>
        /// Number of failed marker attempts ReceiveFrame allows before it returns null. These
        /// fields are static, so a change affects every instance.
        /// </summary>
        public static int DEVICE_MAXERROR_DATASIZE = 10;

        /// <summary>
        /// Transport for all sends and receives. It must be set by the constructor or HWConnect
        /// before any command, because the methods use it without a null check.
        /// </summary>
        public DTHWConnect conn;
        /// <summary>
        /// When true, each cm* command first reads into a 256-byte buffer with a timeout of 1 and
        /// discards the result. This keeps a leftover reply from being taken as the answer to the
        /// new request.
        /// </summary>
        public bool do_clear_buffer = true;

        public DTHW5Protocol() { }

        /// <summary>
        /// File and Bluetooth RF connections turn the pre-read drain off. Any other connection
        /// type, and null, keep the default of true.
        /// </summary>
        public DTHW5Protocol(DTHWConnect c) {
            conn = c;
            if (c != null && c is DTHWFileConnect) do_clear_buffer = false;
            if (c != null && c is DTHWBluetoothRFConnect) do_clear_buffer = false;
        }

        /// <summary>
        /// Hidden from data binding; it reads and replaces the same conn field that the commands
        /// use.
        /// </summary>
        [System.ComponentModel.Bindable(false)]
        public DTHWConnect HWConnect {
            get { return conn; }
            set { conn = value; }
        }
        //---------------------------------------------------------------------
        public async Task<int> SendFrame1(byte cmd, byte[] data) {
            // Only the first 16 bytes of data are sent, so data must hold at least that many.
            DTHWDataFrame1 frame = new DTHWDataFrame1();
            frame.cmd = cmd;
            for (int i = 0; i < 16; i++) frame.data[i] = data[i];
            return await this.SendFrame(frame);
        }
        /// <summary>
        /// data must hold at least 256 bytes. Only the low 16 bits of pkN reach the wire, because
        /// DTHWDataFrame2.GetFrame truncates it.
        /// </summary>
        public async Task<int> SendFrame2(byte cmd, byte[] data, uint pkN) {
            DTHWDataFrame2 frame = new DTHWDataFrame2();
            frame.cmd = cmd;
            for (int i = 0; i < 256; i++) frame.data[i] = data[i];
            frame.pkN = pkN;
            return await this.SendFrame(frame);
        }
        /// <summary>
        /// Returns whatever conn.SendAsync returns, and callers treat a negative value as a send
        /// failure. A type-1 frame is 4 + 16 + 1 = 21 bytes and a type-2 frame is 4 + 258 + 1 = 263
        /// bytes.
        /// </summary>
        public async Task<int> SendFrame(DTHWDataFrame frame) {
            long dataLen = frame.dataSize;
            // The payload length is fixed by the frame type, so dataSize is used only for other
            // types; for the base type that is 0.
            if (frame.type == 1) dataLen = 16;
            else if (frame.type == 2) dataLen = 258;
            //--
            DTHWData hwD = new DTHWData();
            hwD.data = new byte[dataLen + 5];
            hwD.size = (uint)dataLen + 5;
            //-
            DTHWData hwD2 = new DTHWData();
            hwD2.size = (uint)dataLen;
            hwD2.data = new byte[hwD2.size];
            // GetFrame fills hwD2 with the wire payload, which is then copied in after the four
            // header bytes.
            frame.GetFrame(hwD2);
            for (int i = 0; i < dataLen; i++) hwD.data[4 + i] = hwD2.data[i];
            hwD.size = (uint)dataLen + 5;
            hwD.data[0] = 0xff;
            hwD.data[1] = 0;
            // The type is sent zero-based: type 1 goes out as 0 and type 2 as 1, and ReceiveFrame
            // adds 1 back.
            hwD.data[2] = (byte)(frame.type - 1);
            hwD.data[3] = frame.cmd;
            //--
            ulong sum = 0;
            // The checksum is the low byte of a plain sum over the payload only, with the header
            // and cmd left out. A payload of 0x80, 0x90 and zeros sums to 0x110 and sends 0x10.
            for (int i = 4; i < (dataLen + 4); i++) sum += hwD.data[i];
            hwD.data[dataLen + 4] = (byte)(sum & 0x0ff);
            //--
            return await conn.SendAsync(hwD);
        }

        /// <summary>
        /// Reads one frame byte by byte. It hunts for the 0xff 0x00 marker, reads the type byte,
        /// then reads cmd, payload and checksum in one call of frameSize + 2 bytes: 18 for type 1,
        /// 260 for type 2. Timeout, too many skipped bytes, an unknown type, a short read and a
        /// checksum mismatch all return null, so callers cannot tell them apart.
        /// </summary>
        public async Task<DTHWDataFrame> ReceiveFrame(long dataSize, long timeout) {
            DTHWData hwD = new DTHWData();
            hwD.size = 1;
            hwD.data = new byte[hwD.size];
            //-----------
            long kk = -1;
            long ii = 0;
            int t1 = (int)timeout;
            // Each turn reads one byte, and ii counts failed attempts, so dataSize 10 allows ten.
            // After the first byte the wait drops to a tenth of the timeout, so the scan gives up
            // quickly once data has started.
            while (((dataSize > ii) && (await conn.ReceiveAsync(hwD, t1) > 0))) {
                t1 = (int)timeout / 10;
                if (hwD.data[0] == 0xff) {
                    // The byte after 0xff is consumed here. If it is not 0x00, the search carries
                    // on with the following byte.
                    if ((await conn.ReceiveAsync(hwD, t1) > 0) && (hwD.data[0] == 0)) {
                        kk = 1;
                        break;
                    }
                }
                ii++;
            }
            if (kk <= 0) {
                return null;
            };
            //---------------
            if ((await conn.ReceiveAsync(hwD, (int)timeout / 3)) <= 0) return null;
            // The type byte, read with a third of the timeout, is zero-based. 0 selects
            // DTHWDataFrame1, 1 selects DTHWDataFrame2, and anything else ends with null.
            int type = hwD.data[0] + 1;
            DTHWDataFrame frame;
            if (type == 1) frame = new DTHWDataFrame1();
            else if (type == 2) frame = new DTHWDataFrame2();
            else return null;
            //-------
            hwD.size = (uint)frame.frameSize + 2;
            hwD.data = new byte[hwD.size];
            // The expected byte count is passed, and any read shorter than frameSize + 2 is
            // rejected.
            if ((await conn.ReceiveAsync(hwD, (int)timeout, (int)hwD.size)) < hwD.size) return null;
            int cmd = hwD.data[0];
            frame.cmd = (byte)cmd;
            // Within the buffer, cmd sits at index 0, the payload at 1 through frameSize, and the
            // received checksum in the last byte.
            byte xor = hwD.data[frame.frameSize + 1];
            ulong sum = 0;
            // The sum is computed over the payload and compared with the received checksum byte;
            // a mismatch returns null.
            for (int i = 1; i < frame.frameSize + 1; i++) sum += hwD.data[i];
            sum = sum & 0xff;
            if ((byte)sum != xor) return null;
            //-----
            DTHWData hwD2 = new DTHWData();
            // The payload without cmd and checksum (16 or 258 bytes) goes to SetFrame. For type 2,
            // SetFrame splits off the packet number.
            hwD2.size = (uint)hwD.size - 2;
            hwD2.data = new byte[hwD2.size];
            for (int i = 0; i < hwD2.size; i++) hwD2.data[i] = hwD.data[1 + i];
            frame.SetFrame(hwD2);
            return frame;
        }
        /// <summary>
        /// Parses the same way as ReceiveFrame, but every read uses ReceiveAsync with no timeout or
        /// count. The body read is accepted when ReceiveAsync returns any positive value, whereas
        /// ReceiveFrame requires the full frameSize + 2 bytes.
        /// </summary>
        public async Task<DTHWDataFrame> readFrame(long dataSize) {
            DTHWData hwD = new DTHWData();
            hwD.size = 1;
            hwD.data = new byte[hwD.size];
            //-----------
            long kk = -1;
            long ii = 0;
            while (((dataSize > ii) && (await conn.ReceiveAsync(hwD))>0)) {
                if (hwD.data[0] == 0xff) {
                    if ((await conn.ReceiveAsync(hwD)>0) && (hwD.data[0] == 0)) {
                        kk = 1;
                        break;
                    }
                }
                ii++;
            }
            if (kk <= 0) {
                return null;
            };
            //---------------
            if ((await conn.ReceiveAsync(hwD))<=0) return null;
            int type = hwD.data[0] + 1;
            DTHWDataFrame frame;
            if (type == 1) frame = new DTHWDataFrame1();
            else if (type == 2) frame = new DTHWDataFrame2();
            else return null;
            //-------
            hwD.size = (uint)frame.frameSize + 2;
            hwD.data = new byte[hwD.size];
            if ((await conn.ReceiveAsync(hwD)) <= 0) return null;
            int cmd = hwD.data[0];
            frame.cmd = (byte)cmd;
            byte xor = hwD.data[frame.frameSize + 1];
            ulong sum = 0;
            for (int i = 1; i < frame.frameSize + 1; i++) sum += hwD.data[i];
            sum = sum & 0xff;
            if ((byte)sum != xor) return null;
            //-----
            DTHWData hwD2 = new DTHWData();
            hwD2.size = (uint)hwD.size - 2;
            hwD2.data = new byte[hwD2.size];
            for (int i = 0; i < hwD2.size; i++) hwD2.data[i] = hwD.data[1 + i];
            frame.SetFrame(hwD2);
            return frame;
        }
        //---------------------------------------------------------------------
        public async Task<int> cmTestCommunication() {
            // Sends command 0x00 with a zero payload and expects reply 0x80. Its result codes are
            // shared by the other commands. A failed send gives -100 plus the send result, so -2
            // becomes -102. No valid frame gives -1 and a wrong frame type gives -2. An 0xc0 reply
            // gives -300 minus its first byte, so code 5 becomes -305. Any other reply command
            // gives -3, and success gives 1.
            DSAsyncHelper.Sleep(100);
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            // The drain reads into the 256-byte hwD with a timeout of 1. Its result and contents
            // are discarded.
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            int ret = await SendFrame1(0x00, data);
            //--
            if (ret < 0) return -100 + ret;
            // The pause gives the device time to answer before the read; the block-transfer
            // commands use shorter pauses.
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x80) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }

            //--
            long productCode = MivoNexContext.G().GetAppSettingInt("PRODUCT_CODE");
            // Even after a good reply, PRODUCT_CODE values 1, 5, 6, 9 and 12 turn the result into
            // -4.
            if ((productCode == 5) || (productCode == 9) || (productCode == 6) || (productCode == 1) || (productCode == 12)) {
                return -4;
            }
            // For codes 16 and 17 the result is -4 whenever DSConvert.Random(0, 2) returns 0.
            if ((productCode == 17) || (productCode == 16)) {
                int rt1 = DSConvert.Random(0, 2);
                if (rt1 == 0) return -4;
            }
            return 1;
        }
        /// <summary>
        /// Returns the first reply byte (0 to 255) as the count. Any non-negative result is
        /// therefore a count, and negative results are the shared error codes.
        /// </summary>
        public async Task<int> cmGetFileCount() {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            int ret = await SendFrame1(0x03, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x83) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            //--
            return frame.data[0];
        }
        /// <summary>
        /// File id goes in request byte 0 and property group in byte 1. The 16-byte reply is copied
        /// into da, which must hold at least 16 bytes.
        /// </summary>
        public async Task<int> cmGetFileProperty(int fileid, int propertyGroup, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)fileid;
            data[1] = (byte)propertyGroup;
            int ret = await SendFrame1(0x04, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x84) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            //--
            for (int i = 0; i < 16; i++) da[i] = frame.data[i];
            //--
            return 1;
        }
        public async Task<int> cmSetFileProperty(int fileid, int propertyGroup, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            for (int i = 0; i < 16; i++) data[i] = da[i];
            // These writes overwrite the copied da, so da[0] and da[15] are never sent; da must
            // still hold 16 bytes.
            data[15] = (byte)fileid;
            data[0] = (byte)propertyGroup;
            int ret = await SendFrame1(0x05, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x85) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            //--
            return 1;
        }
        /// <summary>
        /// Unlike the property commands, byte 0 carries processMode and byte 1 the file id. A
        /// non-zero first reply byte is a device status and gives -4.
        /// </summary>
        public async Task<int> cmGetFile(int fileid,int processMode) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[1] = (byte)fileid;
            data[0] = (byte)processMode;
            int ret = await SendFrame1(0x06, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x86) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            if (frame.data[0] != 0) return -4;
            //--
            return 1;
        }
        /// <summary>
        /// Same layout as cmGetFile: mode in byte 0, fileid in byte 1. A non-zero reply status
        /// gives -4.
        /// </summary>
        public async Task<int> cmEraceFile(int fileid, int mode) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[1] = (byte)fileid;
            data[0] = (byte)mode;
            int ret = await SendFrame1(0x08, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x88) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            if (frame.data[0] != 0) return -4;
            //--
            return 1;
        }
        /// <summary>
        /// Sends 0x09 with an all-zero payload and copies the 16-byte reply into da, which must
        /// hold at least 16 bytes.
        /// </summary>
        public async Task<int> cmGetSystemProperty(int propertyGroup, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            int ret = await SendFrame1(0x09, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x89) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            //--
            for (int i = 0; i < 16; i++) da[i] = frame.data[i];
            //--
            return 1;
        }
        /// <summary>
        /// Sends the first 16 bytes of da unchanged. Success needs only the 0x8a reply; no status
        /// byte is checked.
        /// </summary>
        public async Task<int> cmSetSystemProperty(int propertyGroup, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            for (int i = 0; i < 16; i++) data[i] = da[i];
            int ret = await SendFrame1(0x0a, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x8a) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            //--
            return 1;
        }
        /// <summary>
        /// Sends propertyGroup in byte 0 and copies the 16-byte reply into da.
        /// </summary>
        public async Task<int> cmGetHWInfo(int propertyGroup, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)propertyGroup;
            int ret = await SendFrame1(0x0b, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x8b) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            //--
            for (int i = 0; i < 16; i++) da[i] = frame.data[i];
            //--
            return 1;
        }
        /// <summary>
        /// Sends 0x02 with sub-command cmd in byte 0 and expects a type-2 reply carrying 256 data
        /// bytes and a packet number; da must hold 256 bytes. The reply command is checked before
        /// the frame type, so an 0xc0 reply gives -300 minus its code whatever its type.
        /// </summary>
        public async Task<(int,uint)> cmDataTake(int cmd, byte[] da, uint pk) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)cmd;
            // Only sub-command 2 carries a packet number. Its low 16 bits go in bytes 1 and 2,
            // high byte first on a little-endian machine, so pk 0x0102 is sent as 0x01, 0x02.
            if (cmd == 2) {
                data[1] = BitConverter.GetBytes(pk)[1];
                data[2] = BitConverter.GetBytes(pk)[0];
            }
            int ret = await SendFrame1(0x02, data);
            //--
            if (ret < 0) return (-100 + ret, 0);
            DSAsyncHelper.Sleep(10);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return (-1, 0);
            //--
            if (frame.cmd != 0x82) {
                if (frame.cmd == 0xc0) return (-300 - frame.data[0], 0);
                return (-3, 0);
            }
            if (frame.type != 2) return (-2, 0);
            // The returned number is the one echoed in the reply, not the pk that was sent.
            pk = ((DTHWDataFrame2)frame).pkN;
            //--
            for (int i = 0; i < 256; i++) da[i] = frame.data[i];
            //--
            return (1, pk);
        }
        /// <summary>
        /// Same request as cmDataTake, but expects a type-1 reply. It copies 16 bytes into da and
        /// returns the pk it was given, unchanged.
        /// </summary>
        public async Task<(int,uint)> cmDataTake1(int cmd, byte[] da, uint pk) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)cmd;
            if (cmd == 2) {
                data[1] = BitConverter.GetBytes(pk)[1];
                data[2] = BitConverter.GetBytes(pk)[0];
            }
            int ret = await SendFrame1(0x02, data);
            //--
            if (ret < 0) return (-100 + ret, 0);
            DSAsyncHelper.Sleep(20);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return (-1, 0);
            //--
            if (frame.cmd != 0x82) {
                if (frame.cmd == 0xc0) return (-300 - frame.data[0], 0);
                return (-3, 0);
            }
            if (frame.type != 1) return (-2, 0);
            //--
            for (int i = 0; i < 16; i++) da[i] = frame.data[i];
            //--
            return (1, pk);
        }
        /// <summary>
        /// Sends 0x01 with mode in byte 0 and expects reply 0x81.
        /// </summary>
        public async Task<int> cmCollect(int mode) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)mode;
            int ret = await SendFrame1(0x01, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x81) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            // A non-zero status s maps to -40 - s, so status 3 gives -43.
            if (frame.data[0] != 0)  return -40 - frame.data[0];
            return 1;
        }
        /// <summary>
        /// Requests block pk with command 0x0e, its low 16 bits in bytes 0 and 1, high byte first
        /// on a little-endian machine. Expects a type-2 reply 0x8e, copies its 256 bytes into da
        /// and returns the echoed packet number.
        /// </summary>
        public async Task<(int,uint)> cmDataRead(byte[] da, uint pk) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = BitConverter.GetBytes(pk)[1];
            data[1] = BitConverter.GetBytes(pk)[0];
            int ret = await SendFrame1(0x0e, data);
            //--
            if (ret < 0) return (-100 + ret, 0);
            DSAsyncHelper.Sleep(40);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return (-1, 0);
            //--
            if (frame.cmd != 0x8e) {
                if (frame.cmd == 0xc0) return (-300 - frame.data[0], 0);
                return (-3, 0);
            }
            if (frame.type != 2) return (-2, 0);
            pk = ((DTHWDataFrame2)frame).pkN;
            //--
            for (int i = 0; i < 256; i++) da[i] = frame.data[i];
            //--
            return (1, pk);
        }
        /// <summary>
        /// Sends 256 bytes of da with packet number pk as type-2 command 0x0d. Expects a type-1
        /// reply 0x8d whose first byte is 0; any other value gives -4.
        /// </summary>
        public async Task<int> cmDataWrite(byte[] da, uint pk) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            // Checked after the drain but before anything is sent, so a short da sends nothing and
            // returns -5.
            if (da.Length < 256) return -5;
            int ret = await SendFrame2(0x0d, da, pk);
            //--
            if (ret < 0) return -100 + ret;
            //--
            DSAsyncHelper.Sleep(40);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.cmd != 0x8d) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            if (frame.type != 1) return -2;
            if (frame.data[0] != 0) return -4;
            //--
            return 1;
        }
        /// <summary>
        /// Sends 0x0c with sub-command cmd in byte 0. For sub-commands 4 and 5 the reply status is
        /// ignored; for all others it must be 0, or the result is -4.
        /// </summary>
        public async Task<int> cmUpdate(int cmd) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)cmd;
            int ret = await SendFrame1(0x0c, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x8c) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            if ((cmd != 0x04) && (cmd != 0x05) && (frame.data[0] != 0)) return -4;
            //--
            int n = -1;
            if (cmd == 0x02) {
                // Reply bytes 1 to 4 are read as a UInt32 in machine byte order, so 00 10 00 00
                // gives 4096 on a little-endian machine. Any other successful sub-command returns
                // -1.
                n = (int)BitConverter.ToUInt32(frame.data, 1);
            }
            return n;
        }
        /// <summary>
        /// Same request and status rule as cmUpdate, but copies the 16-byte reply into da and
        /// returns 1.
        /// </summary>
        public async Task<int> cmUpdate1(int cmd, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)cmd;
            int ret = await SendFrame1(0x0c, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x8c) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            if ((cmd != 0x04) && (cmd != 0x05) && (frame.data[0] != 0)) return -4;
            //--
            for (int i = 0; i < 16; i++) da[i] = frame.data[i];
            //--
            return 1;
        }

        public async Task<int> cmEEPROMWrite(uint page, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)page;
            // Byte 0 holds page, cut to its low 8 bits, and bytes 1 to 8 hold da[0..7], so da
            // needs at least 8 bytes.
            for (int i = 0; i < 8; i++) data[i+1] = da[i];
            int ret =  await SendFrame1(0x0f, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x8f) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            // A non-zero status s gives -40 - s, as in cmCollect.
            if (frame.data[0] != 0) return -40 - frame.data[0];
            //--
            return 1;
        }
        /// <summary>
        /// Sends page in byte 0 with command 0x10 and expects reply 0x90. Copies the first 8 reply
        /// bytes into da, which must hold at least 8.
        /// </summary>
        public async Task<int> cmEEPROMRead(int page, byte[] da) {
            DTHWData hwD = new DTHWData();
            hwD.size = 256;
            hwD.data = new byte[hwD.size];
            if (do_clear_buffer) await conn.ReceiveAsync(hwD, 1);
            byte[] data = new byte[16];
            data[0] = (byte)page;
            int ret = await SendFrame1(0x10, data);
            //--
            if (ret < 0) return -100 + ret;
            DSAsyncHelper.Sleep(200);
            DTHWDataFrame frame = await ReceiveFrame(DEVICE_MAXERROR_DATASIZE, DEVICE_TIMEOUT_FRAMEDATA);
            if (frame==null) return -1;
            //--
            if (frame.type != 1) return -2;
            if (frame.cmd != 0x90) {
                if (frame.cmd == 0xc0) return -300 - frame.data[0];
                return -3;
            }
            //--
            for (int i = 0; i < 8; i++) da[i] = frame.data[i];
            //--
            return 1;
        }
        //---------------------------------------------------------------------
        public static async Task<int> AutoComDetect() {
            // Probes serial ports 1 to 39 at 115200 with cmTestCommunication. Returns the first
            // port that answers, 0 if none does, or -1 if Initialize fails (in which case
            // UnInitialize is not called). A port whose Connect returns null or throws is skipped.
            // A port that fails the test is disconnected. The port that is found is also
            // disconnected, so the caller must connect to it again.
            int com = 0;
            DTHWCOMConnect conn = new DTHWCOMConnect();
            if ((await conn.Initialize()) <= 0) return -1;
            DTHW5Protocol hw5Conn = new DTHW5Protocol(conn);
            int baudRate = 115200;
            for (int i = 1; i < 40; i++) {
                try {
                    if ((await conn.Connect(i, baudRate)) == null) continue;
                    if ((await hw5Conn.cmTestCommunication()) < 0) { await conn.Disconnect(); continue; }
                    com = i;
                    await conn.Disconnect();
                } catch { continue; }
                break;
            }
            await conn.UnInitialize();
            return com;
        }
        public static async Task<int> CheckUSBConnection() {
            return -1;
        }
        public static async Task<int> CheckUSBConnection(DTHWConnect conn) {
            return -1;
        }
        public static async Task<string> GetHWSN() {
            return null;
        }

        public int cmGetSensorValue(byte deviceID, byte sensorID, out byte[] bdata) {
            bdata = new byte[1];
            bdata[0] = (byte)DSConvert.Random(96,99);
            return 1;
        }
    }
}

/*
 * Defines the payload layouts that DTHW5Protocol sends and receives. A type-1 frame carries 16
 * bytes. A type-2 frame carries a 16-bit packet number followed by 256 data bytes. GetFrame writes
 * the wire payload into a caller-supplied buffer and SetFrame parses one back; the base class
 * returns -1 from both.
 */
using System;
using System.Data;
using System.Net.WebSockets;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Network;

namespace GALRALIX.DT.Lib2.Collect {
    //=============================================================================
    public class DTHWDataFrame {
        public long dataSize;
        /// <summary>
        /// Payload length on the wire (16 or 258). ReceiveFrame uses it to size its body read.
        /// </summary>
        public long frameSize;

        public byte cmd;
        public long type;
        public byte[] data;

        public DTHWDataFrame() {
            type = 0;
            dataSize = 0;
        }
        public virtual int GetFrame(DTHWData hwData) {
            return -1;
        }
        public virtual int SetFrame(DTHWData hwData) {
            return -1;
        }
    }
    //=============================================================================
    public class DTHWDataFrame1 : DTHWDataFrame {
        public DTHWDataFrame1() {
            type = 1;
            dataSize = 16;
            frameSize = 16;
            data = new byte[dataSize];
        }
        public override int GetFrame(DTHWData hwData) {
            dataSize = 16;
            // hwData.data must already hold 16 bytes; only its size is set here.
            hwData.size = (uint)frameSize;
            for (int i = 0; i < dataSize; i++) {
                hwData.data[i] = data[i];
            }
            return 1;
        }
        public override int SetFrame(DTHWData hwData) {
            dataSize = 16;
            int n = (int)hwData.size;
            // At most 16 bytes are copied. A shorter buffer leaves the rest of data as it was, and
            // an empty one returns -1.
            if (n > frameSize) n = (int)frameSize;
            if (n < 1) return -1;
            for (int i = 0; i < n; i++) {
                data[i] = hwData.data[i];
            }
            return 1;
        }
    };
    //=============================================================================
    public class DTHWDataFrame2 : DTHWDataFrame {
        public uint pkN;
        public DTHWDataFrame2() {
            type = 2;
            dataSize = 256;
            frameSize = 258;
            data = new byte[dataSize];
        }
        public override int GetFrame(DTHWData hwData) {
            dataSize = 258;
            hwData.size = (uint)frameSize;
            //--
            for (int i = 0; i < (dataSize - 2); i++) {
                hwData.data[2 + i] = data[i];
            }
            // pkN is cut to 16 bits and written high byte first on a little-endian machine, ahead
            // of the 256 data bytes, so pkN 258 becomes 0x01, 0x02.
            ushort n = (ushort)pkN;
            hwData.data[0] = BitConverter.GetBytes(n)[1];
            hwData.data[1] = BitConverter.GetBytes(n)[0];
            return 1;
        }
        public override int SetFrame(DTHWData hwData) {
            dataSize = 258;
            int n = (int)hwData.size;
            if (n > frameSize) n = (int)frameSize;
            if (n < 2) return -1;
            // Reverses GetFrame: 0x01, 0x02 gives pkN 258. A size of exactly 2 sets pkN, returns
            // -2 and leaves data untouched. A smaller size returns -1 before pkN changes.
            ushort pn = BitConverter.ToUInt16(new byte[] { hwData.data[1], hwData.data[0] }, 0);
            pkN = (uint)pn;
            if (n < 3) return -2;
            //--
            for (int i = 0; i < (n - 2); i++) {
                data[i] = hwData.data[2 + i];
            }
            return 1;
        }
    };
}

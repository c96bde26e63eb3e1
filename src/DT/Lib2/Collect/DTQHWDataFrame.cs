using System;
using System.Text;
using System.Collections.Generic;

namespace GALRALIX.DT.Lib2.Collect
{

    
    /// <summary>
    /// DT HW Wireless Data Frame Object
    /// </summary>
    public class DTQHWDataFrame
    {        
        public static byte FrameStartByte0 = (byte)0x55;                ///< First communication frame header byte
        public static byte FrameStartByte1 = (byte)0xAA;                ///< Second communication frame header byte

        public int dataSize;
        public byte cmd;                ///< Frame command code.
        public byte dID;                ///< Device identifier.
        public byte frameType;          ///< Communication frame type
        public IList<byte> data;        ///< Frame data buffer
        public string deviceAddr;       ///< Device address in Communication mode
        public string clientAddr;       ///< Client address in Communication mode

        public DTQHWDataFrame()
        {
            this.frameType = 0x00;
            this.dataSize = 0;
            this.dID = 0x01;
            this.deviceAddr = "";
            this.clientAddr = "";
        }
        /// <summary>
        /// Standard DT HW Data Frame 
        /// </summary>
        /// <param name="_dID">Device identifier  1 (the default value indicates the acquisition unit).</param>
        /// <param name="_frameType">0x00-Single frame, 0x01-first number frame, 0x02-frame</param>
        /// <param name="_cmd">Command</param>
        /// <param name="_dataSize">Data length = sizeOf([data])</param>
        /// <param name="_data">Data Buffer</param>
        public DTQHWDataFrame(byte _dID, string _deviceAddr, string _clientAddr, byte _frameType, byte _cmd, int _dataSize, IList<byte> _data)
        {
            this.dID = _dID;
            this.deviceAddr = _deviceAddr;
            this.clientAddr = _clientAddr;
            this.frameType = _frameType;
            this.cmd = _cmd;            
            this.dataSize = _dataSize;
            this.data = _data;
        }

        /// <summary>
        /// Create Data Frame 
        /// </summary>
        /// <param name="data">Out Data Frame Protocol</param>        
        public virtual int GetFrame(out IList<byte> data)
        {
            data = null;
            DTQHWDataFrame h = this;
            if (h == null) return -1;

            DTHWData f = new DTHWData();
            data = f;
            // Packed size is payload plus 8 (7 header bytes and 1 checksum), or plus 24 for dID
            // 0x81, which adds 12 device and 4 client address bytes; e.g. 10 data bytes give 18 or
            // 34.
            if (h.dID == 0x81) f.size = (uint)(h.dataSize + 24);
            else f.size = (uint)(h.dataSize + 8);
            f.data = new byte[f.size];


            data[0] = DTQHWDataFrame.FrameStartByte0;    // Frame start
            data[1] = DTQHWDataFrame.FrameStartByte1;
            // BitConverter uses machine byte order, so on little-endian platforms the low byte
            // comes first; the field holds only dataSize, not the packed length.
            data[2] = System.BitConverter.GetBytes((UInt16)h.dataSize)[0];      // High 8 byte in front of[DataSize] + 8 rear;
            data[3] = System.BitConverter.GetBytes((UInt16)h.dataSize)[1];
            data[4] = h.dID;            // Device Identify
            data[5] = h.frameType;      // Frame type
            data[6] = h.cmd;            // Command

            int mod = 7, i = 0;
            if (h.dID == 0x81)
            {
                for (int k = 0; k < 12; k++)
                {
                    // Addresses are cut or zero-padded to fixed widths of 12 and 4, and each char
                    // is cut to one byte.
                    if (h.deviceAddr == null || h.deviceAddr.Length <= k) data[mod + k] = 0; else data[mod + k] = (byte)h.deviceAddr[k];
                }
                mod += 12;
                for (int l = 0; l < 4; l++)
                {
                    if (h.clientAddr == null || h.clientAddr.Length <= l) data[mod + l] = 0; else data[mod + l] = (byte)h.clientAddr[l];
                }
                mod += 4;
            }
            for (int j = 0; j < h.dataSize; j++)
            {
                data[mod + i] = h[j];   // Data
                i++;
            }
            int sum = 0;
            // The checksum is the byte sum of everything before the last byte, modulo 256; the
            // last slot is still 0 while summing.
            for (int j = 0; j < (data.Count - 1); j++)
            {
                sum = sum + data[j];
            }
            data[mod + i] = (byte)(sum % 256);      // Check sum

            return 1;
        }

        /// <summary>
        /// Standard DT HW Data Frame from Data Frame Protocol
        /// </summary>
        /// <param name="data">in Data Frame Protocol</param>        
        public virtual int SetFrame(IList<byte> data)
        {
            DTQHWDataFrame h = this;
            if (data == null || data.Count < 8) return -1;
            // The size field holds the payload length only, as GetFrame writes it and
            // cmReceiveFrame1 reads it.
            int ost = DTQHWProtocol.ToUInt16(data, 2);
            if (ost < 0) return -4;            
            int hdr = (data[4] == 0x81) ? 23 : 7;
            // Rejects buffers too short for header, payload and checksum, so the loops below stay
            // in range.
            if (data.Count < hdr + ost + 1) return -5;

            h.dataSize = ost;
            h.dID = data[4];
            h.frameType = data[5];
            h.cmd = data[6];  
            h.data = new byte[ost];
            
            int mod = 7, i = 0;
            if (h.dID == 0x81)
            {
                h.deviceAddr = DTQHWProtocol.GetASCIIString(data, mod, 12);
                mod = mod + 12;
                h.clientAddr = DTQHWProtocol.GetASCIIString(data, mod, 4);
                mod = mod + 4;
            }
            for (int j = 0; j < ost; j++)
            {
                h[j] = data[mod + i];   // data payload
                i++;
            }

            int sum = 0;
            for (int j = 0; j < (data.Count - 1); j++)
            {
                sum = sum + data[j];
            }
            // Fields are filled in before the checksum test, so on -6 the frame already holds the
            // rejected data.
            if (data[mod + i] != (byte)(sum % 256)) return -6;      // Check sum
                                
            return 1;
        }


        /// <summary>
        /// Get Buffer Byte
        /// </summary>
        public byte this[int i]
        {
            // Indexes the payload directly and throws when data is null or i is out of range.
            get { return data[i]; }
            set { data[i] = value; }
        }
        public int Count
        {
            get { if (data == null) return 0; else return data.Count; }
        }

    }
}

/*
 * Reads and writes bracketed device frames over the connection in conn, and holds the data structs
 * and byte helpers that protocol code fills from those frames. B64ReceiveFrameAsync and its
 * blocking twin B64ReceiveFrame look for '[', read four hex size characters, read the body, drop
 * bytes of value 13 or less and read replacements, check that the last byte is ']', and return the
 * rebuilt frame with status 1 or a negative code for the step that failed. B64SendFrame encodes a
 * frame with the instance's EncodingType and SecurityKey before sending it, and the async wrapper
 * only calls it. The static converters accept any IList<byte>, and for byte[] and DTHWData inputs
 * they read the underlying array directly.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Generic;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.Utils;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.Model.Collect;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTQHWProtocol
    {
        /// <summary>
        /// These three are public static and writable, so a change made anywhere applies to every
        /// instance; the frame methods here do not read them and take their timeouts as arguments.
        /// </summary>
        public static int DEVICE_TIMEOUT_FRAMEDATA = 5000;
        public static int DEVICE_TIMEOUT_FRAMEDATA1 = 1000;
        public static int DEVICE_MAXERROR_DATASIZE = 10;

        /// <summary>
        /// System-setting IDs for cmSetSystemSettings. The device's own table of IDs is not in
        /// these sources; 1 (the clock block) and 29 are used as literals elsewhere, so these
        /// take the numbers after them.
        /// </summary>
        public enum SSetInputType : uint
        {
            ADC_CalSoundLevel = 30,
            ADC_ExtRespChannel = 31,
            ADC_EEGSpindleProtection = 32,
            ADC_RespComputing = 33,
            ADC_RespSensorDelay = 34
        }

        /// <summary>
        /// Being a struct, this is copied field by field on assignment; the string fields are
        /// immutable, so copies cannot affect each other through them.
        /// </summary>
        public struct DTQHWDeviceInfo
        {
            public int status;
            public DTHWType deviceType;
            public int deviceType1;
            public byte dID;
            public String protocolVersion;
            public String verSW;
            public String verHW;
            public String SN;
            public String Family;
            public String features;
            public int device_state;
            public int usbDeviceID;
            public int comPort;
            public String ip_address;
            public int ip_port;
        }
        /// <summary>
        /// Each of these result structs begins with an int status; a default instance has status 0,
        /// zeroed numbers and null references.
        /// </summary>
        public struct DTQHWProtocol_CollectPropertiesLevel0
        {
            public int status;
            public uint channelGroupType;
            public DTQHWFrequencyType frequencyType;
            public DTQHWBitsType bitsType;
            public byte acknowledge_awaiting;
            public int pck_size;
            public byte pck_type;
            public int records_per_pck;
        }

        /// <summary>
        /// qhwChannel is a reference, so copies of this struct share one channel list, and a
        /// default instance holds null.
        /// </summary>
        public struct DTQHWProtocol_ChannelGroupMetaDataLevel0
        {
            public int status;
            public IList<DTQHWChannel> qhwChannel;
        }

        /// <summary>
        /// The body measures are single bytes, so each holds 0 to 255, and the birth date is split
        /// across b_year, b_month and b_day instead of one date value.
        /// </summary>
        public struct DTQHWProtocol_ProfileLevel0
        {
            public int status;
            public byte training_level;
            public byte hr_rest;
            public byte hr_max;
            public byte sex;
            public byte age;
            public byte weight;
            public byte height;
            public int b_year;
            public int b_month;
            public int b_day;
            public uint profile_code;
            public String fname;
            public String mname;
            public String lname;
        }
        public struct DTQHWProtocol_ProfileLevel1
        {
            public int status;
            public byte test;
            public byte test1;
        }


        /// <summary>
        /// pck_data is a list reference, so copying this struct does not copy the packet bytes.
        /// </summary>
        public struct DTQHWProtocol_CollectDataTake
        {
            public int status;
            public long pck_id;
            public bool has_more_data;
            public IList<byte> pck_data;
        }

        /// <summary>
        /// Unlike DTQHWProtocol_CollectDataTake, pck_id is a uint here, and the packet also carries
        /// its group ID, type, format, size and timestamp.
        /// </summary>
        public struct DTQHWProtocol_CollectAutoDataTake
        {
            public int status;
            public byte channelGroupID;
            public uint channelGroupType;
            public int pck_type;
            public DTQHWFrequencyType frequencyType;
            public DTQHWBitsType bitsType;
            public int pck_size;
            public long timestamp;
            public uint pck_id;
            public uint pck_status;
            public IList<byte> pck_data;
        }
        /// <summary>
        /// The file time is split into separate int fields from year down to sec.
        /// </summary>
        public struct DTQHWProtocol_FileInfo
        {
            public int status;
            public int file_size;
            public int pck_size;
            public int year;
            public int month;
            public int day;
            public int hour;
            public int min;
            public int sec;
            public byte file_type;
            public String file_name;
        }

        //------------------------------------------------------------------------------
        // Property HWConnect                                                                   
        //------------------------------------------------------------------------------
        [Bindable(false)]
        public DTHWConnect HWConnect
        {
            // Every receive and send method here dereferences conn without a null check, so it has
            // to be set before any of them runs.
            set { conn = value; }
            get { return conn; }
        }

        /// <summary>
        /// Reads one frame a byte at a time. timeout_datasize caps how many non-'[' bytes may be
        /// skipped while looking for the start, and timeout is the base wait: thirds of it go to
        /// the size characters, halves to short bodies and refills, and twentieths to the later
        /// part of the search. Returns (1, frame) or a negative code with null.
        /// </summary>
        public async ValueTask<(int,IList<byte>)> B64ReceiveFrameAsync(long timeout_datasize, long timeout)
        {
            // One-byte buffer, reused for every single-byte read until the body is read.
            DTHWData data = new DTHWData();
            data.size = 1;
            data.data = new byte[data.size];
            // kk becomes 1 only when '[' has been seen, and ii counts the bytes skipped before it.
            long kk = -1;
            long ii = 0;

            int i = 0;

            int _timeout = (int)timeout;
            // The loop stops on '[', on a read returning 0 or less, or once timeout_datasize bytes
            // have been skipped; with timeout_datasize 0 nothing is read and -1 follows.
            while (timeout_datasize > ii && ((i = await conn.ReceiveAsync(device, data, _timeout)) > 0))
            {
                // The shorter wait starts with the third read, because the first two reads run in
                // the loop condition before ii is above zero here; with timeout 5000 the later
                // reads wait 250.
                if (ii > 0)
                {
                    _timeout = (int)timeout / 20;
                }

                if (data[0] == '[')
                {
                    kk = 1;
                    break;
                }
                ii++;
            }  //while...

            if (kk <= 0)
            {
                //Return code -1 - Can't find the beginning of packet with ASCII [
                return (-1, null);
            }
            // The four size characters are kept as received so they can be copied into the frame
            // header.
            byte[] baDataSize = new byte[4];
            i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -2 - Can't find ASCII datasize
                return (-2, null);
            }
            // Up to two CR or LF bytes in a row are skipped before each size character; a third in
            // a row is stored as the character itself.
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -2 - Can't find ASCII datasize
                    return (-2, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -2 - Can't find ASCII datasize
                        return (-2, null);
                    }
                }

            }

            baDataSize[0] = data[0];
            // Same read-and-skip step for the second character, failing with -3; the third and
            // fourth characters fail with -4 and -5.
            i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -3 - Can't find ASCII datasize
                return (-3, null);
            }
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -3 - Can't find ASCII datasize
                    return (-3, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -3 - Can't find ASCII datasize
                        return (-3, null);
                    }
                }

            }

            baDataSize[1] = data[0];
            i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -4 - Can't find ASCII datasize
                return (-4, null);
            }
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -4 - Can't find ASCII datasize
                    return (-4, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -4 - Can't find ASCII datasize
                        return (-4, null);
                    }
                }

            }

            baDataSize[2] = data[0];
            i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -5 - Can't find ASCII datasize
                return (-5, null);
            }
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -5 - Can't find ASCII datasize
                    return (-5, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = await conn.ReceiveAsync(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -5 - Can't find ASCII datasize
                        return (-5, null);
                    }
                }

            }
            baDataSize[3] = data[0];
    
            int dataSize = 0;
            try
            {
                // Convert.ToInt16 with base 16 reads the characters as a signed 16-bit value:
                // "0010" gives 16, while "8000" to "FFFF" give negatives that end at -7 below, so
                // the largest accepted size is 0x7FFF; a non-hex character throws and returns -6.
                dataSize = Convert.ToInt16(DSConvert.GetASCIIString(baDataSize, 0, 4, true), 16);
            }
            catch (Exception)
            {
                return (-6, null);
            }

            if (dataSize <= 0)
            {
                //Return code -7 - Corrupted datadize in packet header
                return (-7, null);
            }

            // The body is dataSize + 4 bytes: the payload plus four trailing bytes whose last must
            // be ']'. For "0010" that is 20 bytes.
            data = new DTHWData();
            data.size = (uint)(dataSize + 4);
            data.data = new byte[data.size];
            // Bodies over 20 bytes get the full timeout and shorter ones get half of it.
            if (data.Count > 20)
            {
                i = await conn.ReceiveAsync(device, data, (int)timeout, data.Count);
            }
            else
            {
                i = await conn.ReceiveAsync(device, data, (int)timeout / 2, data.Count);
            }
            // Up to three reads are made with the same buffer and count before the method returns
            // -8.
            if (i <= 0)
            {
                if (data.Count > 20)
                {
                    i = await conn.ReceiveAsync(device, data, (int)timeout, data.Count);
                }
                else
                {
                    i = await conn.ReceiveAsync(device, data, (int)timeout / 2, data.Count);
                }
                if (i <= 0)
                {
                    if (data.Count > 20)
                    {
                        i = await conn.ReceiveAsync(device, data, (int)timeout, data.Count);
                    }
                    else
                    {
                        i = await conn.ReceiveAsync(device, data, (int)timeout / 2, data.Count);
                    }

                    if (i <= 0)
                    {
                        data.data = null;
                        return (-8, null);
                    }
                }
            }  //if (i <= 0)

            //Remove sttuffing chars
            int stuffingBytes = 0;
            // Any byte from 0 to 13, CR and LF included, counts as stuffing: it is removed by
            // shifting the rest left and shrinking size, and j steps back so that the byte moved
            // into that slot is also checked. The loop uses data.Count as its bound while it
            // lowers data.size, so the two have to move together. For example, a 20-byte body
            // holding one CR and one LF ends this pass at 18 bytes.
            for (int j = 0; j < data.Count; j++)
            {
                if (data[j] <= 13)
                {
                    for (int s = j; s < (data.Count - 1); s++)
                    {
                        data[s] = data[s + 1];
                    }
                    stuffingBytes++;
                    data.size--;
                    j--;
                }
            }

            DTHWData data1;
            // As many bytes as were removed are read again and written at the tail, bringing the
            // body back to dataSize + 4; in the example above, two bytes land at indexes 18 and
            // 19. A failed read returns -9.
            if (stuffingBytes > 0)
            {
                data1 = new DTHWData();
                data1.size = (uint)stuffingBytes;
                data1.data = new byte[data1.size];
                i = await conn.ReceiveAsync(device, data1, (int)timeout / 2, data1.Count);
                if (i <= 0)
                {
                    data.data = null;
                    return (-9, null);
                }

                data.size += (uint)stuffingBytes;

                for (int j = 0; j < stuffingBytes; j++)
                {
                    data[data.Count - stuffingBytes + j] = data1[j];
                }
            }

            // A second pass checks the whole body, refilled bytes included, in the same way and
            // returns -10 if its own refill read fails.
            stuffingBytes = 0;
            for (int j = 0; j < data.Count; j++)
            {
                if (data[j] <= 13)
                {
                    for (int s = j; s < (data.Count - 1); s++)
                    {
                        data[s] = data[s + 1];
                    }
                    stuffingBytes++;
                    data.size--;
                    j--;
                }
            }
            if (stuffingBytes > 0)
            {
                data1 = new DTHWData();
                data1.size = (uint)stuffingBytes;
                data1.data = new byte[data1.size];
                i = await conn.ReceiveAsync(device, data1, (int)timeout / 2, data1.Count);
                if (i <= 0)
                {
                    data.data = null;
                    return (-10, null);
                }
                data.size += (uint)stuffingBytes;

                for (int j = 0; j < stuffingBytes; j++)
                {
                    data[data.Count - stuffingBytes + j] = data1[j];
                }
            }
            // Only the final byte is checked, and it must be ']' or the method returns -11.
            if (data[data.Count - 1] != ']')
            {
                DTHWTelnetConnect telnetConn = conn as DTHWTelnetConnect;
                data.data = null;
                return (-11, null);
            }

            //Concatenate Data
            byte[] qhwFrame = new byte[dataSize + 9];
            int k = 0;
            // The frame is rebuilt as '[' followed by the four raw size characters and the cleaned
            // body, dataSize + 9 bytes in all; for "0010" that is 25 bytes with ']' at index 24.
            // CR and LF bytes skipped before the size characters, and stuffing bytes, do not
            // appear in it.
            qhwFrame[0] = (byte)'[';         //DATAPACKAGE_START_SYMBOL
            qhwFrame[1] = baDataSize[0];
            qhwFrame[2] = baDataSize[1];
            qhwFrame[3] = baDataSize[2];
            qhwFrame[4] = baDataSize[3];      //DataSize
            for (int j = 0; j < (dataSize + 4); j++)
            {
                // k runs in step with j, copying body bytes 0 to dataSize + 3 into frame indexes 5
                // onward.
                qhwFrame[j + 5] = data[k];
                k++;
            }

            int checksum = 0;
            for (int j = 1; j < qhwFrame.Length - 4; j++)
            {
                checksum += qhwFrame[j];
            }
            try
            {
                String cs = Convert.ToInt16(DSConvert.GetASCIIString(qhwFrame, qhwFrame.Length - 3, 2, true), 16).ToString();
            }
            catch (Exception)
            {
            }

            // The returned frame is a separate array, so clearing the work buffer's array does not
            // affect it.
            data.data = null;

            return (1, qhwFrame);
        }

        //------------------------------------------------------------------------------
        // Protocol Frame Commands                                                    
        //------------------------------------------------------------------------------

        public (int,IList<byte>) B64ReceiveFrame(long timeout_datasize, long timeout)
        {
            // Blocking counterpart of B64ReceiveFrameAsync: it uses the same steps, timeouts and
            // return codes, but calls conn.Receive, so the calling thread waits on every read.
            DTHWData data = new DTHWData();
            data.size = 1;
            data.data = new byte[data.size];
            long kk = -1;
            long ii = 0;

            int i = 0;

            // As in the async path, the search uses the full timeout for its first two reads and a
            // twentieth of it after that.
            int _timeout = (int)timeout;
            while (timeout_datasize > ii && ((i = conn.Receive(device, data, _timeout)) > 0))
            {
                if (ii > 0)
                {
                    _timeout = (int)timeout / 20;
                }

                if (data[0] == '[')
                {
                    kk = 1;
                    break;
                }
                ii++;
            }  //while...

            if (kk <= 0)
            {
                //Return code -1 - Can't find the beginning of packet with ASCII [
                return (-1, null);
            }
            byte[] baDataSize = new byte[4];
            // Integer division sets each size-character wait: with timeout 5000, every read here
            // waits up to 1666.
            i = conn.Receive(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -2 - Can't find ASCII datasize
                return (-2, null);
            }
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = conn.Receive(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -2 - Can't find ASCII datasize
                    return (-2, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = conn.Receive(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -2 - Can't find ASCII datasize
                        return (-2, null);
                    }
                }

            }

            baDataSize[0] = data[0];
            i = conn.Receive(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -3 - Can't find ASCII datasize
                return (-3, null);
            }
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = conn.Receive(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -3 - Can't find ASCII datasize
                    return (-3, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = conn.Receive(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -3 - Can't find ASCII datasize
                        return (-3, null);
                    }
                }

            }

            baDataSize[1] = data[0];
            i = conn.Receive(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -4 - Can't find ASCII datasize
                return (-4, null);
            }
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = conn.Receive(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -4 - Can't find ASCII datasize
                    return (-4, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = conn.Receive(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -4 - Can't find ASCII datasize
                        return (-4, null);
                    }
                }

            }

            baDataSize[2] = data[0];
            i = conn.Receive(device, data, (int)timeout / 3);
            if (i <= 0)
            {
                //Return error -5 - Can't find ASCII datasize
                return (-5, null);
            }
            if (data[0] == '\n' || data[0] == '\r') //For Telnet we have some troubles with this character
            {
                i = conn.Receive(device, data, (int)timeout / 3);
                if (i <= 0)
                {
                    //Return error -5 - Can't find ASCII datasize
                    return (-5, null);
                }
                if (data[0] == '\n' || data[0] == '\r')
                {
                    i = conn.Receive(device, data, (int)timeout / 3);
                    if (i <= 0)
                    {
                        //Return error -5 - Can't find ASCII datasize
                        return (-5, null);
                    }
                }

            }
            baDataSize[3] = data[0];
    
            int dataSize = 0;
            try
            {
                dataSize = Convert.ToInt16(DSConvert.GetASCIIString(baDataSize, 0, 4, true), 16);
            }
            catch (Exception)
            {
                return (-6, null);
            }

            if (dataSize <= 0)
            {
                //Return code -7 - Corrupted datadize in packet header
                return (-7, null);
            }

            data = new DTHWData();
            data.size = (uint)(dataSize + 4);
            data.data = new byte[data.size];
            if (data.Count > 20)
            {
                i = conn.Receive(device, data, (int)timeout, data.Count);
            }
            else
            {
                i = conn.Receive(device, data, (int)timeout / 2, data.Count);
            }
            // Three body reads are allowed in all, with the full or half timeout chosen by the
            // 20-byte rule, before the method returns -8.
            if (i <= 0)
            {
                if (data.Count > 20)
                {
                    i = conn.Receive(device, data, (int)timeout, data.Count);
                }
                else
                {
                    i = conn.Receive(device, data, (int)timeout / 2, data.Count);
                }
                if (i <= 0)
                {
                    if (data.Count > 20)
                    {
                        i = conn.Receive(device, data, (int)timeout, data.Count);
                    }
                    else
                    {
                        i = conn.Receive(device, data, (int)timeout / 2, data.Count);
                    }

                    if (i <= 0)
                    {
                        data.data = null;
                        return (-8, null);
                    }
                }
            }  //if (i <= 0)

            //Remove sttuffing chars
            int stuffingBytes = 0;
            // Stuffing removal and refill run twice here as well, and -9 and -10 mark failure of
            // the first and second refill.
            for (int j = 0; j < data.Count; j++)
            {
                if (data[j] <= 13)
                {
                    for (int s = j; s < (data.Count - 1); s++)
                    {
                        data[s] = data[s + 1];
                    }
                    stuffingBytes++;
                    data.size--;
                    j--;
                }
            }

            DTHWData data1;
            if (stuffingBytes > 0)
            {
                data1 = new DTHWData();
                data1.size = (uint)stuffingBytes;
                data1.data = new byte[data1.size];
                i = conn.Receive(device, data1, (int)timeout / 2, data1.Count);
                if (i <= 0)
                {
                    data.data = null;
                    return (-9, null);
                }

                data.size += (uint)stuffingBytes;

                for (int j = 0; j < stuffingBytes; j++)
                {
                    data[data.Count - stuffingBytes + j] = data1[j];
                }
            }

            stuffingBytes = 0;
            for (int j = 0; j < data.Count; j++)
            {
                if (data[j] <= 13)
                {
                    for (int s = j; s < (data.Count - 1); s++)
                    {
                        data[s] = data[s + 1];
                    }
                    stuffingBytes++;
                    data.size--;
                    j--;
                }
            }
            if (stuffingBytes > 0)
            {
                data1 = new DTHWData();
                data1.size = (uint)stuffingBytes;
                data1.data = new byte[data1.size];
                i = conn.Receive(device, data1, (int)timeout / 2, data1.Count);
                if (i <= 0)
                {
                    data.data = null;
                    return (-10, null);
                }
                data.size += (uint)stuffingBytes;

                for (int j = 0; j < stuffingBytes; j++)
                {
                    data[data.Count - stuffingBytes + j] = data1[j];
                }
            }
            // A body whose last byte is not ']' is rejected with -11 before any frame is built.
            if (data[data.Count - 1] != ']')
            {
                DTHWTelnetConnect telnetConn = conn as DTHWTelnetConnect;
                data.data = null;
                return (-11, null);
            }

            //Concatenate Data
            byte[] qhwFrame = new byte[dataSize + 9];
            int k = 0;
            qhwFrame[0] = (byte)'[';         //DATAPACKAGE_START_SYMBOL
            qhwFrame[1] = baDataSize[0];
            qhwFrame[2] = baDataSize[1];
            qhwFrame[3] = baDataSize[2];
            qhwFrame[4] = baDataSize[3];      //DataSize
            for (int j = 0; j < (dataSize + 4); j++)
            {
                qhwFrame[j + 5] = data[k];
                k++;
            }

            int checksum = 0;
            for (int j = 1; j < qhwFrame.Length - 4; j++)
            {
                checksum += qhwFrame[j];
            }
            try
            {
                String cs = Convert.ToInt16(DSConvert.GetASCIIString(qhwFrame, qhwFrame.Length - 3, 2, true), 16).ToString();
            }
            catch (Exception)
            {
            }

            data.data = null;

            return (1, qhwFrame);
        }

        /// <summary>
        /// No asynchronous work is done: the send runs to completion on the calling thread inside
        /// B64SendFrame, and its result is wrapped in an already completed ValueTask.
        /// </summary>
        public async ValueTask<int> B64SendFrameAsync(IList<byte> frame, int packageType)
        {
            return B64SendFrame(frame,packageType);
        }

        public int B64SendFrame(IList<byte> frame, int packageType)
        {
            // Returns -1 for a null or empty frame, and again if encoding yields nothing;
            // otherwise the connection's Send result is returned unchanged.
            if (frame == null || frame.Count <= 0) return -1;
            // The current EncodingType and SecurityKey of this instance decide which bytes
            // B64EncodePackage produces, so both have to be set before sending.
            frame = B64EncodePackage(frame, packageType, this.EncodingType, this.SecurityKey);
            if (frame == null || frame.Count <= 0) return -1;
            return conn.Send(device, GetHWData(frame));
        }

        //------------------------------------------------------------------------------
        // GetHWData                                                     
        //------------------------------------------------------------------------------  
        public static DTHWData GetHWData(IList<byte> data)
        {
            // Wraps the bytes in the DTHWData type that the connection's Send takes.
            return DTHWData.GetHWData(data);
        }

        //------------------------------------------------------------------------------
        // GetByteArray                                                     
        //------------------------------------------------------------------------------  
        public static byte[] GetByteArray(IList<byte> data)
        {
            // A byte[] input is returned as the same array, and a DTHWData as its data field, not
            // as copies, so writing to the result changes the source; only other IList types are
            // copied into a new array.
            if (data == null) return null;
            if (data is byte[]) return (byte[])data;
            if (data is DTHWData) return ((DTHWData)data).data;
            byte[] bData = new byte[data.Count];
            data.CopyTo(bData, 0);
            return bData;
        }
        //------------------------------------------------------------------------------
        // ToInt16                                                     
        //------------------------------------------------------------------------------  
        public static UInt16 ToUInt16(IList<byte> data, int startIndex)
        {
            // A null list returns 0, which cannot be told apart from real zero bytes; BitConverter
            // reads in the machine's byte order and throws if fewer than two bytes remain from
            // startIndex.
            if (data == null) return 0;
            if(data is byte[]) return BitConverter.ToUInt16((byte[])data, startIndex);
            if (data is DTHWData) return BitConverter.ToUInt16(((DTHWData)data).data, startIndex);
            return BitConverter.ToUInt16(GetByteArray(data), startIndex);
        }
        public static Int16 ToInt16(IList<byte> data, int startIndex)
        {
            // Same dispatch as ToUInt16, but the two bytes are read as a signed value.
            if (data == null) return 0;
            if (data is byte[]) return BitConverter.ToInt16((byte[])data, startIndex);
            if (data is DTHWData) return BitConverter.ToInt16(((DTHWData)data).data, startIndex);
            return BitConverter.ToInt16(GetByteArray(data), startIndex);
        }
        //------------------------------------------------------------------------------
        // ToInt32                                                     
        //------------------------------------------------------------------------------    
        public static UInt32 ToUInt32(IList<byte> data, int startIndex)
        {
            // Same dispatch, reading four bytes from startIndex as an unsigned value, with 0 for a
            // null list.
            if (data == null) return 0;
            if (data is byte[]) return BitConverter.ToUInt32((byte[])data, startIndex);
            if (data is DTHWData) return BitConverter.ToUInt32(((DTHWData)data).data, startIndex);
            return BitConverter.ToUInt32(GetByteArray(data), startIndex);
        }

        public static Int32 ToInt32(IList<byte> data, int startIndex)
        {
            // Same dispatch as ToUInt32, but the four bytes are read as a signed value.
            if (data == null) return 0;
            if (data is byte[]) return BitConverter.ToInt32((byte[])data, startIndex);
            if (data is DTHWData) return BitConverter.ToInt32(((DTHWData)data).data, startIndex);
            return BitConverter.ToInt32(GetByteArray(data), startIndex);
        }
        //----------------------------------------------------------------------------
        // ToUInt24                                                  
        //----------------------------------------------------------------------------
        public static Int32 ToUInt24(IList<byte> data, int startIndex)
        {
            // Returns Int32; the read itself is done by DSConvert.ToUInt24 on the underlying
            // array, and a null list gives 0.
            if (data == null) return 0;
            if (data is byte[]) return DSConvert.ToUInt24((byte[])data, startIndex);
            if (data is DTHWData) return DSConvert.ToUInt24(((DTHWData)data).data, startIndex);
            return DSConvert.ToUInt24(GetByteArray(data), startIndex);
        }
        //----------------------------------------------------------------------------
        // GetASCIIString                                                  
        //----------------------------------------------------------------------------
        public static String GetASCIIString(IList<byte> data, long index, long count)
        {
            // Null stays null and an empty list gives "" without calling DSConvert; otherwise
            // index and count are passed unchanged to DSConvert on the underlying array.
            if (data == null) return null;
            if (data.Count == 0) return "";
            if (data is byte[]) return DSConvert.GetASCIIString((byte[])data, index, count, true);
            if (data is DTHWData) return DSConvert.GetASCIIString(((DTHWData)data).data, index, count, true);
            return DSConvert.GetASCIIString(GetByteArray(data), index, count,true);
        }

        //------------------------------------------------------------------------------
        // GetUTF8String                                                  
        //------------------------------------------------------------------------------
        public static String GetUTF8String(IList<byte> data, long index, long count)
        {
            // Same handling as GetASCIIString, but the bytes are decoded as UTF-8, where one
            // character can span several bytes.
            if (data == null) return null;
            if (data.Count == 0) return "";
            if (data is byte[]) return DSConvert.GetUTF8String((byte[])data, index, count);
            if (data is DTHWData) return DSConvert.GetUTF8String(((DTHWData)data).data, index, count);
            return DSConvert.GetUTF8String(GetByteArray(data), index, count);
        }
    }
}

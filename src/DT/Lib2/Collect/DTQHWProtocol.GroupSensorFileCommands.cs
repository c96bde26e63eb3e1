/*
 * Builds request frames for collect-property, channel-group metadata, sensor value and info,
 * device file and profile commands, sends them, and unpacks the replies. Most methods follow one
 * path: pack parameters into a byte list, wrap it in a DTQHWDataFrame with deviceAddr, clientAddr
 * and frameType, send it through cmSendReceiveFrameAsync (the two cs methods use the blocking
 * cmSendReceiveFrame), then return 1 with the decoded data or pass on the transport's non-positive
 * status. The shared counters cmV12 and cmV14 choose between byte layouts, so a request builder
 * and the parser for its reply must use the same branch. Level0 methods turn typed values into
 * bytes or bytes into typed structures around the raw get and set calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;

using GALRALIX.Lib.File;
using GALRALIX.Lib.Structures;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Spirit;
using GALRALIX.Lib.Models;


namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTQHWProtocol
    {
        //==================================================
        public async ValueTask<int> cmSetCollectPropertiesLevel0(byte dID, byte channelGroupID, byte mode, uint channelGroupType, DTQHWFrequencyType frequencyType, DTQHWBitsType bitsType, byte acknowledge_awaiting, int pck_size)
        {
            // Fixed 14-byte block. Bytes the branches below do not write stay zero, and this
            // includes bytes 8 to 10, which the parser reads as pck_type and records_per_pck.
            IList<byte> bdata = new byte[14];
            // With cmV12 at least 1, the group type takes two bytes, which moves frequency and
            // bits one position later. The parser in cmGetCollectPropertiesLevel0 uses the same
            // test, so both methods must change together.
            if (cmV12 >= 1)
            {
                // The cast to UInt16 drops the high bits of the group type. For example, 70000
                // becomes 4464. BitConverter writes the bytes in host order, which puts the low
                // byte first on little-endian machines.
                var b1 = BitConverter.GetBytes((UInt16)channelGroupType);
                bdata[0] = b1[0];
                bdata[1] = b1[1];
                bdata[2] = (byte)frequencyType;
                bdata[3] = (byte)bitsType;
            }
            else
            {
                // In the one-byte layout, the cast keeps only the low 8 bits, so a group type of
                // 300 is sent as 44.
                bdata[0] = (byte)channelGroupType;
                bdata[1] = (byte)frequencyType;
                bdata[2] = (byte)bitsType;
            }

            // Bytes 11 to 13 sit at the same offsets in both layouts, which lets the parser read
            // them at fixed positions.
            bdata[11] = acknowledge_awaiting;

            // pck_size is truncated to 16 bits. On a little-endian host, 512 is stored as 0x00 at
            // byte 12 and 0x02 at byte 13.
            var b2 = BitConverter.GetBytes((UInt16)pck_size);
            bdata[12] = b2[0];
            bdata[13] = b2[1];

            // Passes level 0 together with the packed block. The returned status comes straight
            // from cmSetCollectProperties.
            return await cmSetCollectProperties(dID, channelGroupID, mode, 0, bdata);
        }
        //==================================================
        public async ValueTask<(int, IList<byte>)> cmGetCollectProperties(byte dID, byte channelGroupID, byte mode, byte level)
        {
            IList<byte> bdata = null;

            // The first parameter byte carries the channel group ID in its low bits and the mode
            // shifted left by four. For example, group 3 with mode 2 gives 3 | 32 = 35. A group ID
            // above 15 overlaps the mode bits.
            IList<byte> bparams = new byte[2];
            bparams[0] = channelGroupID;
            if (mode > 0)
                bparams[0] = (byte)(bparams[0] | (mode << 4));
            bparams[1] = level;

            // The request holds the combined group/mode byte followed by the level byte.
            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType,  4, bparams.Count, bparams);

            var ffr = await cmSendReceiveFrameAsync(inFrame, 30);

            // A zero or negative transport status is returned unchanged, with no data.
            if (ffr.Item1 <= 0)
                return (ffr.Item1, null);
            if (ffr.Item2 == null)
                return (-1, null);

            // The first two bytes of the reply payload are dropped, and the rest is copied. A
            // reply of dataSize 16 yields 14 bytes, which is the size the level-0 parser indexes
            // into.
            bdata = new byte[ffr.Item2.dataSize - 2];
            for (int i = 2; i < ffr.Item2.dataSize; i++)
                bdata[i - 2] = ffr.Item2[i];

            return (1, bdata);
        }
        //==================================================
        public async ValueTask<DTQHWProtocol_CollectPropertiesLevel0> cmGetCollectPropertiesLevel0(byte dID, byte channelGroupID, byte mode = 0)
        {
            // Defaults are filled in first, so a failed request still returns a structure whose
            // status field holds the error code.
            DTQHWProtocol_CollectPropertiesLevel0 ret = new DTQHWProtocol_CollectPropertiesLevel0()
            {
                channelGroupType = 0,
                frequencyType = DTQHWFrequencyType.Uncnown,
                bitsType = DTQHWBitsType.Unknown,
                acknowledge_awaiting = 0,
                pck_size = 0,
                pck_type = 0,
                records_per_pck = 0,
            };

            // Requests level 0 and hands the stripped reply bytes to the byte-parsing overload.
            var ffr = await cmGetCollectProperties(dID, channelGroupID, mode, 0);
            if (ffr.Item1 <= 0)
            {
                ret.status = ffr.Item1;
                return ret;
            }

            if (ffr.Item2 == null)
            {
                ret.status = -1;
                return ret;
            }

            return cmGetCollectPropertiesLevel0(ffr.Item2);
        }
        //==================================================
        public DTQHWProtocol_CollectPropertiesLevel0 cmGetCollectPropertiesLevel0(IList<byte> bdata1, int offset = 0)
        {
            // Parses one level-0 property block, starting at offset, from any byte list. It is
            // used both for replies and for blocks embedded in larger buffers.
            DTQHWProtocol_CollectPropertiesLevel0 ret = new DTQHWProtocol_CollectPropertiesLevel0()
            {
                channelGroupType = 0,
                frequencyType = DTQHWFrequencyType.Uncnown,
                bitsType = DTQHWBitsType.Unknown,
                acknowledge_awaiting = 0,
                pck_size = 0,
                pck_type = 0,
                records_per_pck = 0,
            };

            // The list is converted to an array for BitConverter. A null result is reported as
            // status -1 rather than thrown.
            var gbdata = GetByteArray(bdata1);

            if (gbdata == null)
            {
                ret.status = -1;
                return ret;
            }

            // index tracks only the variable-width head (group type, frequency, bits). Later
            // fields use fixed positions plus offset.
            int index = 0;

            if(cmV12 >= 1)
            {
                // Two-byte group type, read in BitConverter host order, to mirror the cmV12 branch
                // of the setter.
                ret.channelGroupType = BitConverter.ToUInt16(gbdata, index + offset);
                index += 2;
            }
            else
            {
                ret.channelGroupType = gbdata[index++ + offset];
            }


            ret.frequencyType = (DTQHWFrequencyType)gbdata[index++ + offset];
            ret.bitsType = (DTQHWBitsType)gbdata[index++ + offset];

            // Fixed fields: pck_type at byte 8, records_per_pck in bytes 9 to 10,
            // acknowledge_awaiting at 11 and pck_size in bytes 12 to 13. With a 14-byte block,
            // byte 13 is the last one read.
            ret.pck_type = gbdata[8 + offset];
            ret.records_per_pck = BitConverter.ToUInt16(gbdata, 9 + offset);

            ret.acknowledge_awaiting = gbdata[11 + offset];
            ret.pck_size = BitConverter.ToUInt16(gbdata, 12 + offset);

            // Status 1 marks a parsed result. The early return above is the only other status this
            // overload sets.
            ret.status = 1;

            return ret;
        }
        //==================================================
        public async ValueTask<int> cmSetChannelGroupMetaData(byte dID, uint channelGroupType, byte level, IList<byte> bdata)
        {
            // The parameters are a two-byte group type, a level byte, and then the caller's
            // payload unchanged. A 20-byte payload gives 23 parameter bytes.
            IList<byte> bparams = new byte[3 + bdata.Count];

            var b1 = BitConverter.GetBytes((UInt16)channelGroupType);
            bparams[0] = b1[0];
            bparams[1] = b1[1];

            bparams[2] = level;
            for (int i = 0; i < bdata.Count; i++)
                bparams[i + 3] = bdata[i];

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 12, bparams.Count, bparams);
            // Only the transport status is checked. Any reply payload is ignored, and success
            // returns 1.
            var ffr = await cmSendReceiveFrameAsync(inFrame, 30);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        public async ValueTask<int> cmSetChannelGroupMetaDataLevel0(byte dID, uint channelGroupType, IList<DTQHWChannel> qhwChannel)
        {
            // An empty or null channel list is rejected with -5 before any frame is built.
            if (qhwChannel == null || qhwChannel.Count <= 0)
                return -5;

            byte[][] gdata = new byte[qhwChannel.Count][];
            int size = 0;

            // Each channel is serialized once and the lengths are summed, so the output buffer can
            // be sized before copying.
            for (int i = 0; i < qhwChannel.Count; i++)
            {
                gdata[i] = GetByteArray(qhwChannel[i].GetData());
                size += gdata[i].Length;
            }

            // One extra byte holds the channel count. For example, channels serializing to 10 and
            // 12 bytes give a 23-byte buffer.
            IList<byte> bparams = new byte[size + 1];

            int index = 0;
            // The count is cast to a byte, so 256 channels would be written as 0.
            bparams[index++] = (byte)qhwChannel.Count;

            // Channel records are concatenated in list order with no separators. The reader splits
            // them using the length value it finds at the start of each record.
            for (int i = 0; i < qhwChannel.Count; i++)
            {
                for (int j = 0; j < gdata[i].Length; j++)
                    bparams[index++] = gdata[i][j];
            }

            // Sent as level 0 through cmSetChannelGroupMetaData, which adds the group type and
            // level bytes in front.
            return await cmSetChannelGroupMetaData(dID, channelGroupType, 0, bparams);
        }
        //==================================================
        public async ValueTask<(int, IList<byte>)> cmGetChannelGroupMetaData(byte dID, uint channelGroupType, byte level)
        {
            IList<byte> bdata = null;

            // The request is the two-byte group type and the level, the same head that
            // cmSetChannelGroupMetaData sends.
            IList<byte> bparams = new byte[3];
            var b1 = BitConverter.GetBytes((UInt16)channelGroupType);
            bparams[0] = b1[0];
            bparams[1] = b1[1];
            bparams[2] = level;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 11, bparams.Count, bparams);

            var ffr = await cmSendReceiveFrameAsync(inFrame, 30);

            if (ffr.Item1 <= 0)
                return (ffr.Item1, null);
            if (ffr.Item2 == null)
                return (-1, null);

            // The first three reply bytes are dropped before the payload is returned, which is one
            // byte more than cmGetCollectProperties drops.
            bdata = new byte[ffr.Item2.dataSize - 3];
            for (int i = 3; i < ffr.Item2.dataSize; i++)
                bdata[i - 3] = ffr.Item2[i];

            return (1, bdata);
        }
        //==================================================
        public async ValueTask<DTQHWProtocol_ChannelGroupMetaDataLevel0> cmGetChannelGroupMetaDataLevel0(byte dID, uint channelGroupType)
        {
            // qhwChannel stays null on every failure path. Only a successful parse fills it.
            DTQHWProtocol_ChannelGroupMetaDataLevel0 ret = new DTQHWProtocol_ChannelGroupMetaDataLevel0()
            {
                qhwChannel = null,
            };

            var ffr = await cmGetChannelGroupMetaData(dID, channelGroupType, 0);
            if (ffr.Item1 <= 0)
            {
                ret.status = ffr.Item1;
                return ret;
            }

            if (ffr.Item2 == null)
            {
                ret.status = -1;
                return ret;
            }

            int index = 0;
            // The first payload byte is the channel count, matching the count byte that
            // cmSetChannelGroupMetaDataLevel0 writes.
            int channelCount = ffr.Item2[index++];
            if (channelCount <= 0)
            {
                // A count of zero is reported as -5, the same code the setter uses for an empty
                // list.
                ret.status = -5;
                return ret;
            }

            ret.qhwChannel = new DTQHWChannel[channelCount];

            for (int i = 0; i < ret.qhwChannel.Count; i++)
            {
                ret.qhwChannel[i] = new DTQHWChannel();
                // Each channel decodes itself from the shared buffer starting at index.
                ret.qhwChannel[i].SetData(ffr.Item2, index);
                // The 16-bit value read at the record start is taken as that record's length. With
                // count 2 and a first length of 10, the second record is read from byte 11.
                index += ToUInt16(ffr.Item2, index);
            }

            ret.status = 1;
            return ret;
        }
        //==================================================
        //==================================================
        //==================================================
        public (int, IList<byte>, Int64, UInt32, DTQHWBitsType) csGetSensorValue(byte dID, UInt32 sensorID, byte package_type = 0, int delay = 5)
        {
            IList<byte> bparams = null;

            // cmV14 is tested before cmV12, so the three-byte form with package_type wins when
            // both are set.
            if (cmV14 >= 1)
            {
                bparams = new byte[3];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
                bparams[2] = package_type; // Если нужно будет расширять пакет
            }
            else if (cmV12 >= 1)
            {
                bparams = new byte[2];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
            }
            else
            {
                // In the oldest layout, the sensor ID is cut to one byte, so sensor 300 is
                // requested as 44.
                bparams = new byte[1];
                bparams[0] = (byte)sensorID;
            }

            IList<byte> bdata = null;
            Int64 timestamp = 0;
            UInt32 sensor_status = 0;
            // These defaults are what the caller gets when the reply is not in the extended
            // format.
            DTQHWBitsType bitsType = DTQHWBitsType.Custom;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 5, bparams.Count, bparams);
            // This is a blocking call. It uses the same request and reply layout as
            // cmGetSensorValue, so the two methods must change together.
            var ffr = cmSendReceiveFrame(inFrame, delay);
            if (ffr.Item1 <= 0)
                return (ffr.Item1, null, 0, 0, DTQHWBitsType.Custom);
            if (ffr.Item2 == null)
                return (-1, null, 0, 0, DTQHWBitsType.Custom);

            // Without cmV14, or with fewer than three reply bytes, the whole reply payload is
            // returned unchanged.
            bdata = ffr.Item2.data;

            if (cmV14 >= 1 && ffr.Item2.dataSize >= 3)
            {
                // Byte 2 selects the reply format. Any value other than 1 means the value bytes
                // start at 3 with no metadata.
                var pck_format = ffr.Item2[2];
                var index = 3;

                if (pck_format == 1) // Расширенный формат
                {
                    // The timestamp comes from four bytes (3 to 6) read with ToUInt32 and widened
                    // into the Int64 result.
                    timestamp = ToUInt32(ffr.Item2.data, 3);
                    bitsType = (DTQHWBitsType)ffr.Item2[7];
                    sensor_status = ffr.Item2[8];
                    // After the extended header, the value starts at byte 9. For example, a
                    // 13-byte reply yields a 4-byte value.
                    index = 9;
                }
                bdata = new byte[ffr.Item2.dataSize - index];
                for (int i = 0; i < bdata.Count; i++)
                    bdata[i] = ffr.Item2[i + index];
            }

            // The tuple holds the status, value bytes, timestamp, sensor status and bit type. The
            // last three keep their defaults unless format 1 was parsed.
            return (1, bdata, timestamp, sensor_status, bitsType);
        }
        //==================================================
        public int csSetSensorValue(byte dID, UInt32 sensorID, IList<byte> bdata)
        {
            IList<byte> bparams = null;

            // The sensor ID is written as two bytes or one, followed by the value bytes. With
            // cmV12, a 4-byte value gives a 6-byte request.
            if (cmV12 >= 1)
            {
                bparams = new byte[bdata.Count + 2];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
                for (int i = 2; i < bdata.Count + 2; i++)
                    bparams[i] = bdata[i - 2];
            }
            else
            {
                bparams = new byte[bdata.Count + 1];
                bparams[0] = (byte)sensorID;
                for (int i = 1; i < bdata.Count + 1; i++)
                    bparams[i] = bdata[i - 1];
            }

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 8, bparams.Count, bparams);
            // This is the blocking counterpart of cmSetSensorValue. The reply payload is never
            // inspected, and success returns 1.
            var ffr = cmSendReceiveFrame(inFrame, 10);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        //==================================================
        //==================================================
        public async ValueTask<(int status, IList<byte> data, Int64, UInt32, DTQHWBitsType)> cmGetSensorValue(byte dID, UInt32 sensorID, byte package_type = 0, int delay = 5)
        {
            // This is the async twin of csGetSensorValue, with the same three request layouts
            // chosen in the same order.
            IList<byte> bparams = null;

            if (cmV14 >= 1)
            {
                bparams = new byte[3];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
                bparams[2] = package_type; // Если нужно будет расширять пакет
            }
            else if (cmV12 >= 1)
            {
                bparams = new byte[2];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
            }
            else
            {
                bparams = new byte[1];
                bparams[0] = (byte)sensorID;
            }

            IList<byte> bdata = null;
            Int64 timestamp = 0;
            UInt32 sensor_status = 0;
            DTQHWBitsType bitsType = DTQHWBitsType.Custom;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 5, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, delay);
            if (ffr.Item1 <= 0)
                return (ffr.Item1, null, 0, 0, DTQHWBitsType.Custom);
            if (ffr.Item2 == null)
                return (-1, null, 0, 0, DTQHWBitsType.Custom);

            bdata = ffr.Item2.data;

            // The reply decoding matches csGetSensorValue: format byte at 2, optional nine-byte
            // extended header, value bytes after it.
            if (cmV14 >= 1 && ffr.Item2.dataSize >= 3)
            {
                var pck_format = ffr.Item2[2];
                var index = 3;

                if (pck_format == 1) // Расширенный формат
                {
                    timestamp = ToUInt32(ffr.Item2.data, 3);
                    bitsType = (DTQHWBitsType)ffr.Item2[7];
                    sensor_status = ffr.Item2[8];
                    index = 9;
                }
                bdata = new byte[ffr.Item2.dataSize - index];
                for (int i = 0; i < bdata.Count; i++)
                    bdata[i] = ffr.Item2[i + index];
            }

            return (1, bdata, timestamp, sensor_status, bitsType);
        }
        //==================================================
        public async ValueTask<int> cmSetSensorValue(byte dID, UInt32 sensorID, IList<byte> bdata)
        {
            IList<byte> bparams = null;

            // The request layout matches csSetSensorValue, with a two-byte or one-byte sensor ID
            // followed by the value.
            if (cmV12 >= 1)
            {
                bparams = new byte[bdata.Count + 2];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
                for (int i = 2; i < bdata.Count + 2; i++)
                    bparams[i] = bdata[i - 2];
            }
            else
            {
                bparams = new byte[bdata.Count + 1];
                bparams[0] = (byte)sensorID;
                for (int i = 1; i < bdata.Count + 1; i++)
                    bparams[i] = bdata[i - 1];
            }

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 8, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 10);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        public async ValueTask<(int, IList<byte>)> cmGetSensorInfo(byte dID, UInt32 sensorID, byte level)
        {
            IList<byte> bparams = null;

            // The request is the sensor ID (two bytes with cmV12, otherwise one) followed by the
            // level byte.
            if (cmV12 >= 1)
            {
                bparams = new byte[3];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
                bparams[2] = level;
            }
            else
            {
                bparams = new byte[2];
                bparams[0] = (byte)sensorID;
                bparams[1] = level;
            }

            IList<byte> bdata = null;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 6, bparams.Count, bparams);

            var ffr = await cmSendReceiveFrameAsync(inFrame, 10);

            if (ffr.Item1 <= 0)
                return (ffr.Item1, null);
            if (ffr.Item2 == null)
                return (-1, null);

            // Unlike the collect and metadata getters, this returns the full reply payload with no
            // leading bytes stripped.
            bdata = ffr.Item2.data;

            return (1, bdata);
        }
        //==================================================
        public async ValueTask<int> cmSetSensorInfo(byte dID, UInt32 sensorID, byte level, IList<byte> bdata)
        {
            IList<byte> bparams = null;

            // The layout is the sensor ID, then the level byte, then the caller's data. With
            // cmV12, a 5-byte payload gives 8 parameter bytes.
            if (cmV12 >= 1)
            {
                bparams = new byte[bdata.Count + 3];
                var b1 = BitConverter.GetBytes((UInt16)sensorID);
                bparams[0] = b1[0];
                bparams[1] = b1[1];
                bparams[2] = level;
                for (int i = 0; i < bdata.Count; i++)
                    bparams[i + 3] = bdata[i];
            }
            else
            {
                bparams = new byte[bdata.Count + 2];
                bparams[0] = (byte)sensorID;
                bparams[1] = level;
                for (int i = 0; i < bdata.Count; i++)
                    bparams[i + 2] = bdata[i];
            }

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 7, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 10);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        //==================================================
        //==================================================
        public async ValueTask<(int, int)> cmGetFileCount(byte dID)
        {
            // The request has no parameters, so the frame carries an empty payload.
            IList<byte> bparams = new byte[0];

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 16, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 100);
            if (ffr.Item1 <= 0)
                return (ffr.Item1, 0);

            if (ffr.Item2 == null)
                return (-1, 0);

            int count = 0;

            // The count is read low byte first. For example, 0x05, 0x01 gives 5 + 256 = 261. A
            // one-byte reply uses that byte alone.
            if (ffr.Item2.Count > 1)
            {
                count = ffr.Item2[0] + ffr.Item2[1] * 256;
            }
            else
                count = ffr.Item2[0];

            return (1, count);
        }
        //==================================================
        public async ValueTask<DTQHWProtocol_FileInfo> cmGetFileInfo(byte dID, UInt32 fileID)
        {
            DTQHWProtocol_FileInfo ret = new DTQHWProtocol_FileInfo()
            {
                file_size = 0,
                pck_size = 0,
                year = 0,
                month = 0,
                day = 0,
                hour = 0,
                min = 0,
                sec = 0,
                file_type = 0,
                file_name = "",
            };

            // The file ID is truncated to 16 bits and sent in BitConverter host order.
            IList<byte> bparams = new byte[2];
            var b1 = BitConverter.GetBytes((UInt16)fileID);
            bparams[0] = b1[0];
            bparams[1] = b1[1];

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 17, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 30);
            if (ffr.Item1 <= 0)
            {
                ret.status = ffr.Item1;
                return ret;
            }

            if (ffr.Item2 == null)
            {
                ret.status = -1;
                return ret;
            }

            // The file size is read low byte first from bytes 2 to 5. For example, 0x00, 0x10,
            // 0x00, 0x00 gives 4096.
            ret.file_size = ffr.Item2[2] + ffr.Item2[3] * 256 + ffr.Item2[4] * 256 * 256 + ffr.Item2[5] * 256 * 256 * 256;
            ret.pck_size = ffr.Item2[6] + ffr.Item2[7] * 256;
            // The year byte is stored as an offset from 1900, and the stored byte is added to it.
            // The next bytes hold month, day, hour, minute and second in that order.
            ret.year = 1900 + ffr.Item2[8];
            ret.month = ffr.Item2[9];
            ret.day = ffr.Item2[10];
            ret.hour = ffr.Item2[11];
            ret.min = ffr.Item2[12];
            ret.sec = ffr.Item2[13];
            ret.file_type = ffr.Item2[14];

            // The name is the UTF-8 text from byte 16 to the end of the reply. Byte 15 is not
            // read.
            ret.file_name = DSConvert.GetUTF8String(GetByteArray(ffr.Item2.data), 16, ffr.Item2.Count - 16);

            ret.status = 1;
            return ret;
        }
        //==================================================
        public async ValueTask<int> cmSetFileInfo(byte dID, byte fileID, int year, int month, int day, int hour, int min, int sec, byte file_type, String file_name)
        {
            // A null file_name makes UTF8Encoding.GetBytes throw ArgumentNullException before any
            // frame is sent.
            byte[] filename = UTF8Encoding.UTF8.GetBytes(file_name);

            // The request has a 16-byte header followed by the name. Only bytes 0 to 7 are written
            // below, so bytes 8 to 15 stay zero.
            IList<byte> bparams = new byte[16 + filename.Length];

            bparams[0] = fileID;
            // The year is stored as a byte offset from 1900. The cast keeps only the low 8 bits of
            // the difference.
            bparams[1] = (byte)(year - 1900);
            bparams[2] = (byte)month;
            bparams[3] = (byte)day;
            bparams[4] = (byte)hour;
            bparams[5] = (byte)min;
            bparams[6] = (byte)sec;
            bparams[7] = file_type;

            // The name bytes are copied starting at position 16. The loop bound comes from the
            // buffer length, so the whole encoded name is copied.
            for (int i = 16; i < bparams.Count; i++)
                bparams[i] = filename[i - 16];

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 26, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 30);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        public async ValueTask<int> cmFileOpen(byte dID, byte fileID, byte mode)
        {
            // The request is the file ID byte followed by the mode byte. Only the status of the
            // reply is used.
            IList<byte> bparams = new byte[2];
            bparams[0] = fileID;
            bparams[1] = mode;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 18, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 100);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        public async ValueTask<int> cmFileClose(byte dID, byte fileID)
        {
            IList<byte> bparams = new byte[1];
            bparams[0] = fileID;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 19, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 100);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        public async ValueTask<(int, IList<byte> retB)> cmFileRead(byte dID, int offset, int size)
        {
            IList<byte> bparams = new byte[6];

            // The offset is packed as four bytes and the size as two, both in BitConverter host
            // order. A size of 70000 is truncated to 4464, and a negative offset wraps as UInt32.
            bparams[0] = BitConverter.GetBytes((UInt32)offset)[0];
            bparams[1] = BitConverter.GetBytes((UInt32)offset)[1];
            bparams[2] = BitConverter.GetBytes((UInt32)offset)[2];
            bparams[3] = BitConverter.GetBytes((UInt32)offset)[3];
            bparams[4] = BitConverter.GetBytes((UInt16)size)[0];
            bparams[5] = BitConverter.GetBytes((UInt16)size)[1];

            IList<byte> rdata = null;

            // The request holds only offset and size, with no file ID.
            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 20, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 10);
            if (ffr.Item1 <= 0)
                return (ffr.Item1, null);

            if (ffr.Item2 == null)
                return (-1, null);

            // Every reply byte is copied into a new list with no header removed, so the caller
            // receives exactly what the device returned.
            rdata = new byte[ffr.Item2.Count];
            for (int i = 0; i < ffr.Item2.Count; i++)
                rdata[i] = ffr.Item2[i];

            return (1, rdata);
        }
        //==================================================
        public async ValueTask<int> cmFileWrite(byte dID, int offset, IList<byte> bdata)
        {
            // The offset takes four bytes and the data follows it directly. No length field is
            // sent, so the frame size alone defines how much is written.
            IList<byte> bparams = new byte[4 + bdata.Count];

            bparams[0] = BitConverter.GetBytes((UInt32)offset)[0];
            bparams[1] = BitConverter.GetBytes((UInt32)offset)[1];
            bparams[2] = BitConverter.GetBytes((UInt32)offset)[2];
            bparams[3] = BitConverter.GetBytes((UInt32)offset)[3];

            for (int i = 0; i < bdata.Count; i++)
                bparams[i + 4] = bdata[i];

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 21, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 10);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        public async ValueTask<int> cmFileDelete(byte dID, byte fileID)
        {
            // Only the file ID byte is sent, and the reply content is ignored.
            IList<byte> bparams = new byte[1];
            bparams[0] = fileID;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 22, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 100);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        public async ValueTask<int> cmFileDeleteAll(byte dID)
        {
            // The request has no parameters. A positive transport status is reported as 1.
            IList<byte> bparams = new byte[0];

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 23, bparams.Count, bparams);
            var ffr = await cmSendReceiveFrameAsync(inFrame, 100);
            if (ffr.Item1 <= 0)
                return ffr.Item1;

            return 1;
        }
        //==================================================
        //==================================================
        //==================================================
        public async ValueTask<(int, IList<byte>)> cmGetProfile(byte dID, byte profileID, byte level)
        {
            // The request is the profile ID byte followed by the level byte.
            IList<byte> bparams = new byte[2];
            bparams[0] = profileID;
            bparams[1] = level;

            IList<byte> bdata = null;

            DTQHWDataFrame inFrame = new DTQHWDataFrame(dID, deviceAddr, clientAddr, frameType, 25, bparams.Count, bparams);

            var ffr = await cmSendReceiveFrameAsync(inFrame, 10);

            if (ffr.Item1 <= 0)
                return (ffr.Item1, null);
            if (ffr.Item2 == null)
                return (-1, null);

            // Like cmGetCollectProperties, this drops the first two reply bytes and returns the
            // remainder.
            bdata = new byte[ffr.Item2.dataSize - 2];
            for (int i = 2; i < ffr.Item2.dataSize; i++)
                bdata[i - 2] = ffr.Item2[i];

            return (1, bdata);
        }
        //==================================================
        //==================================================
    }
}

/*
 * Builds and sends request frames for numbered device commands: profiles, device state and info,
 * ROM and FLASH sectors, system settings, protocol properties and update mode. It also decodes
 * their replies and offers static helpers that look for a device on serial ports or by scanning
 * IPv4 subnets. Each command method packs its parameters into a byte list and wraps them in a
 * DTQHWDataFrame addressed with this instance's deviceAddr, clientAddr and frameType, then awaits
 * cmSendReceiveFrameAsync. A status of zero or below from that call is passed straight back, a
 * missing reply frame becomes -1, and success is 1. The instance flags cmV12 and cmV14 choose
 * between one-byte and two-byte setting ids and decide whether the first two reply bytes are
 * stripped. The serial helpers open a COM connection, test communication, store ProtocolVersion
 * and, when a device type is given, check the device family before closing the protocol and
 * disconnecting.
 */
using System;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.Collections.Generic;

using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.Lib.Utils;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTQHWProtocol
    {

        //--------------------------------------------------
        // cmGetProfileLevel0
        // function: Fetch profile information from device
        // return values: plevel0, status 1 = success, <= 0 = error, -1= invalid parameters
    
        public async ValueTask<DTQHWProtocol_ProfileLevel0> cmGetProfileLevel0(byte dID, byte profileID)
        {
            // Every field starts at zero or empty so that a failed fetch still returns a fully
            // defined object, with status carrying the error.
            DTQHWProtocol_ProfileLevel0 rplevel0 = new DTQHWProtocol_ProfileLevel0();
            rplevel0.training_level = 0;
            rplevel0.hr_rest = 0;
            rplevel0.hr_max = 0;
            rplevel0.sex = 0;
            rplevel0.age = 0;
            rplevel0.weight = 0;
            rplevel0.height = 0;
            rplevel0.b_year = 0;
            rplevel0.b_month = 0;
            rplevel0.b_day = 0;
            rplevel0.profile_code = 0;
            rplevel0.fname = "";
            rplevel0.lname = "";

            // Send callback and wait
            var lres = await cmGetProfile(dID, profileID, 0);
            // A status of zero or below from the level-0 cmGetProfile call is copied into status
            // unchanged, so the caller sees the transport's own error code rather than a new one.
            if (lres.Item1 <= 0)
            {
                rplevel0.status = lres.Item1;
                return rplevel0;
            }

            // A positive status with no bytes still counts as failure and is reported as -1.
            if (lres.Item2 == null)
            {
                rplevel0.status = -1;
                return rplevel0;
            }

            // Convert information
            return cmGetProfileLevel0(lres.Item2);
        }

        /// <summary>
        /// Decodes a level-0 profile from the buffer starting at offset, in the layout
        /// cmSetProfileLevel0 writes: bytes 0 to 6 are single-byte fields, 7 is the day, 8 the
        /// month, 9 the year less 1900, 10 to 13 the profile code, 14 to 77 the first name and 78
        /// to 141 the last name. The buffer must hold at least offset + 142 bytes. With offset 4,
        /// for example, the year is read from index 13.
        /// </summary>
        public DTQHWProtocol_ProfileLevel0 cmGetProfileLevel0(IList<byte> bdata1, int offset = 0)
        {
            // Convert bdata to use as a native type
            var bdata = GetByteArray(bdata1);

            // convert buffer into level0
            DTQHWProtocol_ProfileLevel0 plevel0 = new DTQHWProtocol_ProfileLevel0();
            plevel0.training_level = 0;
            plevel0.hr_rest = 0;
            plevel0.hr_max = 0;
            plevel0.sex = 0;
            plevel0.age = 0;
            plevel0.weight = 0;
            plevel0.height = 0;
            plevel0.b_year = 0;
            plevel0.b_month = 0;
            plevel0.b_day = 0;
            plevel0.profile_code = 0;
            plevel0.fname = "";
            plevel0.mname = "";
            plevel0.lname = "";

            // The converted buffer is what gets checked here; if it is null, the result has status
            // -1 and all fields keep their defaults.
            if (bdata == null)
            {
                plevel0.status = -1;
                return plevel0;
            }

            plevel0.training_level = bdata[0 + offset];
            plevel0.hr_rest = bdata[1 + offset];
            plevel0.hr_max = bdata[2 + offset];
            plevel0.sex = bdata[3 + offset];
            plevel0.age = bdata[4 + offset];
            plevel0.weight = bdata[5 + offset];
            plevel0.height = bdata[6 + offset];
            // The read order here is day at byte 7 and month at byte 8, matching the order that
            // cmSetProfileLevel0 writes.
            plevel0.b_day = bdata[7 + offset];
            plevel0.b_month = bdata[8 + offset];
            // The year is stored in one byte as years since 1900, so a stored 85 reads back as
            // 1985, and only years 1900 to 2155 round-trip.
            plevel0.b_year = bdata[9 + offset] + 1900;
            // Read in the machine's byte order, which is the same order BitConverter.GetBytes uses
            // when cmSetProfileLevel0 writes these four bytes, so a value written and read on the
            // same kind of host comes back unchanged.
            plevel0.profile_code = (uint)BitConverter.ToUInt32(bdata, 10 + offset);
            // Each name occupies a fixed 64-byte slot, so the last name begins 14 + 64 = 78 bytes
            // past offset.
            plevel0.fname = GALRALIX.Lib.Utils.DSConvert.GetUTF8String(bdata, 14 + offset, 64);
            plevel0.lname = GALRALIX.Lib.Utils.DSConvert.GetUTF8String(bdata, 14 + 64 + offset, 64);
            plevel0.status = 1;

            return plevel0;
        }

        /// <summary>
        /// Fetches profile level 1 and keeps only its first two bytes, as test and test1. Failure
        /// handling matches the level-0 fetch: a non-positive status is passed through, and a
        /// missing buffer gives -1.
        /// </summary>
        public async ValueTask<DTQHWProtocol_ProfileLevel1> cmGetProfileLevel1(byte dID, byte profileID)
        {
            DTQHWProtocol_ProfileLevel1 rplevel1 = new DTQHWProtocol_ProfileLevel1();
            rplevel1.test = 0;
            rplevel1.test1 = 0;

            // Send callback and wait
            var lres = await cmGetProfile(dID, profileID, 1);
            if (lres.Item1 <= 0)
            {
                rplevel1.status = lres.Item1;
                return rplevel1;
            }

            if (lres.Item2 == null)
            {
                rplevel1.status = -1;
                return rplevel1;
            }

            // Convert information
            rplevel1.test = lres.Item2[0];
            rplevel1.test1 = lres.Item2[1];
            rplevel1.status = 1;
            return rplevel1;
        }

        // cmSetProfile (24)
        // Write hardware profile with corresponding profile level
        public async ValueTask<int> cmSetProfile(byte dID, byte profileID, byte level, IList<byte> bdata)
        {
            // Build parameters
            IList<byte> param = new byte[2 + bdata.Count];
            // The command 24 payload is the profile id, then the level, then the level's data
            // bytes, so the 144-byte blocks built by the level setters become 146-byte parameter
            // lists. bdata must not be null, since its Count is read at once.
            param[0] = profileID;
            param[1] = level;
            for (int i = 0; i < bdata.Count; i++)
            {
                param[i + 2] = bdata[i];
            }

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 24, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            // Only the send status is checked; reply content is ignored, and any positive status
            // is reported as 1.
            if (cb.Item1 <= 0)
            {
                return cb.Item1;
            }

            return 1;
        }

        /// <summary>
        /// Packs the level-0 fields into the 144-byte block that cmGetProfileLevel0 decodes and
        /// writes it with cmSetProfile at level 0. The result is that call's status.
        /// </summary>
        public async ValueTask<int> cmSetProfileLevel0(byte dID, byte profileID, byte training_level, byte hr_rest, byte hr_max, byte sex,
            byte age, byte weight, byte height, int b_year, int b_month, int b_day, long profile_code, string fname, string lname)
        {
            byte[] full_name = UTF8Encoding.UTF8.GetBytes(fname);
            byte[] middle_name = UTF8Encoding.UTF8.GetBytes(lname);
            // Bytes not written below stay zero: the padding after short names and bytes 142 and
            // 143.
            IList<byte> bdata = new byte[60 + 84];

            // copy level 0 data
            bdata[0] = training_level;
            bdata[1] = hr_rest;
            bdata[2] = hr_max;
            bdata[3] = sex;
            bdata[4] = age;
            bdata[5] = weight;
            bdata[6] = height;
            // Day is stored before month, which is the order cmGetProfileLevel0 reads back.
            bdata[7] = (byte)b_day;
            bdata[8] = (byte)b_month;
            // Stored as years since 1900 in one byte, so 1985 becomes 85. The unchecked cast wraps
            // any year outside 1900 to 2155 modulo 256; 1899, for example, becomes 255.
            bdata[9] = (byte)(b_year-1900);
            // The code is cut to 32 bits, dropping the high bits of anything above uint.MaxValue.
            // Its four bytes are stored in the machine's byte order.
            bdata[10] = (byte)(BitConverter.GetBytes((uint)profile_code)[0]);
            bdata[11] = (byte)(BitConverter.GetBytes((uint)profile_code)[1]);
            bdata[12] = (byte)(BitConverter.GetBytes((uint)profile_code)[2]);
            bdata[13] = (byte)(BitConverter.GetBytes((uint)profile_code)[3]);
            // Names are copied as UTF-8 and cut at 64 bytes, counted in bytes rather than
            // characters, so a name that encodes to 70 bytes keeps only its first 64.
            for (int i = 0; i < full_name.Length; i++)
            {
                if (i >= 64)
                {
                    break;
                }
                bdata[i + 14] = full_name[i];
            }
            for (int i = 0; i < middle_name.Length; i++)
            {
                if (i >= 64)
                {
                    break;
                }
                // The last name fills the second 64-byte slot, starting at byte 78.
                bdata[i + 14 + 64] = middle_name[i];
            }

            // Write level0 profile
            return await cmSetProfile(dID, profileID, 0, bdata);
        }

        //--------------------------------------------------
        // cmSetProfileLevel1
        // function: Write profile level 1 into device profile
        // return value: 1= success, 0= communication error,  -1= invalid parameters

        public async ValueTask<int> cmSetProfileLevel1(byte dID, byte profileID, byte test, byte test1)
        {
            // Build parameters
            IList<byte> bdata = new byte[60 + 84];

            // copy level 1 data
            bdata[0] = test;
            // Level 1 uses the same 144-byte block as level 0; only the first two bytes are set,
            // and the remaining 142 are sent as zero.
            bdata[1] = test1;

            // Write level1 profile
            return await cmSetProfile(dID, profileID, 1, bdata);
        }

        //--------------------------------------------------
        // cmGetDeviceState
        // function: Get device state information
        // return values: 1 success, bdata, 0= communication error, -1= invalid parameters

        public async ValueTask<(int status, IList<byte> data)> cmGetDeviceState(byte dID, byte level = 0)
        {
            IList<byte> param = null;
            // With cmV12 set, the level goes out as two bytes in the machine's byte order, so
            // level 5 is sent as 05 00 on a little-endian host. Otherwise it is a single byte.
            if (cmV12 >= 1)
            {
                param = new byte[2];
                byte[] w = BitConverter.GetBytes((ushort)level);
                param[0] = w[0];
                param[1] = w[1];
            }
            else
            {
                param = new byte[1];
                param[0] = level;
            }
            IList<byte> bdata = null;

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 32, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            if (cb.Item1 <= 0)
            {
                return (cb.Item1, null);
            }
            // A positive status without a reply frame is treated as failure and reported as -1.
            if (cb.Item2 == null)
            {
                return (-1, null);
            }
            bdata = cb.Item2.data;
            // With cmV14 set, the first two reply bytes are dropped and the rest copied into a new
            // list; a 6-byte reply, for example, yields its bytes 2 to 5. A reply shorter than two
            // bytes is returned as received.
            if (cmV14 >= 1 && cb.Item2.dataSize >= 2)
            {
                bdata = new byte[(cb.Item2.dataSize - 2)];
                for (int index = 0; index < bdata.Count; index++)
                {
                    bdata[index] = cb.Item2[(index + 2)];
                }
            }

            return (1, bdata);
        }

        /// <summary>
        /// Reads one device-info setting with command 33. Note that this id-width rule differs from
        /// the other setting commands.
        /// </summary>
        public async ValueTask<(int status, IList<byte> data)> cmGetDeviceInfo(byte dID, uint settingID)
        {
            // Build parameters
            IList<byte> param;
            // A two-byte id is used when cmV14 is set, or when cmV12 is set and the id does not
            // fit in one byte. Otherwise the id is cut to one byte, so 300 would go out as 44.
            if ((cmV12 >= 1 && settingID > 255) || (cmV14 >= 1))
            {
                param = new byte[2];
                byte[] w = BitConverter.GetBytes((ushort)settingID);
                param[0] = w[0];
                param[1] = w[1];
            }
            else
            {
                param = new byte[1];
                param[0] = (byte)settingID;
            }

            IList<byte> bdata = null;

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 33, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            if (cb.Item1 <= 0)
            {
                return (cb.Item1, null);
            }
            if (cb.Item2 == null)
            {
                return (-1, null);
            }
            bdata = cb.Item2.data;
            // Under cmV14 the reply starts with the two id bytes. They are stripped only when they
            // match the id that was sent; otherwise the whole reply is returned untouched. Example
            // on a little-endian host: setting 300 is sent as 2C 01, and a reply of 2C 01 AA BB
            // returns AA BB.
            if (cmV14 >= 1)
            {
                if (cb.Item2.dataSize >= 2)
                {
                    if (cb.Item2[0] == param[0])
                    {
                        if (param.Count == 1 || cb.Item2[1] == param[1])
                        {
                            bdata = new byte[(cb.Item2.dataSize - 2)];
                            for (int index = 0; index < bdata.Count; index++)
                            {
                                bdata[index] = cb.Item2[(index + 2)];
                            }
                        }
                    }
                }
            }

            return (1, bdata);
        }


        //--------------------------------------------------
        // cmGetROMSize
        // function: Get ROM size information
        // return values: 1 success, bdata, 0= communication error, -1= invalid parameters
        // results: block_count, block_size

        public async ValueTask<(int, int, int)> cmGetROMSize(byte dID)
        {
            // Command 34 carries no parameters; it is sent with 100 as the second argument to
            // cmSendReceiveFrameAsync, where most commands pass 10.
            IList<byte> param = new byte[0];
            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 34, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 100);

            if (cb.Item1 <= 0)
            {
                return (cb.Item1, 0, 0);
            }
            if (cb.Item2 == null)
            {
                return (-1, 0, 0);
            }

            // Reply bytes 0 and 1 give the block size and bytes 2 and 3 the block count, low byte
            // first. For example, 00 01 40 00 gives size 256 and count 64. The returned tuple
            // lists count before size. The reply must carry at least four bytes.
            int block_size = cb.Item2[0] + cb.Item2[1] * 256;
            int block_count = cb.Item2[2] + cb.Item2[3] * 256;
            return (1, block_count, block_size);
        }

        public async ValueTask<(int, IList<byte>)> cmROMRead(byte dID, int sectorID)
        {
            // Build parameters
            IList<byte> param = new byte[2];
            // The sector number is cut to 16 bits and sent in the machine's byte order, so 65536
            // would address sector 0.
            param[0] = (byte)BitConverter.GetBytes((ushort)sectorID)[0];
            param[1] = (byte)BitConverter.GetBytes((ushort)sectorID)[1];

            IList<byte> bdata = null;

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 35, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            if (cb.Item1 <= 0)
            {
                return (cb.Item1, null);
            }
            if (cb.Item2 == null)
            {
                return (-1, null);
            }

            // The reply data is returned whole: unlike state and settings reads, no leading bytes
            // are stripped, even with cmV14 set.
            bdata = cb.Item2.data;
            return (1, bdata);
        }

        public async ValueTask<int> cmROMWrite(byte dID, int sectorID, IList<byte> bdata)
        {
            // Build parameters
            IList<byte> param = new byte[2 + bdata.Count];
            // The payload is the two sector bytes followed by the data; bdata must not be null.
            param[0] = (byte)BitConverter.GetBytes((ushort)sectorID)[0];
            param[1] = (byte)BitConverter.GetBytes((ushort)sectorID)[1];
            for (int i = 0; i < bdata.Count; i++)
            {
                param[i + 2] = bdata[i];
            }

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 36, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            if (cb.Item1 <= 0)
            {
                return cb.Item1;
            }

            return 1;
        }

        //--------------------------------------------------
        // cmSetSystemSettings
        // function: Attempts to update system setting.
        // return values: 1 = success, 0= communication error, -1= invalid parameters

        public async ValueTask<int> cmSetSystemSettings(byte dID, uint settingID, IList<byte> bdata)
        {
            // Build parameters
            IList<byte> param = null;
            // With cmV12 set, the id takes two bytes, followed by the value bytes. Otherwise the
            // id is cut to one byte, so the value then starts at index 1 instead of 2.
            if (cmV12 >= 1)
            {
                param = new byte[2 + bdata.Count];
                byte[] w = BitConverter.GetBytes((ushort)settingID);
                param[0] = w[0];
                param[1] = w[1];
                for (int i = 0; i < bdata.Count; i++)
                {
                    param[i + 2] = bdata[i];
                }
            }
            else
            {
                param = new byte[1 + bdata.Count];
                param[0] = (byte)settingID;
                for (int i = 0; i < bdata.Count; i++)
                {
                    param[i + 1] = bdata[i];
                }
            }

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 37, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            if (cb.Item1 <= 0)
            {
                return cb.Item1;
            }

            return 1;
        }


        //--------------------------------------------------
        // cmGetSystemSettings
        // function: Attempts to get system setting.
        // return values: 1 = success, 0= communication error, -1= invalid parameters

        public async ValueTask<(int, IList<byte>)> cmGetSystemSettings(byte dID, uint settingID)
        {
            // Build parameters
            IList<byte> param = null;
            // Uses the same id-width rule as cmSetSystemSettings, so a get and a set on the same
            // instance address a setting the same way.
            if (cmV12 >= 1)
            {
                param = new byte[2];
                byte[] w = BitConverter.GetBytes((ushort)settingID);
                param[0] = w[0];
                param[1] = w[1];
            }
            else
            {
                param = new byte[1];
                param[0] = (byte)settingID;
            }

            IList<byte> bdata = null;

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 38, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            if (cb.Item1 <= 0)
            {
                return (cb.Item1, null);
            }
            if (cb.Item2 == null)
            {
                return (-1, null);
            }

            bdata = cb.Item2.data;
            // Under cmV14 the first two reply bytes are dropped without checking them against the
            // sent id, unlike cmGetDeviceInfo. A reply under two bytes is returned as is.
            if (cmV14 >= 1 && cb.Item2.dataSize >= 2)
            {
                bdata = new byte[(cb.Item2.dataSize - 2)];
                for (int index = 0; index < bdata.Count; index++)
                {
                    bdata[index] = cb.Item2[(index + 2)];
                }
            }
            return (1, bdata);
        }



        //--------------------------------------------------
        // cmUpdateMode
        // function: Attempts update mode
        // return values: 1 = success, 0= communication error, -1= invalid parameters

        public async ValueTask<int> cmUpdateMode(byte dID, byte processor, byte mode)
        {
            // Build parameters
            IList<byte> param = new byte[1];
            // The single parameter byte is the mode. The call waits with 100 as its second
            // argument rather than the usual 10.
            param[0] = mode;

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 96, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 100);

            if (cb.Item1 <= 0)
            {
                return cb.Item1;
            }

            return 1;

        }


        /// <summary>
        /// Same request and decoding as cmGetROMSize, but using command 100; the result is (status,
        /// block count, block size).
        /// </summary>
        public async ValueTask<(int, int, int)> cmGetFLASHSize(byte dID)
        {
            IList<byte> param = new byte[0];

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 100, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 100);
            if (cb.Item1 <= 0)
            {
                return (cb.Item1, 0, 0);
            }
            if (cb.Item2 == null)
            {
                return (-1, 0, 0);
            }
            int block_size = cb.Item2[0] + cb.Item2[1] * 256;
            int block_count = cb.Item2[2] + cb.Item2[3] * 256;
            return (1, block_count, block_size);
        }

        public async ValueTask<(int, IList<byte>)> cmFLASHRead(byte dID, int sectorID)
        {
            IList<byte> param = new byte[2];
            param[0] = (byte)BitConverter.GetBytes((ushort)sectorID)[0];
            param[1] = (byte)BitConverter.GetBytes((ushort)sectorID)[1];
            IList<byte> bdata = null;

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 97, param.Count, param);
            // Reads use the same second argument of 10 as ROM reads, and the reply data is
            // returned unstripped.
            int frames = 10;
            var cb = await cmSendReceiveFrameAsync(request, frames);
            if (cb.Item1 <= 0)
            {
                return (cb.Item1, null);
            }
            if (cb.Item2 == null)
            {
                return (-1, null);
            }
            bdata = cb.Item2.data;
            return (1, bdata);

        }

        public async ValueTask<int> cmFLASHWrite(byte dID, int sectorID, IList<byte> bdata)
        {
            IList<byte> param = new byte[2 + bdata.Count];
            param[0] = (byte)BitConverter.GetBytes((ushort)sectorID)[0];
            param[1] = (byte)BitConverter.GetBytes((ushort)sectorID)[1];
            for (int i = 0; i < bdata.Count; i++)
            {
                param[i + 2] = bdata[i];
            }

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 98, param.Count, param);
            // Writes normally pass 2 as the second argument to cmSendReceiveFrameAsync; sector 0
            // gets 1500, the largest value used anywhere in this file.
            var frames = 2;
            if (sectorID == 0)
            {
                frames = 1500;
            }
            var cb = await cmSendReceiveFrameAsync(request, frames);
            if (cb.Item1 <= 0)
            {
                return cb.Item1;
            }

            return 1;
        }

        public async ValueTask<int> cmSetDeviceInfo(byte dID, uint settingID, IList<byte> bdata)
        {
            // Build parameters
            IList<byte> param = null;
            // The id width here depends only on cmV12, so under cmV14 without cmV12 a set sends a
            // one-byte id while cmGetDeviceInfo sends two.
            if (cmV12 >= 1)
            {
                param = new byte[2 + bdata.Count];
                byte[] w = BitConverter.GetBytes((ushort)settingID);
                param[0] = w[0];
                param[1] = w[1];
                for (int i = 0; i < bdata.Count; i++)
                {
                    param[i + 2] = bdata[i];
                }
            }
            else
            {
                param = new byte[1 + bdata.Count];
                param[0] = (byte)settingID;
                for (int i = 0; i < bdata.Count; i++)
                {
                    param[i + 1] = bdata[i];
                }
            }

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 99, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 10);

            if (cb.Item1 <= 0)
            {
                return cb.Item1;
            }

            return 1;
        }


        //--------------------------------------------------
        // cmSetProtocolProperty
        // function: Attempts to update protocol property.
        // return values: 1 = success, 0= communication error, -1= invalid parameters
        public async ValueTask<int> cmSetProtocolProperty(byte dID, uint settingID, IList<byte> bdata)
        {
            // Build parameters
            IList<byte> param = null;
            // Protocol properties always use a two-byte id, whatever cmV12 and cmV14 say, followed
            // by the value bytes.
            param = new byte[2 + bdata.Count];
            byte[] w = BitConverter.GetBytes((ushort)settingID);
            param[0] = w[0];
            param[1] = w[1];
            for (int i = 0; i < bdata.Count; i++)
            {
                param[i + 2] = bdata[i];
            }

            // Prepare and send data frame
            var request = new DTQHWDataFrame(dID, this.deviceAddr, this.clientAddr, this.frameType, 112, param.Count, param);
            var cb = await cmSendReceiveFrameAsync(request, 100);

            if (cb.Item1 <= 0)
            {
                return cb.Item1;
            }

            return 1;
        }


        public async ValueTask<int> cmSetBaudRate(byte dID, byte baud_rate_id)
        {
            // Baud-rate changes are refused with -1 over a telnet connection and whenever cmV14 is
            // not set.
            if (conn is DTHWTelnetConnect)
            {
                return -1;
            }
            if (cmV14 <= 0)
            {
                return -1;
            }

            // Build parameters
            IList<byte> bdata = new byte[1];
            bdata[0] = baud_rate_id;

            // The id byte is written as protocol property 0. Nothing in this method changes the
            // host side's own port settings.
            return await cmSetProtocolProperty(dID, 0, bdata);
        }

        /// <summary>
        /// Scans COM ports 1 to 59 at 115200 baud for a device that answers cmTestCommunication
        /// and, when deviceType is not Unknown, passes CheckDeviceFamily. deviceConnIndex picks the
        /// zero-based match to return. The result is the matching port number, 0 when no port
        /// matches, or -1 when the connection cannot be initialized.
        /// </summary>
        public static async ValueTask<int> AutoComDetect(DTHWType deviceType = DTHWType.Unknown, int deviceType1 = 0, int deviceConnIndex = 0, byte dID=0)
        {
            int com = 0;
            var conn = new DTHWCOMConnect();
            if (await conn.Initialize() <= 0)
            {
                return -1;
            }

            // Identify the master
            int baudRate = 115200;
            int current_conn_index = 0;
            for (int testPort = 1; testPort < 60; testPort++)
            {
                try
                {
                    if (await conn.Connect(testPort, baudRate) == null)
                    {
                        continue;
                    }

                    var qhwConn = new DTQHWProtocol(conn,"");
                    // Only a negative status rejects the port, so zero counts as an answer. The
                    // returned version is stored on the protocol object before CheckDeviceFamily
                    // runs.
                    var id_ccv1 = await qhwConn.cmTestCommunication(dID);
                    if (id_ccv1.Item1 < 0)
                    {
                        qhwConn.Close();
                        await conn.Disconnect();
                        continue;
                    }
                    qhwConn.ProtocolVersion = id_ccv1.Item2;

                    if (deviceType != DTHWType.Unknown)
                    {
                        if (await DTQHWProtocol.CheckDeviceFamily(qhwConn, deviceType, deviceType1, dID) < 0)
                        {
                            qhwConn.Close();
                            await conn.Disconnect();
                            continue;
                        }
                    }

                    qhwConn.Close();
                    com = testPort;

                    await conn.Disconnect();
                    // Matches before the requested index are counted and skipped. With
                    // deviceConnIndex 1, for example, a first match on port 3 is passed over and a
                    // second match on port 7 is returned.
                    if (current_conn_index < deviceConnIndex)
                    {
                        current_conn_index++;
                        com = 0;
                        continue;
                    }

                    break;
                }
                catch (Exception)
                {
                    // Any exception on a port moves the scan on to the next port, not out of the
                    // method.
                    continue;
                }
            }

            await conn.UnInitialize();
            return com;
        }

        /// <summary>
        /// Shorthand for the full overload with enableDtrRts and handshake both 0.
        /// </summary>
        public static async ValueTask<DTQHWDeviceInfo> CheckComConnection(DTHWType deviceType, int deviceType1, int com_port, byte dID = 0)
        {
            return await CheckComConnection(deviceType, deviceType1, com_port, dID, 0, 0);
        }

        /// <summary>
        /// Opens one COM port at 115200 baud, tests communication, optionally checks the device
        /// family, and returns GetDeviceInfo's result with comPort filled in. Status is -1 for
        /// initialization, connection, test or exception failures, -4 for a family mismatch, and 1
        /// when GetDeviceInfo reports a positive status.
        /// </summary>
        public static async ValueTask<DTQHWDeviceInfo> CheckComConnection(DTHWType deviceType, int deviceType1, int com_port, byte dID = 0, int enableDtrRts = 0, int handshake = 0)
        {
            var result = new DTQHWDeviceInfo();    
            result.status = -1;
            var conn = new DTHWCOMConnect();
            if (await conn.Initialize() <= 0)
            {
                result.status = -1;
                return result;
            }

            // Identify the master
            int baudRate = 115200;
            try
            {
                // If the port cannot be opened, the connection is uninitialized before returning
                // -1.
                if (await conn.Connect(com_port, baudRate, 0, 8, 1, enableDtrRts, handshake) == null)
                {
                    await conn.UnInitialize();
                    result.status = -1;
                    return result;
                }

                var qhwConn = new DTQHWProtocol(conn, "");

                var id_ccv1 = await qhwConn.cmTestCommunication(dID);
                if (id_ccv1.Item1 < 0)
                {
                    await conn.Disconnect();
                    qhwConn.Close();
                    await conn.UnInitialize();
                    result.status = -1;
                    return result;
                }
                qhwConn.ProtocolVersion = id_ccv1.Item2;

                // This will determine if the device will check this parameter
                if (deviceType != DTHWType.Unknown)
                {
                    // A positive family-check result replaces dID only when the caller passed 0,
                    // so an explicit device id always wins. A result of 0 leaves dID as given.
                    int sid = await DTQHWProtocol.CheckDeviceFamily(qhwConn, deviceType, deviceType1, dID);
                    if (sid < 0)
                    {
                        qhwConn.Close();
                        await conn.Disconnect();
                        await conn.UnInitialize();
                        result.status = -4;
                        return result;
                    }
                    else if (sid > 0 && dID <= 0)
                    {
                        dID = (byte)sid;
                    }
                }
                else
                {
                    // With no device type to check, a dID of 0 falls back to 1; dID is a byte, so
                    // this test only catches 0.
                    if (dID <= 0)
                    {
                        dID = 1;
                    }
                }

                // result is replaced by GetDeviceInfo's object, so its status is whatever that
                // call set; the -1 preset above no longer applies.
                result = await qhwConn.GetDeviceInfo(dID, deviceType, deviceType1);
                result.comPort = com_port;

                qhwConn.Close();
                await conn.Disconnect();
            }
            catch (Exception)
            {
                // Disconnect gets its own try so that UnInitialize still runs when disconnecting
                // throws as well.
                try
                {
                    await conn.Disconnect();
                }
                catch (Exception)
                {
                }
                await conn.UnInitialize();
                result.status = -1;
                return result;
            }

            await conn.UnInitialize();
            // A positive status from GetDeviceInfo is normalised to 1; an error status is kept.
            if (result.status > 0)
            {
                result.status = 1;
            }
            return result;
        }

        public static async ValueTask<DTQHWDeviceInfo> CheckUSBConnection(DTHWType deviceType = DTHWType.Unknown, int deviceType1 = 0, int skip_conn_index = -1, byte dID = 0)
        {
            var result = new DTQHWDeviceInfo();
            result.status = -1;
            return result;
        }

        /// <summary>
        /// Looks for a host on ip_port in up to three passes, each probing all 256 last-octet
        /// values in parallel with TryWiFiHostConnect. The passes cover the subnet of
        /// ip_address_mask, then 192.168.0, then 192.168.1, and each runs only if no address has
        /// been found yet. Returns (1, address, port), or (-1, null, 0) when nothing answers.
        /// </summary>
        public static async Task<(int, string, int)> AutoWiFiHostDetect(DTHWType deviceType = DTHWType.Unknown, int deviceType1 = 0, int ip_port = 2226, string ip_address_mask = null)
        {
            string ip_address = null;

            // Determine the local network segmentation
            if ((ip_address_mask ?? "") == "")
            {
                ip_address_mask = GetLocalIp();
            }

            // try the local area adapter
            if ((ip_address ?? "") == "")
            {
                if ((ip_address_mask?.Trim() ?? "") != "")
                {
                    try
                    {
                        var cancellationTokenSource = new CancellationTokenSource();

                        // Each pass creates one task per last octet, 0 through 255.
                        var tasks = new Task<int>[256];
                        for (int mask_index = 0; mask_index <= 255; mask_index++)
                        {
                            // A for-loop variable is shared across iterations, so without this
                            // copy every lambda could see the final value 256 instead of its own
                            // octet.
                            int cur_mask_index = mask_index;

                            tasks[cur_mask_index] = Task.Run(async () =>
                            {
                                var wifi_index = ip_address_mask.Trim().LastIndexOf('.');
                                if (wifi_index < 8)
                                {
                                    return 1;
                                }
                                var try_address = ip_address_mask.Trim().Substring(0, wifi_index + 1) + cur_mask_index.ToString();
                                var result = await TryWiFiHostConnect(deviceType, deviceType1, try_address, ip_port, 1);
                                if (result.Item1 > 0)
                                {
                                    ip_address = result.Item2;
                                }
                                return 1;
                            }, cancellationTokenSource.Token);
                        }
                        // WaitAll waits up to 40,000 ms and returns false on timeout rather than
                        // throwing. Cancelling afterwards only stops tasks that have not yet
                        // started, since the token is not passed into TryWiFiHostConnect.
                        Task.WaitAll(tasks, 40000);
                        cancellationTokenSource.Cancel();
                    }
                    catch
                    {
                    }
                }
            }


            // try typical wifi network
            if ((ip_address ?? "") == "")
            {
                // This pass is skipped when the local mask already contains "192.168.0", since the
                // first pass covered it. A null mask makes the lifted comparison false, so the
                // scan runs.
                if (!(ip_address_mask?.IndexOf("192.168.0") >= 0))
                {
                    try
                    {
                        var cancellationTokenSource = new CancellationTokenSource();

                        var tasks = new Task<int>[256];
                        for (int mask_index = 0; mask_index <= 255; mask_index++)
                        {
                            int cur_mask_index = mask_index;

                            tasks[cur_mask_index] = Task.Run(async () =>
                            {
                                var try_address = "192.168.0." + cur_mask_index.ToString();
                                var result = await TryWiFiHostConnect(deviceType, deviceType1, try_address, ip_port, 1);
                                if (result.Item1 > 0)
                                {
                                    ip_address = result.Item2;
                                }
                                return 1;
                            }, cancellationTokenSource.Token);
                        }
                        Task.WaitAll(tasks, 40000);
                        cancellationTokenSource.Cancel();
                    }
                    catch
                    {
                    }
                }
            }

            // try typical wifi network
            if ((ip_address ?? "") == "")
            {
                // Same rule for 192.168.1: it is skipped when the mask contains that text, and it
                // runs when the mask is null.
                if (!(ip_address_mask?.IndexOf("192.168.1") >= 0))
                {
                    try
                    {
                        var cancellationTokenSource = new CancellationTokenSource();

                        var tasks = new Task<int>[256];
                        for (int mask_index = 0; mask_index <= 255; mask_index++)
                        {
                            int cur_mask_index = mask_index;

                            tasks[cur_mask_index] = Task.Run(async () =>
                            {
                                var try_address = "192.168.1." + cur_mask_index.ToString();
                                var result = await TryWiFiHostConnect(deviceType, deviceType1, try_address, ip_port, 1);
                                if (result.Item1 > 0)
                                {
                                    ip_address = result.Item2;
                                }
                                return 1;
                            }, cancellationTokenSource.Token);
                        }
                        Task.WaitAll(tasks, 40000);
                        cancellationTokenSource.Cancel();
                    }
                    catch
                    {
                    }
                }
            }

            // An empty or null address after all passes means no probe succeeded.
            if ((ip_address ?? "") == "")
            {
                return (-1, null, 0);
            }
            return (1, ip_address, ip_port);
        }

        public static string GetLocalIp()
        {
            return null;
        }
    }
}

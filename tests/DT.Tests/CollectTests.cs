/*
 * Tests of the device protocols under the collectors: QHW frames and their Base64 packages, QHW
 * channel records and profile writes, the Bluetooth LE heart-rate parsing of the belt, and the
 * frame search of the Zephyr and MegaECG readers. ByteStreamConnect stands in for the link: reads
 * come from a queue of bytes fixed by the test, and writes are kept in Sent. Readers therefore run
 * against a known stream with no hardware. The tests build their input by hand and check what
 * comes back after a round trip or a parse.
 */
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xunit;

namespace DT.Tests
{
    public class CollectTests
    {
        // A connection whose far side is a byte stream given by the test.
        class ByteStreamConnect : DTHWConnect
        {
            readonly Queue<byte> bytes;
            public ByteStreamConnect(params byte[] b) { bytes = new Queue<byte>(b); }
            /// <summary>
            /// Fills at most d.size bytes from the queue and returns how many it gave. Once the
            /// queue is empty it returns 0 at once rather than waiting, which a reader sees as an
            /// empty read.
            /// </summary>
            public override int Receive(IDTHWData data, int timeout = -1, int waitallchars = -1)
            {
                var d = (DTHWData)data;
                int n = 0;
                while (n < d.size && bytes.Count > 0) d.data[n++] = bytes.Dequeue();
                return n;
            }
            // What the phone sent, byte by byte.
            public readonly List<byte> Sent = new List<byte>();
            /// <summary>
            /// Every byte is taken, so the count returned is always the whole buffer.
            /// </summary>
            public override int Send(IDTHWDevice d, IDTHWData data)
            {
                var b = (DTHWData)data;
                for (int i = 0; i < b.size; i++) Sent.Add(b.data[i]);
                return (int)b.size;
            }
        }

        [Fact]
        public void QhwFrameForACommandIsParsedBackAndABadChecksumRefused()
        {
            var cmd = new DTQHWDataFrame(0x81, "DEV000000001", "CL01", 0, 1, 2, new byte[] { 1, 3 });
            Assert.Equal(1, cmd.GetFrame(out IList<byte> bytes));
            // The frame is the two data bytes plus 24 bytes around them.
            Assert.Equal(2 + 24, bytes.Count);

            // As a WiFi host device with encoding B sends it: a B64 package around the frame.
            var package = DTQHWProtocol.B64EncodePackage(bytes, 1);
            var decoded = DTQHWProtocol.B64DecodePackage(package, 0, package.Count, out int error);
            // -1 is the error code of a package that decodes cleanly.
            Assert.Equal(-1, error);

            var qhw = new DTQHWProtocol();
            // The command given as 0x81 reads back as 1.
            var (ret, frame) = qhw.cmReceiveFrame1(decoded);
            Assert.Equal(1, ret);
            Assert.Equal(1, frame.cmd);
            Assert.Equal("DEV000000001", frame.deviceAddr);
            Assert.Equal("CL01", frame.clientAddr);
            Assert.Equal(new byte[] { 1, 3 }, frame.data);
            // and by the frame object itself
            var back = new DTQHWDataFrame();
            Assert.Equal(1, back.SetFrame(bytes));
            Assert.Equal("DEV000000001", back.deviceAddr);
            Assert.Equal(new byte[] { 1, 3 }, back.data);

            // One bit flipped near the end of the frame makes cmReceiveFrame1 refuse it with -6.
            decoded[decoded.Count - 2] ^= 0x40;
            Assert.Equal(-6, qhw.cmReceiveFrame1(decoded).ret);
        }

        [Fact]
        public void QhwPackageWithAChangedPayloadCharacterIsRefused()
        {
            var cmd = new DTQHWDataFrame(1, "", "", 0, 1, 3, new byte[] { 1, 2, 3 });
            cmd.GetFrame(out IList<byte> bytes);
            var package = DTQHWProtocol.B64EncodePackage(bytes, 1);
            // One Base64 character of the payload changed on the way: still valid Base64, other bytes.
            package[6] = (byte)(package[6] == 'A' ? 'B' : 'A');
            Assert.Null(DTQHWProtocol.B64DecodePackage(package, 0, package.Count, out int error));
            // A changed payload character gives error 4 and a null result, not -1.
            Assert.Equal(4, error);
        }

        [Fact]
        public void QhwChannelRecordsReadBackWhatWasWritten()
        {
            // b leaves XLabel null, and its record still writes and reads back.
            var a = new DTQHWChannel { name = "ecg_lead_II", VLabel = "mV", XLabel = "s", YLabel = "", ZLabel = "", TLabel = "", VStart = -5, VStep = 0.5, Max = 40 };
            var b = new DTQHWChannel { name = "pl", VLabel = "%", YLabel = "", ZLabel = "", TLabel = "", VStep = 2, Max = 100 };
            // Two records one after the other, as a channel group's metadata carries them.
            var buffer = new List<byte>(a.GetData());
            buffer.AddRange(b.GetData());

            var a1 = new DTQHWChannel();
            var b1 = new DTQHWChannel();
            a1.SetData(buffer, 0);
            // The buffer opens with a UInt16 read as the offset of the second record, so a record
            // starts with its own length.
            b1.SetData(buffer, DTQHWProtocol.ToUInt16(buffer, 0));
            Assert.Equal(("ecg_lead_II", "mV", -5.0, 0.5, 40.0), (a1.name, a1.VLabel, a1.VStart, a1.VStep, a1.Max));
            Assert.Equal(("pl", "%", 2.0, 100.0), (b1.name, b1.VLabel, b1.VStep, b1.Max));
        }

        [Fact]
        public async System.Threading.Tasks.Task QhwProfileBirthDateReadsBackAsSaved()
        {
            var conn = new ByteStreamConnect();
            var qhw = new DTQHWProtocol(conn, "");
            // Only sends happen here, so an empty stream is enough; the bytes written are caught
            // in conn.Sent, and the last byte sent is left out when they are read back.
            await qhw.cmSetProfileLevel0(1, 0xF2, 1, 60, 180, 1, 40, 80, 180, 1985, 4, 23, 7, "Ann", "Lee");
            // The profile follows the 7 header bytes, the profile id and the level.
            var profile = qhw.cmGetProfileLevel0(conn.Sent.GetRange(9, conn.Sent.Count - 10));
            Assert.Equal((1985, 4, 23), (profile.b_year, profile.b_month, profile.b_day));
            Assert.Equal("Ann", profile.fname);
        }

        static DTCollectHWBluetoothLEBeltDevice NewBelt(out DTCollectHWBluetoothLEBelt belt)
        {
            // The belt is built with no context; SetSFC gives the device a UInt16 signal for an
            // HRV stress test, whose channel 0 the tests read.
            belt = new DTCollectHWBluetoothLEBelt(null);
            var dev = new DTCollectHWBluetoothLEBeltDevice();
            dev.S = belt.SetSFC(dev, 0, 1, 3, DSDataType.UInt16, DTTestType.HRVStressTest, 0, 0, null, null, null);
            return dev;
        }

        [Fact]
        public void BleHeartRateWithRRValuesAfterEnergyExpended()
        {
            var dev = NewBelt(out var belt);
            // Flags: 8-bit rate, energy expended (2 bytes), RR present; rate 75, RR 800 and 810 (1/1024 s as sent), in ms 781 and 791.
            belt.OnDeviceUpdatedHRValue(dev, new DSEventArgs { i = 75, o = new byte[] { 0x18, 75, 0x34, 0x12, 0x20, 0x03, 0x2A, 0x03 } });
            // Flags 0x18 are 0x08 (energy) plus 0x10 (RR). Read little-endian, the RR bytes 0x0320
            // and 0x032A are 800 and 810. 800 x 1000 / 1024 = 781.25 and 810 x 1000 / 1024 =
            // 791.02, kept as 781 and 791.
            Assert.Equal(2, dev.kksize);
            Assert.Equal(781, dev.S.GetChannel(0)[0]);
            Assert.Equal(791, dev.S.GetChannel(0)[1]);
        }

        [Fact]
        public void BleHeartRateWithoutRRGivesTheIntervalOfTheRate()
        {
            var dev = NewBelt(out var belt);
            // Flags 0 carry only the 8-bit rate, so one interval is derived from it: 60000 / 75 =
            // 800 ms.
            belt.OnDeviceUpdatedHRValue(dev, new DSEventArgs { i = 75, o = new byte[] { 0x00, 75 } });
            Assert.Equal(1, dev.kksize);
            Assert.Equal(800, dev.S.GetChannel(0)[0]);
        }

        [Fact]
        public void ZephyrFrameIsFoundAfterNoiseAndAWrongLengthRefused()
        {
            var body = new byte[57];
            for (int i = 0; i < body.Length; i++) body[i] = (byte)(i + 1);
            // 0x11 is noise before the 0x02 that opens the frame; 0x26 is the command and 55 the
            // length. The body runs two bytes past the 55, and since body[i] = i + 1, payload byte
            // 10 is 11.
            var stream = new List<byte> { 0x11, 0x02, 0x26, 55 };
            stream.AddRange(body);
            var zephyr = new DTCollectHWZephyr(null);
            DTHWData frame = null;
            int cmd = 0;
            Assert.Equal(1, zephyr.ReceiveFrame(new ByteStreamConnect(stream.ToArray()), null, ref frame, ref cmd, 10, 100));
            Assert.Equal(0x26, cmd);
            Assert.Equal(55u, frame.size);
            Assert.Equal(11, frame[10]);

            // With a length of 54 and no body after it, ReceiveFrame answers -3.
            Assert.Equal(-3, zephyr.ReceiveFrame(new ByteStreamConnect(0x02, 0x26, 54), null, ref frame, ref cmd, 10, 100));
        }

        [Fact]
        public void MegaEcgFrameIsRealignedToItsSamples()
        {
            // Two noise bytes, then a frame of four 12-bit samples: 0x234, 0x001, 0xFFF, 0x800.
            var conn = new ByteStreamConnect(0x77, 0x66, 0x34, 0x52, 0x01, 0x00, 0xFF, 0x0F, 0x00, 0x08);
            var data = new DTHWData(8);
            Assert.Equal(8, new DTCollectHWMegaECG(null).Receive(conn, data, 100));
            // The two noise bytes are dropped, so data begins at the frame's first byte.
            Assert.Equal(new byte[] { 0x34, 0x52, 0x01, 0x00, 0xFF, 0x0F, 0x00, 0x08 }, data.data);

            // Forty zero bytes hold no frame, and Receive answers -3.
            var noise = new ByteStreamConnect(new byte[40]);
            Assert.Equal(-3, new DTCollectHWMegaECG(null).Receive(noise, new DTHWData(8), 100));
        }
    }
}

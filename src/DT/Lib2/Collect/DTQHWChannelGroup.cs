using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.Lib.Utils;
using System;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Settings for one channel group. nb_channels, bits, package_size, package_type, delay,
    /// acknowledge_awaiting and nb_streamed_packages start with nonzero defaults and every other
    /// field starts at zero.
    /// </summary>
    public class DTQHWChannelGroup
    {
        public int channelgroup_id;
        public UInt32 channelgroup_type;
        public double frequency;
        public DTQHWFrequencyType frequency_type;
        public DSDataType data_type;
        public byte nb_channels = 1;
        public DTQHWBitsType bits_type;
        public int bits = 16;
        public Boolean IsPaused;

        public int records_per_package;
        public int nb_streamed_packages = 1;
        public byte acknowledge_awaiting = 1;
        public int package_size = 256;
        public byte package_type = 1;
        public int record_size;
        public int delay = 8;
        public long pk_number_first;
        public long pk_number;

        /// <summary>
        /// Values of package_type, as DTQHWProtocol.GetChannelGroupInfo sets them: 0 has no status
        /// header, 1 one status byte a channel, 2 one or two status bytes, 3 one status bit a
        /// channel, 4 two bits a channel, 5 two bits a channel and three values a record.
        /// </summary>
        public static class PackageType
        {
            public const byte ECG8 = 0;
            public const byte ECG10 = 1;
            public const byte ECG16 = 2;
            public const byte ECG24 = 3;
            public const byte ECG32BIT = 4;
            public const byte RAW20 = 5;
        }
    }
}
